/*
 * Runs a tank's gun in two ways: lobbed fire aimed from a top-down view, and fire along the barrel
 * with an optional magnified sight. Each Update while a round is playing, it takes over the main
 * camera by disabling TankCameraFollow and locks the cursor unless touch input is active. In
 * bird's-eye mode it calls UpdateSokol, which moves an aim point, solves a launch velocity and
 * draws the predicted arc; otherwise it calls DirectAim, which elevates the gun and places the
 * camera. A shot needs full ReloadProgress and a seated gunner, and both fire methods reset
 * lastFire, which drives the reload timer. OnDisable gives the camera, cursor and drive controls
 * back.
 */
using UnityEngine;

/// <summary>
/// Player controller that owns its non-networked camera and input when active (e.g. the driver toggling
/// the artillery turret). Disables TankCameraFollow while in use and re-enables it on disable.
/// </summary>
public class ArtilleryController : MonoBehaviour {
    public Transform turret, gun, muzzle;
    public bool indirect = true;   // false = direct front-hull turret fire
    public bool heShell = true;   // HE rounds; AP when false
    /// <summary>
    /// Each shot rolls its damage between damageMin and damageMax; HE shots (FireLob, and
    /// FireDirect with heShell) halve the roll, while AP shots use it whole. reload is the base
    /// number of seconds between shots before the TankModules multiplier.
    /// </summary>
    public float damageMin = 1000f, damageMax = 1200f, splash = 3.5f, reload = 15f;
    public float lookSens = 2.6f, minDepression = 6f, maxElevation = 22f, aimSpeed = 1f, arcSpeed = 45f, directSpeed = 300f;
    public float aimLead = 12f, sightThreshold = 0.5f;
    /// <summary>
    /// Each unit of scroll moves this by 0.5, clamped to 0..1; below sightThreshold it also blends
    /// the follow-camera FOV.
    /// </summary>
    [Range(0f, 1f)] public float zoom01 = 0.15f; // >= sightThreshold enters bird's-eye Sokol view
    /// <summary>
    /// lastFire starts far in the past, so ReloadProgress is already 1 and the first shot can go at
    /// once.
    /// </summary>
    float lastFire = -999f, lookYaw, gunElevation;
    /// <summary>
    /// aimPoint carries over between frames. UpdateSokol rewrites launchVel every bird's-eye frame,
    /// and FireLob and UpdateArc read that value.
    /// </summary>
    Vector3 aimPoint, launchVel;
    /// <summary>
    /// Stays false while the aim is within 0.3 m horizontally of the muzzle; the arc is then
    /// hidden, and FireLob plays the boom and restarts the reload but launches nothing.
    /// </summary>
    bool solved;
    const float G = 9.81f;
    Camera cam;
    TankCameraFollow follow;
    TankModules modules;
    TankAudio tankAudio;
    TankController drive;
    TankCrew crew;

    /// <summary>Whether the gunner is looking through the direct (4.3x) sight.</summary>
    public bool DirectScoped => !indirect && directScoped;
    public float Magnification => 4.3f;
    public bool BirdsEye => indirect && zoom01 >= sightThreshold;   // Sokol's top-down launcher view
    bool directScoped;
    public GameObject owner;    // the tank (for projectile kill attribution)
    Transform marker;
    LineRenderer arc;

    void Start() {
        cam = Camera.main;
        if (cam != null) follow = cam.GetComponent<TankCameraFollow>();
        modules = GetComponent<TankModules>();
        tankAudio = GetComponent<TankAudio>();
        drive = GetComponent<TankController>();
        crew = GetComponent<TankCrew>();
        lookYaw = transform.eulerAngles.y;
        BuildVisuals();
    }

    void OnDisable() {
        // Clears the overrides so TankController goes back to its own aiming once this component
        // is off.
        if (drive != null) { drive.aimingOverride = false; drive.bodyMove = false; }
        // Restore the default third-person follow cam and release the cursor.
        if (follow != null) follow.enabled = true;
    Cursor.lockState = CursorLockMode.None;
    Cursor.visible = true;
}

