/*
 * Turns contact between tanks of different teams into damage based on kinetic energy. FixedUpdate
 * measures Velocity from the position change per fixed step. TryRam runs from OnCollisionEnter, or
 * from TankPhysics.CollideMove when a sweep meets another body.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Health))]
public class TankRam : MonoBehaviour
{
    public float energyToDamage = 0.004f;
    public float minClosing = 1f;
    public float minSelfShare = 0.1f;
    public float maxDamage = 600f;
    public float cooldown = 0.3f;

    public Vector3 Velocity { get; private set; }

    private Rigidbody rb;
    private Health health;
    private float lastHit = -999f;
    private Vector3 prevPos;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        health = GetComponent<Health>();
    }

    void Start()
    {
        prevPos = transform.position;
    }

    void FixedUpdate()
    {
        Velocity = (transform.position - prevPos) / Time.fixedDeltaTime;
        prevPos = transform.position;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.rigidbody != null) TryRam(collision.rigidbody);
    }

    public void TryRam(Rigidbody otherRb)
    {
        if (otherRb == null || otherRb == rb) return;
        if (Time.time - lastHit < cooldown) return;
        var otherHealth = otherRb.GetComponent<Health>();
        if (otherHealth == null) return;
        if (otherHealth.current <= 0f) return;
        if (health != null && health.current <= 0f) return;
        if (health != null && otherHealth.team == health.team) return;

        Vector3 toOther = otherRb.position - rb.position;
        toOther.y = 0f;
        if (toOther.sqrMagnitude < 0.001f) return;
        toOther.Normalize();

        var otherRam = otherRb.GetComponent<TankRam>();
        Vector3 vSelf = Velocity;
        Vector3 vOther = otherRam != null ? otherRam.Velocity : otherRb.linearVelocity;
        // Only speed toward the other tank counts, measured flat on XZ. A combined closing speed
        // under minClosing is ignored.
        float closingSelf = Mathf.Max(0f, Vector3.Dot(vSelf, toOther));
        float closingOther = Mathf.Max(0f, Vector3.Dot(vOther, -toOther));
        if (closingSelf + closingOther < minClosing) return;

        float eSelf = 0.5f * rb.mass * closingSelf * closingSelf;
        float eOther = 0.5f * otherRb.mass * closingOther * closingOther;
        float total = eSelf + eOther;
        if (total <= 0f) return;

        // Both sides enter cooldown, so the mirror call from the other tank for the same contact
        // is rejected.
        lastHit = Time.time;
        if (otherRam != null) otherRam.lastHit = Time.time;

        // Each tank takes damage from the other's share of the energy, floored at minSelfShare.
        // For example, mass 1000 closing at 4 on a still tank gives 8000, so the rammer takes
        // 0.004 * 8000 * 0.1 = 3.2 and the target takes 32, each capped at maxDamage.
        float share = Mathf.Clamp(eOther / total, minSelfShare, 1f);
        float shareOther = Mathf.Clamp(eSelf / total, minSelfShare, 1f);
        health.TakeDamage(Mathf.Min(maxDamage, energyToDamage * total * share));
        otherHealth.TakeDamage(Mathf.Min(maxDamage, energyToDamage * total * shareOther));
    }
}
