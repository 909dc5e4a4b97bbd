/*
 * Holds one tank's numbers as public fields, a set of static readonly presets built with object
 * initialisers and gathered into All, and values derived from those numbers with an upgrade level.
 * ApplyTo pushes those numbers onto whichever of Rigidbody, TankController, TurretController,
 * EnemyAI, ArtilleryController, TankAudio and Health the tank object carries, scaling damage,
 * shell speed and top speed by the level. Each preset is a single shared instance: readonly fixes
 * only the reference, so changing a field on T34 changes it for every later ApplyTo that uses T34.
 */
using UnityEngine;

/// <summary>Характеристики одного танка — кладутся танковым объектам через ApplyTo.</summary>
public class TankStats
{
    public string id;
    public string display;
    public float damageMin;
    public float damageMax;
    public float speedKmh;
    public float turretTurnSpeed;
    public float shellSpeed;
    public float massKg;
    public float horsepower;
    /// <summary>
    /// Presets that do not set it reload in 2 s. ApplyTo uses this one value as fireCooldown,
    /// doubleReloadTime and the artillery reload, and the upgrade level does not shorten it.
    /// </summary>
    public float reloadTime = 2f;
    /// <summary>
    /// The default applies to presets that leave it out. ApplyTo copies it as is, so upgrades never
    /// raise health.
    /// </summary>
    public float maxHealth = 2000f;
    public bool wheeled;
    public bool doubleBarrel;
    public bool artillery;
    public bool tankDestroyer;
    /// <summary>
    /// Only ArtilleryController receives this, and it is not scaled by the upgrade level.
    /// </summary>
    public float splash;
    /// <summary>
    /// Presets that do not set country keep the enum's default value. CountryName shows Germany for
    /// Germany and Russia for any other value.
    /// </summary>
    public Country country;
    /// <summary>
    /// Presets that leave tier out count as tier 1.
    /// </summary>
    public int tier = 1;
    public bool premium;
    public int goldPrice;
    public string camo;
    /// <summary>
    /// Copied only to TankController.
    /// </summary>
    public bool engineModes;
    /// <summary>
    /// The drum fields reach only the player's TurretController. EnemyAI and ArtilleryController
    /// get reloadTime alone.
    /// </summary>
    public bool drum;
    public int drumSize = 3;
    public float drumReload = 6f;
    public float ramDamageMin;
    public float ramDamageMax;
    /// <summary>
    /// The flame fields go only to TurretController. Presets without flame still pass flameRange 40
    /// and flameDamage 0.
    /// </summary>
    public bool flame;
    public float flameDamage;
    public float flameRange = 40f;

    /// <summary>
    /// Worked AccelTime: 0.25 × (5000/1000) / (1000/1000) = 1.25 s, which falls inside 0.5..2, so
    /// ApplyTo sets accelTime to 3.75 and brakeTime to 2.25.
    /// </summary>
    public static readonly TankStats T34 = new TankStats
    {
        id = "t34", display = "Т-34",
        damageMin = 125f, damageMax = 190f,
        speedKmh = 55f, turretTurnSpeed = 10f, shellSpeed = 900f,
        massKg = 5000f, horsepower = 1000f,
        maxHealth = 2000f,
    };

    public static readonly TankStats T34_85 = new TankStats
    {
        id = "t34-85", display = "Т-34-85",
        damageMin = 200, damageMax = 256,
        speedKmh = 55f, turretTurnSpeed = 15f,
        shellSpeed = 1000f, massKg = 6000f, horsepower = 1100f,
        maxHealth = 2300f,
    };

    public static readonly TankStats IS2 = new TankStats
    {
        id = "is2", display = "ИС-2-II-2",
        damageMin = 300, damageMax = 361,
        speedKmh = 60f, turretTurnSpeed = 8f,
        shellSpeed = 1000f, massKg = 8000f, horsepower = 1500f,
        maxHealth = 3000f, doubleBarrel = true,
    };

