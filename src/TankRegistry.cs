/*
 * Keeps one global list of tank Health components for team-based queries. Register ignores null
 * and duplicates. The queries walk the list backwards, so destroyed entries, which compare equal
 * to null in Unity, can be removed in place without skipping any.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TankRegistry
{
    private static readonly List<Health> tanks = new List<Health>();
    public static List<Health> Tanks => tanks;

    public static void Register(Health h)
    {
        if (h != null && !tanks.Contains(h)) tanks.Add(h);
    }

    public static void Unregister(Health h)
    {
        tanks.Remove(h);
    }

    public static void Clear()
    {
        tanks.Clear();
    }

    public static Health NearestEnemy(Team myTeam, Vector3 pos)
    {
        Health best = null;
        float bd = float.MaxValue;
        for (int i = tanks.Count - 1; i >= 0; i--)
        {
            var t = tanks[i];
            if (t == null) { tanks.RemoveAt(i); continue; }
            if (t.team == myTeam) continue;
            if (t.current <= 0f) continue;
            float d = (t.transform.position - pos).sqrMagnitude;
            if (d < bd) { bd = d; best = t; }
        }
        return best;
    }

    /// <summary>
    /// Sums unit vectors pointing away from each living neighbour within radius, weighted by
    /// closeness. With radius 4, a tank 2 away adds 0.5 and one 3 away adds 0.25. The self entry
    /// and neighbours closer than 0.01 are skipped.
    /// </summary>
    public static Vector3 Separation(Health self, Vector3 pos, float radius)
    {
        Vector3 sep = Vector3.zero;
        for (int i = tanks.Count - 1; i >= 0; i--)
        {
            var t = tanks[i];
            if (t == null) { tanks.RemoveAt(i); continue; }
            if (t == self || t.current <= 0f) continue;
            Vector3 d = pos - t.transform.position;
            d.y = 0f;
            float m = d.magnitude;
            if (m > 0.01f && m < radius)
                sep += (d / m) * (1f - m / radius);
        }
        return sep;
    }

    public static int CountAlive(Team team)
    {
        int n = 0;
        for (int i = tanks.Count - 1; i >= 0; i--)
        {
            var t = tanks[i];
            if (t == null) { tanks.RemoveAt(i); continue; }
            if (t.team == team && t.current > 0f) n++;
        }
        return n;
    }
}
