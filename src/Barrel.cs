using UnityEngine;

/// <summary>Explosive oil drum (prop). Shooting one vents the blast — explosives
/// can initiate more (deferred chain) — hurting enemies and player alike.</summary>
public class Barrel : MonoBehaviour {
    public float damage = 350f, radius = 7f;
    /// <summary>
    /// This flag makes Explode run only once, even when several chain Invokes target the same drum.
    /// </summary>
    bool exploded;

    public void Explode() {
        if (exploded) return;
        exploded = true;
        Vector3 p = transform.position;
        Explosion.SpawnAt(p, new Color(1f, 0.6f, 0.15f), radius * 2.5f);
        Debris.Spawn(p, Random.Range(6, 10), new Color(0.3f, 0.25f, 0.2f));
        AudioSource.PlayClipAtPoint(Sfx.Boom(), p, 1f);
        // Structures take a flat 245. Units fall off from 350 at the centre to 70 at radius 7.
        Destructible.DamageArea(p, radius, damage * 0.7f);
        Crater.Spawn(p, radius * 0.7f);
        var hurt = new System.Collections.Generic.HashSet<Health>();
        foreach (var col in Physics.OverlapSphere(p, radius)) {
            var h = col.GetComponentInParent<Health>();
            // Team is not checked, so every living unit in range is hurt, once however many
            // colliders it has in range.
            if (h != null && h.current > 0 && hurt.Add(h)) {
                float d = Vector3.Distance(p, h.transform.position);
                h.TakeDamage(damage * Mathf.Lerp(1f, 0.2f, Mathf.Clamp01(d / radius)));
            }
            // chain: other barrels nearby detonate a beat later
            var b = col.GetComponentInParent<Barrel>();
            if (b != null && b != this && !b.exploded)
                b.Invoke(nameof(b.Explode), Random.Range(0.05f, 0.2f));
        }

        // The drum is removed after its blast is processed, so later overlap queries no longer
        // find it.
        Destroy(gameObject);
    }
}
