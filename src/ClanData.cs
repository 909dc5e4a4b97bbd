/*
 * Keeps the player's clan membership as static fields that persist through PlayerPrefs, and turns
 * it into a tag prefix and colour for display. Load must run before any change can be stored,
 * because Save does nothing until Load has set the loaded flag. Create charges the coin cost in
 * GarageData before it writes the clan, while Join and Leave overwrite the fields and save without
 * any checks.
 */
using UnityEngine;

// Клан игрока: тег перед ником, цвет тега и открытое вступление; создание клана стоит монет.
public static class ClanData
{
    public const int CreateCost = 10000;
    public static bool HasClan;
    public static string Tag = "";
    public static string Name = "";
    public static int ColorIndex;
    public static bool OpenJoin;

    /// <summary>
    /// The index is clamped into the palette range, so a stored index that is too large or negative
    /// still picks the last or first entry.
    /// </summary>
    public static Color TagColor => SettingsData.Palette[Mathf.Clamp(ColorIndex, 0, SettingsData.Palette.Length - 1)].Item4;
    /// <summary>
    /// For example, a clan with tag "ABC" gives "[ABC] ", and no clan or an empty tag gives "".
    /// </summary>
    public static string Prefix => HasClan && !string.IsNullOrEmpty(Tag) ? "[" + Tag + "] " : "";

    static bool loaded;

    public static void Load()
    {
        HasClan = PlayerPrefs.GetInt("clan_has", 0) == 1;
        Tag = PlayerPrefs.GetString("clan_tag", "");
        Name = PlayerPrefs.GetString("clan_name", "");
        // When no value is stored, the colour index defaults to 1, not 0.
        ColorIndex = PlayerPrefs.GetInt("clan_color", 1);
        OpenJoin = PlayerPrefs.GetInt("clan_open", 0) == 1;
        loaded = true;
    }

    public static void Save()
    {
        // Until Load has run, every change stays in memory only, so stored values are not
        // overwritten by the empty defaults.
        if (!loaded) return;
        PlayerPrefs.SetInt("clan_has", HasClan ? 1 : 0);
        PlayerPrefs.SetString("clan_tag", Tag);
        PlayerPrefs.SetString("clan_name", Name);
        PlayerPrefs.SetInt("clan_color", ColorIndex);
        PlayerPrefs.SetInt("clan_open", OpenJoin ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static string RandomTag()
    {
        const string al = "ABCDEFGHJKLMNPQRSTUVWXYZ0123456789";
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // Three characters are drawn uniformly, with repeats allowed, from the 34-character set.
        for (int i = 0; i < 3; i++) sb.Append(al[Random.Range(0, al.Length)]);
        return sb.ToString();
    }

    public static bool Create(string tag, string name, int colorIndex, bool openJoin)
    {
        if (HasClan) return false;
        if (string.IsNullOrWhiteSpace(tag) || string.IsNullOrWhiteSpace(name)) return false;
        // Coins are checked and spent first, and GarageData is saved before the clan exists, so
        // the charge is stored even if the clan save below is skipped.
        if (GarageData.Coins < CreateCost) return false;
        GarageData.Coins -= CreateCost;
        GarageData.Save();
        HasClan = true; Tag = tag.Trim(); Name = name.Trim(); ColorIndex = colorIndex; OpenJoin = openJoin;
        Save();
        return true;
    }

    public static void Join(string tag, string name, int colorIndex)
    {
        HasClan = true; Tag = tag; Name = name; ColorIndex = colorIndex; OpenJoin = true;
        Save();
    }

    public static void Leave()
    {
        HasClan = false; Tag = ""; Name = "";
        Save();
    }
}
