using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The eight battle modes, each started as the hangar's buttons do (the Бой tab, then the mode),
/// read from the HUD and the game state; then the rules every battle ending rests on.
/// </summary>
public class BattleModeTests
{
    static GameManager Gm => GameRun.Gm;

    // Boots the game and runs the hangar commands; the last click's battle is built in the next frames.
    static GameRun Start(string commands) => new GameRun().Do(commands + "\nframes 2");

    // Living units of a side, in spawn order (the player's own tank first).
    static Health[] Side(Team team) => TankRegistry.Tanks.Where(h => h != null && h.team == team && h.current > 0f).ToArray();

    static void Kill(Health h) => h.TakeDamage(h.current);

    // A unit that no stray shell can decide the test with.
    static void Unkillable(Health h) { h.maxHealth = 1e9f; h.current = 1e9f; }

    // Drops a tank (or truck) onto the ground at x, z as if it had driven there.
    static void Put(Transform t, float x, float z) => t.position = new Vector3(x, MapBuilder.Height(x, z) + 0.8f, z);

    // The clock's last second, run in frames.
    static void RunOutClock(GameRun run) { Gm.TimeLeft = 1f; run.Do("seconds 1.1"); }

    // True when the last frame drew a control with exactly this text.
    static bool Shows(string text) => Engine.LastGui.Any(r => r.Text == text);

    // The result screen's body (the lines under the headline).
    static string ResultBody => Engine.LastGui.Select(r => r.Text).First(t => t != null && t.Contains("Нажмите R"));

