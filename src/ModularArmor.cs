using UnityEngine;

/// <summary>
/// Дополнительная модульная броня (ДЗ): срабатывает, гасит удар и уходит на перезарядку.
/// Также снижает осколочный урон на заданную долю.
/// </summary>
public class ModularArmor : MonoBehaviour
{
    /// <summary>Перезарядка ДЗ после срабатывания, секунд.</summary>
    public float rechargeTime = 22f;
    /// <summary>Доля снижения осколочного урона (0..1).</summary>
    public float splashReduction = 0.4f;

    float readyTime;

    /// <summary>Можно ли сработать ДЗ сейчас (не на перезарядке).</summary>
    public bool DzReady => Time.time >= readyTime;

    /// <summary>Срабатывает, если не на перезарядке, и ставит перезарядку.</summary>
    public bool TryBlock()
    {
        // Only one block per recharge window; a hit landing before readyTime passes through.
        if (Time.time < readyTime) return false;
        // With rechargeTime 22 and a block at t=10, the next block is possible from t=32.
        readyTime = Time.time + rechargeTime;
        return true;
    }

    /// <summary>Множитель осколочного урона.</summary>
    public float SplashMul => 1f - Mathf.Clamp01(splashReduction);
}
