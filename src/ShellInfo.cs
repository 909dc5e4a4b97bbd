using UnityEngine;

// Свойства типов снарядов. Чистые функции — чтобы расчёты пробития были в одном месте.
public static class ShellInfo
{
    // Урон относительно калибра: ББ = 1, ОФ бьёт слабее по корпусу, подкалибер — чуть слабее.
    public static float DamageMul(ShellType s)
    {
        // Any shell type not listed here, including AP, falls through to the full multiplier of 1.
        switch (s)
        {
            case ShellType.HE: return 0.6f;
            case ShellType.APCR: return 0.85f;
        }
        return 1f;
    }

    // Радиус взрыва в метрах (0 — без взрыва).
    public static float Splash(ShellType s)
    {
        // Only HE has splash; callers can treat a radius of 0 as meaning no area damage.
        return s == ShellType.HE ? 2.4f : 0f;
    }

    // Угол, начиная с которого снаряд отскакивает.
    public static float RicochetAngle(ShellType s)
    {
        // APCR tolerates steeper impacts before bouncing (78 degrees against 65 for the rest).
        return s == ShellType.APCR ? 78f : 65f;
    }

    // Доля урона, гасящаяся маской орудия.
    public static float MantletBlock(ShellType s)
    {
        // APCR ignores the mantlet completely, while other types lose 60% of their damage there.
        return s == ShellType.APCR ? 0f : 0.6f;
    }

    public static Color Tracer(ShellType s)
    {
        switch (s)
        {
            case ShellType.HE: return new Color(1f, 0.55f, 0.2f);
            case ShellType.APCR: return new Color(0.6f, 0.85f, 1f);
        }
        return new Color(1f, 0.9f, 0.3f);
    }

    public static string Name(ShellType s)
    {
        switch (s)
        {
            case ShellType.HE: return Loc.T("Фугас", "HE", "高爆");
            case ShellType.APCR: return Loc.T("Подкалибер", "APCR", "次口径");
        }
        return Loc.T("Бронебойный", "AP", "穿甲");
    }

    public static string Short(ShellType s)
    {
        switch (s)
        {
            case ShellType.HE: return Loc.T("ОФ", "HE", "爆");
            case ShellType.APCR: return Loc.T("ПК", "APCR", "次");
        }
        return Loc.T("ББ", "AP", "穿");
    }

    /// <summary>
    /// Cycles AP, then HE, then APCR, then back to AP; any other value also restarts at AP.
    /// </summary>
    public static ShellType Next(ShellType s)
    {
        switch (s)
        {
            case ShellType.AP: return ShellType.HE;
            case ShellType.HE: return ShellType.APCR;
        }
        return ShellType.AP;
    }
}
