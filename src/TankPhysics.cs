/*
 * Ground and obstacle queries shared by tank movement. SampleGround finds the ground height and
 * normal under a point, and AlignedRotation turns a yaw into a rotation lying on that ground.
 * CollideMove trims a planned step against obstacles with a body sweep and slides once along the
 * first hit. Objects named Terrain or Drivable count as ground and are skipped as obstacles.
 */
using UnityEngine;

public static class TankPhysics
{
    public const float Hover = 0.5f;

    public static bool SampleGround(Vector3 position, out Vector3 normal, out float height)
    {
        // The ray starts 6 above the point and runs 18, so it covers from 6 above to 12 below.
        // Only colliders named Terrain or Drivable count, and the nearest one wins. With no such
        // hit it returns false, an up normal and the input height.
        var hits = Physics.RaycastAll(position + Vector3.up * 6f, Vector3.down, 18f, ~0,
            QueryTriggerInteraction.Collide);
        bool hit = false;
        float best = float.MaxValue;
        normal = Vector3.up;
        height = position.y;
        foreach (var hit0 in hits)
        {
            var name = hit0.collider.gameObject.name;
            if (name != "Terrain" && name != "Drivable") continue;
            if (hit0.distance < best)
            {
                best = hit0.distance;
                normal = hit0.normal;
                height = hit0.point.y;
                hit = true;
            }
        }
        return hit;
    }

    public static Quaternion AlignedRotation(Vector3 normal, float yaw)
    {
        var forward = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
        var proj = Vector3.ProjectOnPlane(forward, normal);
        // Falls back to the flat yaw direction when forward is nearly parallel to the normal.
        if (proj.sqrMagnitude < 0.0001f) proj = forward;
        return Quaternion.LookRotation(proj.normalized, normal);
    }

    public static Vector3 CollideMove(Rigidbody rb, Vector3 step)
    {
        float len = step.magnitude;
        if (len < 0.0001f || rb == null) return step;
        Vector3 dir = step / len;
        float query = len + 0.12f;
        if (!TrySweep(rb, dir, query, out RaycastHit hit)) return step;

        var other = hit.collider.attachedRigidbody;
        if (other != null && other != rb)
        {
            var ram = rb.GetComponent<TankRam>();
            if (ram != null) ram.TryRam(other);
        }

        // A 0.12 skin is kept from obstacles. A 1.0 step that hits at 0.62 travels 0.5, and the
        // leftover 0.5 is projected onto the hit surface and swept once more.
        float travel = Mathf.Max(0f, hit.distance - 0.12f);
        Vector3 resolved = dir * travel;
        Vector3 remaining = Vector3.ProjectOnPlane(step - dir * travel, hit.normal);
        float remLen = remaining.magnitude;
        if (remLen > 0.0001f)
        {
            Vector3 rdir = remaining / remLen;
            float rQuery = remLen + 0.12f;
            float rTravel = remLen;
            if (TrySweep(rb, rdir, rQuery, out RaycastHit hit2))
                rTravel = Mathf.Max(0f, hit2.distance - 0.12f);
            resolved += rdir * rTravel;
        }
        return resolved;
    }

    static bool TrySweep(Rigidbody rb, Vector3 dir, float dist, out RaycastHit best)
    {
        best = default;
        bool any = false;
        float bestD = float.MaxValue;
        var hits = rb.SweepTestAll(dir, dist, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hits.Length; i++)
        {
            var col = hits[i].collider;
            if (col == null) continue;
            if (col.transform.IsChildOf(rb.transform)) continue;
            if (col.gameObject.name == "Terrain" || col.gameObject.name == "Drivable") continue;
            if (hits[i].distance >= bestD) continue;
            bestD = hits[i].distance;
            best = hits[i];
            any = true;
        }
        return any;
    }
}
