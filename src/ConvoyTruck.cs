/*
 * Drives a convoy truck on the ground toward a fixed destination and raises OnArrived once when it
 * gets there. Each physics step moves the body through TankPhysics collision, clamps it to the map
 * square, snaps it to the ground height and turns it toward its heading. Before moving, it checks
 * for obstacles with sphere casts and swerves to one side when the way is blocked. Build puts a
 * complete truck together in code, with its mesh parts, collider, rigidbody, Health and HealthBar.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ConvoyTruck : MonoBehaviour
{
    public float speed = 4.2f;
    public Vector3 destination;
    public float arriveRadius = 7f;
    public Action OnArrived;

    Rigidbody rb;
    bool arrived;
    bool preferLeft;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.useGravity = false;
        // Gravity is off and the body stays non-kinematic. Height comes only from the ground snap
        // in FixedUpdate.
        rb.isKinematic = false;
    }

    void FixedUpdate()
    {
        GameManager g = GameManager.Instance;
        // Unlike Consumables, a missing GameManager stops the truck. Once it has arrived it never
        // moves again.
        if (g == null || !g.IsPlaying || arrived) return;

        Vector3 toT = destination - rb.position;
        toT.y = 0f;
        // Distance is measured on the horizontal plane only, so a destination at a different
        // height is still reached.
        float d = toT.magnitude;
        if (d < arriveRadius)
        {
            arrived = true;
            OnArrived?.Invoke();
            return;
        }
        // The divisor has a floor of 0.001, which keeps the division from blowing up when the
        // distance is very small.
        Vector3 desired = toT / Mathf.Max(0.001f, d);
        Vector3 dir = Avoid(desired);

        Vector3 move = rb.position + TankPhysics.CollideMove(rb, dir * speed * Time.fixedDeltaTime);
        // The horizontal position is held inside a square of ±83.5 units around the origin.
        float lim = 83.5f;
        move.x = Mathf.Clamp(move.x, -lim, lim);
        move.z = Mathf.Clamp(move.z, -lim, lim);
        Vector3 n; float h;
        TankPhysics.SampleGround(move, out n, out h);
        // Height is snapped to the sampled ground plus the hover height, since gravity is off.
        move.y = h + TankPhysics.Hover;
        rb.MovePosition(move);

        // Atan2(x, z) gives the yaw measured from +Z. For example, dir (1,0,0) gives 90°. The turn
        // rate is capped at 160° per second.
        float desYaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        rb.MoveRotation(Quaternion.RotateTowards(rb.rotation, TankPhysics.AlignedRotation(n, desYaw), 160f * Time.fixedDeltaTime));
    }

    Vector3 Avoid(Vector3 desired)
    {
        float look = 7f;
        // Obstacles are probed 7 units ahead. A clear path is kept as it is.
        if (!Blocked(desired, look)) return desired;
        // Deflections of 25°, 50° and 75° are tried on both sides, the smallest first.
        for (int ang = 25; ang <= 75; ang += 25)
        {
            Vector3 l = Quaternion.Euler(0f, -ang, 0f) * desired, r = Quaternion.Euler(0f, ang, 0f) * desired;
            bool fl = !Blocked(l, look), fr = !Blocked(r, look);
            // When both sides are open, the side chosen last time wins, so the truck does not flip
            // back and forth between frames. When only one side is open, that side becomes the new
            // preference.
            if (fl && fr) return preferLeft ? l : r;
            if (fl) { preferLeft = true; return l; }
            if (fr) { preferLeft = false; return r; }
        }
        // When every angle is blocked, the truck keeps its heading and relies on CollideMove.
        return desired;
    }

    bool Blocked(Vector3 dir, float dist)
    {
        // The sphere cast has radius 1.3 and starts 0.7 above the body. It hits all layers and
        // ignores triggers.
        RaycastHit[] hits = Physics.SphereCastAll(rb.position + Vector3.up * 0.7f, 1.3f, dir, dist, ~0, QueryTriggerInteraction.Ignore);
        foreach (var h in hits)
        {
            Collider c = h.collider;
            if (c == null || c.transform.IsChildOf(transform)) continue;
            string n = c.gameObject.name;
            // The truck's own parts and objects named Terrain or Drivable do not count as
            // obstacles.
            if (n == "Terrain" || n == "Drivable") continue;
            return true;
        }
        return false;
    }

    public static ConvoyTruck Build(Vector3 pos, Vector3 dest, float hp)
    {
        GameObject go = new GameObject("ConvoyTruck");
        go.transform.position = pos;
        Color body = new Color(0.3f, 0.45f, 0.3f), bed = new Color(0.36f, 0.34f, 0.26f);
        Part(go.transform, new Vector3(0, 0.6f, 1.4f), new Vector3(2f, 1.2f, 1.4f), body, "Cab");
        Part(go.transform, new Vector3(0, 0.7f, -0.7f), new Vector3(2.2f, 1.5f, 3.2f), bed, "Bed");
        Part(go.transform, new Vector3(0, 1.5f, -0.7f), new Vector3(2.25f, 0.2f, 3.25f), new Color(0.5f, 0.48f, 0.4f), "Tarp");
        Color wheel = new Color(0.12f, 0.12f, 0.12f);
        for (int i = 0; i < 3; i++)
        {
            float z = 1.3f - i * 1.4f;
            Wheel(go.transform, new Vector3(1.1f, 0, z), wheel);
            Wheel(go.transform, new Vector3(-1.1f, 0, z), wheel);
        }

        BoxCollider phys = go.AddComponent<BoxCollider>();
        phys.center = new Vector3(0, 0.7f, 0);
        phys.size = new Vector3(2.4f, 1.6f, 5.0f);
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.mass = 40f;
        rb.useGravity = false;
        // No rotation is locked, because MoveRotation sets the full orientation every step.
        rb.constraints = RigidbodyConstraints.None;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        Health h = go.AddComponent<Health>();
        // The truck takes the player's team, and hp sets its health.
        h.Init(Team.Player, hp);
        HealthBar bar = go.AddComponent<HealthBar>();
        bar.health = h;
        bar.label = "Конвой";
        // AddComponent runs Awake right away, and the Rigidbody already exists at that point. The
        // destination is set after Awake.
        ConvoyTruck c = go.AddComponent<ConvoyTruck>();
        c.destination = dest;
        return c;
    }

    static void Part(Transform parent, Vector3 lp, Vector3 ls, Color c, string name)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // The visual parts lose their colliders, so only the box collider added in Build takes
        // part in physics and in the Blocked casts.
        Destroy(go.GetComponent<Collider>());
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = lp;
        go.transform.localScale = ls;
        go.GetComponent<Renderer>().material = Mats.Lit(c);
    }

    static void Wheel(Transform parent, Vector3 lp, Color c)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        Destroy(go.GetComponent<Collider>());
        go.name = "Wheel";
        go.transform.SetParent(parent, false);
        go.transform.localPosition = lp;
        // Turning the cylinder 90° about Z lays its axis along X, so the wheel sits across the
        // truck.
        go.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        go.transform.localScale = new Vector3(0.9f, 0.2f, 0.9f);
        go.GetComponent<Renderer>().material = Mats.Lit(c);
    }
}
