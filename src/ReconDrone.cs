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
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Destroy(go.GetComponent<Collider>());
        go.name = "ReconMarker";
        go.transform.SetParent(transform, false);
        go.transform.localRotation = Quaternion.Euler(45f, 0f, 45f);
        go.transform.localScale = Vector3.one * 0.8f;
        go.GetComponent<Renderer>().material = Mats.Emissive(new Color(0.4f, 0.85f, 1f), 2.5f);
        return go.transform;
    }

    /// <summary>Small drone: grey body with four glowing rotor discs.</summary>
    void Build()
    {
        var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Destroy(body.GetComponent<Collider>());
        body.name = "DroneBody";
        body.transform.SetParent(transform, false);
        body.transform.localScale = new Vector3(0.8f, 0.25f, 0.8f);
        body.GetComponent<Renderer>().material = Mats.Lit(new Color(0.25f, 0.28f, 0.32f));
        for (int i = 0; i < 4; i++)
        {
            var rot = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Destroy(rot.GetComponent<Collider>());
            rot.name = "Rotor";
            rot.transform.SetParent(transform, false);
            // Rotors on the diagonals.
            float a = i * Mathf.PI * 0.5f + Mathf.PI * 0.25f;
            rot.transform.localPosition = new Vector3(Mathf.Cos(a) * 0.7f, 0.15f, Mathf.Sin(a) * 0.7f);
            rot.transform.localScale = new Vector3(0.6f, 0.03f, 0.6f);
            rot.GetComponent<Renderer>().material = Mats.Emissive(new Color(0.4f, 0.85f, 1f), 1.4f);
        }
    }
}
