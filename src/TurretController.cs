/*
 * Drives a player tank's turret each frame: it reads look, zoom, lock and fire input, turns the
 * turret and gun toward the aimed yaw and elevation at limited speeds, and fires one of three
 * weapon kinds. Update is the single entry point; it updates heat, aim and camera pitch, then
 * hands firing to FlameFire, to HandleMagFire with FireOne, or to FireSingle. Heat rises 0.18 per
 * shell and decays 0.3 per second. It lengthens the single-shot cooldown and is passed to each
 * projectile. Optional TankModules and TankCrew scale turn and reload speeds or block firing.
 */
using UnityEngine;

public class TurretController : MonoBehaviour
{
    public Transform turret;
    public Transform gun;
    public Transform muzzle;
    public Transform muzzle2;
    public GameObject owner;
    /// <summary>
    /// Either flag switches to magazine firing; when both are set, drum decides size, reload and
    /// inter-shot timing.
    /// </summary>
    public bool doubleBarrel = false;
    public bool drum = false;
    public float doubleReloadTime = 2f;
    public float doubleInterShot = 0.18f;
    public int drumSize = 3;
    public float drumReload = 6f;
    public float drumInterShot = 0.35f;
    /// <summary>
    /// When set, flame firing replaces both the magazine and single-shot paths in Update and
    /// disables shell cycling.
    /// </summary>
    public bool flame = false;
    public float flameDamage = 12f;
    public float flameRange = 40f;
    private GameObject flameJet;
    public float turretTurnSpeed = 36f;
    public float gunPitchSpeed = 16f;
    public float minDepression = 5f;
    public float maxElevation = 18f;
    public float fireCooldown = 1.3f;
    public float damageMin = 200f;
    public float damageMax = 250f;
    public float projectileSpeed = 180f;
    public float lookSensitivity = 3f;
    public float sightSensitivity = 1.4f;
    public float camPitchMin = 5f;
    public float camPitchMax = 60f;
    public float sightThreshold = 0.45f;
    public float zoomStep = 0.25f;
    /// <summary>
    /// Zero or less leaves yaw free; a positive value clamps aim to that many degrees either side
    /// of the owner's heading, or this object's if there is no owner.
    /// </summary>
    public float yawLimit = 0f;
    [Range(0f, 1f)]
    public float zoom01 = 0f;
    public bool IsSighting => zoom01 >= sightThreshold;
    public float Zoom01 => zoom01;
    public float Magnification => Mathf.Lerp(1f, 7.5f, zoom01);
    private float camPitch = 22f;
    private float lookYaw;
    /// <summary>
    /// Degrees with positive meaning up, held in [-minDepression, maxElevation]; ApplyAim applies
    /// it as a negative X rotation.
    /// </summary>
    private float gunElevation;
    /// <summary>
    /// Starting far in the past makes ReloadProgress 1 on the first frame, so the first single shot
    /// is ready at once.
    /// </summary>
    private float lastFireTime = -999f;
    private float heat = 0f;
    private TankAudio tankAudio;
    private TankModules modules;
    private TankCrew crew;
    public float LookYaw => lookYaw;

    public float CamPitch => camPitch;

    private bool reloading;
    private float reloadDoneTime;
    /// <summary>
    /// Rounds left in the magazine; the single-shot path never reads it.
    /// </summary>
    private int ammo = 2;
    private bool nextBarrel;
    /// <summary>
    /// In magazine mode this is 1 unless a reload runs, then the elapsed share of MagReload.
    /// Otherwise it is the time since the last shot over Cooldown: 0.65 s after a shot with
    /// Cooldown 1.3 gives 0.5. Because Cooldown shrinks as heat decays, this can rise faster than
    /// time alone.
    /// </summary>
    public float ReloadProgress
    {
        get
        {
            if (Magazine)
            {
                if (!reloading)
                {
                    return 1f;
                }
                return Mathf.Clamp01(1f - (reloadDoneTime - Time.time) / MagReload);
            }
            return Mathf.Clamp01((Time.time - lastFireTime) / Cooldown);
        }
    }

