/*
 * Holds the single local player's garage progress in static fields: the three currencies (coins,
 * experience, gold), win streak, crew skill, selected tank, per-tank upgrade levels, premium
 * ownership and how far each research branch is unlocked. Load must run first: it reads every
 * value from PlayerPrefs, sets the loaded flag and applies the one-time flag-guarded grants. Every
 * mutating method checks its preconditions, changes state and then calls Save, which writes
 * everything back. Tanks are addressed by a global index that splits into a branch and a position
 * of four per branch.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Постоянные данные мастерской (игрок один на устройстве). Сохраняется в PlayerPrefs.
/// </summary>
public static class GarageData
{
    public static int Coins; // валюта
    public static int Xp;    // опыт
    public static int Gold;  // золото (премиум)
    public static int WinStreak; // серия побед
    /// <summary>
    /// Kept within 0..CrewSkillMax by the clamp in Load and the cap in AddCrewSkill.
    /// </summary>
    public static float CrewSkill; // навык экипажа 0..0.5
    /// <summary>
    /// Global tank index; Load clamps it into the TankStats.All range.
    /// </summary>
    public static int Selected;
    public static string PlayerName = "Игрок";
    public const int MaxUpgrade = 5;
    public const int CoinsPerWave = 100;
    public const int CoinsPerTeamBattle = 200;
    public const int BranchTanks = 20;
    public const int Branches = 5;           // ветвей
    public const int XpPerCoin = 4;          // 1 монета = 4 опыта (обмен валют)
    public const int ResearchCostCoins = 10000; // стоимость исследования
    public const int ResearchCostXp = 10000;
    public const float CrewSkillMax = 0.5f;  // максимальный навык экипажа

    /// <summary>Множитель наград за победу: премиум-танк дает двойную награду.</summary>
    public static int RewardMult => TankStats.All[Mathf.Clamp(Selected, 0, TankCount - 1)].premium ? 2 : 1;
    public static int TankCount => TankStats.All.Length;
    /// <summary>Навык экипажа в процентах.</summary>
    public static int CrewPercent => Mathf.RoundToInt(CrewSkill * 100f);

    /// <summary>
    /// Sized for 64 tanks, but Load and Save only touch the first TankCount entries.
    /// </summary>
    static readonly int[] upgrade = new int[64];         // уровни 0..5
    /// <summary>
    /// Premium tanks are owned by index and sit outside the branch frontier logic.
    /// </summary>
    static readonly HashSet<int> ownedPrem = new();      // купленные премиум-танки (общие)
    /// <summary>Фронтир ветвей: максимальная разблокированная позиция в ветви.</summary>
    static readonly int[] frontier = { 0, 0, 0, -1, 0 };
    /// <summary>
    /// Stays false until Load has read the stored values, so that Save cannot overwrite them with
    /// the static defaults.
    /// </summary>
    static bool loaded;

    /// <summary>Ветвь дерева по индексу танка: 4 танка на ветвь.</summary>
    public static int Branch(int tank) { return tank / 4; }
    /// <summary>Позиция в ветви (0..3).</summary>
    public static int Pos(int tank) { return tank % 4; }
    /// <summary>Глобальный индекс по ветви и позиции.</summary>
    public static int Index(int branch, int pos) { return branch * 4 + pos; }

    public static void Load()
    {
        Coins = PlayerPrefs.GetInt("coins", 1500);
        Xp = PlayerPrefs.GetInt("xp", 1500);
        Gold = PlayerPrefs.GetInt("gold", 2000);
        WinStreak = PlayerPrefs.GetInt("winstreak", 0);
        // The stored crew skill is clamped again here, so an out-of-range stored value is never
        // used.
        CrewSkill = Mathf.Clamp(PlayerPrefs.GetFloat("crewskill", 0f), 0f, CrewSkillMax);
        Selected = Mathf.Clamp(PlayerPrefs.GetInt("selTank", 0), 0, TankCount - 1);
        PlayerName = PlayerPrefs.GetString("pname", "Игрок");
        frontier[0] = PlayerPrefs.GetInt("front0", 0);
        frontier[1] = PlayerPrefs.GetInt("front1", 0);
        frontier[2] = PlayerPrefs.GetInt("front2", 0);
        // Branch 3 defaults to -1, meaning no tank in it is researched yet; the other branches
        // start with their first tank open.
        frontier[3] = PlayerPrefs.GetInt("front3", -1);
        frontier[4] = PlayerPrefs.GetInt("front4", 0);
        for (int i = 0; i < TankCount; i++)
            upgrade[i] = PlayerPrefs.GetInt("upg" + i, 0);
        // Cleared before parsing so that calling Load again does not keep stale entries; pieces
        // that do not parse as integers are skipped.
        ownedPrem.Clear();
        string p = PlayerPrefs.GetString("prem_owned", "");
        if (!string.IsNullOrEmpty(p))
        {
            foreach (string t in p.Split(';'))
                if (int.TryParse(t, out int ix)) ownedPrem.Add(ix);
        }
        // Set before the one-time blocks below, because each of them calls Save, which would
        // otherwise return without writing.
        loaded = true;

        // разовый сброс экономики: монеты/опыт/золото к начальным значениям
        if (PlayerPrefs.GetInt("ecoReset2", 0) == 0)
        {
            // Each block runs once per device: its PlayerPrefs flag is set to 1 and saved straight
            // away.
            Coins = 1500; Xp = 1500; Gold = 2000;
            PlayerPrefs.SetInt("ecoReset2", 1);
            Save();
        }
        if (PlayerPrefs.GetInt("ecoReset3", 0) == 0)
        {
            Coins = 1500; Xp = 1500; Gold = 2000;
            PlayerPrefs.SetInt("ecoReset3", 1);
            Save();
        }
        // разовая выдача: первые танки ветвей 0..2 открыты
        if (PlayerPrefs.GetInt("grantStarters1", 0) == 0)
        {
            // Only raises a branch that is still locked; a branch that is already unlocked is left
            // alone.
            if (frontier[0] < 0) frontier[0] = 0;
            if (frontier[1] < 0) frontier[1] = 0;
            if (frontier[2] < 0) frontier[2] = 0;
            PlayerPrefs.SetInt("grantStarters1", 1);
            Save();
        }
        // разовая выдача: открыта ветвь 4, купленные премиум-танки сброшены
        if (PlayerPrefs.GetInt("grantFlame1", 0) == 0)
        {
            if (frontier[4] < 0) frontier[4] = 0;
            // This one-time block also drops every premium purchase along with unlocking branch 4.
            ownedPrem.Clear();
            PlayerPrefs.SetInt("grantFlame1", 1);
            Save();
        }
    }

    public static void Save()
    {
        // Guard against writing before Load; any change made earlier stays only in memory.
        if (!loaded) return;
        PlayerPrefs.SetInt("coins", Coins);
        PlayerPrefs.SetInt("xp", Xp);
        PlayerPrefs.SetInt("gold", Gold);
        PlayerPrefs.SetInt("winstreak", WinStreak);
        PlayerPrefs.SetFloat("crewskill", CrewSkill);
        PlayerPrefs.SetInt("selTank", Selected);
        // An empty or null name is stored as the default name.
        PlayerPrefs.SetString("pname", string.IsNullOrEmpty(PlayerName) ? "Игрок" : PlayerName);
        PlayerPrefs.SetInt("front0", frontier[0]);
        PlayerPrefs.SetInt("front1", frontier[1]);
        PlayerPrefs.SetInt("front2", frontier[2]);
        PlayerPrefs.SetInt("front3", frontier[3]);
        PlayerPrefs.SetInt("front4", frontier[4]);
        for (int i = 0; i < TankCount; i++)
            PlayerPrefs.SetInt("upg" + i, upgrade[i]);
        // Serialized as indices joined with ';', which is the format Load splits on.
        PlayerPrefs.SetString("prem_owned", string.Join(";", ownedPrem));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The index is clamped, so an out-of-range tank reads the first or last tank's level.
    /// </summary>
    public static int UpgradeLevel(int tank) { return upgrade[Mathf.Clamp(tank, 0, TankCount - 1)]; }
    public static bool IsMaxed(int tank) { return UpgradeLevel(tank) >= MaxUpgrade; }

    /// <summary>Стоимость следующего улучшения: растет с уровнем улучшения.</summary>
    public static int UpgradeCost(int tank)
    {
        // Linear price: level 0 costs 1000, level 4 costs 5000, so going from 0 to MaxUpgrade
        // costs 15000 coins in all.
        return 1000 * (UpgradeLevel(tank) + 1);
    }

    public static bool BuyUpgrade(int tank)
    {
        if (IsMaxed(tank)) return false;
        int cost = UpgradeCost(tank);
        if (Coins < cost) return false;
        Coins -= cost;
        upgrade[tank]++;
        Save();
        return true;
    }

    /// <summary>Танк исследован (доступен). Обычные — до фронтира ветви, премиум — если куплены.</summary>
    public static bool IsResearched(int tank)
    {
        // Out-of-range indices count as not researched, which also keeps Select from taking them.
        if (tank < 0 || tank >= TankCount) return false;
        if (TankStats.All[tank].premium) return ownedPrem.Contains(tank);
        // Example: tank 9 is branch 2, position 1; it is researched when frontier[2] is 1 or more.
        return Pos(tank) <= frontier[Branch(tank)];
    }

    /// <summary>Можно ли исследовать следующий танк в ветви branch.</summary>
    public static bool CanResearchNext(int branch)
    {
        // Position 3 is the last one in a branch, so at 3 there is nothing left to research.
        if (frontier[branch] >= 3) return false;
        // A locked branch (-1) opens its first tank without needing any upgrades.
        if (frontier[branch] < 0) return true;
        // Otherwise the frontier tank must be fully upgraded; e.g. with frontier[2] = 1, tank 9
        // must be at level 5.
        return IsMaxed(Index(branch, frontier[branch]));
    }

    /// <summary>Есть ли деньги на исследование.</summary>
    public static bool CanAffordResearch()
    {
        return Coins >= ResearchCostCoins && Xp >= ResearchCostXp;
    }

    /// <summary>Следующий (к исследованию) танк ветви.</summary>
    public static int NextIndex(int branch) { return Index(branch, frontier[branch] + 1); }

    public static bool ResearchNext(int branch)
    {
        if (!CanResearchNext(branch)) return false;
        if (!CanAffordResearch()) return false;
        Coins -= ResearchCostCoins;
        Xp -= ResearchCostXp;
        frontier[branch]++;
        // Advancing the frontier also selects the newly researched tank.
        Selected = Index(branch, frontier[branch]);
        Save();
        return true;
    }

    public static void Select(int tank)
    {
        // Calls for tanks that are not researched are ignored without feedback.
        if (IsResearched(tank)) { Selected = tank; Save(); }
    }

    public static void AddCrewSkill()
    {
        // Each call adds 0.05, so going from 0 to the 0.5 cap takes ten calls.
        CrewSkill = Mathf.Min(CrewSkillMax, CrewSkill + 0.05f);
        Save();
    }

    public static void AddCoins(int amount) { Coins += amount; Save(); }
    public static void AddXp(int amount) { Xp += amount; Save(); }
    public static void AddGold(int amount) { Gold += amount; Save(); }

    /// <summary>Обмен монеты на опыт (1 монета = 4 опыта).</summary>
    public static bool ExchangeCoinsToXp(int coins)
    {
        if (coins <= 0 || Coins < coins) return false;
        Coins -= coins;
        Xp += coins * XpPerCoin;
        Save();
        return true;
    }

    /// <summary>Обмен опыта на монеты (4 опыта = 1 монета, целыми).</summary>
    public static bool ExchangeXpToCoins(int xp)
    {
        // At least XpPerCoin experience must be offered; only whole coins are paid, and the
        // remainder stays as experience.
        if (xp < XpPerCoin || Xp < xp) return false;
        // Example: xp = 10 gives 2 coins, takes 8 experience and leaves the other 2.
        int coins = xp / XpPerCoin;
        Xp -= coins * XpPerCoin;
        Coins += coins;
        Save();
        return true;
    }

    /// <summary>Конвертация золота в монеты: 1 золото = 1000 монет.</summary>
    public static bool GoldToCoins(int gold)
    {
        if (gold <= 0 || Gold < gold) return false;
        Gold -= gold;
        Coins += gold * 1000;
        Save();
        return true;
    }

    /// <summary>Конвертация золота в опыт: 1 золото = 1000 опыта.</summary>
    public static bool GoldToXp(int gold)
    {
        if (gold <= 0 || Gold < gold) return false;
        Gold -= gold;
        Xp += gold * 1000;
        Save();
        return true;
    }

    public static bool OwnsPremium(int idx) { return ownedPrem.Contains(idx); }

    public static bool BuyPremium(int idx)
    {
        // Rejects out-of-range indices, non-premium tanks and tanks already owned before checking
        // the gold price.
        if (idx < 0 || idx >= TankCount) return false;
        TankStats st = TankStats.All[idx];
        if (!st.premium || ownedPrem.Contains(idx)) return false;
        if (Gold < st.goldPrice) return false;
        Gold -= st.goldPrice;
        ownedPrem.Add(idx);
        // A premium tank arrives at MaxUpgrade, so IsMaxed is already true for it after purchase.
        upgrade[idx] = MaxUpgrade; // премиум-танк сразу с максимальным уровнем улучшения
        Selected = idx;
        Save();
        return true;
    }
}