    public static readonly TankStats X47 = new TankStats
    {
        id = "x47", display = "X-47XLQ",
        damageMin = 125, damageMax = 150,
        speedKmh = 100f, turretTurnSpeed = 8f,
        shellSpeed = 1200f,
        massKg = 3000f, horsepower = 1200f,
        maxHealth = 1600f, wheeled = true,
    };

    /// <summary>
    /// The artillery presets share a fixed 500 damage, a 10 s reload and 3.5 splash.
    /// turretTurnSpeed 0 gives a turret rate of 0 in ApplyTo, while the hull still turns at the 20
    /// floor.
    /// </summary>
    public static readonly TankStats KJ456 = new TankStats
    {
        id = "kj456", display = "K-J456LY",
        country = Country.Germany, artillery = true, splash = 3.5f,
        damageMin = 500, damageMax = 500, reloadTime = 10f, // та же пушка, что GDY-67QY
        speedKmh = 40f, turretTurnSpeed = 0f, shellSpeed = 100f, massKg = 2000f, horsepower = 450f,
        maxHealth = 1000f,
    };

    public static readonly TankStats GDY67 = new TankStats
    {
        id = "gdy67", display = "GDY-67QY",
        country = Country.Germany, artillery = true, splash = 3.5f,
        damageMin = 500, damageMax = 500, reloadTime = 10f,
        speedKmh = 45f, turretTurnSpeed = 0f, shellSpeed = 120f, massKg = 3000f, horsepower = 690f,
        maxHealth = 1500f,
    };

    public static readonly TankStats TYU678 = new TankStats
    {
        id = "tyu678", display = "TY-U6783TY",
        country = Country.Germany, artillery = true, splash = 3.5f,
        damageMin = 500, damageMax = 500, reloadTime = 10f,
        speedKmh = 49f, turretTurnSpeed = 0f, shellSpeed = 140f, massKg = 4000f, horsepower = 750f,
        maxHealth = 2000f,
    };

    public static readonly TankStats OIRTX = new TankStats
    {
        id = "oirtx", display = "OI-RTX58",
        country = Country.Germany, artillery = true, splash = 3.5f,
        damageMin = 500, damageMax = 500, reloadTime = 10f,
        speedKmh = 54f, turretTurnSpeed = 0f, shellSpeed = 170f, massKg = 5000f, horsepower = 905f,
        maxHealth = 2300f,
    };

    /// <summary>
    /// The tank destroyers differ only in mass, horsepower and health. With turretTurnSpeed 12 the
    /// turret turns at 24 and the hull also turns at 24.
    /// </summary>
    public static readonly TankStats SU15 = new TankStats
    {
        id = "su15", display = "СУ-15",
        tankDestroyer = true, reloadTime = 10f,
        damageMin = 500, damageMax = 500,
        speedKmh = 60f, turretTurnSpeed = 12f, shellSpeed = 1500f,
        massKg = 1000f, horsepower = 600f,
        maxHealth = 1500f,
    };

    public static readonly TankStats SU76 = new TankStats
    {
        id = "su76", display = "СУ-76",
        tankDestroyer = true, reloadTime = 10f,
        damageMin = 500, damageMax = 500,
        speedKmh = 60f, turretTurnSpeed = 12f, shellSpeed = 1500f,
        massKg = 2000f, horsepower = 700f,
        maxHealth = 2000f,
    };

    public static readonly TankStats SU85 = new TankStats
    {
        id = "su85", display = "СУ-85",
        tankDestroyer = true, reloadTime = 10f,
        damageMin = 500, damageMax = 500,
        speedKmh = 60f, turretTurnSpeed = 12f, shellSpeed = 1500f,
        massKg = 3000f, horsepower = 800f,
        maxHealth = 2590f,
    };

    public static readonly TankStats KRAKEN = new TankStats
    {
        id = "kraken1", display = "Кракен-1",
        tankDestroyer = true, reloadTime = 10f,
        damageMin = 500, damageMax = 500,
        speedKmh = 60f, turretTurnSpeed = 12f, shellSpeed = 1500f,
        massKg = 5000f, horsepower = 900f,
        maxHealth = 2298f,
    };