     void BuildVisuals() {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        Destroy(go.GetComponent<Collider>());
        go.name = "AimMarker"; go.transform.SetParent(transform, false);
        // The disk's diameter is splash*2, so it outlines the splash radius. Its collider is
        // removed, and the disk stays hidden until bird's-eye mode shows it.
        go.transform.localScale = new Vector3(splash * 2f, 0.05f, splash * 2f);
        go.GetComponent<Renderer>().material = Mats.Emissive(new Color(1f, 0.25f, 0.2f), 2.5f);
        go.SetActive(false); marker = go.transform;
        // trajectory arc line
        var arcGo = new GameObject("AimArc");
        arcGo.transform.SetParent(transform, false);
        arc = arcGo.AddComponent<LineRenderer>();
        // World-space points are needed because UpdateArc computes world positions; a
        // positionCount of 0 hides the line.
        arc.useWorldSpace = true; arc.widthMultiplier = 0.18f; arc.positionCount = 0;
        arc.material = Mats.Emissive(new Color(1f, 0.7f, 0.2f), 2f);
        arc.numCapVertices = 2;
    }

     void Update() {
        // Stay inactive (leave the turret where it is) whenever the round isn't actively being
        // played — don't force the cursor free or reset the turret when idling at the menu/end of match.
        var gm = GameManager.Instance;
        // Outside play, only the drive overrides are released, every frame; the camera and cursor
        // are left as they are.
        if (gm != null && !gm.IsPlaying) {
            if (drive != null) { drive.aimingOverride = false; drive.bodyMove = false; }
            return;
        }
        if (indirect) {
            float sc = TankInput.Scroll();
            if (Mathf.Abs(sc) > 0.0001f) zoom01 = Mathf.Clamp01(zoom01 + sc * 0.5f);
            // With the default sightThreshold of 0.5, the toggle leaves bird's-eye by dropping to
            // 0.15 and enters it by jumping to 0.75.
            if (TankInput.SightToggleDown())
                zoom01 = BirdsEye ? 0.15f : 0.75f;          // jump into / out of the Sokol view
        } else if (TankInput.SightToggleDown()) {
            directScoped = !directScoped;                  // direct fire: toggle the scope
        }
        // This is disabled every frame so the follow script never fights this one for the camera;
        // OnDisable re-enables it.
        if (follow != null) follow.enabled = false;
        if (TankInput.Touch == null || !TankInput.Touch.Active) {
            Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false;
        }
        // No firing while the gunner is down.
        bool gunnerSeated = crew == null || !crew.GunnerDown;
        if (BirdsEye) {
            if (drive != null) { drive.aimingOverride = true; drive.bodyMove = false; }
            if (marker != null) marker.gameObject.SetActive(true);
            UpdateSokol();
            if (TankInput.FireDown() && ReloadProgress >= 1f && gunnerSeated) FireLob();
        } else {
            DirectAim();
            if (marker != null) marker.gameObject.SetActive(false);
            if (arc != null) arc.positionCount = 0;
            if (TankInput.FireDown() && ReloadProgress >= 1f && gunnerSeated) FireDirect();
        }
    }

