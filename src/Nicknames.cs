using UnityEngine;

// Ники для ботов без имени — в духе игроков из приглашений (Vasya_T34, StalnoyKaput).
public static class Nicknames
{
    static readonly string[] names =
    {
        "Petya_IS2", "BronyaKrepka", "Tankist_88", "ZheleznyKot", "Kolya_KV1", "GromBashni",
        "StalnoyDyatel", "Dima_SU85", "Gusenitsa", "MedvedNaBrone", "Snaryad_77", "TyazhelyKulak",
        "Serega_T55", "BystryTrak", "ChugunnyLob", "Misha_KV2",
    };

    // Random.Range(int, int) excludes the max, so every name can come up.
    public static string Pick() => names[Random.Range(0, names.Length)];
}
