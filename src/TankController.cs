/*
 * Moves a tank hull each physics step from player input, or from an aim-follow mode, by writing
 * position and rotation to the Rigidbody with MovePosition and MoveRotation. FixedUpdate reads
 * throttle and steering, zeroes them while sibling damage, module or crew components report a
 * fault, repair or downed driver, then smooths speed and heading. It trims the step with
 * TankPhysics.CollideMove, clamps it to the arena square and sets height from
 * TankPhysics.SampleGround. Falls are simulated with the airborne, fallVel and fallStartY fields,
 * and each landing goes through ApplyFallDamage.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class TankController : MonoBehaviour
{
    public float maxForwardSpeed = 7f;
    public float maxReverseSpeed = 3.5f;
    public float accelTime = 0.9f;
    public float brakeTime = 0.45f;
    public float turnSpeed = 20f;
    /// <summary>
    /// Added to the forward top speed in wheel mode 1, before the mega, module and terrain
    /// multipliers are applied.
    /// </summary>
    public float megaSpeedBonus = 25f / 3.6f;
    public float steerSmoothTime = 0.25f;
    public float alignSpeed = 360f;
    public float megaMultiplier = 1.8f;

    public bool wheeled;
    public bool engineModes;
    public bool MegaMode { get; private set; }
    public int WheelMode { get; private set; }

    /// <summary>
    /// Set by other components at runtime. While aimingOverride is true, FixedUpdate turns the hull
    /// toward aimYaw instead of reading steering, and bodyMove decides whether throttle is still
    /// read.
    /// </summary>
    [System.NonSerialized] public bool aimingOverride;
    [System.NonSerialized] public bool bodyMove;
    [System.NonSerialized] public float aimYaw;

    public float CurrentSpeed => currentSpeed;

    private Rigidbody rb;
    private TankDamage damage;
    private TankModules modules;
    private TankCrew crew;
    private Health health;
    private float currentSpeed;
    private float speedVel;
    private float smoothSteer;
    private float steerVel;
    private float yaw;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        damage = GetComponent<TankDamage>();
        modules = GetComponent<TankModules>();
        crew = GetComponent<TankCrew>();
        health = GetComponent<Health>();
    }

    void Start()
    {
        yaw = transform.eulerAngles.y;
    }

    void Update()
    {
        var gm = GameManager.Instance;
        if (gm != null && !gm.IsPlaying) return;
        if (Input.GetKeyDown(KeyCode.X)) ToggleMode();
    }

    public void ToggleMode()
    {
        if (wheeled) WheelMode = 1 - WheelMode;
        else if (engineModes) MegaMode = !MegaMode;
    }

    private bool airborne;
    private float fallVel;
    private float fallStartY;

    void FixedUpdate()
    {
        var gm = GameManager.Instance;
        if (gm != null && !gm.IsPlaying) return;
        if (aimingOverride)
        {
            float t = 0f;
            if (bodyMove)
            {
                t = TankInput.Vertical();
                if ((damage != null && (damage.AnyBroken || damage.Repairing))
                    || (modules != null && (modules.EngineDead || modules.Repairing))
                    || (crew != null && crew.DriverDown))
                    t = 0f;
            }
            // Heading moves toward aimYaw along the shorter arc by at most turnSpeed degrees per
            // second, for example 20 * 0.02 = 0.4 degrees per step with a 0.02 s fixed step.
            yaw = Mathf.MoveTowardsAngle(yaw, aimYaw, turnSpeed * Time.fixedDeltaTime);
            float maxS = maxForwardSpeed * (modules != null ? modules.SpeedMul : 1f);
            // Forward throttle scales the module-adjusted top speed, but reverse uses
            // maxReverseSpeed unscaled. With defaults, t = 0.5 gives 3.5 and t = -1 gives -3.5.
            float aimTargetSpeed = t >= 0f ? t * maxS : t * maxReverseSpeed;
            // Brake time applies when there is no throttle, or when the target opposes motion
            // faster than 0.05. A direction change therefore decelerates with brakeTime before
            // accelerating the other way.
            bool slowing = Mathf.Approximately(t, 0f)
                || (Mathf.Abs(currentSpeed) > 0.05f && Mathf.Sign(aimTargetSpeed) != Mathf.Sign(currentSpeed));
            currentSpeed = Mathf.SmoothDamp(currentSpeed, aimTargetSpeed, ref speedVel, slowing ? brakeTime : accelTime);
            Vector3 fwd = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            Vector3 pos = rb.position + TankPhysics.CollideMove(rb, fwd * currentSpeed * Time.fixedDeltaTime);
            // The hull centre is held within 83.5 of the origin on X and Z after collision
            // trimming. Y is then replaced by ground height plus TankPhysics.Hover, so the step
            // itself never sets height.
            const float arena = 83.5f;
            pos.x = Mathf.Clamp(pos.x, -arena, arena);
            pos.z = Mathf.Clamp(pos.z, -arena, arena);
            TankPhysics.SampleGround(pos, out Vector3 nA, out float hA);
            pos.y = hA + TankPhysics.Hover;
            // A fall under way ends here, as the hull is put on the ground.
            if (airborne) { airborne = false; fallVel = 0f; ApplyFallDamage(fallStartY - pos.y); }
            rb.MovePosition(pos);
            rb.MoveRotation(Quaternion.RotateTowards(rb.rotation, TankPhysics.AlignedRotation(nA, yaw), alignSpeed * Time.fixedDeltaTime));
            return;
        }
        float v = TankInput.Vertical();
        float hrz = TankInput.Horizontal();
        if ((damage != null && (damage.AnyBroken || damage.Repairing))
            || (modules != null && (modules.EngineDead || modules.Repairing))
            || (crew != null && crew.DriverDown))
        {
            v = 0f; hrz = 0f;
        }

        // Top speed is built in this order: the wheel bonus is added, then the mega, module and
        // terrain multipliers apply. For example, defaults in mega mode give 7 * 1.8 = 12.6 before
        // the module and terrain factors. Wheel mode 0 triples the turn rate instead.
        float baseMax = maxForwardSpeed;
        float spin = 1f;
        if (wheeled)
        {
            if (WheelMode == 1) baseMax += megaSpeedBonus;
            else spin = 3f;
        }
        if (engineModes && MegaMode) baseMax *= megaMultiplier;
        if (modules != null) baseMax *= modules.SpeedMul;
        var headingVec = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
        baseMax *= MapBuilder.TerrainSpeedMul(rb.position, headingVec);

        float targetSpeed = v >= 0f ? v * baseMax : v * maxReverseSpeed;
        bool braking = Mathf.Approximately(v, 0f)
            || (Mathf.Abs(currentSpeed) > 0.05f && Mathf.Sign(targetSpeed) != Mathf.Sign(currentSpeed));
        currentSpeed = Mathf.SmoothDamp(currentSpeed, targetSpeed, ref speedVel, braking ? brakeTime : accelTime);

        smoothSteer = Mathf.SmoothDamp(smoothSteer, hrz, ref steerVel, steerSmoothTime);
        float yawRate = turnSpeed * spin;
        // A wheeled tank cannot turn on the spot. Its turn rate reaches full at max(0.5, 0.35 *
        // maxForwardSpeed), which is 2.45 with defaults, so at speed 1.225 it turns at half rate.
        if (wheeled) yawRate *= Mathf.Clamp01(Mathf.Abs(currentSpeed) / Mathf.Max(0.5f, maxForwardSpeed * 0.35f));
        // Steering is mirrored while the throttle is backward. This follows input v, not the sign
        // of currentSpeed.
        float reverseDir = v < 0f ? -1f : 1f;
        yaw += smoothSteer * yawRate * reverseDir * Time.fixedDeltaTime;

        Vector3 fwdv = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
        Vector3 pos2 = rb.position + TankPhysics.CollideMove(rb, fwdv * currentSpeed * Time.fixedDeltaTime);
        const float arena2 = 83.5f;
        pos2.x = Mathf.Clamp(pos2.x, -arena2, arena2);
        pos2.z = Mathf.Clamp(pos2.z, -arena2, arena2);
        TankPhysics.SampleGround(pos2, out Vector3 n, out float hGround);
        float targetY = hGround + TankPhysics.Hover;
        float cy = rb.position.y;
        // A fall starts only when the hull is more than 0.7 above its target height. Smaller
        // drops, and any rise in the ground, simply snap the hull to the ground.
        if (!airborne && (cy - targetY) > 0.7f) { airborne = true; fallVel = 0f; fallStartY = cy; }
        if (airborne)
        {
            // Gravity is applied by hand at 22 per second squared. When the next height would
            // reach the ground, the hull lands, realigns to the slope and takes fall damage for
            // the full drop from fallStartY.
            fallVel -= 22f * Time.fixedDeltaTime;
            float ny = cy + fallVel * Time.fixedDeltaTime;
            if (ny <= targetY)
            {
                airborne = false; fallVel = 0f;
                pos2.y = targetY;
                ApplyFallDamage(fallStartY - targetY);
                rb.MovePosition(pos2);
                rb.MoveRotation(Quaternion.RotateTowards(rb.rotation, TankPhysics.AlignedRotation(n, yaw), alignSpeed * Time.fixedDeltaTime));
            }
            else
            {
                pos2.y = ny;
                rb.MovePosition(pos2);
                rb.MoveRotation(Quaternion.RotateTowards(rb.rotation, Quaternion.Euler(0f, yaw, 0f), alignSpeed * Time.fixedDeltaTime));
            }
            return;
        }
        pos2.y = targetY;
        rb.MovePosition(pos2);
        rb.MoveRotation(Quaternion.RotateTowards(rb.rotation, TankPhysics.AlignedRotation(n, yaw), alignSpeed * Time.fixedDeltaTime));
    }

    void ApplyFallDamage(float fall)
    {
        // Drops under 3 do nothing. Damage is 60 per unit beyond 3, so a drop of 4 deals 60. Drops
        // above 5 also roll a 60 percent track break, hit a random module and roll a 50 percent
        // crew injury.
        if (fall < 3f) return;
        var p = rb.position;
        Debris.Spawn(p, Random.Range(5, 9), new Color(0.4f, 0.36f, 0.28f));
        AudioSource.PlayClipAtPoint(Sfx.Boom(), p, 0.5f);
        if (health != null) health.TakeDamage((fall - 3f) * 60f);
        if (fall > 5f)
        {
            if (damage != null && Random.value < 0.6f)
                damage.BreakTrack(Random.value < 0.5f ? TrackSide.Left : TrackSide.Right);
            if (modules != null) modules.HitRandom();
            if (crew != null && Random.value < 0.5f) crew.HurtRandom();
        }
    }
}
