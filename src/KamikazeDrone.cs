using UnityEngine;

/// <summary>
/// Suicide drone: locks the nearest hostile tank, flies at it, and detonates
/// on contact — or after a timeout — with a hefty blast plus splash damage.
/// With no targets left it hovers in place until the timeout.
/// </summary>
public class KamikazeDrone : MonoBehaviour
{
    private Team friendly;
    private float damage = 700f;
    private float speed = 26f;
    private float life = 8f;
    private float born;
    private Transform target;
    private Health targetH;

    /// <param name="from">spawn point</param>
    /// <param name="friendly">the side launching it — never targeted</param>
    public static void Launch(Vector3 from, Team friendly, float damage)
    {
        GameObject d = new GameObject("KamikazeDrone");
        // The drone starts 3 units above the spawn point.
        d.transform.position = from + Vector3.up * 3f;
        var k = d.AddComponent<KamikazeDrone>();
        k.friendly = friendly;
        // Speed and lifetime keep their field defaults, so only damage can be set per launch.
        k.damage = damage;
    }

    void Start()
    {
        born = Time.time;
        Build();
        Retarget();
    }

    /// <summary>Nearest hostile, non-destroyed tank.</summary>
    private void Retarget()
    {
        float best = float.MaxValue;
        target = null;
        targetH = null;
        foreach (var h in TankRegistry.Tanks)
        {
            // Tanks that are destroyed or on the launching side are never chosen; with no
            // candidate left, target stays null.
            if (h == null || h.current <= 0f || h.team == friendly) continue;
            float d = (h.transform.position - transform.position).sqrMagnitude;
            if (d < best) { best = d; target = h.transform; targetH = h; }
        }
    }

    void Update()
    {
        var gm = GameManager.Instance;
        if (gm == null || !gm.IsPlaying) return;

        // The timeout always detonates where the drone is, with no direct target, so it only deals
        // splash damage.
        if (Time.time - born > life) { Detonate(transform.position, null); return; }

        // A target that has died or been destroyed triggers a retarget on the next frame instead
        // of the drone flying at a wreck.
        if (targetH == null || targetH.current <= 0f)
        {
            Retarget();
            if (target == null) // nothing left to kill — hover until the timeout
            {
                Bank();
                return;
            }
        }

        // The drone aims 1 unit above the tank's origin and detonates within 1.6 units of that
        // point.
        Vector3 aim = target.position + Vector3.up * 1f;
        Vector3 to = aim - transform.position;
        float dist = to.magnitude;
        if (dist < 1.6f) { Detonate(aim, targetH); return; }

        // The divisor has a floor, which guards against dividing by zero distance.
        Vector3 dir = to / Mathf.Max(0.001f, dist);
        transform.position += dir * speed * Time.deltaTime;
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), 8f * Time.deltaTime);
    }

    /// <summary>No target left — bob and spin in place until the timeout removes it.</summary>
    private void Bank()
    {
        transform.position += Vector3.up * (Mathf.Sin(Time.time * 3f) * 0.4f * Time.deltaTime);
        transform.Rotate(0f, 120f * Time.deltaTime, 0f);
    }

    private void Detonate(Vector3 at, Health directTarget)
    {
        Explosion.SpawnAt(at, new Color(1f, 0.6f, 0.2f), 4f);
        AudioSource.PlayClipAtPoint(Sfx.Boom(), at, 0.9f);

        // Full blast on the locked target.
        if (directTarget != null && directTarget.current > 0f && directTarget.team != friendly)
            directTarget.TakeDamage(damage);

        // Smaller splash on anything else hostile nearby.
        var hit = new System.Collections.Generic.HashSet<Health>();
        // The locked target is put in the set first, so it never takes splash on top of the full
        // blast; the set also stops a tank with several colliders from being hit more than once.
        if (directTarget != null) hit.Add(directTarget);
        foreach (var col in Physics.OverlapSphere(at, 4.5f))
        {
            var h = col.GetComponentInParent<Health>();
            if (h == null || h.team == friendly || h.current <= 0f || !hit.Add(h)) continue;
            h.TakeDamage(damage * 0.3f);
        }
        // Scenery takes half damage over a 5 unit radius, slightly wider than the 4.5 unit unit
        // splash.
        Destructible.DamageArea(at, 5f, damage * 0.5f);

        Destroy(gameObject);
    }

    /// <summary>Small drone: dark body with four emissive rotor discs.</summary>
    private void Build()
    {
        var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // Colliders are removed so that the drone's own parts never show up in the blast overlap
        // or block shots.
        Destroy(body.GetComponent<Collider>());
        body.name = "DroneBody";
        body.transform.SetParent(transform, false);
        body.transform.localScale = new Vector3(0.8f, 0.25f, 0.8f);
        body.GetComponent<Renderer>().material = Mats.Lit(new Color(0.2f, 0.05f, 0.05f));
        for (int i = 0; i < 4; i++)
        {
            var rotor = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Destroy(rotor.GetComponent<Collider>());
            rotor.name = "Rotor";
            rotor.transform.SetParent(transform, false);
            // The four rotors are offset by 45 degrees, so they sit on the diagonals.
            float a = i * Mathf.PI * 0.5f + Mathf.PI * 0.25f;
            rotor.transform.localPosition = new Vector3(Mathf.Cos(a) * 0.7f, 0.15f, Mathf.Sin(a) * 0.7f);
            rotor.transform.localScale = new Vector3(0.6f, 0.03f, 0.6f);
            rotor.GetComponent<Renderer>().material = Mats.Emissive(new Color(1f, 0.4f, 0.2f), 1.4f);
        }
    }
}
