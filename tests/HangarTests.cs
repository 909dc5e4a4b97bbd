/*
 * Exercises the hangar through its visible labels and buttons: run.Do takes newline-separated
 * commands such as click by button text, type into a numbered field, press a key, clickat screen
 * coordinates, or step frames and seconds. Checks then read the drawn GUI (run.Drawn and
 * Engine.LastGui) or the static GarageData, ClanData, SocialData and SettingsData state behind it.
 * The later tests call those static methods directly and check their refusals and costs. Each
 * GameRun starts with 1500 coins, 1500 XP and 2000 gold, which many expected figures are built
 * from. Two tests point GameRun at a temporary prefs file to show that what one run saves, the
 * next one reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The hangar screen as a player uses it (garage, battle, settings, clan, friends), then the rules
/// of GarageData, ClanData and SocialData it rests on.
/// </summary>
public class HangarTests
{
    /// <summary>
    /// The first GUI text starting with the coins label; more figures follow it after three spaces,
    /// so callers check only its start.
    /// </summary>
    static string Figures => Engine.LastGui.First(r => r.Text != null && r.Text.StartsWith("Монеты: ")).Text;

    // The crosshair GameHUD.DrawCrosshair draws: the small textures around the screen centre.
    static List<GuiRecord> Crosshair() => Engine.LastGui
        .Where(r => r.Kind == "texture" && (r.Rect.center - new Vector2(640f, 360f)).magnitude < 15f).ToList();

    static bool HasLabel(string text) => Engine.LastGui.Any(r => r.Kind == "label" && r.Text == text);

    static string TempPrefs(params string[] lines)
    {
        // A unique name per call keeps tests from sharing a prefs file; with no lines, no file is
        // written and only the path comes back.
        string p = Path.Combine(Path.GetTempPath(), "tanks-hangar-" + Guid.NewGuid().ToString("N") + ".prefs");
        if (lines.Length > 0) File.WriteAllLines(p, lines);
        return p;
    }

    /// <summary>
    /// Crosshair colours are compared at 0.85 alpha, so expected colours get the same alpha before
    /// comparing.
    /// </summary>
    static Color Alpha(Color c) { c.a = 0.85f; return c; }

    // ---------- the jobs, through the screen ----------

    [Fact]
    public void SelectingATankRebuildsTheStandAndTheSelectedBlock()
    {
        using var run = new GameRun();
        run.Do("frames 1");
        // Taken before the click so the test can check that the old display tank was destroyed,
        // not reused.
        HangarSpin before = Object.FindFirstObjectByType<HangarSpin>();
        run.Do("click Выбрать K-J456LY (Германия)");
        HangarSpin stand = Object.FindFirstObjectByType<HangarSpin>();
        Assert.True(before == null);   // the old display tank is gone
        // K-J456LY is artillery: the stand now carries a casemate instead of a turret.
        Assert.Contains(stand.GetComponentsInChildren<Transform>(), t => t.name == "Casemate");
        Assert.Equal(4, GarageData.Selected);
        Assert.Contains("\"Выбранный танк: K-J456LY\"", run.Drawn);
        Assert.Contains("\"Выбрать Т-34 (Россия)\"", run.Drawn);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void UpgradingSpendsItsCostAndRaisesTheLevel()
    {
        using var run = new GameRun();
        // 1500 starting coins minus the first upgrade's 1000 leaves 500, and the next level's
        // price shows as 2000.
        run.Do("click Улучшить Т-34 — 1000");
        Assert.Equal(500, GarageData.Coins);
        Assert.Equal(1, GarageData.UpgradeLevel(0));
        Assert.StartsWith("Монеты: 500   ", Figures);
        Assert.Contains("\"Россия · улучшение 1/5\"", run.Drawn);
        Assert.Contains("\"Урон: 137–202\"", run.Drawn);
        Assert.Contains("\"Улучшить Т-34 — 2000\"", run.Drawn);
    }

    [Fact]
    public void ResearchOpensOnceTheTopTankIsMaxedAndSelectsTheNewTank()
    {
        using var run = new GameRun();
        // 25000 coins pays 15000 for five upgrades plus 10000 for research, leaving exactly 0.
        GarageData.Coins = 25000;
        GarageData.Xp = 10000;
        run.Do("frames 1");
        // The research button sits in the same rect disabled and enabled, so the two assertions
        // differ only in state.
        Assert.Contains("button(disabled) [226,158,198,24] \"Исследовать Т-34-85 — 10000\"", run.Drawn);
        for (int i = 0; i < 5; i++) run.Do("click Улучшить Т-34");   // 1000+2000+…+5000
        Assert.Contains("\"Максимальный уровень улучшения\"", run.Drawn);
        Assert.Contains("button [226,158,198,24] \"Исследовать Т-34-85 — 10000\"", run.Drawn);
        run.Do("click Исследовать Т-34-85");
        Assert.Equal(1, GarageData.Selected);
        Assert.True(GarageData.IsResearched(1));
        Assert.StartsWith("Монеты: 0   Опыт: 0   ", Figures);
        Assert.Contains("\"Выбранный танк: Т-34-85\"", run.Drawn);
        Assert.Contains("\"Исследовать ИС-2-II-2 — 10000\"", run.Drawn);
    }

    [Fact]
    public void TheFourExchangesMoveTheFigures()
    {
        using var run = new GameRun();
        var steps = new (string button, string figures)[]
        {
            ("1000 монет → 4000 опыта", "Монеты: 500   Опыт: 5500   Золото: 2000"),
            ("4000 опыта → 1000 монет", "Монеты: 1500   Опыт: 1500   Золото: 2000"),
            ("1 золото → 1000 монет", "Монеты: 2500   Опыт: 1500   Золото: 1999"),
            ("1 золото → 1000 опыта", "Монеты: 2500   Опыт: 2500   Золото: 1998"),
        };
        foreach (var (button, figures) in steps)
        {
            run.Do("click " + button);
            Assert.StartsWith(figures + "   ", Figures);
        }
    }

    [Fact]
    public void APremiumTankDoublesRewardsAndGildsTheCrosshair()
    {
        using var run = new GameRun();
        // Tiger-P costs exactly the 2000 starting gold, so buying it leaves 0; the purchase also
        // selects it.
        run.Do("click Купить Тигр-П — 2000 золота");
        Assert.True(GarageData.OwnsPremium(21));
        Assert.Equal(21, GarageData.Selected);
        Assert.Equal(0, GarageData.Gold);
        Assert.Equal(2, GarageData.RewardMult);
        Assert.Contains("\"Выбранный танк: Тигр-П\"", run.Drawn);
        Assert.DoesNotContain("Купить Тигр-П", run.Drawn);

        // Several commands in one string run in order: open battle, choose the mode, then draw two
        // frames so the HUD exists.
        run.Do("click Бой\nclick Выживание\nframes 2");
        List<GuiRecord> cross = Crosshair();
        Assert.Equal(2, cross.Count);
        // With a premium tank, both crosshair textures are drawn in SettingsData.Gold.
        Assert.All(cross, r => Assert.Equal(Alpha(SettingsData.Gold), r.Color));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SettingsApplyInBattleAndAreReadBackByTheNextRun()
    {
        string prefs = TempPrefs();
        try
        {
            using (var run = new GameRun(prefsFile: prefs))
            {
                // Dot crosshair in red, aim slider at its middle (3.25), scope slider at a quarter (1.875), fire key F, English.
                run.Do("click Настройки\nclick Точка\nclick Красный\nclickat 600 160\nclickat 520 200\nclick Клавиша огня: Space\nclick EN");
                Assert.Contains("button [322,46,150,32] \"Settings\"", run.Drawn);
                Assert.Contains("\"Crosshair: Dot · Red\"", run.Drawn);
                Assert.Contains("\"Fire key: F\"", run.Drawn);
                Assert.Contains("slider [440,150,320,20] \"\" = 3.25", run.Drawn);

                run.Do("click Battle\nclick Survival\nframes 2");
                GuiRecord dot = Assert.Single(Crosshair());
                // A 5 × 5 dot centred on 640, 360, which puts its corner at 637.5, 357.5.
                Assert.Equal(new Rect(637.5f, 357.5f, 5f, 5f), dot.Rect);
                // Palette index 1 is the colour this test picked, matching CrosshairColor 1 read
                // back below.
                Assert.Equal(Alpha(SettingsData.Palette[1].Item4), dot.Color);
                // 3.9 is 1.2 times the slider's 3.25.
                Assert.Equal(3.9f, GameRun.Gm.PlayerTurret.lookSensitivity, 4);
                Assert.Equal(SettingsData.AimFactor, GameRun.Gm.PlayerTurret.lookSensitivity);
                Assert.Equal(SettingsData.ScopeFactor, GameRun.Gm.PlayerTurret.sightSensitivity);
            }
            // A second run on the same file must load the saved language, sensitivities, fire key
            // and crosshair.
            using (var next = new GameRun(prefsFile: prefs))
            {
                next.Do("frames 1");
                Assert.Equal(Lang.EN, SettingsData.Language);
                Assert.Equal(3.25f, SettingsData.SensAim);
                Assert.Equal(1.875f, SettingsData.SensScope);
                Assert.Equal(KeyCode.F, SettingsData.FireKey);
                Assert.Equal((1, 1), (SettingsData.CrosshairStyle, SettingsData.CrosshairColor));
                Assert.Contains("\"Garage\"", next.Drawn);
            }
        }
        finally { File.Delete(prefs); }
    }

    [Fact]
    public void ThePlayersNameIsSavedAndShownOnTheirHealthBar()
    {
        using var run = new GameRun();
        run.Do("type 1 Tankist");
        Assert.Equal("Tankist", GarageData.PlayerName);
        // Prefs lines are key, type and value separated by tabs.
        Assert.Contains("pname\tstring\tTankist", File.ReadAllText(run.Prefs));
        run.Do("click Бой\nclick Выживание\nframes 2");
        Assert.Equal("Tankist", GameRun.Gm.PlayerTransform.GetComponent<HealthBar>().label);
        Assert.True(HasLabel("Tankist"));
    }

    [Fact]
    public void AClanIsCreatedForCoinsShownInBattleLeftAndJoined()
    {
        using var run = new GameRun();
        run.Do("click Клан\ntype 2 TAG\ntype 3 Wolves\nclick Создать клан — 10000 монет");
        // The click does nothing with 1500 coins, and the coins stay untouched.
        Assert.False(ClanData.HasClan);   // 1500 coins are not enough
        Assert.Equal(1500, GarageData.Coins);

        GarageData.Coins = 12000;
        run.Do("click Создать клан — 10000 монет");
        Assert.True(ClanData.HasClan);
        Assert.Equal(2000, GarageData.Coins);
        Assert.True(HasLabel("[TAG] Wolves"));
        // The tag prefix also stands in front of the player-name field.
        Assert.True(HasLabel("[TAG] "));   // in front of the name field

        run.Do("click Бой\nclick Выживание\nframes 2");
        // In battle the prefix goes in front of the default player name.
        Assert.True(HasLabel("[TAG] Игрок"));

        // R leaves the battle, so the next clicks reach the hangar's clan screen.
        run.Do("press R\nclick Клан\nclick Покинуть клан");
        Assert.False(ClanData.HasClan);
        Assert.Contains("\"Создать клан — 10000 монет\"", run.Drawn);

        run.Do("type 2 ABC\ntype 3 Bears\nclick Вступить в клан");
        Assert.Equal(("ABC", "Bears"), (ClanData.Tag, ClanData.Name));
        Assert.True(HasLabel("[ABC] Bears"));
        // Joining a clan costs nothing: coins stay at 2000 from before.
        Assert.Equal(2000, GarageData.Coins);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FriendsAndInvitesFollowTheButtons()
    {
        using var run = new GameRun();
        // The starting invites are Vasya_T34 and StalnoyKaput; one is accepted and one declined.
        run.Do("click Друзья\nclick Принять Vasya_T34\nclick Отклонить StalnoyKaput");
        Assert.Equal(new[] { "Vasya_T34" }, SocialData.Friends);
        Assert.Empty(SocialData.Invites);
        Assert.Contains("\"Приглашения (0)\"", run.Drawn);
        Assert.Contains("\"Удалить Vasya_T34\"", run.Drawn);

        run.Do("type 2 Petya\nclick Отправить приглашение");
        Assert.Contains("\"Отправленные (1)\"", run.Drawn);
        run.Do("click Отменить Petya");
        Assert.Empty(SocialData.Sent);

        run.Do("type 2 Kolya\nclick Добавить в друзья");
        Assert.Contains("\"Друзья (2)\"", run.Drawn);
        // Blocking removes Kolya from friends, and the second add is refused.
        run.Do("click Заблокировать\nclick Добавить в друзья");   // a blocked name can't be a friend
        Assert.Equal(new[] { "Vasya_T34" }, SocialData.Friends);
        Assert.Contains("\"Разблокировать Kolya\"", run.Drawn);
        // Once unblocked, Kolya can be added again; Vasya_T34 is removed first.
        run.Do("click Разблокировать Kolya\nclick Удалить Vasya_T34\nclick Добавить в друзья");
        Assert.Equal(new[] { "Kolya" }, SocialData.Friends);
        Assert.Contains("\"Чёрный список (0)\"", run.Drawn);
    }

    [Fact]
    public void ThePlatoonTakesThreeFriendsAndRidesOnTheAlliedTanks()
    {
        using var run = new GameRun();
        // Friends are added directly so the platoon buttons exist for them.
        foreach (string n in new[] { "Anna", "Boris", "Clara", "Dima" }) SocialData.AddFriend(n);
        run.Do("click Друзья\nclick Во взвод Anna\nclick Во взвод Boris\nclick Во взвод Clara\nclick Во взвод Dima");
        // The platoon holds three; Dima's invite is refused.
        Assert.Equal(new[] { "Anna", "Boris", "Clara" }, SocialData.Platoon);
        Assert.Contains("\"Взвод (3/3)\"", run.Drawn);
        run.Do("click Исключить Boris");
        Assert.Contains("\"Взвод (2/3)\"", run.Drawn);

        run.Do("click Бой\nclick Командный бой\nframes 2");
        // Team battle gives three allied tanks; the two remaining platoon members label two of
        // them and Boris, kicked out, labels none.
        string[] allies = Object.FindObjectsByType<HealthBar>(FindObjectsSortMode.None)
            .Where(b => b.name == "AllyTank").Select(b => b.label).ToArray();
        Assert.Equal(3, allies.Length);
        Assert.Contains("Anna", allies);
        Assert.Contains("Clara", allies);
        Assert.DoesNotContain("Boris", allies);
    }

    // ---------- the rules behind them ----------

    [Fact]
    public void UpgradeCostsGrowToTheMaximumAndResearchIsGated()
    {
        using var run = new GameRun();
        GarageData.Coins = 100000;
        GarageData.Xp = 100000;
        Assert.False(GarageData.ResearchNext(0));   // Т-34 not at 5/5 yet
        for (int lvl = 0; lvl < GarageData.MaxUpgrade; lvl++)
        {
            // Level n costs 1000 × (n + 1), so five levels cost 1000 + 2000 + … + 5000 = 15000,
            // leaving 85000.
            Assert.Equal(1000 * (lvl + 1), GarageData.UpgradeCost(0));
            Assert.True(GarageData.BuyUpgrade(0));
        }
        Assert.Equal(85000, GarageData.Coins);
        // At level 5 the purchase is refused and nothing is charged.
        Assert.False(GarageData.BuyUpgrade(0));
        Assert.Equal((5, 85000), (GarageData.UpgradeLevel(0), GarageData.Coins));
        GarageData.Coins = 999;
        // 999 coins is short of the 1000 first-level cost for tank 4.
        Assert.False(GarageData.BuyUpgrade(4));
        Assert.Equal((0, 999), (GarageData.UpgradeLevel(4), GarageData.Coins));

        // Research needs both 10000 coins and 10000 XP; a refusal spends nothing.
        (int coins, int xp)[] lacking = { (9999, 10000), (10000, 9999) };
        // Each case is exactly one short of the 10000 needed in one currency.
        foreach (var (c, x) in lacking)
        {
            GarageData.Coins = c; GarageData.Xp = x;
            Assert.False(GarageData.ResearchNext(0));
            Assert.Equal((c, x), (GarageData.Coins, GarageData.Xp));
            Assert.False(GarageData.IsResearched(1));
        }
        GarageData.Coins = 12000; GarageData.Xp = 10500;
        // 12000 and 10500 minus 10000 each leave 2000 and 500, and the new tank becomes selected.
        Assert.True(GarageData.ResearchNext(0));
        Assert.Equal((2000, 500, 1), (GarageData.Coins, GarageData.Xp, GarageData.Selected));
        Assert.False(GarageData.CanResearchNext(0));   // the new top tank is at 0/5
        Assert.True(GarageData.CanResearchNext(3));    // a branch with nothing open starts freely
    }

    [Fact]
    public void ExchangesRefuseBadAmountsAndChangeNothing()
    {
        using var run = new GameRun();
        Assert.False(GarageData.ExchangeCoinsToXp(0));
        Assert.False(GarageData.ExchangeCoinsToXp(-5));
        // 1501 coins is more than the 1500 held; likewise 1504 XP and 2001 gold exceed their
        // balances.
        Assert.False(GarageData.ExchangeCoinsToXp(1501));
        // 3 XP is refused outright.
        Assert.False(GarageData.ExchangeXpToCoins(3));
        Assert.False(GarageData.ExchangeXpToCoins(-4));
        Assert.False(GarageData.ExchangeXpToCoins(1504));
        Assert.False(GarageData.GoldToCoins(0));
        Assert.False(GarageData.GoldToCoins(-1));
        Assert.False(GarageData.GoldToCoins(2001));
        Assert.False(GarageData.GoldToXp(0));
        Assert.False(GarageData.GoldToXp(2001));
        Assert.Equal((1500, 1500, 2000), (GarageData.Coins, GarageData.Xp, GarageData.Gold));
        // Only whole coins: 10 XP give 2 coins and keep 2 XP.
        Assert.True(GarageData.ExchangeXpToCoins(10));
        Assert.Equal((1502, 1492), (GarageData.Coins, GarageData.Xp));
    }

    [Fact]
    public void PremiumTanksCostGoldAndAreBoughtOnce()
    {
        using var run = new GameRun();
        Assert.False(GarageData.BuyPremium(0));    // not a premium tank
        Assert.False(GarageData.BuyPremium(-1));
        // Indices below 0 or at TankCount are refused, not thrown on.
        Assert.False(GarageData.BuyPremium(GarageData.TankCount));
        GarageData.Gold = 1999;
        Assert.False(GarageData.BuyPremium(20));
        Assert.Equal(1999, GarageData.Gold);
        Assert.False(GarageData.OwnsPremium(20));

        GarageData.Gold = 4000;
        Assert.True(GarageData.BuyPremium(20));
        Assert.Equal(2000, GarageData.Gold);
        // A bought premium tank comes already at level 5 and sets the reward multiplier to 2.
        Assert.Equal((20, 5, 2), (GarageData.Selected, GarageData.UpgradeLevel(20), GarageData.RewardMult));
        Assert.False(GarageData.BuyPremium(20));
        Assert.Equal(2000, GarageData.Gold);
    }

    [Fact]
    public void LoadResetsTheEconomyAndDropsPremiumTanksOnlyOnce()
    {
        // Prefs lines as key, type and value separated by tabs; front0 set to -1 goes with the
        // first file only.
        string[] money = { "coins\tint\t50000", "xp\tint\t40000", "gold\tint\t3000" };
        string prefs = TempPrefs(money.Append("front0\tint\t-1").ToArray());
        try
        {
            using (new GameRun(prefsFile: prefs))
            {
                // With no reset flags in the file, loading overwrites the saved money with the
                // starting 1500, 1500 and 2000.
                Assert.Equal((1500, 1500, 2000), (GarageData.Coins, GarageData.Xp, GarageData.Gold));
                Assert.True(GarageData.IsResearched(0));    // starter tanks granted
                Assert.False(GarageData.IsResearched(12));  // branch 3 stays closed
            }

            // With the reset and grant flags already set, money is kept, but the saved premium
            // list is still dropped on this load.
            File.WriteAllLines(prefs, money.Concat(new[] { "ecoReset2\tint\t1", "ecoReset3\tint\t1",
                "grantStarters1\tint\t1", "prem_owned\tstring\t20;21" }));
            using (new GameRun(prefsFile: prefs))
            {
                Assert.Equal((50000, 40000, 3000), (GarageData.Coins, GarageData.Xp, GarageData.Gold));
                Assert.False(GarageData.OwnsPremium(20));
                Assert.False(GarageData.OwnsPremium(21));
                Assert.True(GarageData.BuyPremium(20));
            }
            using (new GameRun(prefsFile: prefs))
            {
                // The purchase from the run before survives this third load; 3000 gold minus 2000
                // leaves 1000.
                Assert.True(GarageData.OwnsPremium(20));   // grantFlame1 ran already
                Assert.Equal((50000, 1000), (GarageData.Coins, GarageData.Gold));
            }
        }
        finally { File.Delete(prefs); }
    }

    [Fact]
    public void ClanCreateRefusesWithoutSpending()
    {
        using var run = new GameRun();
        GarageData.Coins = 9999;
        // 9999 coins is one short of the 10000 price.
        Assert.False(ClanData.Create("TAG", "Wolves", 2, true));
        GarageData.Coins = 20000;
        // A blank tag or empty name is refused even when there are coins for it.
        Assert.False(ClanData.Create("  ", "Wolves", 2, true));
        Assert.False(ClanData.Create("TAG", "", 2, true));
        Assert.False(ClanData.HasClan);
        Assert.Equal(20000, GarageData.Coins);

        Assert.True(ClanData.Create(" TAG ", "Wolves ", 2, true));
        // Tag and name are trimmed, the prefix is built from the trimmed tag, and 10000 is spent.
        Assert.Equal(("[TAG] ", "Wolves", 10000), (ClanData.Prefix, ClanData.Name, GarageData.Coins));
        // A second Create is refused while in a clan, without spending.
        Assert.False(ClanData.Create("NEW", "Bears", 3, false));   // already in a clan
        Assert.Equal(("TAG", 10000), (ClanData.Tag, GarageData.Coins));
    }

    [Fact]
    public void SocialRulesKeepBlockedNamesOutAndThePlatoonSmall()
    {
        using var run = new GameRun();
        // Once blocked, a name cannot become a friend, receive an invite, or be accepted from
        // Invites; accepting it still takes it off Invites.
        SocialData.Block("Troll");
        SocialData.AddFriend("Troll");
        SocialData.SendInvite("Troll");
        SocialData.Invites.Add("Troll");   // an invite arriving from a blocked player
        SocialData.AcceptInvite("Troll");
        Assert.DoesNotContain("Troll", SocialData.Friends);
        Assert.DoesNotContain("Troll", SocialData.Sent);
        Assert.DoesNotContain("Troll", SocialData.Invites);

        // Accepting moves Vasya_T34 from Invites to Friends and leaves the other starting invite.
        SocialData.AcceptInvite("Vasya_T34");
        Assert.Equal(new[] { "StalnoyKaput" }, SocialData.Invites);
        Assert.Equal(new[] { "Vasya_T34" }, SocialData.Friends);
        SocialData.SendInvite("Vasya_T34");   // already a friend
        // A blank name is ignored, and no invite goes to someone who is already a friend.
        SocialData.AddFriend("  ");
        Assert.Empty(SocialData.Sent);
        Assert.Single(SocialData.Friends);

        // The duplicate A is ignored and D finds the platoon full at three.
        foreach (string n in new[] { "A", "B", "A", "C", "D" }) SocialData.InviteToPlatoon(n);
        Assert.Equal(new[] { "A", "B", "C" }, SocialData.Platoon);
        SocialData.KickFromPlatoon("B");
        // Kicking B frees a seat, and D fills it at the end of the list.
        SocialData.InviteToPlatoon("D");
        Assert.Equal(new[] { "A", "C", "D" }, SocialData.Platoon);
    }
}