    /// <summary>
    /// Worked AccelTime: 0.25 × 10 / 0.8 = 3.125, which clamps to 2, so this heavy tank accelerates
    /// no slower than a 2 s base (6 s after ApplyTo triples it).
    /// </summary>
    public static readonly TankStats IS_1 = new TankStats
    {
        id = "is_1", display = "ИС-1",
        country = Country.USSR, tier = 1,
        damageMin = 600, damageMax = 600,
        speedKmh = 80, turretTurnSpeed = 10, shellSpeed = 1200,
        massKg = 10000, horsepower = 800,
        maxHealth = 2500, reloadTime = 2f,
        engineModes = true,
        ramDamageMin = 490, ramDamageMax = 520,
    };

    public static readonly TankStats IS_2 = new TankStats
    {
        id = "is_2", display = "ИС-2",
        country = Country.USSR, tier = 2,
        damageMin = 610, damageMax = 610,
        speedKmh = 85, turretTurnSpeed = 10, shellSpeed = 1200,
        massKg = 12000, horsepower = 950,
        maxHealth = 2700, reloadTime = 4f,
        doubleBarrel = true,
        engineModes = true,
        ramDamageMin = 500, ramDamageMax = 590,
    };

    /// <summary>
    /// drumSize and drumReload repeat the defaults here.
    /// </summary>
    public static readonly TankStats IS_3 = new TankStats
    {
        id = "is_3", display = "ИС-3",
        country = Country.USSR, tier = 3,
        damageMin = 620, damageMax = 620,
        speedKmh = 90, turretTurnSpeed = 10, shellSpeed = 1200,
        massKg = 15000, horsepower = 1000,
        maxHealth = 3000, reloadTime = 6f,
        drum = true, drumSize = 3, drumReload = 6f,
        engineModes = true,
        ramDamageMin = 560, ramDamageMax = 600,
    };

    public static readonly TankStats IS_4 = new TankStats
    {
        id = "is_4", display = "ИС-4",
        country = Country.USSR, tier = 4,
        damageMin = 650, damageMax = 650,
        speedKmh = 100, turretTurnSpeed = 10, shellSpeed = 1200,
        massKg = 20000, horsepower = 1100,
        maxHealth = 3000, reloadTime = 6f,
        drum = true, drumSize = 3, drumReload = 6f,
        engineModes = true,
        ramDamageMin = 600, ramDamageMax = 670,
    };

    // --- Премиум ---

    public static readonly TankStats PREM_GUARD = new TankStats
    {
        id = "prem_guard", display = "Т-34 Гвардия",
        country = Country.USSR, tier = 5, premium = true, goldPrice = 2000, camo = "Зимний",
        damageMin = 280, damageMax = 340,
        speedKmh = 62, turretTurnSpeed = 14, shellSpeed = 1100,
        massKg = 7000, horsepower = 1200,
        maxHealth = 2600, reloadTime = 3f,
    };

    /// <summary>
    /// Premium presets carry tier 5, goldPrice and camo. ApplyTo reads none of these three.
    /// </summary>
    public static readonly TankStats PREM_TIGER = new TankStats
    {
        id = "prem_tiger", display = "Тигр-П",
        country = Country.Germany, tier = 5, premium = true, goldPrice = 2000, camo = "Пустыня",
        damageMin = 360, damageMax = 430,
        speedKmh = 45, turretTurnSpeed = 10, shellSpeed = 1100,
        massKg = 12000, horsepower = 900,
        maxHealth = 3300, reloadTime = 4f,
    };

    // --- Огнемётные ---

