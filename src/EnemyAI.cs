using UnityEngine;

[RequireComponent(typeof(Rigidbody))][RequireComponent(typeof(Health))]
public class EnemyAI : MonoBehaviour
{
    public Transform turret;     // вращается вокруг Y — наводится на цель
    public Transform gun;        // вращается по X (тангаж) — задирает/опускает ствол
    public Transform muzzle;

    public float moveSpeed = 4f;
    public float turnSpeed = 32f;          // корпус
    public float turretTurnSpeed = 28f;    // башня
    public float gunPitchSpeed = 14f;      // ствол по тангажу
    public float stopRange = 13f;
    public float fireRange = 60f;          // дальность настоящей пушки
    public float fireCooldown = 2.4f;      // пауза между выстрелами
    public float damageMin = 100f, damageMax = 150f;
    public float projectileSpeed = 35f;
    public float separation = 3f, separationRadius = 5.5f; // чтобы бот не наезжал на своих и не лез на цель
    [Tooltip("Если true — стоит на месте и не стреляет (мишень).")]
    public bool passive;
    [Tooltip("Если true — ездит и таранит, но НЕ стреляет (заяц в режиме «Охота»).")]
    public bool noFire;
    Rigidbody rb;
    Health myHealth;
    TankDamage damage;
    TankAudio tankAudio;
    Transform target;
    float lastFireTime;
    float yaw;
    TankModules modules;

    void Awake() { rb = GetComponent<Rigidbody>(); damage = GetComponent<TankDamage>(); myHealth = GetComponent<Health>(); modules = GetComponent<TankModules>(); }
    void Start() { lastFireTime = Time.time; yaw = transform.eulerAngles.y; tankAudio = GetComponent<TankAudio>(); }

    // бой идёт только во время игры: на паузе / победа / поражение — никаких выстрелов и движения
    bool Active() { var gm = GameManager.Instance; return !passive && gm != null && gm.IsPlaying; }

    void FixedUpdate()
    {
        if (!Active()) return;          // ← ничего не делаем между раундами и в паузе
        var enemy = TankRegistry.NearestEnemy(myHealth.team, rb.position);
        target = enemy != null ? enemy.transform : null;
        if (target != null && IsHiddenInBush(target)) target = null;
        if (target != null && SmokeScreen.Blocks(rb.position + Vector3.up * 1.2f, target.position + Vector3.up)) target = null; // за дымом — не видят
        if (target == null) return;
        Vector3 d = target.position - rb.position; d.y = 0;
        float dist = d.magnitude;
        // Treads stop on broken modules, a dead engine or repair, but the turret in Update still
        // aims and fires.
        bool immobile = (damage != null && damage.AnyBroken) || (modules != null && (modules.EngineDead || modules.Repairing));
        if (!immobile && d.sqrMagnitude > 0.01f)
        {
            float wantedYaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            yaw = Mathf.MoveTowardsAngle(yaw, wantedYaw, turnSpeed * Time.fixedDeltaTime);
        }
        Vector3 fwd = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
        // Speed drops to zero once within stopRange (13 m on the flat), so the bot holds distance
        // instead of ramming unless separation pushes it.
        float spd = immobile ? 0f : (dist > stopRange ? moveSpeed * (modules != null ? modules.SpeedMul : 1f) : 0f);
        if (spd > 0) spd *= MapBuilder.TerrainSpeedMul(rb.position, fwd);   // препятствия тормозят
        Vector3 step = fwd * spd;
        // отталкивание от своих: едем мимо, не лезем друг на друга и не кучкуемся под огнём
        if (!immobile) step += TankRegistry.Separation(myHealth, rb.position, separationRadius) * separation;
        Vector3 moved = rb.position + TankPhysics.CollideMove(rb, step * Time.fixedDeltaTime);
        // держим внутри самой арены — танки не заезжают за края карты
        const float clampLimit = 83.5f;
        moved.x = Mathf.Clamp(moved.x, -clampLimit, clampLimit);
        moved.z = Mathf.Clamp(moved.z, -clampLimit, clampLimit);
        TankPhysics.SampleGround(moved, out Vector3 gn, out float gh);
        // The hull rides at hover height above the sampled ground.
        moved.y = gh + TankPhysics.Hover;
        rb.MovePosition(moved);
        // Tilt toward the ground normal is capped at 360 degrees per second so slope changes do
        // not snap the hull.
        rb.MoveRotation(Quaternion.RotateTowards(rb.rotation, TankPhysics.AlignedRotation(gn, yaw), 360f * Time.fixedDeltaTime));
    }

