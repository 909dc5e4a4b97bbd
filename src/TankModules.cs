/*
 * Tracks damage states for six tank modules and exposes multipliers that other code reads for
 * speed, turret, gun and reload. HitRandom moves one module a step worse, which can start a fire
 * or destroy the tank through Health. Update applies fire damage and finishes timed repairs
 * started by StartRepair.
 */
using UnityEngine;

// Повреждаемые модули танка. Срабатывает на попадание.
// Двигатель повреждён -> медленнее; разбит -> стоит.
// Боеукладка повреждена -> перезарядка х1.8; разбита -> с шансом 25% танк уничтожен.
// Башня/пушка повреждены -> поворот/стрельба хуже; разбиты -> не работают.
// Топливо разбито -> пожар; рация разбита -> нет голоса.
[RequireComponent(typeof(Health))]
public class TankModules : MonoBehaviour
{
    /// <summary>
    /// Indexed by casting ModuleId to int, so ModuleId values must stay within 0..5.
    /// </summary>
    readonly ModState[] st = new ModState[6];
    Health health;
    bool burning;
    float burnLeft, burnAccum;
    /// <summary>
    /// repairDone is a Time.time deadline; RepairProgress measures against it, e.g. repairDur 10
    /// with 4 s left gives 1 - 4/10 = 0.6.
    /// </summary>
    float repairDur = 10f, repairDone;
    public bool Repairing { get; private set; }
    // прогресс ремонта модулей 0..1 (для HUD)
    public float RepairProgress => Repairing ? Mathf.Clamp01(1f - (repairDone - Time.time) / repairDur) : 0f;

    void Awake() { health = GetComponent<Health>(); }

    public ModState Get(ModuleId id) => st[(int)id];
    public bool EngineDead => st[(int)ModuleId.Engine] == ModState.Broken;
    public float SpeedMul => st[(int)ModuleId.Engine] == ModState.Damaged ? 0.6f : 1f;
    public float TurretMul => Mul(ModuleId.Turret);
    public float GunMul => Mul(ModuleId.Gun);
    public float ReloadMul => st[(int)ModuleId.Ammo] != ModState.Ok ? 1.8f : 1f;
    public bool RadioDead => st[(int)ModuleId.Radio] == ModState.Broken;
    public bool Burning => burning;

    // мгновенный ремонт: все модули целы + погашен пожар
    public void RepairModulesInstant()
    {
        for (int i = 0; i < st.Length; i++) st[i] = ModState.Ok;
        burning = false;
        Repairing = false;
    }

    // тушение пожара
    public void Extinguish() { burning = false; }

    float Mul(ModuleId id) => st[(int)id] == ModState.Broken ? 0f : (st[(int)id] == ModState.Damaged ? 0.4f : 1f);

    public bool AnyDamaged { get { for (int i = 0; i < st.Length; i++) if (st[i] != ModState.Ok) return true; return false; } }

    public void HitRandom()
    {
        // повреждает случайный неразбитый модуль (целый -> повреждён, повреждён -> разбит)
        int total = 0;
        for (int i = 0; i < st.Length; i++) if (st[i] != ModState.Broken) total++;
        if (total == 0) return;
        int pick = Random.Range(0, total), idx = -1;
        // Counts down pick over non-broken modules only; with modules 1 and 3 broken and pick 2,
        // idx becomes 4.
        for (int i = 0; i < st.Length; i++) { if (st[i] == ModState.Broken) continue; if (pick-- == 0) { idx = i; break; } }
        st[idx] = (st[idx] == ModState.Ok) ? ModState.Damaged : ModState.Broken;
        // Breaking fuel sets 100 units of burn, spent one per elapsed second in Update.
        if (idx == (int)ModuleId.Fuel && st[idx] == ModState.Broken) { burning = true; burnLeft = 100f; }
        if (idx == (int)ModuleId.Ammo && st[idx] == ModState.Broken && Random.value < 0.25f)
            health.TakeDamage(999999f); // разбитый модуль с шансом 25% уничтожает танк
    }

    public void StartRepair(float time)
    {
        if (!AnyDamaged && !burning) return;
        // Calling again restarts the timer with the new time.
        Repairing = true; repairDur = time; repairDone = Time.time + time;
    }

    void Update()
    {
        // Fire pauses while health is at zero or below.
        if (burning && health != null && health.current > 0)
        {
            burnAccum += Time.deltaTime;
            if (burnAccum >= 1f)
            {
                // Only whole seconds are applied and the fraction carries over, so a 1.7 s frame
                // deals 1 damage and keeps 0.7.
                int whole = Mathf.FloorToInt(burnAccum);
                burnAccum -= whole; burnLeft -= whole;
                health.TakeDamage(whole);
            }
            if (burnLeft <= 0) burning = false;
        }
        if (Repairing && Time.time >= repairDone)
        {
            // A fire that kept burning during the repair is put out only when the repair finishes.
            for (int i = 0; i < st.Length; i++) st[i] = ModState.Ok;
            burning = false; Repairing = false;
        }
    }
}
