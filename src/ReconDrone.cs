using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Recon drone: rises from the player and, for its flight, hangs a glowing marker over every living
/// enemy tank. The markers are children of the drone, so they go together when the flight ends.
/// </summary>
public class ReconDrone : MonoBehaviour
{
    const float Altitude = 22f, ClimbSpeed = 7f;
    Vector3 hoverPos;
    readonly List<Health> tanks = new List<Health>();
    readonly List<Transform> marks = new List<Transform>();

    public static void Spawn(Vector3 from, float duration)
    {
        var go = new GameObject("ReconDrone");
        go.transform.position = from + Vector3.up * 2f;
        var d = go.AddComponent<ReconDrone>();
        d.hoverPos = from + Vector3.up * Altitude;
        d.Build();
        // Scaled seconds, like GameManager's reveal window, so a pause does not eat the flight.
        Destroy(go, duration);
    }

    void Update()
    {
        transform.position = Vector3.MoveTowards(transform.position, hoverPos, ClimbSpeed * Time.deltaTime);
        transform.Rotate(0f, 90f * Time.deltaTime, 0f);
    }

    // Markers are placed after the tanks have moved this frame.
    void LateUpdate()
    {
        // Enemies that appear during the flight (a new wave) are marked as well.
        foreach (var h in TankRegistry.Tanks)
        {
            if (h == null || h.team != Team.Enemy || h.current <= 0f || tanks.Contains(h)) continue;
            tanks.Add(h);
            marks.Add(MakeMarker());
        }
        for (int i = tanks.Count - 1; i >= 0; i--)
        {
            Health h = tanks[i];
            if (h == null || h.current <= 0f)
            {
                Destroy(marks[i].gameObject);
                tanks.RemoveAt(i);
                marks.RemoveAt(i);
                continue;
            }
            // Above the unit's health bar, so the robot boss gets its marker over its head too.
            HealthBar bar = h.GetComponent<HealthBar>();
            marks[i].position = h.transform.position + Vector3.up * ((bar != null ? bar.heightOffset : 2.8f) + 1.5f);
        }
    }

    /// <summary>A glowing diamond; it spins along with the drone it hangs from.</summary>
    Transform MakeMarker()
    {
        Transform mark = Part(PrimitiveType.Cube, Vector3.zero, Vector3.one * 0.8f, Mats.Emissive(new Color(0.4f, 0.85f, 1f), 2.5f), "ReconMarker");
        mark.localRotation = Quaternion.Euler(45f, 0f, 45f);
        return mark;
    }

    /// <summary>Small drone: grey body under a glowing rotor disc.</summary>
    void Build()
    {
        Part(PrimitiveType.Cube, Vector3.zero, new Vector3(0.8f, 0.25f, 0.8f), Mats.Lit(new Color(0.25f, 0.28f, 0.32f)), "DroneBody");
        Part(PrimitiveType.Cylinder, new Vector3(0f, 0.2f, 0f), new Vector3(1.6f, 0.03f, 1.6f), Mats.Emissive(new Color(0.4f, 0.85f, 1f), 1.4f), "Rotor");
    }

    // A primitive without collider, hanging from the drone.
    Transform Part(PrimitiveType type, Vector3 localPos, Vector3 scale, Material mat, string name)
    {
        var go = GameObject.CreatePrimitive(type);
        Destroy(go.GetComponent<Collider>());
        go.name = name;
        go.transform.SetParent(transform, false);
        go.transform.localPosition = localPos;
        go.transform.localScale = scale;
        go.GetComponent<Renderer>().material = mat;
        return go.transform;
    }
}
