/*
 * Leaves scorch marks with heaped mounds where explosions land and keeps at most 22 of them in the
 * scene. Each crater adds itself to a static list in Awake and removes itself in OnDestroy. Spawn
 * evicts the oldest craters before building a new one.
 */
using System.Collections.Generic;
using UnityEngine;

public class Crater : MonoBehaviour
{
    const int MaxCraters = 22;
    /// <summary>
    /// The list is ordered from oldest to newest, because each crater is appended when AddComponent
    /// triggers Awake.
    /// </summary>
    static readonly List<Crater> active = new List<Crater>();

    public static void Spawn(Vector3 pos, float radius)
    {
        // Entries are evicted from the front until there is room for one more, so the count never
        // goes above MaxCraters.
        while (active.Count >= MaxCraters)
        {
            Crater old = active[0];
            active.RemoveAt(0);
            if (old != null) Destroy(old.gameObject);
        }

        // The crater sits at the map's height for its x and z, not at the y of the explosion.
        float gy = MapBuilder.Height(pos.x, pos.z);
        GameObject go = new GameObject("Crater");
        go.transform.position = new Vector3(pos.x, gy, pos.z);
        go.AddComponent<Crater>();

        GameObject disc = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        Destroy(disc.GetComponent<Collider>());
        disc.name = "Scorch";
        disc.transform.SetParent(go.transform, false);
        disc.transform.localPosition = new Vector3(0f, 0.05f, 0f);
        // The default cylinder is 1 unit wide and 2 units tall, so this gives a disc 2·radius
        // across and 0.08 thick.
        disc.transform.localScale = new Vector3(radius * 2f, 0.04f, radius * 2f);
        disc.GetComponent<Renderer>().material = Mats.Lit(new Color(0.12f, 0.1f, 0.09f));

        // The upper bound is exclusive, so there are 4 to 6 mounds.
        int n = Random.Range(4, 7);
        for (int i = 0; i < n; i++)
        {
            // The mounds are spaced evenly around the circle, each shifted by up to ±0.3 radians,
            // at 70% to 100% of the radius.
            float a = i / (float)n * Mathf.PI * 2f + Random.Range(-0.3f, 0.3f);
            float d = radius * Random.Range(0.7f, 1f);
            GameObject m = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Destroy(m.GetComponent<Collider>());
            m.name = "CraterMound";
            m.transform.SetParent(go.transform, false);
            float sz = radius * Random.Range(0.3f, 0.5f);
            m.transform.localPosition = new Vector3(Mathf.Cos(a) * d, sz * 0.2f, Mathf.Sin(a) * d);
            m.transform.localScale = new Vector3(sz, sz * 0.5f, sz);
            m.GetComponent<Renderer>().material = Mats.Lit(new Color(0.28f, 0.22f, 0.15f));
        }
    }

    void Awake()
    {
        if (!active.Contains(this)) active.Add(this);
    }

    void OnDestroy()
    {
        active.Remove(this);
    }
}
