using UnityEngine;

/// <summary>Boss enemy mech: skeletal humanoid that walks toward the nearest
/// enemy and fires a heavy plasma cannon, reloading between shots. Model is a
/// child of a physics-driven root kept within the arena.</summary>
public class BossMech : MonoBehaviour {
    public Transform model, muzzle;
    public Animator anim;
    /// <summary>
    /// The mech walks until it is within stopRange (16) of its target, then stands and keeps
    /// firing.
    /// </summary>
    public float moveSpeed = 9f, turnSpeed = 90f, stopRange = 16f;
    public float fireRange = 130f, fireCooldown = 2.4f, projectileSpeed = 320f;
    public float damageMin = 220f, damageMax = 300f;
    public float footClearance;    // feet-to-ground gap (child-model alignment)
    public float modelYawOffset;   // rig facing offset vs enemy movement direction
    float lastFireTime = -999f;
    Rigidbody rb;
    Health myHealth;
    Health target;
    float modelYaw;

    void Start() {
        rb = GetComponent<Rigidbody>();
        myHealth = GetComponent<Health>();
        if (anim != null) anim.applyRootMotion = false;   // root is physics-driven, not the mesh
        modelYaw = model != null ? model.eulerAngles.y : 0f;
    }

    void FixedUpdate() {
        var gm = GameManager.Instance;
        // A dead mech or a match that is not playing clears the target, so Update stops firing
        // too.
        bool alive = gm != null && gm.IsPlaying && myHealth != null && myHealth.current > 0f;
        var pos = rb != null ? rb.position : transform.position;
        bool moving = false;
        target = alive ? TankRegistry.NearestEnemy(myHealth.team, pos) : null;
        if (alive && target != null) {
            var toT = target.transform.position - pos;
            toT.y = 0f;
            float d = toT.magnitude;
            if (d > stopRange) {
                // The max guards against division by zero, although d is already above stopRange
                // here.
                var dir = toT / Mathf.Max(d, 0.001f);
                pos += dir * moveSpeed * Time.fixedDeltaTime;
                moving = true;
                // modelYawOffset corrects for rigs whose forward is not +Z.
                float wantYaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg + modelYawOffset;
                // Turning is rate-limited to turnSpeed degrees per second, while movement heads
                // straight at the target at once.
                modelYaw = Mathf.MoveTowardsAngle(modelYaw, wantYaw, turnSpeed * Time.fixedDeltaTime);
            }
        }
        // stay inside the arena
        float b = 83f;
        // The clamp and ground snap run even when the mech is idle, so it always stays within ±83
        // and on the terrain.
        pos.x = Mathf.Clamp(pos.x, -b, b);
        pos.z = Mathf.Clamp(pos.z, -b, b);
        pos.y = MapBuilder.Height(pos.x, pos.z) + footClearance;
        // MovePosition keeps the kinematic move interpolated and colliding with other physics
        // bodies.
        if (rb != null) rb.MovePosition(pos); else transform.position = pos;
        if (model != null) model.rotation = Quaternion.Euler(0f, modelYaw, 0f);
        if (anim != null) anim.SetBool("Run", moving);
    }

    void Update() {
        var gm = GameManager.Instance;
        if (gm == null || !gm.IsPlaying || muzzle == null) return;
        if (myHealth == null || myHealth.current <= 0f) return;
        // The target is chosen in FixedUpdate, so Update fires at whatever was last selected
        // there.
        if (target == null || target.current <= 0f) return;

        // keep the beam-cannon arm pointed at the target (visual tracking)
        var aim = target.transform.position + Vector3.up * 0.8f;
        var toAim = aim - muzzle.position;
        if (toAim.sqrMagnitude > 0.01f) muzzle.rotation = Quaternion.LookRotation(toAim);

        float dist = Vector3.Distance(muzzle.position, aim);
        // Range is measured from the muzzle, and the cooldown uses unscaled-by-physics Time.time.
        if (dist <= fireRange && Time.time - lastFireTime >= fireCooldown) {
            lastFireTime = Time.time;
            Projectile.Fire(muzzle, myHealth.team, gameObject, Random.Range(damageMin, damageMax), projectileSpeed,
                new Color(1f, 0.5f, 0.15f), 0f, ShellType.AP);
        }
    }
}