    public float ReloadSecondsLeft
    {
        get
        {
            if (Magazine)
            {
                if (!reloading)
                {
                    return 0f;
                }
                return Mathf.Max(0f, reloadDoneTime - Time.time);
            }
            // Derived from ReloadProgress, so progress 0.5 with Cooldown 1.3 leaves 0.65 s.
            return Mathf.Max(0f, (1f - ReloadProgress) * Cooldown);
        }
    }

    /// <summary>
    /// -1 marks a gun without a magazine.
    /// </summary>
    public int AmmoLeft => Magazine ? ammo : -1;
    public int MagCapacity => MagSize;
    public float Heat => heat;

    public ShellType Shell { get; private set; }
    public bool ShellSelectable => !flame;
    public void CycleShell()
    {
        if (ShellSelectable)
        {
            Shell = ShellInfo.Next(Shell);
        }
    }

    public bool CockpitView { get; private set; }
    public void ToggleCockpit()
    {
        CockpitView = !CockpitView;
    }

    /// <summary>
    /// Heat scales the cooldown by up to 1.8: at full heat with no modules, 1.3 s becomes 2.34 s.
    /// </summary>
    private float Cooldown => fireCooldown * (modules != null ? modules.ReloadMul : 1f) * (1f + heat * 0.8f);
    private bool Magazine => doubleBarrel || drum;
    private int MagSize => drum ? drumSize : 2;
    /// <summary>
    /// Magazine reloads use the module multiplier but ignore heat.
    /// </summary>
    private float MagReload => (drum ? drumReload : doubleReloadTime) * (modules != null ? modules.ReloadMul : 1f);
    private float MagInterShot => drum ? drumInterShot : doubleInterShot;
    private void Start()
    {
        // Starting from the turret's current yaw keeps it from swinging on the first frame.
        lookYaw = turret != null ? turret.eulerAngles.y : 0f;
        tankAudio = GetComponent<TankAudio>();
        modules = GetComponent<TankModules>();
        crew = GetComponent<TankCrew>();
        ammo = Magazine ? MagSize : 1;
        // Saved settings replace the inspector sensitivities.
        lookSensitivity = SettingsData.AimFactor;
        sightSensitivity = SettingsData.ScopeFactor;
    }

    /// <summary>
    /// Also runs when Wreck.Make disables the tank's behaviours, so the cursor is freed and the jet
    /// hidden then.
    /// </summary>
    private void OnDisable()
    {
        ReleaseCursor();
        if (flameJet != null) flameJet.SetActive(false);
    }

