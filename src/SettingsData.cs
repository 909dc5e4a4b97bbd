/*
 * Holds the player's settings as static fields with built-in defaults. Load reads every field from
 * PlayerPrefs under its own "set_" key, falling back to the same defaults, and Save writes them
 * back. The getters below turn the raw values into aiming factors and a crosshair colour.
 */
using UnityEngine;

// Настройки игрока, хранятся в PlayerPrefs.
public static class SettingsData
{
    public static Lang Language;
    public static float SensAim = 2.5f;
    public static float SensScope = 2.5f;
    public static KeyCode FireKey = KeyCode.Space;
    public static int CrosshairStyle;
    public static int CrosshairColor;
    public static bool TouchUI;

    /// <summary>
    /// Set only by Load. Until then Save does nothing, so in-memory defaults never overwrite values
    /// already stored.
    /// </summary>
    static bool loaded;

    /// <summary>
    /// Each entry holds the colour's Russian, English and Chinese name, then the colour itself;
    /// CrosshairColor indexes this array.
    /// </summary>
    public static readonly (string, string, string, Color)[] Palette = new (string, string, string, Color)[]
    {
        ("Белый", "White", "白色", new Color(1f, 1f, 1f)),
        ("Красный", "Red", "红色", new Color(0.92f, 0.22f, 0.2f)),
        ("Оранжевый", "Orange", "橙色", new Color(0.95f, 0.55f, 0.12f)),
        ("Жёлтый", "Yellow", "黄色", new Color(0.95f, 0.9f, 0.2f)),
        ("Зелёный", "Green", "绿色", new Color(0.32f, 0.82f, 0.34f)),
        ("Голубой", "Cyan", "青色", new Color(0.32f, 0.85f, 0.95f)),
        ("Синий", "Blue", "蓝色", new Color(0.32f, 0.45f, 0.95f)),
        ("Фиолетовый", "Purple", "紫色", new Color(0.7f, 0.35f, 0.92f)),
    };

    public static readonly Color Gold = new Color(0.95f, 0.82f, 0.3f);

    public static string[] StyleNames()
    {
        return new string[]
        {
            Loc.T("Крест", "Cross", "十字"),
            Loc.T("Точка", "Dot", "点"),
            Loc.T("Огонь (T)", "Fire (T)", "火力(T)"),
            Loc.T("Ремонт/лечение", "Repair/heal", "维修/治疗"),
        };
    }

    public static float AimFactor
    {
        // Sensitivity is scaled with a floor: SensAim 2.5 gives 3.0, while 0 or a negative value
        // gives 0.05.
        get { return Mathf.Max(0.05f, SensAim * 1.2f); }
    }

    public static float ScopeFactor
    {
        // SensScope 2.5 gives 1.4; the 0.05 floor keeps the factor positive.
        get { return Mathf.Max(0.05f, SensScope * 0.56f); }
    }

    public static Color CrosshairCol(bool premium)
    {
        if (premium)
            return Gold;
        // An out-of-range stored index is clamped instead of throwing: 12 picks the last entry and
        // -1 the first.
        return Palette[Mathf.Clamp(CrosshairColor, 0, Palette.Length - 1)].Item4;
    }

    public static void Load()
    {
        Language = (Lang)PlayerPrefs.GetInt("set_lang", 0);
        SensAim = PlayerPrefs.GetFloat("set_sensAim", 2.5f);
        SensScope = PlayerPrefs.GetFloat("set_sensScope", 2.5f);
        FireKey = (KeyCode)PlayerPrefs.GetInt("set_fireKey", (int)KeyCode.Space);
        CrosshairStyle = PlayerPrefs.GetInt("set_chStyle", 0);
        CrosshairColor = PlayerPrefs.GetInt("set_chColor", 0);
        // With no stored value, touch controls default to on for mobile platforms and off
        // elsewhere.
        TouchUI = PlayerPrefs.GetInt("set_touch", Application.isMobilePlatform ? 1 : 0) == 1;
        loaded = true;
    }

    public static void Save()
    {
        if (!loaded)
            return;
        PlayerPrefs.SetInt("set_lang", (int)Language);
        PlayerPrefs.SetFloat("set_sensAim", SensAim);
        PlayerPrefs.SetFloat("set_sensScope", SensScope);
        PlayerPrefs.SetInt("set_fireKey", (int)FireKey);
        PlayerPrefs.SetInt("set_chStyle", CrosshairStyle);
        PlayerPrefs.SetInt("set_chColor", CrosshairColor);
        PlayerPrefs.SetInt("set_touch", TouchUI ? 1 : 0);
        PlayerPrefs.Save();
    }
}
