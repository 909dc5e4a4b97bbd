using System;
using UnityEngine;

/// <summary>
/// Hit points of a unit on a team. Init puts it into TankRegistry, where the HUD, the AI and every
/// win check find it; it leaves the registry when destroyed. Died fires once, when current reaches
/// 0, and a dead unit takes no more damage.
/// </summary>
public class Health : MonoBehaviour
{
    public Team team;
    public float maxHealth = 1000f;
    public float current = 1000f;
    /// <summary>The owner of the last shell that hurt this unit (kill attribution).</summary>
    public GameObject LastAttacker;
    /// <summary>Size of the most recent hit, read by Damaged handlers.</summary>
    public float LastDamage { get; private set; }

    public event Action<Health> Died;
    public event Action<Health> Damaged;

    public void Init(Team t, float hp)
    {
        team = t;
        maxHealth = hp;
        current = hp;
        TankRegistry.Register(this);
    }

    public void TakeDamage(float dmg)
    {
        if (current <= 0f || dmg <= 0f) return;
        LastDamage = dmg;
        // Clamped at 0, so the early return above makes the death fire only once.
        current = Mathf.Max(0f, current - dmg);
        Damaged?.Invoke(this);
        if (current <= 0f) Died?.Invoke(this);
    }

    void OnDestroy()
    {
        TankRegistry.Unregister(this);
    }
}