    void DirectAim() {
        if (drive != null) drive.aimingOverride = false;
        // Elevation stays in -minDepression..maxElevation (-6° to 22° by default); the scoped
        // sight halves the look sensitivity. A negative x rotation pitches the gun up.
        gunElevation = Mathf.Clamp(gunElevation + TankInput.LookY() * lookSens * (directScoped ? 0.5f : 1f),
            -minDepression, maxElevation);
        if (gun != null) gun.localRotation = Quaternion.Slerp(gun.localRotation,
            Quaternion.Euler(-gunElevation, 0, 0), 10f * Time.deltaTime);
        if (cam == null) cam = Camera.main;
        if (cam == null) return;
        if (directScoped && muzzle != null) {
            // direct sight: peek down the barrel, magnified FOV
            var dir = muzzle.forward;
            // The camera sits 0.3 m behind the muzzle along its forward axis, and its FOV eases
            // toward 14.
            var scopePos = muzzle.position - dir * 0.3f;
            cam.transform.position = Vector3.Lerp(cam.transform.position, scopePos, 16f * Time.deltaTime);
            cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, Quaternion.LookRotation(dir), 16f * Time.deltaTime);
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 14f, 10f * Time.deltaTime);
            return;
        }
        // normal follow camera
        var fwd = transform.forward;
        var camPos = transform.position - fwd * 13f + Vector3.up * 6f;
        cam.transform.position = Vector3.Lerp(cam.transform.position, camPos, 10f * Time.deltaTime);
        // The look target rises 0.12 m per degree of gun elevation; at 22° it sits 2.64 m higher.
        var look = (transform.position + Vector3.up * (1.5f + gunElevation * 0.12f) + fwd * 12f) - cam.transform.position;
        cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, Quaternion.LookRotation(look), 10f * Time.deltaTime);
        // The FOV target blends from 60 toward 42 as zoom approaches the threshold; the default
        // 0.15/0.5 gives t=0.3 and an FOV of 54.6. Direct-fire tanks always use 60.
        float t = indirect ? (zoom01 / sightThreshold) : 0f;
        cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, Mathf.Lerp(60f, 42f, t), 8f * Time.deltaTime);
    }

     void FireDirect() {
        lastFire = Time.time;
        if (tankAudio != null) tankAudio.PlayBoom();
        if (heShell) {
            // An HE direct round leaves along the muzzle at directSpeed through FireArc, so
            // gravity bends it. An AP round needs a muzzle, so without one the reload restarts and
            // no shell is fired.
            Vector3 m = muzzle != null ? muzzle.position : transform.position + Vector3.up * 1.2f;
            Vector3 dir = muzzle != null ? muzzle.forward : transform.forward;
            float he = Random.Range(damageMin, damageMax) * 0.5f;
            Projectile.FireArc(m, dir * directSpeed, Team.Player, owner, he, splash, new Color(1f, 0.7f, 0.2f));
        } else if (muzzle != null) {
            float dmg = Random.Range(damageMin, damageMax);
            Projectile.Fire(muzzle, Team.Player, owner, dmg, directSpeed, new Color(1f, 0.9f, 0.4f), 0f, ShellType.AP);
        }
    }

    /// <summary>World point the gunner is currently aiming at.</summary>
    public Vector3 AimPoint => aimPoint;

     void UpdateSokol() {
        if (cam == null) cam = Camera.main;
        if (cam == null) return;
        var own = transform.position;
        var aimFlat = aimPoint - own; aimFlat.y = 0f;
        // When the aim point sits on the tank, the hull's forward axis serves as the push
        // direction. LookY then moves the aim along that axis and LookX moves it sideways.
        if (aimFlat.sqrMagnitude < 0.01f) aimFlat = transform.forward;
        var right = Vector3.Cross(Vector3.up, aimFlat.normalized);
        aimPoint += (right * TankInput.LookX() + aimFlat.normalized * TankInput.LookY()) * aimSpeed;
        aimPoint.x = Mathf.Clamp(aimPoint.x, -MapBuilder.PLAY, MapBuilder.PLAY); aimPoint.z = Mathf.Clamp(aimPoint.z, -MapBuilder.PLAY, MapBuilder.PLAY);
        var toAim = aimPoint - own; toAim.y = 0f;
        float dist = toAim.magnitude;
        if (dist > 0.5f) {
            float worldYaw = Mathf.Atan2(toAim.x, toAim.z) * Mathf.Rad2Deg;
            float tankYaw = transform.eulerAngles.y;
            // The aim bearing is held within aimLead degrees of the hull. For example, with the
            // hull at 0° and the aim at 30°, needed is 12°, and the aim point is moved back onto
            // 12° at the same distance.
            float needed = tankYaw + Mathf.Clamp(Mathf.DeltaAngle(tankYaw, worldYaw), -aimLead, aimLead);
            aimPoint = own + Quaternion.Euler(0f, needed, 0f) * Vector3.forward * dist;
        }
        aimPoint.y = MapBuilder.Height(aimPoint.x, aimPoint.z);

        // The camera rises from 45 m at the threshold to 120 m at full zoom; a zoom of 0.75 gives
        // t=0.5 and 82.5 m. The camera is also pulled 6 m back toward the tank.
        float t = Mathf.InverseLerp(sightThreshold, 1f, zoom01);
        float height = Mathf.Lerp(45f, 120f, t);
        var camTarget = aimPoint + Vector3.up * height - aimFlat.normalized * 6f;
        cam.transform.position = Vector3.Lerp(cam.transform.position, camTarget, 12f * Time.deltaTime);
        var toCursor = aimPoint - cam.transform.position;
        if (toCursor.sqrMagnitude < 0.001f) toCursor = Vector3.down;
        toCursor.Normalize();
        // When the camera looks almost straight down, world up nearly matches the view direction,
        // so the downrange direction is used as up instead.
        var camUp = Mathf.Abs(toCursor.y) > 0.95f ? aimFlat.normalized : Vector3.up;
        cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, Quaternion.LookRotation(toCursor, camUp), 12f * Time.deltaTime);
        cam.fieldOfView = 60f;

        if (marker != null) { marker.position = aimPoint + Vector3.up * 0.1f; marker.rotation = Quaternion.identity; }

        var origin = muzzle != null ? muzzle.position : own + Vector3.up * 1.2f;
        solved = SolveBallistic(origin, aimPoint, out launchVel);
        var launchFlat = new Vector3(launchVel.x, 0, launchVel.z);
        // This passes the horizontal launch bearing to TankController, skipping near-vertical
        // solutions that have no usable bearing.
        if (drive != null && launchFlat.sqrMagnitude > 0.01f)
            drive.aimYaw = Mathf.Atan2(launchFlat.x, launchFlat.z) * Mathf.Rad2Deg;
        if (gun != null && solved) {
            // The elevation is the angle between the launch velocity and its horizontal part.
            float elev = Vector3.Angle(launchFlat, launchVel);
            gun.localRotation = Quaternion.Slerp(gun.localRotation, Quaternion.Euler(-elev, 0, 0), 8f * Time.deltaTime);
        }
        UpdateArc(origin);
    }

    void UpdateArc(Vector3 start) {
        if (arc == null) return;
        if (!solved) { arc.positionCount = 0; return; }
        var pts = new System.Collections.Generic.List<Vector3>(80);
        var g = Physics.gravity;
        // The arc is sampled every 0.07 s for at most 120 points (8.4 s). It stops at the first
        // point below the terrain, with the first three points exempt so the muzzle end isn't cut,
        // or once a point passes ±140 on x or z.
        for (int i = 0; i < 120; i++) {
            float dt = i * 0.07f;
            var p = start + launchVel * dt + 0.5f * g * dt * dt;
            pts.Add(p);
            if ((i > 2 && p.y <= MapBuilder.Height(p.x, p.z)) ||
                Mathf.Abs(p.x) > 140f || Mathf.Abs(p.z) > 140f) break;
        }
        arc.positionCount = pts.Count; arc.SetPositions(pts.ToArray());
    }

     void FireLob() {
        lastFire = Time.time;
        if (tankAudio != null) tankAudio.PlayBoom();
        if (!solved) return;
        var origin = muzzle != null ? muzzle.position : transform.position + Vector3.up * 1.2f;
        float dmg = Random.Range(damageMin, damageMax) * 0.5f;   // HE shells hit less per round
        Projectile.FireArc(origin, launchVel, Team.Player, owner, dmg, splash, new Color(1f, 0.7f, 0.2f));
    }

    bool SolveBallistic(Vector3 start, Vector3 target, out Vector3 vel) {
        var delta = target - start;
        var flat = new Vector3(delta.x, 0, delta.z);
        float d = flat.magnitude, dy = delta.y;
        vel = Vector3.zero;
        // A target almost straight above or below has no horizontal bearing, so the solver reports
        // failure with a vertical velocity.
        if (d < 0.3f) { vel = Vector3.up * arcSpeed; return false; }
        var fwd = flat / d;
        float v2 = arcSpeed * arcSpeed;
        // This is the discriminant of tan θ = (v² ± √(v⁴ − g(g·d² + 2·dy·v²)))/(g·d), and the
        // minus root gives the low arc. At arcSpeed 45 with d=100 and dy=0, disc≈3138264 and
        // θ≈14.5°, which carries the shell about 100 m on level ground.
        float disc = v2 * v2 - G * (G * d * d + 2f * dy * v2);
        // Angles below horizontal, which downhill targets can produce, are raised to 0. With no
        // real root, a 45° lob is used; it reaches about v²/g ≈ 206 m on level ground at arcSpeed
        // 45 and lands short of the target.
        float theta = disc >= 0f
            ? Mathf.Max(0f, Mathf.Atan((v2 - Mathf.Sqrt(disc)) / (G * d)))   // low arc
            : Mathf.PI * 0.25f;                                              // out of reach: 45° lob
        vel = fwd * (arcSpeed * Mathf.Cos(theta)) + Vector3.up * (arcSpeed * Mathf.Sin(theta));
        return true;
    }

    // Reload progress hooks.
    public float ReloadProgress => Mathf.Clamp01((Time.time - lastFire) / EffReload);
    public float ReloadSecondsLeft => Mathf.Max(0f, (1f - ReloadProgress) * EffReload);
    float EffReload => reload * (modules != null ? modules.ReloadMul : 1f);
}
