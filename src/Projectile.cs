using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A flying shell: a small glowing tracer moved every physics step. The path between two steps is
/// swept with a ray, so even a 1500 m/s round cannot skip through a thin target. The shooter's own
/// colliders never stop it; it is removed on impact, past its range or life, or under the ground.
/// </summary>
public class Projectile : MonoBehaviour
{
    /// <summary>
    /// Eight seconds covers the highest artillery lob (45° at 45 m/s lands after about 6.5 s);
    /// 800 units is well past the arena diagonal.
    /// </summary>
    const float Life = 8f, MaxRange = 800f;
    const float ModuleChance = 0.3f, CrewChance = 0.15f;

    Team team;
    GameObject owner;     // the shooter — its colliders are skipped and it gets the kill
    float damage, splash, ricochet;
    Color color;
    Vector3 velocity;
    bool arc;             // falls under Physics.gravity
    float age, travelled;

    /// <summary>Straight shell from a muzzle; spread is a cone of random deviation in degrees.</summary>
    public static void Fire(Transform muzzle, Team team, GameObject owner, float damage, float speed, Color tracer, float spread, ShellType shell)
    {
        Vector2 dev = Random.insideUnitCircle * spread;
        Vector3 dir = muzzle.rotation * Quaternion.Euler(dev.y, dev.x, 0f) * Vector3.forward;
        // The shell type's multiplier is applied once here, so hits and splash both use it.
        Spawn(muzzle.position, dir * speed, false, team, owner, damage * ShellInfo.DamageMul(shell),
            ShellInfo.Splash(shell), ShellInfo.RicochetAngle(shell), tracer);
    }

    /// <summary>Ballistic HE shell (artillery): falls under gravity and bursts with the given splash.</summary>
    public static void FireArc(Vector3 origin, Vector3 velocity, Team team, GameObject owner, float damage, float splash, Color color)
    {
        Spawn(origin, velocity, true, team, owner, damage, splash, ShellInfo.RicochetAngle(ShellType.HE), color);
    }

