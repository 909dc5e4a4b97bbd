/*
 * Gives a tank four consumables, repair, crew heal, extinguisher and smoke, each with its own
 * cooldown. They fire either on key press or, with autoUse, on their own when the tank's state
 * calls for them. Each Use method first stamps a ready time of now plus cooldown and then calls
 * the sibling component it needs. The Cd properties turn those stamps into a 0-to-1 readiness
 * value.
 */
using UnityEngine;

public class Consumables : MonoBehaviour
{
    public float cooldown = 30f;
    public bool autoUse;
    public KeyCode repairKey = KeyCode.Alpha1;
    public KeyCode medKey = KeyCode.Alpha2;
    public KeyCode extKey = KeyCode.Alpha3;
    public KeyCode smokeKey = KeyCode.Alpha4;

    TankDamage damage;
    TankModules modules;
    TankCrew crew;
    Health health;

    public float RepairCd => Ready(repairReady);
    public float MedCd => Ready(medReady);
    public float ExtCd => Ready(extReady);
    public float SmokeCd => Ready(smokeReady);

    float repairReady;
    float medReady;
    float extReady;
    float smokeReady;

    /// <summary>
    /// For example, with cooldown 30, ready at 100 and the time now 85, the value is 1 - 15/30 =
    /// 0.5. Before the first use the ready time is 0, so the value is 1.
    /// </summary>
    float Ready(float readyTime) => Mathf.Clamp01(1f - (readyTime - Time.time) / cooldown);

    void Awake()
    {
        damage = GetComponent<TankDamage>();
        modules = GetComponent<TankModules>();
        crew = GetComponent<TankCrew>();
        health = GetComponent<Health>();
    }

    void Update()
    {
        GameManager g = GameManager.Instance;
        // With no GameManager the component still runs. It stops only when a manager exists and is
        // not playing.
        if (g != null && !g.IsPlaying) return;

        if (autoUse)
        {
            if (Time.time >= repairReady && NeedRepair()) UseRepair();
            if (Time.time >= extReady && modules != null && modules.Burning) UseExt();
            if (Time.time >= medReady && crew != null && crew.AliveCount < 3) UseMed();
            // Smoke fires automatically once health drops below 35% of the maximum. The maxHealth
            // check avoids a division by zero.
            if (Time.time >= smokeReady && health != null && health.maxHealth > 0f && health.current / health.maxHealth < 0.35f) UseSmoke();
            // In auto mode the key bindings are ignored for the whole frame.
            return;
        }

        if (Input.GetKeyDown(repairKey) && Time.time >= repairReady) UseRepair();
        if (Input.GetKeyDown(medKey) && Time.time >= medReady) UseMed();
        if (Input.GetKeyDown(extKey) && Time.time >= extReady) UseExt();
        if (Input.GetKeyDown(smokeKey) && Time.time >= smokeReady) UseSmoke();
    }

    bool NeedRepair() => (damage != null && damage.AnyBroken) || (modules != null && modules.AnyDamaged);

    public void UseRepair()
    {
        // The cooldown starts even when the damage and module components are missing.
        repairReady = Time.time + cooldown;
        if (damage != null) damage.RepairInstant();
        if (modules != null) modules.RepairModulesInstant();
    }

    public void UseMed()
    {
        medReady = Time.time + cooldown;
        if (crew != null) crew.HealAll();
    }

    public void UseExt()
    {
        extReady = Time.time + cooldown;
        if (modules != null) modules.Extinguish();
    }

    public void UseSmoke()
    {
        smokeReady = Time.time + cooldown;
        SmokeScreen.Deploy(transform.position + transform.forward * 7f + Vector3.up * 1.2f);
    }
}