    public static readonly TankStats FLAME_1 = new TankStats
    {
        id = "m3678e4", display = "M3678E4",
        country = Country.USSR, tier = 1,
        damageMin = 5, damageMax = 5,
        speedKmh = 80, turretTurnSpeed = 14, shellSpeed = 700,
        massKg = 6000, horsepower = 900,
        maxHealth = 1200, flame = true, flameDamage = 5f, flameRange = 45f,
    };

    /// <summary>
    /// The flame tanks set damageMin and damageMax to their flameDamage. Both paths therefore deal
    /// the same figure before upgrades add 12 per level.
    /// </summary>
    public static readonly TankStats FLAME_2 = new TankStats
    {
        id = "tf3", display = "TF-3",
        country = Country.USSR, tier = 2,
        damageMin = 10, damageMax = 10,
        speedKmh = 85, turretTurnSpeed = 14, shellSpeed = 700,
        massKg = 7000, horsepower = 1000,
        maxHealth = 2000, flame = true, flameDamage = 10f, flameRange = 48f,
    };

    public static readonly TankStats FLAME_3 = new TankStats
    {
        id = "tf4", display = "TF-4",
        country = Country.USSR, tier = 3,
        damageMin = 15, damageMax = 15,
        speedKmh = 90, turretTurnSpeed = 14, shellSpeed = 700,
        massKg = 9000, horsepower = 1100,
        maxHealth = 2500, flame = true, flameDamage = 15f, flameRange = 52f,
    };

    public static readonly TankStats FLAME_4 = new TankStats
    {
        id = "astron_fl", display = "ASTRON-FL+",
        country = Country.USSR, tier = 4,
        damageMin = 20, damageMax = 20,
        speedKmh = 100, turretTurnSpeed = 14, shellSpeed = 700,
        massKg = 11000, horsepower = 1300,
        maxHealth = 3200, flame = true, flameDamage = 20f, flameRange = 56f,
    };

    /// <summary>
    /// AccelTime is 0.25 × 12 / 1.4 ≈ 2.14, which clamps to 2. The hull turn is 20 × 2 = 40, the
    /// highest of the presets.
    /// </summary>
    public static readonly TankStats DINO = new TankStats
    {
        id = "dino", display = "Динозавр",
        country = Country.USSR,
        damageMin = 10, damageMax = 10,
        speedKmh = 75, turretTurnSpeed = 20, shellSpeed = 700,
        massKg = 12000, horsepower = 1400,
        maxHealth = 5000, flame = true, flameDamage = 10f, flameRange = 32f,
    };

    /// <summary>Все обычные танки каталога (Динозавр сюда не входит).</summary>
    public static readonly TankStats[] All =
    {
        T34, T34_85, IS2, X47,
        KJ456, GDY67, TYU678, OIRTX,
        SU15, SU76, SU85, KRAKEN,
        IS_1, IS_2, IS_3, IS_4,
        FLAME_1, FLAME_2, FLAME_3, FLAME_4,
        PREM_GUARD, PREM_TIGER,
    };

    /// <summary>Множитель скорости поворота башни.</summary>
    public const float TurretSpeedScale = 2f;

    /// <summary>
    /// Any value other than Germany, including USSR or an unset country, maps to Russia.
    /// </summary>
    public static string CountryName(Country c) => c == Country.Germany ? "Германия" : "Россия";

    /// <summary>Максимальная скорость в м/с (из км/ч).</summary>
    public float MaxSpeed => speedKmh / 3.6f;
    /// <summary>Время разгона в секундах 0→макс — от массы и мощности, в пределах 0.5..2.</summary>
    public float AccelTime => Mathf.Clamp(0.25f * (massKg / 1000f) / (horsepower / 1000f), 0.5f, 2f);

