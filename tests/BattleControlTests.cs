/*
 * Drives whole battles through GameRun scripts of key, mouse, axis and touch commands, then checks
 * both game state and the lines the GUI drew. Each test starts with Start. Later sections set
 * GarageData.Selected and call Battle again on the same run, so coins, streaks and settings carry
 * across battles. Calm and EnemyAhead freeze the AI so that only player input changes things.
 * Line, Rec and Tap search the drawn text and the Engine.LastGui records. Every test ends by
 * asserting Engine.Exceptions is empty, so an exception logged anywhere in the run fails it.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Mode = GameManager.GameMode;

/// <summary>The battle as a player drives it: keys, mouse and touches in, what the game does and draws out.</summary>
public class BattleControlTests
{
    /// <summary>
    /// Every test reads the manager through GameRun.Gm on each access, so after a new Battle call
    /// it reaches that battle's objects; locals such as arty have to be read again.
    /// </summary>
    static GameManager Gm => GameRun.Gm;

    // Boots, picks the player's tank by its catalog index and starts the battle as the hangar's button does.
    static GameRun Start(int tank, Mode mode)
    {
        var run = new GameRun();
        // One frame is stepped before anything is selected, and GarageData.Selected is set before
        // Battle, the same order the later reselect-then-Battle steps use.
        run.Do("frames 1");
        GarageData.Selected = tank;
        return run.Battle(mode);
    }

    /// <summary>
    /// Returns every active object of type T in no set order; the tests use it to count
    /// projectiles, smoke screens and drones and to reach all AI controllers.
    /// </summary>
    static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    /// <summary>
    /// Filtered fresh on every read, so a killed tank drops out and Enemies[0] then names another
    /// tank.
    /// </summary>
    static Health[] Enemies => TankRegistry.Tanks.Where(h => h.team == Team.Enemy && h.current > 0f).ToArray();

    // AI tanks stand still and hold fire, so the player's own actions are all that happens.
    static void Calm() { foreach (var ai in All<EnemyAI>()) ai.passive = true; }

    // Puts an enemy (standing still) dist units straight ahead of the player, facing the same way.
    static Health EnemyAhead(float dist)
    {
        // Takes the first living enemy, so this throws when every enemy is already dead.
        Health h = Enemies[0];
        // Marks this one tank passive even in a test that never called Calm.
        h.GetComponent<EnemyAI>().passive = true;
        Transform p = Gm.PlayerTransform;
        // Copying the player's rotation puts the enemy facing away from the player's gun; with
        // dist 8 it stands 8 units along the hull's forward, not the turret's.
        h.transform.SetPositionAndRotation(p.position + p.forward * dist, p.rotation);
        return h;
    }

    /// <summary>
    /// Returns null when no drawn line contains part, and an Assert.Matches on that null then fails
    /// the test.
    /// </summary>
    static string Line(GameRun run, string part) => run.Drawn.Split('\n').FirstOrDefault(l => l.Contains(part));
    /// <summary>
    /// First throws when no record has exactly this text, so a missing label fails the test here.
    /// </summary>
    static GuiRecord Rec(string text) => Engine.LastGui.First(r => r.Text == text);

    [Fact]
    public void DrivingEngineModeAndTheSingleShotGunWithShellSightLockAndCockpit()
    {
        using var run = Start(12, Mode.Hide);   // ИС-1: one shell, engine modes
        Calm();
        Transform p = Gm.PlayerTransform;
        Vector3 start = p.position;
        // Yaw must land between 5 and 90 degrees, which rules out readings near 360 that a left
        // turn would give.
        run.Do("hold W\nhold D\nseconds 2\nrelease D\nseconds 1");
        Assert.True(p.position.z - start.z > 2f && p.eulerAngles.y > 5f && p.eulerAngles.y < 90f, $"{p.position} {p.eulerAngles}");
        // The speed readout must be a positive whole number inside its quotes.
        Assert.Matches("\"[1-9]\\d* км/ч\"", Line(run, "км/ч"));
        // Three seconds of S after releasing W must brake through zero into reverse, so
        // CurrentSpeed ends below zero.
        run.Do("release W\nhold S\nseconds 3");
        Assert.True(Gm.PlayerDrive.CurrentSpeed < 0f);
        run.Do("release S\nseconds 2");
        // After two idle seconds the label still shows the normal mode, so only the X press
        // switches it.
        Assert.Contains("Двигатель: ОБЫЧНАЯ (X)", run.Drawn);
        run.Do("press X");
        Assert.True(Gm.PlayerDrive.MegaMode);
        Assert.Contains("Двигатель: МЕГА СКОРОСТЬ (X)", run.Drawn);

        TurretController tc = Gm.PlayerTurret;
        Assert.Contains("\"ГОТОВ\"", run.Drawn);
        Assert.Contains("Снаряд (C): Бронебойный", run.Drawn);
        // Holding Space for one frame and releasing it makes one trigger pull; the shell must
        // still be within 40 units of the muzzle afterwards.
        run.Do("hold Space\nframes 1\nrelease Space\nframes 1");
        Assert.Contains(All<Projectile>(), s => Vector3.Distance(s.transform.position, tc.muzzle.position) < 40f);
        Assert.Matches("\"\\d\\.\\d\"", Line(run, "[600,374"));      // seconds of reload under the crosshair
        // If the extra press had fired, the timer would restart; a smaller value shows it kept
        // counting down.
        float left = tc.ReloadSecondsLeft;
        run.Do("press Space");
        Assert.True(tc.ReloadSecondsLeft < left);                   // no second shot while reloading
        // Two and a half seconds are enough for the gun to read ready again.
        run.Do("seconds 2.5");
        Assert.Contains("\"ГОТОВ\"", run.Drawn);
        run.Do("press C");
        Assert.Equal(ShellType.HE, tc.Shell);
        Assert.Contains("Снаряд (C): Фугас", run.Drawn);

        float yaw = tc.LookYaw;
        run.Do("axis MouseX 1 10\nseconds 2");
        // The axis command totals 10 mouse units, so the yaw must grow by exactly 10 × AimFactor
        // (15 degrees if AimFactor is 1.5). The two seconds let the turret settle on that yaw
        // within a tenth of a degree.
        Assert.Equal(yaw + 10f * SettingsData.AimFactor, tc.LookYaw, 2);
        Assert.Equal(tc.LookYaw, tc.turret.eulerAngles.y, 1);

        // Mouse1 toggles the scope: this press enters it and the later press leaves it.
        run.Do("press Mouse1");
        Assert.True(tc.IsSighting);
        Assert.Contains("\"x5.6\"", run.Drawn);                     // the scope's magnification
        // One scroll step raises the magnification shown under the sight to the next value.
        run.Do("axis ScrollWheel 1 1\nframes 1");
        Assert.Contains("\"x7.2\"", run.Drawn);
        run.Do("press Mouse1\nseconds 1");
        Assert.False(tc.IsSighting);

        EnemyAhead(8f);
        // Thirty frames pass before Mouse2 so the aim can settle on the enemy 8 units ahead; a
        // second Mouse2 drops the lock.
        run.Do("frames 30\npress Mouse2");
        Assert.True(tc.HasLock);
        run.Do("press Mouse2");
        Assert.False(tc.HasLock);

        run.Do("press V\nseconds 1");
        Assert.True(tc.CockpitView);
        // In cockpit view the main camera sits within 3 units of the muzzle.
        Assert.True(Vector3.Distance(Camera.main.transform.position, tc.muzzle.position) < 3f);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DoubleBarrelDrumFlameAndWheelsEachWorkTheirWay()
    {
        using var run = Start(2, Mode.Hide);    // ИС-2-II-2: two barrels, turn about
        Calm();
        Assert.Contains("Барабан: 2/2", run.Drawn);
        TurretController tc = Gm.PlayerTurret;
        // A shell is still at its muzzle at the end of the frame that fired it: one from each barrel.
        run.Do("hold Space\nframes 1");
        // Single throws unless exactly one projectile exists, so this also proves one Space frame
        // fires only one barrel.
        Vector3 first = All<Projectile>().Single().transform.position;
        run.Do("release Space\nframes 1\nhold Space\nframes 1\nrelease Space");
        // The second shell is picked as a different projectile within 1 unit of where the first
        // one was seen, which finds the shell fired from the neighbouring muzzle.
        Vector3 second = All<Projectile>().Single(s => s.transform.position != first && Vector3.Distance(s.transform.position, first) < 1f).transform.position;
        // Sorting both pairs by x compares them without regard to which barrel fired first.
        Assert.Equal(new[] { tc.muzzle.position, tc.muzzle2.position }.OrderBy(v => v.x), new[] { first, second }.OrderBy(v => v.x));
        Assert.Contains("Барабан: 0/2", run.Drawn);
        // 2.2 seconds refill both charges.
        run.Do("seconds 2.2");
        Assert.Contains("Барабан: 2/2", run.Drawn);

        GarageData.Selected = 14;               // ИС-3: drum of three
        // The same run starts a new battle, so the selection must be changed before Battle.
        run.Battle(Mode.Hide);
        Calm();
        Assert.Contains("Барабан: 3/3", run.Drawn);
        // Holding Space for 1.2 seconds empties all three drum shots.
        run.Do("hold Space\nseconds 1.2\nrelease Space\nframes 2");
        Assert.Contains("Барабан: 0/3", run.Drawn);
        run.Do("seconds 3");
        // The drum does not refill one shot at a time: it still reads 0/3 after 3 seconds and
        // reads 3/3 only after 6.2 seconds in all.
        Assert.Contains("Барабан: 0/3", run.Drawn);
        run.Do("seconds 3.2");
        Assert.Contains("Барабан: 3/3", run.Drawn);

        GarageData.Selected = 16;               // M3678E4: flamethrower
        run.Battle(Mode.Hide);
        Calm();
        Assert.DoesNotContain("Снаряд (C)", run.Drawn);
        Health target = EnemyAhead(7f);
        float hp = target.current;
        run.Do("hold Space\nseconds 2");
        // The jet is found by name among the objects that carry a renderer; it stays inactive
        // while the trigger is up.
        GameObject jet = All<Renderer>().Select(r => r.gameObject).FirstOrDefault(g => g.name == "FlameJet");
        Assert.True(jet != null && jet.activeSelf);
        // For example, a target at 1000 ends near 990 after two seconds, compared to zero
        // decimals.
        Assert.Equal(hp - 2f * 5f, target.current, 0);            // 5 per second
        run.Do("release Space\nframes 2");
        Assert.False(jet.activeSelf);

        GarageData.Selected = 3;                // X-47: wheel modes
        run.Battle(Mode.Hide);
        Assert.Contains("Колёса: быстрый поворот (X)", run.Drawn);
        run.Do("press X");
        Assert.Equal(1, Gm.PlayerDrive.WheelMode);
        Assert.Contains("Колёса: мега-скорость (X)", run.Drawn);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AiTanksDriveAimShootAndKillEachOther()
    {
        using var run = Start(0, Mode.TeamBattle);
        Gm.PlayerHealth.maxHealth = Gm.PlayerHealth.current = 1e6f;   // the player just watches
        var ais = All<EnemyAI>();
        var spawn = ais.ToDictionary(a => a, a => a.transform.position);
        var turret = ais.ToDictionary(a => a, a => a.turret.rotation);
        int alive = TankRegistry.CountAlive(Team.Enemy) + TankRegistry.CountAlive(Team.Player);
        run.Do("seconds 60");
        // Only tanks still present and enabled must have moved more than 3 units; destroyed ones
        // compare equal to null and are skipped.
        Assert.All(ais.Where(a => a != null && a.enabled), a => Assert.True(Vector3.Distance(a.transform.position, spawn[a]) > 3f));
        // At least one turret has turned more than 10 degrees from its starting rotation.
        Assert.Contains(ais, a => a != null && Quaternion.Angle(a.turret.rotation, turret[a]) > 10f);
        // Some tank's LastAttacker is an AI tank, showing that AI shots land.
        Assert.Contains(TankRegistry.Tanks, h => h.LastAttacker != null && h.LastAttacker.GetComponent<EnemyAI>() != null);
        // Fewer tanks alive on both sides combined than at the start means at least one was
        // destroyed.
        Assert.True(TankRegistry.CountAlive(Team.Enemy) + TankRegistry.CountAlive(Team.Player) < alive);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ArtilleryLobsFromTheFalconSightAndTheTankDestroyerFiresDirectThroughItsScope()
    {
        using var run = Start(4, Mode.Hide);    // K-J456LY: indirect artillery
        Calm();
        ArtilleryController arty = Gm.PlayerArty;
        // Artillery has no TurretController, so PlayerTurret stays null.
        Assert.Null(Gm.PlayerTurret);
        Assert.Contains("ОРУДИЕ ГОТОВО", run.Drawn);
        // Mouse1 switches to the bird's-eye view and MouseY 40 pushes the aim point away from the
        // tank.
        run.Do("press Mouse1\naxis MouseY 1 40\nseconds 1");
        Assert.True(arty.BirdsEye);
        Assert.Contains("ПРИЦЕЛ СОКОЛА", run.Drawn);
        Assert.True(Camera.main.transform.position.y > Gm.PlayerTransform.position.y + 40f);
        Vector3 aim = arty.AimPoint;
        Assert.True(Vector3.Distance(aim, Gm.PlayerTransform.position) > 30f);
        run.Do("press Space");
        Transform shell = All<Projectile>().Single().transform;
        float y0 = shell.position.y, top = y0;
        Vector3 last = shell.position;
        // Steps up to 300 frames and stops once the shell is destroyed; last keeps the final
        // position before it vanished and top keeps the highest y.
        for (int i = 0; i < 300 && shell != null; i++) { last = shell.position; top = Mathf.Max(top, last.y); run.Do("frames 1"); }
        Assert.True(top > y0 + 0.5f, $"{y0} {top}");                 // a lob: up, then down onto the aim point
        // Only the horizontal distance to the aim point is checked, within 4 units, so the height
        // of the ground at impact does not matter.
        Assert.True(Vector3.Distance(new Vector3(last.x, 0, last.z), new Vector3(aim.x, 0, aim.z)) < 4f, $"{last} {aim}");
        Assert.Contains("Перезарядка: ", run.Drawn);

        GarageData.Selected = 8;                // СУ-15: tank destroyer, direct fire
        run.Battle(Mode.Hide);
        Calm();
        // PlayerArty is read again because the new battle has built its own controller.
        arty = Gm.PlayerArty;
        run.Do("press Mouse1\naxis MouseY 1 10\nseconds 1");          // scope in, gun up a little
        // The gun has to leave the bird's-eye view and point upwards by more than 0.1 in y.
        Assert.True(arty.DirectScoped && !arty.BirdsEye && arty.muzzle.forward.y > 0.1f);
        Assert.Contains("\"x4.3\"", run.Drawn);
        Assert.True(Vector3.Distance(Camera.main.transform.position, arty.muzzle.position) < 1f);
        Vector3 from = arty.muzzle.position, dir = arty.muzzle.forward;
        run.Do("hold Space\nframes 1\nrelease Space\nframes 2");
        Vector3 flown = All<Projectile>().Single().transform.position - from;
        Assert.True(Vector3.Angle(flown, dir) < 0.5f && flown.magnitude > 29f, $"{flown} {dir}");   // straight, 30 a step
        Assert.True(arty.ReloadSecondsLeft > 9.5f);                 // the СУ-15's 10 s
        Assert.Contains("Перезарядка: ", run.Drawn);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ConsumablesRepairHealExtinguishAndSmokeAndTheAiUsesItsOwn()
    {
        using var run = Start(0, Mode.Hide);
        Calm();
        TankDamage dmg = Gm.PlayerDamage;
        TankModules mods = Gm.PlayerModules;
        TankCrew crew = Gm.PlayerCrew;
        Gm.PlayerHealth.current = 1e7f;         // an ammo rack blow-up must not end the battle
        dmg.BreakTrack(TrackSide.Left);
        crew.HurtRandom();
        while (!mods.Burning) mods.HitRandom();
        // Alpha3 puts out the fire but leaves the damaged modules for the repair kit.
        run.Do("press Alpha3");
        Assert.False(mods.Burning);
        Assert.True(mods.AnyDamaged);
        // Alpha1 clears both the broken track and the damaged modules.
        run.Do("press Alpha1");
        Assert.False(dmg.AnyBroken || mods.AnyDamaged);
        Assert.Matches("\"30\"", Line(run, "label [485,670"));              // the repair slot counts down
        dmg.BreakTrack(TrackSide.Right);
        // A second repair during the cooldown leaves the new break in place.
        run.Do("press Alpha1");
        Assert.True(dmg.RightBroken);                                // still cooling down
        // HurtRandom took one of the three crew down, leaving two, until Alpha2 restores the
        // third.
        Assert.Equal(2, crew.AliveCount);
        run.Do("press Alpha2");
        Assert.Equal(3, crew.AliveCount);
        run.Do("press Alpha4\nseconds 2");
        SmokeScreen smoke = All<SmokeScreen>().Single();
        Transform p = Gm.PlayerTransform;
        // After two seconds the smoke blocks a line from 1 unit above the tank to 20 units ahead.
        Assert.True(SmokeScreen.Blocks(p.position + Vector3.up, p.position + p.forward * 20f + Vector3.up));

        Health enemy = Enemies[0];
        enemy.GetComponent<TankDamage>().BreakTrack(TrackSide.Left);
        enemy.GetComponent<TankCrew>().HurtRandom();
        // A broken track, a hurt crewman and 70% of its health lost lead the AI, within two
        // frames, to repair, heal and lay its own smoke, which makes two smoke screens.
        enemy.TakeDamage(enemy.current * 0.7f);
        run.Do("frames 2");
        Assert.False(enemy.GetComponent<TankDamage>().AnyBroken);
        Assert.Equal(3, enemy.GetComponent<TankCrew>().AliveCount);
        Assert.Equal(2, All<SmokeScreen>().Length);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AirstrikeReconAndKamikazeDronesKeepTheirChargesAndCooldowns()
    {
        using var run = Start(0, Mode.Hide);
        Calm();
        // With 100000 health no enemy can die, so the kamikaze hit shows as a drop of at least
        // 700.
        foreach (Health h in Enemies) h.maxHealth = h.current = 1e5f;
        Vector3 p = Gm.PlayerTransform.position;
        // B, N and G call the airstrike, the recon drone and the kamikaze. The counts left (3 and
        // 2) plus the later uses show 4 airstrikes and 3 kamikaze charges at the start.
        run.Do("press B\npress N\npress G");
        Assert.Equal(3, Gm.AirstrikesLeft);
        Assert.Single(All<Airstrike>());
        Assert.Contains("Авиаудар: 20 с · осталось 3", run.Drawn);
        Assert.True(Gm.ReconActive);
        ReconDrone drone = All<ReconDrone>().Single();
        Assert.Contains("Разведдрон: цели подсвечены", run.Drawn);
        Assert.Equal(2, Gm.KamikazeLeft);
        Assert.Single(All<KamikazeDrone>());
        Assert.Contains("Камикадзе: 14 с · осталось 2", run.Drawn);
        // Pressing all three again during their cooldowns changes nothing.
        run.Do("press B\npress N\npress G\nseconds 3");
        Assert.Equal(3, Gm.AirstrikesLeft);                          // all three still cooling down
        Assert.Single(All<ReconDrone>());
        Assert.Equal(2, Gm.KamikazeLeft);
        Assert.True(drone.transform.position.y > p.y + 15f);
        // The drone carries exactly four ReconMarker children while it flies.
        Assert.Equal(4, drone.GetComponentsInChildren<Transform>().Count(t => t.name == "ReconMarker"));
        Assert.Empty(All<KamikazeDrone>());
        Assert.Contains(Enemies, h => h.current <= 1e5f - 700f);     // the drone struck the nearest enemy
        // 11.5 seconds later the drone is gone and recon is neither active nor ready, so its label
        // counts down.
        run.Do("seconds 11.5");
        Assert.True(drone == null && !Gm.ReconActive && !Gm.ReconReady);
        Assert.Matches("Разведдрон: \\d+ с", run.Drawn);
        // G comes about 14.5 seconds after the first, past its 14-second cooldown; B comes about
        // 21.5 seconds after its first, past the 20 seconds.
        run.Do("press G\nseconds 7\npress B");
        Assert.Equal(2, Gm.AirstrikesLeft);
        Assert.Equal(1, Gm.KamikazeLeft);
        // Each press waits out its cooldown, 22 s before G and 35 s then 21 s between the B
        // presses, which uses the last charge of each.
        run.Do("seconds 15\npress G\nseconds 20\npress B\nseconds 21\npress B");
        Assert.Equal(0, Gm.KamikazeLeft);
        Assert.Equal(0, Gm.AirstrikesLeft);
        // With no charges left, the kamikaze and airstrike labels are no longer drawn.
        Assert.DoesNotContain("Камикадзе", run.Drawn);
        Assert.DoesNotContain("Авиаудар", run.Drawn);
        Assert.DoesNotContain("АВИАУДАР", run.Drawn);
        Assert.Contains("Разведдрон готов (N)", run.Drawn);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EscapePausesAndItsMenuResumesOrLeavesAfterConfirmingWhileMAndRWorkInBattle()
    {
        using var run = Start(0, Mode.Hide);
        run.Do("press Escape");
        // Pausing sets timeScale to zero.
        Assert.True(Gm.Paused && Time.timeScale == 0f);
        Assert.Contains("\"ПАУЗА\"", run.Drawn);
        float left = Gm.TimeLeft;
        run.Do("seconds 2");
        Assert.Equal(left, Gm.TimeLeft);                             // the clock stands
        run.Do("click Продолжить (Esc)");
        Assert.True(!Gm.Paused && Time.timeScale == 1f);
        Assert.DoesNotContain("ПАУЗА", run.Drawn);
        // The hangar button asks for confirmation first, and No returns to the pause menu.
        run.Do("press Escape\nclick Выход в ангар");
        Assert.Contains("\"Выйти в ангар?\"", run.Drawn);
        run.Do("click Нет");
        Assert.Contains("\"ПАУЗА\"", run.Drawn);
        // One frame is stepped after Yes before the mode is checked for Hangar.
        run.Do("click Выход в ангар\nclick Да\nframes 1");
        Assert.Equal(GameManager.Mode.Hangar, Gm.CurrentMode);
        Assert.Contains("\"Гараж\"", run.Drawn);

        run.Battle(Mode.Hide);
        // The minimap title has a fixed rectangle, and M moves it to a larger one.
        Assert.Contains("label [1088,193,180,16] \"Карта (M — увеличить)\"", run.Drawn);
        run.Do("press M");
        Assert.Contains("label [828,453,440,16] \"Карта (M — свернуть)\"", run.Drawn);
        // R leaves for the hangar straight from battle, without the pause menu.
        run.Do("press M\npress R");
        Assert.Equal(GameManager.Mode.Hangar, Gm.CurrentMode);
        Assert.Contains("\"Гараж\"", run.Drawn);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AWinPaysTimesTheRewardMultiplierWithStreakAndCrewSkillAndALossEndsTheStreak()
    {
        using var run = Start(20, Mode.TeamBattle);     // Т-34 Гвардия: premium, double rewards
        // A streak of 1 before the win makes this win the second in a row.
        GarageData.WinStreak = 1;
        int coins = GarageData.Coins, xp = GarageData.Xp;
        foreach (Health h in Enemies) h.TakeDamage(1e6f);          // as the last shells would
        run.Do("frames 2");
        Assert.True(Gm.GameOver && Gm.Won);
        // Worked: 200 for the win × 2 plus the 100 streak bonus × 2 gives coins + 600; XP gets 200
        // × 2 = 400.
        Assert.Equal(coins + 200 * 2 + 100 * 2, GarageData.Coins);  // the win, then streak 2 pays coins
        Assert.Equal(xp + 200 * 2, GarageData.Xp);
        Assert.Equal(2, GarageData.WinStreak);
        // The win also raises the crew bonus to 5%.
        Assert.Equal(5, GarageData.CrewPercent);
        Assert.Contains("label [0,170,1280,80] \"ПОБЕДА!\"", run.Drawn);
        Assert.Contains("\"Серия 2! +200 монет\\nЭкипаж: +5% к опыту бойцов\\nОчки: 400\\nМонеты: " + GarageData.Coins
            + "\\n\\nНажмите R — выйти в ангар\"", run.Drawn);
        run.Do("press R");
        Assert.Equal(GameManager.Mode.Hangar, Gm.CurrentMode);
        Assert.Contains($"Монеты: {coins + 600}   Опыт: {xp + 400}   Золото: 2000   Экипаж: 5%   Серия побед: 2", run.Drawn);

        GarageData.Selected = 0;
        run.Battle(Mode.TeamBattle);
        Gm.PlayerHealth.TakeDamage(1e6f);
        run.Do("frames 2");
        // A loss resets the streak to 0 and pays no coins, so the total stays at coins + 600.
        Assert.True(Gm.GameOver && !Gm.Won);
        Assert.Contains("label [0,170,1280,80] \"ПОРАЖЕНИЕ\"", run.Drawn);
        Assert.Equal(0, GarageData.WinStreak);
        Assert.Equal(coins + 600, GarageData.Coins);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheHudModulePanelHealthBarsAndDamageNumbersFollowTheBattle()
    {
        using var run = Start(0, Mode.TeamBattle);
        Calm();
        foreach (string s in new[] { "\"Очки: 0\"", "\"Наши: 4   Враги: 4\"", "\"5:00\"", "\"Броня\"", "\"МОДУЛИ — Т-34\"",
            "\"HP 2000/2000  ·  0 км/ч\"", "\"Игрок\"", "\"2000/2000\"", "\"1  Ремонт\"", "\"4  Дым\"" })
            Assert.Contains(s, run.Drawn);
        Health target = EnemyAhead(15f);
        float max = target.maxHealth;
        // Thirty frames let the aim settle before the shot, and six frames give the shell time to
        // cover the 15 units.
        run.Do("frames 30\npress Space\nframes 6");
        int dealt = Mathf.RoundToInt(max - target.current);
        Assert.InRange(dealt, 125, 190);                             // a Т-34 shell
        Assert.Single(All<DamagePopup>());
        Assert.Contains($"\"{dealt}\"", run.Drawn);                  // its number over the hit
        // The health bar shows the current health rounded up, over the maximum.
        Assert.Contains($"\"{Mathf.CeilToInt(target.current)}/{max}\"", run.Drawn);
        Assert.Contains("\"" + target.GetComponent<HealthBar>().label + "\"", run.Drawn);
        // The popup is gone after 1.2 seconds, by which time the clock reads one second less.
        run.Do("seconds 1.2");
        Assert.Empty(All<DamagePopup>());
        Assert.Contains("\"4:59\"", run.Drawn);

        string[] names = { "Мотор", "Башня", "Пушка", "Боеукладка", "Топл. бак", "Радио" };
        // The normal label colour is taken before any damage.
        Color ok = Rec("Мотор").Color;
        Gm.PlayerDamage.BreakTrack(TrackSide.Left);
        Gm.PlayerModules.HitRandom();
        run.Do("frames 1");
        Assert.Equal(new Color(1f, 0.3f, 0.3f), Rec("Гусеницы").Color);
        for (int i = 0; i < names.Length; i++)
            Assert.Equal(Gm.PlayerModules.Get((ModuleId)i) == ModState.Damaged ? new Color(1f, 0.85f, 0.25f) : ok, Rec(names[i]).Color);
        target.TakeDamage(1e6f);
        run.Do("frames 1");
        // A kill adds 100 points and drops the enemy count from 4 to 3.
        Assert.Contains("\"Очки: 100\"", run.Drawn);
        Assert.Contains("\"Наши: 4   Враги: 3\"", run.Drawn);
        Assert.Empty(Engine.Exceptions);
    }

    // A tap on an on-screen touch button, found by the caption it draws.
    static void Tap(GameRun run, string caption, int frames = 1)
    {
        // The button is the first label 155 or 112 wide whose text begins with caption. Finger 9
        // holds it for the given frames, and two more frames let the release register.
        Rect r = Engine.LastGui.First(g => g.Kind == "label" && (g.Rect.width == 155f || g.Rect.width == 112f) && g.Text.StartsWith(caption)).Rect;
        run.Do($"touch 9 {r.center.x} {r.center.y}\nframes {frames}\ntouchup 9\nframes 2");
    }

    [Fact]
    public void TouchControlsDriveAimFireAndTheirButtonsActAsTheKeysDo()
    {
        using var run = new GameRun();
        // Touch mode is turned on through the settings menu before the battle starts.
        run.Do("click Настройки\nclick Сенсорное управление\nclick Бой");
        Assert.True(SettingsData.TouchUI);
        // The player's name is set so the chat line can be found by its prefix.
        GarageData.PlayerName = "Пальчик";
        GarageData.Selected = 12;               // ИС-1
        run.Battle(Mode.Hide);
        Calm();
        TurretController tc = Gm.PlayerTurret;
        Assert.Contains("\"ОГОНЬ\"", run.Drawn);
        Transform p = Gm.PlayerTransform;
        Vector3 start = p.position;
        // Finger 1 presses on the left and drags 120 pixels up for two seconds; movement is
        // measured along the hull's forward.
        run.Do("touch 1 250 500\nframes 1\ntouchmove 1 250 380\nseconds 2\ntouchup 1\nframes 2");
        Assert.True(Vector3.Dot(p.position - start, p.forward) > 1f, $"{start} {p.position}");
        float yaw = tc.LookYaw;
        run.Do("touch 2 700 300\nframes 1\ntouchmove 2 800 300\nframes 1\ntouchup 2\nframes 2");
        // Worked: a 100-pixel drag × 0.06 gives 6 degrees, times AimFactor.
        Assert.Equal(yaw + 100f * 0.06f * SettingsData.AimFactor, tc.LookYaw, 2);   // 0.06 per pixel, times the aim sensitivity
        // A single tap at 1130,570 fires, so the reload is no longer full.
        run.Do("touch 3 1130 570\nframes 1\ntouchup 3\nframes 2");
        Assert.True(tc.ReloadProgress < 1f);                         // fired

        Tap(run, "Прицел");
        Assert.True(tc.IsSighting);
        float zoom = tc.Zoom01;
        // Zoom − is held 5 frames and Zoom + is held 8, so the zoom ends above where it started.
        Tap(run, "Зум −", 5);
        Assert.True(tc.Zoom01 < zoom);
        Tap(run, "Зум +", 8);
        Assert.True(tc.Zoom01 > zoom);
        Tap(run, "X дв.");
        Assert.True(Gm.PlayerDrive.MegaMode);
        Tap(run, "Карта");
        Assert.Contains("Карта (M — свернуть)", run.Drawn);
        Gm.PlayerDamage.BreakTrack(TrackSide.Left);
        Gm.PlayerCrew.HurtRandom();
        Gm.PlayerHealth.current = 1e7f;
        while (!Gm.PlayerModules.Burning) Gm.PlayerModules.HitRandom();
        Tap(run, "Огнет.");
        Assert.False(Gm.PlayerModules.Burning);
        Tap(run, "Ремонт");
        Assert.False(Gm.PlayerDamage.AnyBroken || Gm.PlayerModules.AnyDamaged);
        Tap(run, "Аптечка");
        Assert.Equal(3, Gm.PlayerCrew.AliveCount);
        Tap(run, "Снаряд");
        Assert.Equal(ShellType.HE, tc.Shell);
        Tap(run, "Дым");
        Assert.Single(All<SmokeScreen>());
        Tap(run, "Кабина");
        Assert.True(tc.CockpitView);
        Tap(run, "Авиа");
        Assert.Equal(3, Gm.AirstrikesLeft);
        Assert.Contains("\"Авиа 20с\"", run.Drawn);
        // No chat line exists before the Chat tap, and exactly one exists after it.
        Assert.DoesNotContain(Engine.LastGui, g => g.Text?.StartsWith("Пальчик: ") == true);
        Tap(run, "Чат");
        Assert.Single(Engine.LastGui, g => g.Text?.StartsWith("Пальчик: ") == true);
        Tap(run, "Дрон");
        Assert.True(Gm.ReconActive);
        Assert.Contains("\"Дрон✓\"", run.Drawn);
        Tap(run, "Кмкз");
        Assert.Equal(2, Gm.KamikazeLeft);

        Rect x = Engine.LastGui.First(g => g.Text == "X дв.").Rect;
        run.Do($"clickat {x.center.x} {x.center.y}");                // no fingers: the mouse is one
        // A mouse click on the engine button toggles mega mode back off.
        Assert.False(Gm.PlayerDrive.MegaMode);
        // R by mouse: the hangar opens a frame later, so the same click doesn't press a hangar button
        Rect r = Engine.LastGui.First(g => g.Text == "R").Rect;
        run.Do($"clickat {r.center.x} {r.center.y}");
        Assert.Equal(GameManager.Mode.Hangar, Gm.CurrentMode);
        Assert.Empty(Engine.Exceptions);
    }
}