    static void Spawn(Vector3 origin, Vector3 velocity, bool arc, Team team, GameObject owner, float damage,
        float splash, float ricochet, Color color)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // The tracer must not be hit by other shells or block tanks.
        Destroy(go.GetComponent<Collider>());
        go.name = "Shell";
        go.transform.position = origin;
        if (velocity.sqrMagnitude > 0.0001f) go.transform.rotation = Quaternion.LookRotation(velocity);
        go.transform.localScale = new Vector3(0.14f, 0.14f, 1.4f);
        go.GetComponent<Renderer>().material = Mats.Emissive(color, 3f);
        var p = go.AddComponent<Projectile>();
        p.team = team;
        p.owner = owner;
        p.damage = damage;
        p.splash = splash;
        p.ricochet = ricochet;
        p.color = color;
        p.velocity = velocity;
        p.arc = arc;
    }

    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        if (arc) velocity += Physics.gravity * dt;
        Vector3 from = transform.position;
        Vector3 step = velocity * dt;
        float len = step.magnitude;
        if (len > 0.0001f)
        {
            Vector3 dir = step / len;
            if (Sweep(from, dir, len, out RaycastHit hit)) { Impact(hit, dir); return; }
            transform.rotation = Quaternion.LookRotation(dir);
        }
        Vector3 to = from + step;
        transform.position = to;
        age += dt;
        travelled += len;
        // A shell that slipped under the ground (between terrain mesh vertices) bursts on it.
        float ground = MapBuilder.Height(to.x, to.z);
        if (to.y < ground - 0.25f)
        {
            if (splash > 0f) Burst(new Vector3(to.x, ground, to.z), null);
            Destroy(gameObject);
            return;
        }
        if (age > Life || travelled > MaxRange) Destroy(gameObject);
    }

    /// <summary>Nearest solid collider on the segment, skipping the owner's hull and tracks.</summary>
    bool Sweep(Vector3 from, Vector3 dir, float len, out RaycastHit first)
    {
        first = default;
        float best = float.MaxValue;
        // RaycastAll returns hits in no set order, so the nearest one is picked by hand.
        foreach (var h in Physics.RaycastAll(from, dir, len, ~0, QueryTriggerInteraction.Ignore))
        {
            if (owner != null && h.collider.transform.IsChildOf(owner.transform)) continue;
            if (h.distance < best) { best = h.distance; first = h; }
        }
        return best < float.MaxValue;
    }

    void Impact(RaycastHit hit, Vector3 dir)
    {
        Collider col = hit.collider;
        // Shooting a drum vents its blast.
        Barrel barrel = col.GetComponentInParent<Barrel>();
        if (barrel != null) barrel.Explode();
        Destructible block = col.GetComponentInParent<Destructible>();
        if (block != null) block.Take(damage);

        // The shooter's own team takes nothing, and a wreck just stops the shell.
        Health h = col.GetComponentInParent<Health>();
        Health struck = null;
        if (h != null && h.team != team && h.current > 0f)
        {
            // A ricochet or a reactive-armour block does no damage at all, splash included.
            if (!HitUnit(h, hit, dir)) { Destroy(gameObject); return; }
            struck = h;
        }
        if (splash > 0f) Burst(hit.point, struck);
        Destroy(gameObject);
    }

    /// <summary>A living unit of another team is struck; false when the shell is deflected.</summary>
    bool HitUnit(Health h, RaycastHit hit, Vector3 dir)
    {
        // Angle between the reversed flight and the surface normal: 0 is a square hit, near 90 a
        // graze.
        if (Vector3.Angle(-dir, hit.normal) > ricochet)
        {
            Sparks.Spawn(hit.point, hit.normal);
            DamagePopup.SpawnText(hit.point, "Рикошет", new Color(0.8f, 0.85f, 0.9f));
            return false;
        }
        // A track hit breaks the track, and the tank behind it still takes the shell.
        HitZone zone = hit.collider.GetComponent<HitZone>();
        if (zone != null && zone.tank != null) zone.tank.BreakTrack(zone.side);
        ModularArmor armor = h.GetComponent<ModularArmor>();
        if (armor != null && armor.TryBlock())
        {
            Sparks.Spawn(hit.point, hit.normal);
            DamagePopup.SpawnText(hit.point, "ДЗ", new Color(0.5f, 0.8f, 1f));
            return false;
        }
        h.LastAttacker = owner;
        h.TakeDamage(damage);
        DamagePopup.Spawn(hit.point, Mathf.RoundToInt(damage), new Color(1f, 0.8f, 0.3f));
        // Modules and crew are only hurt when the tank survived the hit.
        if (h.current > 0f)
        {
            TankModules modules = h.GetComponent<TankModules>();
            if (modules != null && Random.value < ModuleChance) modules.HitRandom();
            TankCrew crew = h.GetComponent<TankCrew>();
            if (crew != null && Random.value < CrewChance) crew.HurtRandom();
        }
        return true;
    }

    /// <summary>
    /// HE burst: blast, crater, damage to scenery and to every other-team unit in the radius. Units
    /// take 100% at the centre down to 30% at the edge, less where modular armour soaks splash; the
    /// directly struck unit and units with several colliders are hurt only once.
    /// </summary>
    void Burst(Vector3 p, Health direct)
    {
        Explosion.SpawnAt(p, color, splash * 2f);
        AudioSource.PlayClipAtPoint(Sfx.Boom(), p, 0.8f);
        Crater.Spawn(p, splash * 0.7f);
        Destructible.DamageArea(p, splash, damage * 0.7f);
        var done = new HashSet<Health>();
        if (direct != null) done.Add(direct);
        foreach (var col in Physics.OverlapSphere(p, splash))
        {
            Health h = col.GetComponentInParent<Health>();
            if (h == null || h.team == team || h.current <= 0f || !done.Add(h)) continue;
            float d = Vector3.Distance(p, h.transform.position);
            ModularArmor armor = h.GetComponent<ModularArmor>();
            float dmg = damage * Mathf.Lerp(1f, 0.3f, Mathf.Clamp01(d / splash)) * (armor != null ? armor.SplashMul : 1f);
            h.LastAttacker = owner;
            h.TakeDamage(dmg);
        }
    }
}