    /// <summary>Урон с бонусом прокачки: каждое <paramref name="up"/> даёт +12 к min и max.</summary>
    public float DamageMin(int up) => damageMin + 12f * up;
    /// <summary>
    /// Worked example for T34 at up = 2: min 125 + 24 = 149, max 190 + 24 = 214. A negative up
    /// would lower damage, because nothing clamps it.
    /// </summary>
    public float DamageMax(int up) => damageMax + 12f * up;
    /// <summary>Скорость снаряда с бонусом прокачки: +150 за уровень.</summary>
    public float ShellSpeed(int up) => shellSpeed + 150f * up;
    /// <summary>
    /// Each upgrade level adds 2 km/h. For T34 at up = 3 that gives 55 + 6 = 61 km/h.
    /// </summary>
    public float SpeedKmh(int up) => speedKmh + 2f * up;
    /// <summary>
    /// At up = 0 this equals MaxSpeed. For T34 that is 55 / 3.6 ≈ 15.28 m/s.
    /// </summary>
    public float MaxSpeedUp(int up) => SpeedKmh(up) / 3.6f;

    /// <summary>Раскладывает характеристики по компонентам танка с учётом уровня прокачки.</summary>
    public void ApplyTo(GameObject tank, int up = 0)
    {
        // Only 60% of the upgraded top speed is used. T34 at up = 0 gets 15.28 × 0.6 ≈ 9.17 m/s
        // forward, and 0.45 of that, ≈ 4.13 m/s, in reverse. The same sp drives the AI move speed
        // and the audio pitch range.
        float sp = MaxSpeedUp(up) * 0.6f;
        // Tripling moves the 0.5..2 clamp range of AccelTime to 1.5..6 s. Braking then takes 0.6
        // of that time.
        float acc = AccelTime * 3f;
        // The doubled turret rate goes to both TurretController and EnemyAI.
        float tts = turretTurnSpeed * TurretSpeedScale;
        // T34's 10 doubles to exactly 20. The artillery's 0 is raised to 20 for the hull, while
        // the turret still gets 0.
        float ts = Mathf.Max(tts, 20f);   // корпус — не меньше 20
        // Each component is looked up on its own, and a missing one is skipped. The same call
        // therefore configures player, AI or artillery objects, whatever mix of scripts they
        // carry.
        Rigidbody rb = tank.GetComponent<Rigidbody>();
        if (rb != null) rb.mass = massKg;
        TankController tc = tank.GetComponent<TankController>();
        if (tc != null)
        { tc.maxForwardSpeed = sp; tc.maxReverseSpeed = sp * 0.45f;
          tc.accelTime = acc; tc.brakeTime = acc * 0.6f; tc.turnSpeed = ts;
          tc.wheeled = wheeled;
          tc.engineModes = engineModes; }
        TurretController tu = tank.GetComponent<TurretController>();
        if (tu != null)
        { tu.damageMin = DamageMin(up); tu.damageMax = DamageMax(up);
          tu.projectileSpeed = ShellSpeed(up); tu.fireCooldown = reloadTime;
          tu.turretTurnSpeed = tts;
          tu.doubleReloadTime = reloadTime;
          tu.drum = drum; tu.drumSize = drumSize; tu.drumReload = drumReload;
          tu.flame = flame; tu.flameDamage = flameDamage; tu.flameRange = flameRange; }
        EnemyAI ai = tank.GetComponent<EnemyAI>();
        if (ai != null)
        { ai.damageMin = DamageMin(up); ai.damageMax = DamageMax(up);
          ai.projectileSpeed = ShellSpeed(up); ai.fireCooldown = reloadTime;
          ai.turretTurnSpeed = tts; ai.turnSpeed = ts; ai.moveSpeed = sp; }
        ArtilleryController ar = tank.GetComponent<ArtilleryController>();
        if (ar != null)
        { ar.damageMin = DamageMin(up); ar.damageMax = DamageMax(up);
          ar.directSpeed = ShellSpeed(up); ar.reload = reloadTime; ar.splash = splash; }
        TankAudio au = tank.GetComponent<TankAudio>();
        if (au != null) au.maxSpeed = sp;
        Health hp = tank.GetComponent<Health>();
        // Only the maximum is assigned here; the upgrade level does not affect it.
        if (hp != null) hp.maxHealth = maxHealth;
    }
}
