/// <summary>Three-language string helper (RU / EN / ZH) for UI text.</summary>
public static class Loc
{
    public static string T(string ru, string en, string zh)
    {
        // Any language other than EN or ZH, including values added later, falls back to Russian.
        switch (SettingsData.Language)
        {
            case Lang.EN: return en;
            case Lang.ZH: return zh;
            default: return ru;
        }
    }
}