    void Update()
    {
        if (!Active() || target == null || turret == null) return;
        Vector3 aim = target.position - turret.position;
        aim.y = 0;
        if (aim.sqrMagnitude < 0.01f) return;
        float turretMul = modules != null ? modules.TurretMul : 1f;
        float gunMul = modules != null ? modules.GunMul : 1f;
        // башня и ствол прицеливаются независимо от корпуса
        Quaternion wantedT = Quaternion.Euler(0, Quaternion.LookRotation(aim).eulerAngles.y, 0);
        turret.rotation = Quaternion.RotateTowards(turret.rotation, wantedT, turretTurnSpeed * turretMul * Time.deltaTime);
        // The barrel is only ever brought back to level pitch; aim comes from the turret yaw
        // alone.
        if (gun != null) gun.localRotation = Quaternion.RotateTowards(gun.localRotation, Quaternion.identity, gunPitchSpeed * gunMul * Time.deltaTime);
        if (noFire) return;   // заяц не стреляет — только едет и таранит
        // Range shrinks with weather, for example 60 × 0.5 = 30 m. A shot also needs the turret
        // within 6 degrees of the target and a clear ray.
        if (aim.magnitude <= fireRange * Weather.VisibilityMul && Time.time - lastFireTime >= fireCooldown
            && Vector3.Angle(turret.forward, aim) < 6f && HasLineOfSight())
        {
            // The cooldown restarts only when a shot is actually fired. Start sets it too, so the
            // first shot comes at least one cooldown after spawn.
            lastFireTime = Time.time;
            if (tankAudio != null) tankAudio.PlayShot();
            Color tracerCol = myHealth.team == Team.Enemy ? new Color(1f, 0.35f, 0.1f) : new Color(1f, 0.9f, 0.3f);
            Projectile.Fire(muzzle, myHealth.team, gameObject, Random.Range(damageMin, damageMax), projectileSpeed, tracerCol, 0f, ShellType.AP);
        }
    }

    // обычный бот не видит игрока в кустах — только вплотную, в движении или когда тот палит
    bool IsHiddenInBush(Transform t)
    {
        var gm = GameManager.Instance;
        if (gm == null || gm.PlayerHealth == null || t != gm.PlayerHealth.transform) return false;
        // Within 13 m a bush gives no cover; squared distances avoid a square root.
        if ((t.position - rb.position).sqrMagnitude < 13f * 13f) return false;
        var ram = t.GetComponent<TankRam>();
        // A player moving faster than about 0.77 m/s, the square root of 0.6, is visible.
        if (ram != null && ram.Velocity.sqrMagnitude > 0.6f) return false;
        var tc = t.GetComponent<TurretController>();
        // A turret heat above 0.15 means recent firing, which gives the player away.
        if (tc != null && tc.Heat > 0.15f) return false;
        foreach (var b in MapBuilder.Bushes)
            if ((t.position - b).sqrMagnitude < 3.5f * 3.5f) return true;
        return false;
    }

    // луч до цели: свой танк не считается помехой
    bool HasLineOfSight()
    {
        if (muzzle == null || target == null) return true;
        Vector3 origin = muzzle.position;
        if (SmokeScreen.Blocks(origin, target.position + Vector3.up)) return false;   // дым между стволом и целью — не видят
        Vector3 to = (target.position + Vector3.up * 1f) - origin;
        float len = to.magnitude;
        if (len < 0.01f) return true;
        // RaycastAll returns hits in no set order, so they are sorted by distance before the first
        // real obstacle is taken.
        var hits = Physics.RaycastAll(origin, to / len, len, ~0, QueryTriggerInteraction.Ignore);
        if (hits.Length == 0) return true;
        // Only the nearest hit that is not part of this tank decides the result.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (var h in hits)
        {
            // свой танк бот проходит насквозь — его корпус не мешает
            if (h.collider.transform.IsChildOf(transform)) continue;
            // первая настоящая преграда: если это цель — луч свободен, иначе цель закрыта
            // (trigger-зоны не считаются преградой)
            return h.collider.transform.IsChildOf(target);
        }
        // кроме своего корпуса на луче ничего нет — выстрелу ничего не мешает
        return true;
    }
}