    private void Update()
    {
        GameManager gm = GameManager.Instance;
        // Outside play the cursor is freed, the flame jet hidden, and heat, aim and fire all stay frozen.
        if (gm != null && !gm.IsPlaying)
        {
            ReleaseCursor();
            if (flameJet != null) flameJet.SetActive(false);
            return;
        }
        // From full heat, it takes about 3.3 s to cool to zero.
        heat = Mathf.Max(0f, heat - 0.3f * Time.deltaTime);
        if (ShellSelectable && Input.GetKeyDown(KeyCode.C))
        {
            CycleShell();
        }
        if (Input.GetKeyDown(KeyCode.V))
        {
            ToggleCockpit();
        }
        if (TankInput.SightToggleDown())
        {
            // Leaving the sight drops zoom to 0; entering sets at least 0.7, or the threshold if
            // that is higher.
            zoom01 = IsSighting ? 0f : Mathf.Max(sightThreshold, 0.7f);
        }
        float scroll = TankInput.Scroll();
        if (Mathf.Abs(scroll) > 0.0001f)
        {
            // Each scroll unit moves zoom by zoomStep, which can cross the sighting threshold
            // either way.
            zoom01 = Mathf.Clamp01(zoom01 + scroll * zoomStep);
        }
        if (Input.GetMouseButtonDown(2))
        {
            ToggleLock();
        }
        // The cursor stays locked unless a touch input is active.
        if (TankInput.Touch == null || !TankInput.Touch.Active)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        // Sighting sensitivity shrinks with zoom: at zoom 0.7 it is sightSensitivity × 0.58, at
        // full zoom × 0.4.
        float sensitivity = IsSighting ? sightSensitivity * Mathf.Lerp(1f, 0.4f, zoom01) : lookSensitivity;
        lookYaw += TankInput.LookX() * sensitivity;
        float pitchInput = TankInput.LookY() * sensitivity;
        // A lock overrides mouse yaw but not pitch input; a target with no Health or with zero
        // health is dropped.
        if (lockTarget != null)
        {
            Health targetHealth = lockTarget.GetComponent<Health>();
            if (targetHealth == null || targetHealth.current <= 0f)
            {
                lockTarget = null;
            }
            else if (turret != null)
            {
                Vector3 toTarget = lockTarget.position - turret.position;
                toTarget.y = 0f;
                // Skips a target almost straight above or below, where the flat direction is
                // undefined; Atan2(x, z) gives 0° along +z and 90° along +x.
                if (toTarget.sqrMagnitude > 0.01f)
                {
                    lookYaw = Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg;
                }
            }
        }
        if (yawLimit > 0f)
        {
            float baseYaw = owner != null ? owner.transform.eulerAngles.y : transform.eulerAngles.y;
            // DeltaAngle wraps to ±180, so with base 350, look 20 and limit 25 the offset 30
            // clamps to 25, giving 375, the same as 15.
            lookYaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw, lookYaw), -yawLimit, yawLimit);
        }
        gunElevation = Mathf.Clamp(gunElevation + pitchInput, -minDepression, maxElevation);
        // Raising the gun lowers the camera: elevation 0 gives pitch 18, elevation 18 gives 0,
        // which clamps to camPitchMin.
        camPitch = Mathf.Clamp(18f - gunElevation, camPitchMin, camPitchMax);
        ApplyAim();
        bool canFire = crew == null || !crew.GunnerDown;
        // Because HandleMagFire runs only while the gunner can fire, an empty magazine starts and
        // finishes reloading only on such frames.
        if (flame)
        {
            FlameFire(canFire && TankInput.FireHeld());
        }
        else if (Magazine)
        {
            if (canFire)
            {
                HandleMagFire();
            }
        }
        else if (canFire && TankInput.FireHeld() && ReloadProgress >= 1f)
        {
            FireSingle();
        }
    }

    private void FlameFire(bool firing)
    {
        // The jet is built once; removing its collider keeps the sphere cast below and other
        // physics from hitting it.
        if (flameJet == null)
        {
            flameJet = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Collider jetCollider = flameJet.GetComponent<Collider>();
            if (jetCollider != null)
            {
                Destroy(jetCollider);
            }
            flameJet.name = "FlameJet";
            flameJet.GetComponent<Renderer>().material = Mats.Emissive(new Color(1f, 0.5f, 0.12f), 2.5f);
            flameJet.SetActive(false);
        }
        flameJet.SetActive(firing);
        if (!firing || muzzle == null)
        {
            return;
        }
        // Centering the sphere half the range ahead and stretching it to flameRange along forward
        // spans muzzle to range.
        flameJet.transform.position = muzzle.position + muzzle.forward * (flameRange * 0.5f);
        flameJet.transform.rotation = Quaternion.LookRotation(muzzle.forward);
        flameJet.transform.localScale = new Vector3(1.8f, 1.8f, flameRange);
        // Only the first hit within radius 1.2 burns; damage is per second, so 12 means 12 per
        // second of contact.
        if (Physics.SphereCast(muzzle.position, 1.2f, muzzle.forward, out RaycastHit hit, flameRange))
        {
            Health health = hit.collider.GetComponentInParent<Health>();
            // The player's own team is never damaged here, and neither is an already dead target.
            if (health != null && health.team != Team.Player && health.current > 0f)
            {
                health.TakeDamage(flameDamage * Time.deltaTime);
            }
        }
    }

    private void HandleMagFire()
    {
        // An empty magazine starts one reload, then refills on the first frame at or past
        // reloadDoneTime; that frame returns without firing.
        if (ammo <= 0)
        {
            if (!reloading)
            {
                reloading = true;
                reloadDoneTime = Time.time + MagReload;
            }
            if (Time.time >= reloadDoneTime)
            {
                ammo = MagSize;
                reloading = false;
            }
            return;
        }
        // A fresh press fires at once, ignoring the inter-shot delay; holding fires once every
        // MagInterShot.
        if (TankInput.FireDown())
        {
            FireOne();
        }
        else if (TankInput.FireHeld() && Time.time - lastFireTime >= MagInterShot)
        {
            FireOne();
        }
    }

    private void FireOne()
    {
        // nextBarrel starts false, so a double barrel fires first from muzzle2 and then
        // alternates; without muzzle2 every shot uses muzzle.
        Transform barrel = !doubleBarrel || nextBarrel || muzzle2 == null ? muzzle : muzzle2;
        nextBarrel = !nextBarrel;
        ammo--;
        lastFireTime = Time.time;
        if (tankAudio != null)
        {
            tankAudio.PlayShot();
        }
        // The projectile gets the heat from before this shot, multiplied by 4.
        Projectile.Fire(barrel, Team.Player, owner, Random.Range(damageMin, damageMax), projectileSpeed, ShellInfo.Tracer(Shell), heat * 4f, Shell);
        // From cold, six shots reach the 1.0 cap (6 × 0.18 = 1.08).
        heat = Mathf.Min(1f, heat + 0.18f);
    }

    private void ApplyAim()
    {
        // Module multipliers scale the turning speeds in degrees per second.
        float turretMul = modules != null ? modules.TurretMul : 1f;
        float gunMul = modules != null ? modules.GunMul : 1f;
        if (turret != null)
        {
            turret.rotation = Quaternion.RotateTowards(turret.rotation, Quaternion.Euler(0f, lookYaw, 0f), turretTurnSpeed * turretMul * Time.deltaTime);
        }
        if (gun != null)
        {
            // Negative X tilts the barrel up in Unity, so positive elevation raises it.
            gun.localRotation = Quaternion.RotateTowards(gun.localRotation, Quaternion.Euler(-gunElevation, 0f, 0f), gunPitchSpeed * gunMul * Time.deltaTime);
        }
    }

    /// <summary>
    /// Always fires from muzzle and uses no ammo; Update gates it on ReloadProgress.
    /// </summary>
    private void FireSingle()
    {
        lastFireTime = Time.time;
        if (tankAudio != null)
        {
            tankAudio.PlayShot();
        }
        Projectile.Fire(muzzle, Team.Player, owner, Random.Range(damageMin, damageMax), projectileSpeed, ShellInfo.Tracer(Shell), heat * 4f, Shell);
        heat = Mathf.Min(1f, heat + 0.18f);
    }

    private Transform lockTarget;
    public bool HasLock => lockTarget != null;

    /// <summary>
    /// A second press clears the lock; a new lock takes whatever lies under screen centre within
    /// 600 units, only if it is a living Health outside the player's team.
    /// </summary>
    private void ToggleLock()
    {
        if (lockTarget != null)
        {
            lockTarget = null;
            return;
        }
        Camera cam = Camera.main;
        if (cam == null)
        {
            return;
        }
        // Locks whatever lies under screen centre within 600 units, only if it is a living Health
        // outside the player's team.
        if (Physics.Raycast(cam.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f)), out RaycastHit hit, 600f))
        {
            Health health = hit.collider.GetComponentInParent<Health>();
            if (health != null && health.team != Team.Player && health.current > 0f)
            {
                lockTarget = health.transform;
            }
        }
    }

    private static void ReleaseCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