    static void Ends(GameRun run, string head, bool won)
    {
        run.Do("frames 1");
        Assert.True(Gm.GameOver);
        Assert.Equal(won, Gm.Won);
        Assert.True(Shows(head), head + " not on screen:\n" + run.Drawn);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SurvivalSendsOneT34AWaveAndPaysEachKillUntilThePlayerDies()
    {
        // a premium tank doubles the rewards
        using var run = Start("click Купить Т-34 Гвардия\nclick Бой\nclick Выживание");
        Assert.Equal(2, GarageData.RewardMult);
        Health first = Side(Team.Enemy).Single();
        Assert.Equal(TankStats.T34.damageMin, first.GetComponent<EnemyAI>().damageMin);
        Assert.True(Shows("Волна: 1") && Shows("Очки: 0"));

        int coins = GarageData.Coins, xp = GarageData.Xp;
        Kill(first);
        run.Do("frames 1");
        Assert.True(Shows("Очки: 100"));
        Assert.Equal((coins + 200, xp + 200), (GarageData.Coins, GarageData.Xp));
        run.Do("seconds 2.4");
        Assert.True(Shows("Волна: 1") && Side(Team.Enemy).Length == 0);
        run.Do("seconds 0.2");
        Assert.True(Shows("Волна: 2"));
        Assert.NotEqual(first, Side(Team.Enemy).Single());

        Kill(Gm.PlayerHealth);
        Ends(run, "ПОРАЖЕНИЕ", false);
    }

    [Fact]
    public void TeamBattleNamesAlliesAfterThePlatoonAndIsWonByKillsOrOnTime()
    {
        using var run = Start("click Друзья\ntype 2 Ivan\nclick Добавить в друзья\nclick Во взвод Ivan\n"
            + "type 2 Petr\nclick Добавить в друзья\nclick Во взвод Petr\nclick Бой\nclick Командный бой");
        string[] allies = Side(Team.Player).Skip(1).Select(h => h.GetComponent<HealthBar>().label).ToArray();
        Assert.Equal(3, allies.Length);
        Assert.Equal(new[] { "Ivan", "Petr" }, allies.Take(2));
        Assert.False(string.IsNullOrEmpty(allies[2]));
        Assert.True(Shows("Наши: 4   Враги: 4") && Shows("5:00"));
        run.Do("seconds 1");
        Assert.True(Shows("4:59"));

        int coins = GarageData.Coins;
        foreach (Health e in Side(Team.Enemy)) Kill(e);
        Ends(run, "ПОБЕДА!", true);
        Assert.Equal(400, Gm.Score);
        Assert.Equal(coins + 200, GarageData.Coins);

        // a tie in surviving tanks when the clock runs out is a win
        run.Do("press R\nclick Командный бой\nframes 2");
        RunOutClock(run);
        Ends(run, "ПОБЕДА по времени", true);

        run.Do("press R\nclick Командный бой\nframes 2");
        Kill(Side(Team.Player)[1]);
        RunOutClock(run);
        Ends(run, "ПОРАЖЕНИЕ по времени", false);
    }

    [Fact]
    public void HideIsSurvivedWhenTheThreeMinutesRunOut()
    {
        using var run = Start("click Бой\nclick Прятки");
        Assert.True(Shows("Наши: 1   Враги: 4") && Shows("3:00"));
        Unkillable(Gm.PlayerHealth);
        int coins = GarageData.Coins;
        run.Do("seconds 1");
        Assert.True(Shows("2:59"));
        RunOutClock(run);
        Ends(run, "ВЫ ВЫЖИЛИ!", true);
        Assert.Equal(coins + 150, GarageData.Coins);
    }

    [Fact]
    public void BossIsEitherThePlayerOrARobotThatWalksShootsAndFalls()
    {
        using var run = new GameRun();
        // the 50/50 draw: seed 1 makes the player the boss, seed 2 sets the robot against them
        run.Do("click Бой");
        UnityEngine.Random.InitState(1);
        run.Do("click Босс\nframes 2");
        Assert.True(Gm.playerIsBoss);
        Assert.Equal(25000f, Gm.PlayerHealth.maxHealth);
        Assert.Null(Object.FindFirstObjectByType<BossMech>());
        Assert.True(Shows("Наши: 1   Враги: 5") && Shows("5:00"));
        int coins = GarageData.Coins;
        RunOutClock(run);
        Ends(run, "ПОБЕДА — босс выжил!", true);
        Assert.Equal(coins + 250, GarageData.Coins);

        run.Do("press R");
        UnityEngine.Random.InitState(2);
        run.Do("click Босс\nframes 2");
        Assert.False(Gm.playerIsBoss);
        Assert.True(Shows("Наши: 5   Враги: 1"));
        BossMech mech = Object.FindFirstObjectByType<BossMech>();
        Health robot = mech.GetComponent<Health>();
        Assert.Equal((25000f, "РОБОТ-БОСС"), (robot.current, mech.GetComponent<HealthBar>().label));

        // it walks south at the allies and its cannon hurts them
        float z0 = mech.transform.position.z;
        run.Do("seconds 1");
        Assert.True(mech.transform.position.z < z0 - 1f, "robot did not walk: " + mech.transform.position);
        Assert.Contains(Side(Team.Player), h => h.LastAttacker == mech.gameObject && h.current < h.maxHealth);

        // a shell from the player's gun turned at it
        Transform muzzle = Gm.PlayerTurret.muzzle;
        muzzle.rotation = Quaternion.LookRotation(mech.transform.position + Vector3.up * 1.65f - muzzle.position);
        float before = robot.current;
        Projectile.Fire(muzzle, Team.Player, Gm.PlayerTransform.gameObject, 400f, 900f, Color.white, 0f, ShellType.AP);
        run.Do("frames 5");
        Assert.Equal(Gm.PlayerTransform.gameObject, robot.LastAttacker);
        Assert.True(robot.current < before);

        GarageData.WinStreak = 0; // no streak bonus in the pay
        coins = GarageData.Coins;
        Kill(robot);
        Ends(run, "ПОБЕДА!", true);
        Assert.Equal(100, Gm.Score);
        Assert.Equal(coins + 250, GarageData.Coins);
    }

    [Fact]
    public void HuntChasesFiveHarmlessRabbitsOrRunsFromFiveHunters()
    {
        using var run = Start("click Бой\nclick Охотник\nclick Охота");
        Health[] rabbits = Side(Team.Enemy);
        Assert.Equal(5, rabbits.Length);
        Assert.All(rabbits, r => Assert.True(r.GetComponent<EnemyAI>().noFire && r.maxHealth == TankStats.X47.maxHealth
            && r.GetComponent<HealthBar>().label == "Заяц"));
        Assert.True(Shows("Наши: 1   Враги: 5") && Shows("3:00"));
        int coins = GarageData.Coins;
        foreach (Health r in rabbits) Kill(r);
        Ends(run, "ПОБЕДА!", true);
        Assert.Equal(coins + 300, GarageData.Coins);

        run.Do("press R\nclick Заяц\nclick Охота\nframes 2");
        Assert.True(Gm.HuntAsRabbit);
        Assert.True(Gm.PlayerHealth.maxHealth == TankStats.X47.maxHealth && Gm.PlayerDrive.wheeled);
        Assert.Equal(5, Side(Team.Enemy).Count(h => !h.GetComponent<EnemyAI>().noFire));
        Unkillable(Gm.PlayerHealth);
        GarageData.WinStreak = 0;
        coins = GarageData.Coins;
        RunOutClock(run);
        Ends(run, "ВЫ УБЕЖАЛИ!", true);
        Assert.Equal(coins + 1000, GarageData.Coins);
    }

    [Fact]
    public void DestroyGivesTheDinoTwoMinutesAgainstEight()
    {
        using var run = Start("click Бой\nclick Уничтожение");
        Assert.Equal(0, GarageData.Selected);
        Assert.True(Gm.PlayerHealth.maxHealth == TankStats.DINO.maxHealth && Gm.PlayerTurret.flame);
        Assert.True(Shows("Наши: 1   Враги: 8") && Shows("2:00"));
        Unkillable(Gm.PlayerHealth);
        int coins = GarageData.Coins;
        RunOutClock(run);
        Ends(run, "ВРЕМЯ ВЫШЛО — не всех уничтожил", false);
        Assert.Equal(coins, GarageData.Coins);
    }

    [Fact]
    public void CaptureTheFlagIsWonByBringingTheNorthFlagHome()
    {
        using var run = Start("click Бой\nclick Захват флага");
        Assert.True(Shows("Забери вражеский флаг (север) и привези на свою базу (юг)"));
        Flag flag = Object.FindFirstObjectByType<Flag>();
        Assert.Equal(new Vector2(0f, 50f), new Vector2(flag.transform.position.x, flag.transform.position.z));
        Assert.False(flag.Carried);
        int coins = GarageData.Coins;

        Put(Gm.PlayerTransform, 1f, 49f);
        run.Do("frames 2");
        Assert.True(flag.Carried);
        Put(Gm.PlayerTransform, 0f, -50f);
        run.Do("frames 1");
        Assert.True(flag.transform.position.z < -45f);
        Ends(run, "ФЛАГ ЗАХВАЧЕН!", true);
        Assert.Equal(coins + 300, GarageData.Coins);
    }

    [Fact]
    public void ConvoyIsDeliveredWhenTheTruckReachesTheBaseAndLostWhenItDies()
    {
        using var run = Start("click Бой\nclick Конвой");
        ConvoyTruck truck = Object.FindFirstObjectByType<ConvoyTruck>();
        Assert.True(Shows("Наши: 4   Враги: 5") && Shows("4:00"));
        Assert.Equal("Конвой", truck.GetComponent<HealthBar>().label);
        // the player drives off the road; the truck drives itself the 110 m north
        Put(Gm.PlayerTransform, 30f, -30f);
        Unkillable(truck.GetComponent<Health>());
        int coins = GarageData.Coins;
        run.Do("seconds 26");
        Assert.True(truck.transform.position.z > 47f, "truck stopped at " + truck.transform.position);
        Ends(run, "КОНВОЙ ДОСТАВЛЕН!", true);
        Assert.Equal(coins + 300, GarageData.Coins);

        run.Do("press R\nclick Конвой\nframes 2");
        Kill(Object.FindFirstObjectByType<ConvoyTruck>().GetComponent<Health>());
        Ends(run, "КОНВОЙ УНИЧТОЖЕН", false);
    }

    [Fact]
    public void ABuildingStopsATankDrivingAtItButNotTheTruckThatStartsInsideIt()
    {
        using var run = Start("click Бой\nclick Конвой");
        ConvoyTruck truck = Object.FindFirstObjectByType<ConvoyTruck>();
        Vector3 start = truck.transform.position;
        GameObject house = GameObject.CreatePrimitive(PrimitiveType.Cube);
        house.transform.position = start + new Vector3(0f, 0f, 4f);   // over the truck's front half
        house.transform.localScale = new Vector3(7f, 8f, 7f);

        // the player drives at a wall 8 m ahead and stops at it
        Transform p = Gm.PlayerTransform;
        Put(p, 30f, -30f);
        p.rotation = Quaternion.identity;
        GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.transform.position = p.position + new Vector3(0f, 0f, 8f);
        wall.transform.localScale = new Vector3(8f, 6f, 1f);
        run.Do("hold W\nseconds 3");
        float gap = wall.transform.position.z - 0.5f - p.GetComponent<Collider>().bounds.max.z;
        Assert.True(gap > 0f && gap < 0.5f, "gap " + gap);
        Assert.True(truck.transform.position.z > start.z + 8f, "truck stopped at " + truck.transform.position);
        Assert.Empty(Engine.Exceptions);
    }

    // Wins a hunt from the hangar's battle tab (all rabbits shot) with the given streak before
    // it; returns the result screen's body and goes back to the hangar.
    static string WinHunt(GameRun run, int streak)
    {
        GarageData.WinStreak = streak;
        run.Do("click Охота\nframes 2");
        foreach (Health r in Side(Team.Enemy)) Kill(r);
        Ends(run, "ПОБЕДА!", true);
        string body = ResultBody;
        run.Do("press R");
        return body;
    }

    [Fact]
    public void WinStreakPaysOneBonusPerStepLargestFirstAndALossResetsIt()
    {
        // a premium tank: m = 2; a hunt win pays 300 × m
        using var run = Start("click Купить Т-34 Гвардия\nclick Бой");
        var ladder = new (int before, int coins, int xp, int gold, string line)[]
        {
            (0, 600, 600, 0, "Серия побед: 1"),
            (1, 800, 600, 0, "Серия 2! +200 монет"),
            (5, 600, 800, 0, "Серия 6! +200 опыта"),
            (14, 600, 1000, 0, "Серия 15! +400 опыта"),
            (29, 600, 600, 5, "Серия 30! +5 золота"),
            (199, 600, 600, 100, "Серия 200 побед! +100 золота"),
        };
        for (int i = 0; i < ladder.Length; i++)
        {
            var s = ladder[i];
            int c = GarageData.Coins, x = GarageData.Xp, g = GarageData.Gold;
            string body = WinHunt(run, s.before);
            Assert.StartsWith(s.line + "\nЭкипаж: +" + 5 * (i + 1) + "% к опыту бойцов\n", body);
            Assert.Equal((s.coins, s.xp, s.gold), (GarageData.Coins - c, GarageData.Xp - x, GarageData.Gold - g));
            Assert.Equal(s.before + 1, PlayerPrefs.GetInt("winstreak", -1));
        }

        // crew skill stops at its 0.5 cap; the streak is still saved
        GarageData.CrewSkill = 0.45f;
        Assert.StartsWith("Серия побед: 11\nЭкипаж: +50% к опыту бойцов\n", WinHunt(run, 10));
        Assert.StartsWith("Серия побед: 13\nОчки:", WinHunt(run, 12));
        Assert.Equal((0.5f, 13), (GarageData.CrewSkill, PlayerPrefs.GetInt("winstreak", -1)));

        // at the cap reloads take 75%; a loss resets the streak and pays nothing
        run.Do("click Охота\nframes 2");
        Assert.Equal(TankStats.PREM_GUARD.reloadTime * 0.75f, Gm.PlayerTurret.fireCooldown, 3);
        int coins = GarageData.Coins;
        Kill(Gm.PlayerHealth);
        Ends(run, "ПОРАЖЕНИЕ", false);
        Assert.Equal((0, 0, coins), (GarageData.WinStreak, PlayerPrefs.GetInt("winstreak", -1), GarageData.Coins));

        // dying in Survival leaves the streak alone
        run.Do("press R\nclick Выживание\nframes 2");
        GarageData.WinStreak = 4;
        Kill(Gm.PlayerHealth);
        Ends(run, "ПОРАЖЕНИЕ", false);
        Assert.Equal(4, GarageData.WinStreak);
    }

    [Fact]
    public void ABattleEndsAndPaysOnlyOnce()
    {
        // the flag reaches the base in the same frame as the last enemy dies: one win, 150 coins
        using var run = Start("click Бой\nclick Захват флага");
        Flag flag = Object.FindFirstObjectByType<Flag>();
        Put(Gm.PlayerTransform, 0f, 50f);
        run.Do("frames 2");
        Assert.True(flag.Carried);
        int coins = GarageData.Coins;
        Put(Gm.PlayerTransform, 0f, -50f);
        foreach (Health e in Side(Team.Enemy)) Kill(e);
        Ends(run, "ПОБЕДА!", true);
        // a timeout after the win changes nothing
        Gm.TimeLeft = 0f;
        run.Do("seconds 1");
        Assert.True(Shows("ПОБЕДА!") && !Shows("ФЛАГ ЗАХВАЧЕН!") && !Shows("ВРЕМЯ ВЫШЛО — флаг не захвачен"));
        Assert.Equal((coins + 150, 1), (GarageData.Coins, GarageData.WinStreak));

        // the convoy arrives, then a late shell kills the truck and the player: still delivered
        run.Do("press R\nclick Конвой\nframes 2");
        GarageData.WinStreak = 0;
        coins = GarageData.Coins;
        ConvoyTruck truck = Object.FindFirstObjectByType<ConvoyTruck>();
        Put(truck.transform, 0f, 52f);
        run.Do("frames 2");
        Kill(truck.GetComponent<Health>());
        Kill(Gm.PlayerHealth);
        Ends(run, "КОНВОЙ ДОСТАВЛЕН!", true);
        Assert.False(Shows("КОНВОЙ УНИЧТОЖЕН") || Shows("ПОРАЖЕНИЕ"));
        Assert.Equal((coins + 300, 1), (GarageData.Coins, GarageData.WinStreak));
    }
}
