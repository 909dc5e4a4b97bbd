/*
 * Smoke clouds that block line of sight through geometry, not colliders. Deploy creates an object
 * carrying the component. Start registers it in a shared static list and builds its puffs. Update
 * grows and later shrinks its EffectiveRadius over its life, then destroys it, and OnDestroy
 * unregisters it. Blocks tests a segment against the sphere of every registered cloud.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Дымовая завеса от дымовых шашек: мешает наводке (линия взгляда не проходит сквозь неё).
/// </summary>
public class SmokeScreen : MonoBehaviour
{
    public float radius = 6f;
    public float life = 12f;
    List<Transform> puffs = new List<Transform>();
    List<float> puffBase = new List<float>();

    /// <summary>
    /// Shared by all instances: Start adds to it, OnDestroy removes from it, and Blocks reads it.
    /// </summary>
    static readonly List<SmokeScreen> active = new List<SmokeScreen>();
    float born;
    public float EffectiveRadius { get; private set; }

    public static bool Blocks(Vector3 a, Vector3 b)
    {
        for (int i = 0; i < active.Count; i++)
        {
            SmokeScreen s = active[i];
            // A fresh cloud starts with radius 0, so it blocks nothing until it has grown past
            // 0.1.
            if (s != null && s.EffectiveRadius > 0.1f)
            {
                if (SegmentNear(a, b, s.transform.position, s.EffectiveRadius))
                    return true;
            }
        }
        return false;
    }

    static bool SegmentNear(Vector3 a, Vector3 b, Vector3 c, float r)
    {
        Vector3 ab = b - a;
        float len2 = ab.sqrMagnitude;
        // Projects c onto the segment and clamps the result, so p is the segment's closest point
        // to c; a zero-length segment uses a. Example: a (0,0,0), b (10,0,0), c (5,3,0) and r 4
        // give t 0.5 and p (5,0,0); 9 < 16, so the result is true.
        float t = len2 > 0.00001f ? Mathf.Clamp01(Vector3.Dot(c - a, ab) / len2) : 0f;
        Vector3 p = a + ab * t;
        return (p - c).sqrMagnitude < r * r;
    }

    public static void Deploy(Vector3 center)
    {
        GameObject go = new GameObject("SmokeScreen");
        go.transform.position = center;
        go.AddComponent<SmokeScreen>();
    }

    void Start()
    {
        born = Time.time;
        active.Add(this);
        int puffCount = 13;
        for (int i = 0; i < puffCount; i++)
        {
            GameObject p = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Puffs get no collider, so they don't stop physics; only Blocks does the blocking.
            Destroy(p.GetComponent<Collider>());
            p.name = "Smoke";
            p.transform.SetParent(transform, false);
            float ang = (i / (float)puffCount) * Mathf.PI * 2f + Random.Range(-0.4f, 0.4f);
            // The first puff sits at the centre, and the others sit on a jittered ring around it.
            float dist = i == 0 ? 0f : radius * Random.Range(0.2f, 0.9f);
            p.transform.localPosition = new Vector3(Mathf.Cos(ang) * dist, Random.Range(0.3f, 1.7f), Mathf.Sin(ang) * dist);
            float basePuff = radius * Random.Range(0.42f, 0.72f);
            p.transform.localScale = Vector3.one * 0.2f;
            float g = Random.Range(0.7f, 0.82f);
            p.GetComponent<Renderer>().material = Mats.Lit(new Color(g, g, g + 0.02f));
            puffs.Add(p.transform);
            puffBase.Add(basePuff);
        }
    }

    void Update()
    {
        float age = Time.time - born;
        float frac = age / life;
        float appear = Mathf.Clamp01(age / 1.5f);
        // fade stays 1 until 75% of life, then falls to 0 at the end. With life 12, at 10.5 s frac
        // is 0.875 and fade is 0.5, so the radius is 6 × 0.75 = 4.5.
        float fade = frac > 0.75f ? Mathf.InverseLerp(1f, 0.75f, frac) : 1f;
        EffectiveRadius = radius * appear * Mathf.Lerp(0.5f, 1f, fade);

        for (int i = 0; i < puffs.Count; i++)
        {
            if (puffs[i] == null)
                continue;
            float s = Mathf.Max(0.05f, puffBase[i] * appear * Mathf.Lerp(0.6f, 1f, fade));
            puffs[i].localScale = new Vector3(s, s * 0.6f, s);
            puffs[i].localPosition += Vector3.up * (0.1f * Time.deltaTime);
        }

        if (age >= life)
            Destroy(gameObject);
    }

    void OnDestroy()
    {
        active.Remove(this);
    }
}
