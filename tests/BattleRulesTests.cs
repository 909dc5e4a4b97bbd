/*
 * Drives battle rules through a hangar-only GameRun, with tanks, shells, walls, barrels, smoke and
 * terrain patches placed by hand. No battle is being played, so anything a test spawns stays where
 * it is put. Each test then checks hit points, popups and component fields a few frames or seconds
 * later. Shells come from Shoot, which aims a bare muzzle and lets the run step twelve frames, so
 * each assertion reads the outcome of one finished flight. MapBuilder.SpeedPatches and
 * Weather.Current are static, so the terrain test resets them at its start and end.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the battle rests on: hit points, a shell's branches, stats, terrain speed, smoke and module damage.</summary>
public class BattleRulesTests
{
    /// <summary>
    /// Searches the whole scene, unsorted, for live objects of one type; the tests use it to find
    /// popups, projectiles and renderers a hit left behind.
    /// </summary>
    static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);

    /// <summary>
    /// A fresh run stepped one frame, so the hangar scene exists before a test adds its own
    /// objects; callers dispose it with using.
    /// </summary>
    static GameRun Hangar()
    {
        var run = new GameRun();
        run.Do("frames 1");
        return run;
    }

    // A Т-34 from the game's own factory, out past the hangar's props; the hangar plays no battle, so it stands still.
    static Health Tank(float x, float z, Team team)
    {
        // Placed 0.8 above the terrain height at (x, z) so the tank starts clear of the ground;
        // level 0 means no upgrades, and the tests read its full health as 2000.
        GameObject go = SceneFactory.BuildAITank(new Vector3(x, MapBuilder.Height(x, z) + 0.8f, z), team, TankStats.T34, 0);
        return go.GetComponent<Health>();
    }

    // A shell from a muzzle placed at 'from' and turned at 'at', then a few frames of its flight.
    static void Shoot(GameRun run, Vector3 from, Vector3 at, Team team, ShellType shell = ShellType.AP)
    {
        // A bare transform is enough for a muzzle: LookRotation(at - from) turns its forward axis
        // toward the target point.
        Transform muzzle = new GameObject("Muzzle").transform;
        muzzle.SetPositionAndRotation(from, Quaternion.LookRotation(at - from));
        // The tests expect 300 from each AP hit that gets through, for example 2000 to 1700, and
        // the popup amount is 300 as well.
        Projectile.Fire(muzzle, team, null, 300f, 200f, Color.white, 0f, shell);
        run.Do("frames 12");
    }

    /// <summary>
    /// A popup counts only while its object is still in the scene, so this is checked right after
    /// the shot that made it.
    /// </summary>
    static bool Popup(string text) => All<DamagePopup>().Any(p => p.text == text);

    [Fact]
    public void HealthDiesOnceTakesNothingAfterwardsAndLeavesTheRegistryWithItsObject()
    {
        using var run = Hangar();
        // A bare unit with Health only, with no tank parts, registers itself on Init.
        Health h = new GameObject("Unit").AddComponent<Health>();
        h.Init(Team.Enemy, 1000f);
        Assert.Contains(h, TankRegistry.Tanks);
        int damaged = 0, died = 0;
        h.Damaged += _ => damaged++;
        h.Died += _ => died++;
        h.TakeDamage(600f);
        h.TakeDamage(0f);
        // Zero and negative damage must not raise Damaged, so the count stays at 1 after these two
        // calls.
        h.TakeDamage(-50f);
        Assert.Equal((400f, 1, 0), (h.current, damaged, died));
        h.TakeDamage(900f);
        h.TakeDamage(100f);
        // 900 against 400 left: current stops at 0, but LastDamage keeps the full 900 asked for;
        // the 100 after death changes neither count.
        Assert.Equal((0f, 2, 1, 900f), (h.current, damaged, died, h.LastDamage));
        Assert.Equal(0, TankRegistry.CountAlive(Team.Enemy));
        // The unit leaves TankRegistry.Tanks only one frame after Destroy, once Unity has really
        // removed the object.
        Object.Destroy(h.gameObject);
        run.Do("frames 1");
        Assert.Empty(TankRegistry.Tanks);
    }

    [Fact]
    public void AShellRicochetsAtAGrazeIsStoppedByReactiveArmourUntilItRechargesAndSparesItsOwnTeam()
    {
        using var run = Hangar();
        Health a = Tank(60f, 60f, Team.Enemy);
        // One frame lets the new tank's components start before the first shell arrives.
        run.Do("frames 1");
        Vector3 c = a.transform.position + Vector3.up * 0.6f, front = c + Vector3.forward * 10f;
        // Traced: the shell travels along (8, 0, -2); against the front plate's normal (0, 0, -1)
        // the cosine is 2/√68 ≈ 0.243, which is about 76°.
        Shoot(run, c + new Vector3(-8f, 0f, 4.15f), c + Vector3.forward * 2.15f, Team.Player);   // 76° off the front plate
        Assert.Equal(2000f, a.current);
        Assert.True(Popup("Рикошет"));
        Shoot(run, front, c, Team.Player);
        Assert.Equal(1700f, a.current);
        Assert.Contains(All<DamagePopup>(), p => p.text == null && p.amount == 300);
        // An Enemy shell against an Enemy tank does no damage, yet the shell is still used up, as
        // the next assertion checks.
        Shoot(run, front, c, Team.Enemy);
        Assert.Equal(1700f, a.current);
        Assert.Empty(All<Projectile>());                             // stopped all the same

        a.gameObject.AddComponent<ModularArmor>();
        Shoot(run, front, c, Team.Player);
        Assert.Equal(1700f, a.current);
        Assert.True(Popup("ДЗ"));
        // The armour blocked the previous shell, so this one, fired straight after, lands its full
        // 300.
        Shoot(run, front, c, Team.Player);
        Assert.Equal(1400f, a.current);                              // recharging: the next shell gets through
        // After 22 seconds the armour has recharged and blocks the next shell again.
        run.Do("seconds 22");
        Shoot(run, front, c, Team.Player);
        Assert.Equal(1400f, a.current);
    }

    [Fact]
    public void TrackHitsBreakTheTrackWallsCrumbleHeSplashesOtherTeamsAndBarrelsBlowUpOnAnyone()
    {
        using var run = Hangar();
        Health a = Tank(60f, 60f, Team.Enemy);
        run.Do("frames 1");
        Vector3 c = a.transform.position;
        TankDamage tracks = a.GetComponent<TankDamage>();
        // Fired from 8 units to the left and 0.2 below the tank's origin, level with the running
        // gear, so only the left track should break.
        Shoot(run, c + new Vector3(-8f, -0.2f, 0f), c + Vector3.down * 0.2f, Team.Player);
        Assert.True(tracks.LeftBroken && !tracks.RightBroken);
        Assert.Equal(1700f, a.current);                              // the hull behind takes the shell too

        GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.transform.position = c + new Vector3(0f, 0.5f, 10f);
        wall.transform.localScale = new Vector3(4f, 2f, 0.5f);
        Destructible block = wall.AddComponent<Destructible>();
        block.hp = 500f;
        // From 18 units out toward the 500 HP wall: one 300 hit leaves 200, and the second
        // destroys it and leaves a "Rubble" renderer.
        Shoot(run, c + new Vector3(0f, 0.5f, 18f), wall.transform.position, Team.Player);
        Assert.Equal(200f, block.hp);
        Shoot(run, c + new Vector3(0f, 0.5f, 18f), wall.transform.position, Team.Player);
        Assert.True(wall == null);
        Assert.Contains(All<MeshRenderer>(), r => r.name == "Rubble");

        float hit = a.current;
        // b and friend stand 2.6 units to either side of a, so both are inside the burst; friend
        // is on the firing team.
        Health b = Tank(62.6f, 60f, Team.Enemy), friend = Tank(57.4f, 60f, Team.Player);
        run.Do("frames 1");
        // HE does 60% of 300 = 180 to the tank it strikes, and 30% of that, 54, to b at the
        // burst's edge, leaving b at 1946.
        Shoot(run, c + new Vector3(0f, 0.6f, 10f), c + Vector3.up * 0.6f, Team.Player, ShellType.HE);
        Assert.Equal(hit - 300f * 0.6f, a.current, 2);               // the struck tank only once
        Assert.Equal(2000f - 300f * 0.6f * 0.3f, b.current, 2);      // the edge of the burst: 30%
        Assert.Equal(2000f, friend.current);

        Vector3 at = c + new Vector3(0f, 0.4f, -6f);
        GameObject drum = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        drum.transform.position = at;
        drum.transform.localScale = new Vector3(1.1f, 0.9f, 1.1f);
        drum.AddComponent<Barrel>();
        // Traced: at lies about 6.01 from c, so the blast scales by Lerp(1, 0.2, 0.859) ≈ 0.313,
        // about 109 of the barrel's 350; the shooter's team does not matter.
        Shoot(run, at + Vector3.right * 8f, at, Team.Enemy);
        Assert.True(drum == null);
        Assert.Equal(hit - 300f * 0.6f - 350f * Mathf.Lerp(1f, 0.2f, Vector3.Distance(c, at) / 7f), a.current, 1);   // the blast spares no team, and hurts once
    }

    [Fact]
    public void TankStatsApplyToFitsTheDriveGunAiArtilleryAndHealthWithUpgrades()
    {
        using var run = Hangar();
        GameObject p = SceneFactory.BuildPlayer(new Vector3(60f, 5f, 60f), TankStats.IS_3).root;
        // Level 2 upgrades are applied on top of the build, which is where the two extra km/h per
        // level in the expected speed come from.
        TankStats.IS_3.ApplyTo(p, 2);
        TankController drive = p.GetComponent<TankController>();
        TurretController gun = p.GetComponent<TurretController>();
        Assert.Equal(94f / 3.6f * 0.6f, drive.maxForwardSpeed, 3);  // 90 km/h + 2 a level, 60%
        Assert.Equal(drive.maxForwardSpeed * 0.45f, drive.maxReverseSpeed, 3);
        Assert.Equal((6f, 20f), (drive.accelTime, drive.turnSpeed));   // 0.25·15/1 clamped to 2, ×3
        // The brake time the drive gets for this tank at this level.
        Assert.Equal(3.6f, drive.brakeTime, 4);
        Assert.True(drive.engineModes && !drive.wheeled);
        Assert.Equal((644f, 644f, 1500f, 6f, 20f), (gun.damageMin, gun.damageMax, gun.projectileSpeed, gun.fireCooldown, gun.turretTurnSpeed));
        Assert.True(gun.drum && gun.drumSize == 3 && gun.drumReload == 6f && !gun.flame);
        Assert.Equal((3000f, 15000f), (p.GetComponent<Health>().maxHealth, p.GetComponent<Rigidbody>().mass));

        // Level 1: the expected speed is 102 km/h, turned into metres per second and scaled to
        // 60%.
        EnemyAI ai = SceneFactory.BuildAITank(new Vector3(70f, 5f, 60f), Team.Enemy, TankStats.X47, 1).GetComponent<EnemyAI>();
        Assert.Equal(102f / 3.6f * 0.6f, ai.moveSpeed, 3);
        Assert.Equal((137f, 162f, 1350f, 2f, 20f, 18f), (ai.damageMin, ai.damageMax, ai.projectileSpeed, ai.fireCooldown, ai.turnSpeed, ai.turretTurnSpeed));

        GameObject k = SceneFactory.BuildPlayer(new Vector3(80f, 5f, 60f), TankStats.KJ456).root;
        TankStats.KJ456.ApplyTo(k, 1);
        ArtilleryController arty = k.GetComponent<ArtilleryController>();
        // Artillery fills ArtilleryController instead of a turret: 512 per shell, 250 direct
        // speed, 10 s reload and 3.5 splash.
        Assert.Equal((512f, 512f, 250f, 10f, 3.5f), (arty.damageMin, arty.damageMax, arty.directSpeed, arty.reload, arty.splash));
        Assert.Equal(20f, k.GetComponent<TankController>().turnSpeed);   // a hull with no turret speed still turns
    }

    /// <summary>
    /// Every patch sits at z = 40, so a point's distance to a patch depends only on x and z.
    /// </summary>
    static void Patch(float x, float r, float mul) =>
        MapBuilder.SpeedPatches.Add(new MapBuilder.SpeedPatch { center = new Vector3(x, 0f, 40f), radius = r, mul = mul });
    static float Mul(float x, float z, Vector3 fwd = default) => MapBuilder.TerrainSpeedMul(new Vector3(x, 0f, z), fwd);

    [Fact]
    public void TerrainSpeedTakesThePatchThatDeviatesMostSlowsUphillAddsRainAndIsClamped()
    {
        // SpeedPatches and Weather are static and outlive a test, so both are reset here and the
        // patches are cleared again at the end.
        MapBuilder.SpeedPatches.Clear();
        Weather.Current = WeatherKind.Clear;
        Assert.Equal(1f, Mul(40f, 40f));
        Patch(40f, 6f, 0.85f);                  // sand
        Patch(44f, 6f, 0.55f);                  // mud
        Patch(36f, 6f, 1.2f);                   // a fast strip
        // Traced at x = 40: sand is 0 away, mud and strip are 4 away, all inside radius 6; their
        // deviations from 1 are 0.15, 0.45 and 0.2, so mud's 0.55 wins.
        Assert.Equal(0.55f, Mul(40f, 40f));     // all three: mud deviates most
        Assert.Equal(1.2f, Mul(37f, 40f));      // sand and strip: the strip
        // At (40, 45) mud and the strip are √41 ≈ 6.4 away, outside radius 6, which leaves sand
        // alone.
        Assert.Equal(0.85f, Mul(40f, 45f));       // sand alone
        Weather.Current = WeatherKind.Rain;
        Assert.Equal(0.55f * 0.8f, Mul(40f, 40f), 4);
        Patch(-40f, 3f, 0.1f);
        // Rain is still on here: 0.1 × 0.8 = 0.08, which the clamp raises to its floor of 0.25.
        Assert.Equal(0.25f, Mul(-40f, 40f));
        Weather.Current = WeatherKind.Clear;
        Patch(-60f, 3f, 2f);
        // Clear weather, so 2 is not scaled and is clamped down to the ceiling of 1.35.
        Assert.Equal(1.35f, Mul(-60f, 40f));

        // Uphill along x slows down by the rise over the next 2.5 units; downhill adds nothing.
        float x = 20f, z = 0f, slope = (MapBuilder.Height(x + 2.5f, z) - MapBuilder.Height(x, z)) / 2.5f;
        Assert.True(slope > 0.05f, $"slope {slope}");
        // A heading three units long gives the same result as a unit one, so only the heading's
        // direction counts.
        Assert.Equal(1f - slope * 1.1f, Mul(x, z, Vector3.right * 3f), 4);
        Assert.Equal(1f, Mul(x, z, Vector3.left));
        Assert.Equal(1f, Mul(x, z, Vector3.up));                    // no heading: no slope
        MapBuilder.SpeedPatches.Clear();
    }

    [Fact]
    public void SmokeBlocksSightOnlyWithinItsGrowingAndFadingRadiusAndOnlyWhileItLasts()
    {
        using var run = Hangar();
        // a and b lie 20 units on either side of the smoke centre; Side shifts the whole line
        // forward by off, so off is the line's distance from the centre.
        Vector3 c = new Vector3(50f, 3f, 50f), a = c + Vector3.left * 20f, b = c + Vector3.right * 20f;
        bool Side(float off) => SmokeScreen.Blocks(a + Vector3.forward * off, b + Vector3.forward * off);
        SmokeScreen.Deploy(c);
        run.Do("frames 1");
        Assert.False(Side(0f));                 // not grown yet
        run.Do("seconds 1.5");
        // 1.5 s in, the cloud's radius lies between 5.5 and 6.5.
        Assert.True(Side(0f) && Side(5.5f));
        Assert.False(Side(6.5f));
        // This line stops 7 units short of the centre, outside the cloud, even though its
        // direction points through it.
        Assert.False(SmokeScreen.Blocks(a, c + Vector3.left * 7f));  // the line ends short of it
        run.Do("seconds 9");                    // the last quarter of its life: down to 4.5
        Assert.True(Side(4f));
        Assert.False(Side(5f));
        run.Do("seconds 2");
        // 12.5 s after Deploy the cloud no longer blocks and its object is gone.
        Assert.False(Side(0f));
        Assert.Empty(All<SmokeScreen>());
    }

    [Fact]
    public void ABrokenFuelTankBurnsTheTankDownUntilPutOutAndADamagedAmmoRackSlowsTheReload()
    {
        using var run = Hangar();
        Health h = Tank(60f, 60f, Team.Enemy);
        TankModules m = h.GetComponent<TankModules>();
        // Random hits can blow up the ammo rack, so health is raised far beyond any hit before the
        // loop starts.
        h.current = 1e7f;                       // outlives an ammo rack blow-up
        while (!m.Burning)
        {
            // Fuel must stay unbroken right up to the hit that starts the fire, so burning begins
            // exactly when fuel breaks.
            Assert.NotEqual(ModState.Broken, m.Get(ModuleId.Fuel));
            m.HitRandom();
        }
        Assert.Equal(ModState.Broken, m.Get(ModuleId.Fuel));
        float hp = h.current;
        // The extra 0.05 s makes sure the third one-second tick has landed before health is read.
        run.Do("seconds 3.05");
        Assert.Equal(hp - 3f, h.current);       // one a second
        m.Extinguish();
        run.Do("seconds 3");
        Assert.Equal(hp - 3f, h.current);

        GarageData.Selected = 12;               // ИС-1: a single-shot gun
        run.Battle(GameManager.GameMode.Hide);
        // Passive enemies hold their fire, so nothing else hurts the player or interrupts the
        // reload.
        foreach (EnemyAI ai in All<EnemyAI>()) ai.passive = true;
        TurretController gun = GameRun.Gm.PlayerTurret;
        TankModules pm = GameRun.Gm.PlayerModules;
        run.Do("press Space");
        // Read right after the first shot, this is the full normal reload.
        float normal = gun.ReloadSecondsLeft;
        // Waiting 4 s lets that reload run out so Space can fire again.
        run.Do("seconds 4");
        GameRun.Gm.PlayerHealth.current = 1e7f;
        while (pm.Get(ModuleId.Ammo) == ModState.Ok) pm.HitRandom();
        Assert.Equal(1.8f, pm.ReloadMul);
        run.Do("press Space");
        // The second shot's reload divided by the first should be the 1.8 ReloadMul, compared to
        // one decimal place.
        Assert.Equal(1.8f, gun.ReloadSecondsLeft / normal, 1);
    }
}
