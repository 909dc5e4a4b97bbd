using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public enum Mode { Hangar, Battle }
    public enum GameMode { Survival, TeamBattle, Hide, Boss, Hunt, Destroy, CaptureFlag, Convoy }
    public Mode CurrentMode { get; private set; } = Mode.Hangar;
    public GameMode CurrentGame { get; private set; } = GameMode.Survival;

    // Hunt: the player is the rabbit instead of the hunter
    public bool HuntAsRabbit;

    // Player reference
    public Transform PlayerTransform;
    public Health PlayerHealth;
    public TurretController PlayerTurret;
    public TankController PlayerDrive;
    public TankDamage PlayerDamage;
    public TankModules PlayerModules;
    public ArtilleryController PlayerArty;
    public TankCrew PlayerCrew;
    public Consumables PlayerConsumables;

    // State
    public int Score;
    public int Wave;
    public int EnemiesAlive;
    public bool GameOver;
    public string ResultText = "";
    public bool Won;
    public bool playerIsBoss; // boss mode: which side the player is on
    private bool pendingExit; // set by the pause-menu "back to hangar" button and the touch R button

    // Timed battles (not Survival)
    public bool Timed;
    public float TimeLeft;

    // Pause
    public bool Paused;

    // Airstrike — the player's own requested bomb run (a support call-in,
    // limited uses + cooldown)
    int airstrikesLeft;
    float airstrikeReadyTime;
    public int AirstrikesLeft => airstrikesLeft;
    public float AirstrikeCdLeft => Mathf.Max(0f, airstrikeReadyTime - Time.time);
    public const int AirstrikeUses = 4;
    public const float AirstrikeCooldown = 20f;

    // Recon drone — a drone rising from the player that marks every enemy
    // tank for its duration. One drone flight at a time (the cooldown covers
    // the flight).
    float reconRevealUntil;
    float reconReadyTime;
    public bool ReconActive => Time.time < reconRevealUntil;
    public bool ReconReady => Time.time >= reconReadyTime;
    public float ReconCdLeft => Mathf.Max(0f, reconReadyTime - Time.time);
    public const float ReconDuration = 12f;
    public const float ReconCooldown = 35f;
    // Kamikaze drone — three expendable one-way attack drones, with a
    // cooldown between launches.
    int kamikazeLeft;
    float kamikazeReadyTime;
    public int KamikazeLeft => kamikazeLeft;
    public float KamikazeCdLeft => Mathf.Max(0f, kamikazeReadyTime - Time.time);
    public const int KamikazeUses = 3;
    public const float KamikazeCooldown = 14f;
    bool pendingBattle;
    GameMode pendingMode;

    // Capture the flag: the player's own base
    private Vector3 ctfOwnBase = new Vector3(0f, 0f, -50f);

    public bool IsPlaying => CurrentMode == Mode.Battle && !GameOver && !Paused;

    void Awake() => Instance = this;

    // Called by the HUD pause button.
    public void Resume() { Paused = false; Time.timeScale = 1f; }
    public void RequestExitToHangar() => pendingExit = true;

    // ---------- bootstrap ----------
    // Loads the saved data, then opens the hangar.
    public void BeginGame()
    {
        GarageData.Load();
        SettingsData.Load();
        ClanData.Load();
        SocialData.Load();
        EnterHangar();
    }

    public void EnterHangar()
    {
        ClearScene();
        CurrentMode = Mode.Hangar;
        GameOver = false;
        Timed = false;
        Paused = false;
        Time.timeScale = 1f;
        SceneFactory.BuildHangar();
    }

    // Just queues it — entering a battle destroys the very scene (this
    // GameObject among it) this is being called from, which must not happen
    // mid-call; Update() picks it up after the calling code has finished.
    public void RequestBattle(GameMode mode) { pendingMode = mode; pendingBattle = true; }

    public void RequestRestart() { if (CurrentMode == Mode.Battle) pendingExit = true; }

    public void EnterBattle()
    {
        ClearScene();
        CurrentMode = Mode.Battle;
        GameOver = false;
        Won = false;
        ResultText = "";
        Score = 0;
        Wave = 0;
        EnemiesAlive = 0;
        Timed = false;
        Paused = false;
        Time.timeScale = 1f;
        Weather.Roll();
        // support call-ins are refilled for every battle
        airstrikesLeft = AirstrikeUses;
        airstrikeReadyTime = 0f;
        reconRevealUntil = 0f;
        reconReadyTime = 0f;
        kamikazeLeft = KamikazeUses;
        kamikazeReadyTime = 0f;

        BuildCommon();

        switch (CurrentGame)
        {
            case GameMode.Survival: NextWave(); break;
            case GameMode.TeamBattle: SetupTeamBattle(); break;
            case GameMode.Hide: SetupHide(); break;
            case GameMode.Boss: SetupBoss(); break;
            case GameMode.Hunt: SetupHunt(); break;
            case GameMode.Destroy: SetupDestroy(); break;
            case GameMode.CaptureFlag: SetupCaptureFlag(); break;
            case GameMode.Convoy: SetupConvoy(); break;
        }
    }

    void ClearScene()
    {
        // Pending Invoke calls such as a scheduled NextWave are dropped first; otherwise a wave
        // from the last battle could spawn into the next scene.
        CancelInvoke();
        Time.timeScale = 1f;
        // The registry is emptied before the objects go, so enemy counts in the next battle start
        // from zero.
        TankRegistry.Clear();
        Scene scene = SceneManager.GetActiveScene();
        // Every root object except this one is destroyed at once rather than at the end of the
        // frame, so the new scene can be built in the same call without old tanks, cameras or
        // markers still being found.
        foreach (GameObject go in scene.GetRootGameObjects())
            if (go != gameObject) DestroyImmediate(go);
    }

    void BuildCommon()
    {
        SceneFactory.BuildEnvironment();

        // Destroy has a fixed superheavy tank (Dino) regardless of
        // garage selection; Hunt's rabbit is a fixed light tank
        int upgrade = 0;
        TankStats stats;
        if (CurrentGame == GameMode.Destroy) stats = TankStats.DINO;
        else if (CurrentGame == GameMode.Hunt && HuntAsRabbit) stats = TankStats.X47;
        else { stats = TankStats.All[GarageData.Selected]; upgrade = GarageData.UpgradeLevel(GarageData.Selected); }
        // The spawn point is lifted 0.8 above the terrain height so the tank drops onto the ground
        // instead of starting inside it.
        TankRig rig = SceneFactory.BuildPlayer(new Vector3(0f, MapBuilder.Height(0f, 0f) + 0.8f, 0f), stats);

        PlayerTransform = rig.root.transform;
        PlayerHealth = rig.root.GetComponent<Health>();
        PlayerTurret = rig.root.GetComponent<TurretController>();
        PlayerDrive = rig.root.GetComponent<TankController>();
        PlayerDamage = rig.root.GetComponent<TankDamage>();
        PlayerModules = rig.root.GetComponent<TankModules>();
        PlayerArty = rig.root.GetComponent<ArtilleryController>();
        PlayerCrew = rig.root.GetComponent<TankCrew>();
        PlayerConsumables = rig.root.GetComponent<Consumables>();
        // The death handler is hooked here because every mode starts through BuildCommon.
        PlayerHealth.Died += OnPlayerDied;

        // Stats and upgrade level are applied after the component references are taken and before
        // the crew bonus, so the bonus scales the upgraded values.
        stats.ApplyTo(rig.root, upgrade);

        // crew skill bonus — shorter reloads and consumable cooldowns
        // (see GarageData.CrewSkill).
        float skill = GarageData.CrewSkill;
        if (skill > 0f)
        {
            // At the skill cap of 0.5, reloads shrink to 75% and consumable cooldowns to 70%. For
            // example, a 2 s fire cooldown becomes 1.5 s.
            if (PlayerTurret != null) PlayerTurret.fireCooldown *= (1f - skill * 0.5f);
            if (PlayerArty != null) PlayerArty.reload *= (1f - skill * 0.5f);
            if (PlayerConsumables != null) PlayerConsumables.cooldown *= (1f - skill * 0.6f);
        }

        SceneFactory.BuildCamera(rig.root.transform, PlayerTurret, rig.sight);
        Weather.ApplyCamera(Camera.main);
    }

    // ---------- Survival ----------
    void NextWave()
    {
        Wave++;
        // EnemiesAlive is set before spawning and also serves as the loop bound, so each wave has
        // exactly one enemy.
        EnemiesAlive = 1; // single enemy, endless respawn
        for (int i = 0; i < EnemiesAlive; i++) SpawnSurvivalEnemy();
    }

    void SpawnSurvivalEnemy()
    {
        GameObject go = SceneFactory.BuildEnemy(RingPos(16f, 45f));
        go.GetComponent<Health>().Died += OnSurvivalEnemyDied;
    }

    void OnSurvivalEnemyDied(Health h)
    {
        Score += 100;
        EnemiesAlive--;
        Explosion.SpawnAt(h.transform.position, new Color(1f, 0.4f, 0.1f), 3.5f);
        Wreck.Make(h.gameObject);
        // Rewards are paid once per cleared wave. The next wave is scheduled with Invoke, so
        // ClearScene, EndBattle and CancelInvoke can call it off.
        if (EnemiesAlive <= 0 && !GameOver)
        {
            int m = GarageData.RewardMult;
            GarageData.AddCoins(GarageData.CoinsPerWave * m);
            GarageData.AddXp(100 * m);
            Invoke(nameof(NextWave), 2.5f);
        }
    }

    // ---------- Team battle ----------
    void SetupTeamBattle()
    {
        for (int i = 0; i < 3; i++) SpawnAI(new Vector3(-10f + i * 10f, 0f, -16f), Team.Player, PlatoonName(i));
        for (int i = 0; i < 4; i++) SpawnAI(new Vector3(-15f + i * 10f, 0f, 28f), Team.Enemy);
        Timed = true;
        TimeLeft = 300f;
    }

    // ---------- Hide mode ----------
    // Survive until the timer runs out against four enemies
    void SetupHide()
    {
        for (int i = 0; i < 4; i++)
        {
            // A quarter turn apart: the four enemies stand at the compass points, 42 units out.
            float a = i * Mathf.PI * 0.5f;
            SpawnAI(new Vector3(Mathf.Cos(a) * 42f, 0f, Mathf.Sin(a) * 42f), Team.Enemy);
        }
        Timed = true;
        TimeLeft = 180f;
    }

    // ---------- Hunt mode ----------
    // Either chase five rabbits, or — player as the rabbit — escape five
    // hunter tanks until the timer runs out
    void SetupHunt()
    {
        Timed = true;
        TimeLeft = 180f;

        if (HuntAsRabbit)
        {
            for (int i = 0; i < 5; i++)
            {
                // 0.4π steps place five tanks evenly around a full circle.
                float a = i * Mathf.PI * 0.4f;
                SpawnAI(new Vector3(Mathf.Cos(a) * 40f, 0f, Mathf.Sin(a) * 40f), Team.Enemy);
            }
        }
        else
        {
            for (int i = 0; i < 5; i++)
            {
                float a = i * Mathf.PI * 0.4f;
                SpawnRabbit(new Vector3(Mathf.Cos(a) * 35f, 0f, Mathf.Sin(a) * 35f));
            }
        }
    }

    // a hunt rabbit: a light tank that never fires
    void SpawnRabbit(Vector3 flatPos)
    {
        flatPos.y = MapBuilder.Height(flatPos.x, flatPos.z) + 0.8f;
        GameObject go = SceneFactory.BuildAITank(flatPos, Team.Enemy,
            TankStats.X47, 2, "Заяц");
        EnemyAI ai = go.GetComponent<EnemyAI>();
        if (ai != null) ai.noFire = true;
        go.GetComponent<Health>().Died += OnAITankDied;
    }

    // ---------- Destroy mode ----------
    // Timed skirmish: the player drives the superheavy Dino against eight enemies
    void SetupDestroy()
    {
        Timed = true;
        TimeLeft = 120f;
        for (int i = 0; i < 8; i++)
        {
            // 0.25π steps place eight enemies evenly around the player, 38 units out.
            float a = i * Mathf.PI * 0.25f;
            SpawnAI(new Vector3(Mathf.Cos(a) * 38f, 0f, Mathf.Sin(a) * 38f), Team.Enemy);
        }
    }

    // ---------- Capture the flag ----------
    // The enemy flag stands at the enemy base; bring it back to the
    // player's own base. See Flag.
    void SetupCaptureFlag()
    {
        Vector3 enemyBase = new Vector3(0f, 0f, 50f);
        // The own base is set again here so the flag's capture point and the marker always agree
        // with this value.
        ctfOwnBase = new Vector3(0f, 0f, -50f);
        BaseMarker(ctfOwnBase, new Color(0.3f, 0.8f, 0.4f));
        BaseMarker(enemyBase, new Color(0.9f, 0.3f, 0.25f));

        for (int i = 0; i < 3; i++)
            SpawnAI(ctfOwnBase + new Vector3(-10f + i * 10f, 0f, 8f), Team.Player, PlatoonName(i));
        for (int i = 0; i < 4; i++)
            SpawnAI(enemyBase + new Vector3(-15f + i * 10f, 0f, -8f), Team.Enemy);

        GameObject flagGo = new GameObject("EnemyFlag");
        Flag flag = flagGo.AddComponent<Flag>();
        // The flag sits at terrain height at the enemy base; the player's base is its capture
        // point.
        flag.homePos = new Vector3(enemyBase.x, MapBuilder.Height(enemyBase.x, enemyBase.z), enemyBase.z);
        flag.captureBase = ctfOwnBase;
        flag.OnCaptured = () => EndBattle(true, 300, "ФЛАГ ЗАХВАЧЕН!");

        Timed = true;
        TimeLeft = 240f;
    }

    static void BaseMarker(Vector3 pos, Color color)
    {
        GameObject marker = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        // The marker's collider is removed so tanks can drive over the disc.
        Object.Destroy(marker.GetComponent<Collider>());
        marker.name = "BaseMarker";
        marker.transform.position = new Vector3(pos.x, MapBuilder.Height(pos.x, pos.z) + 0.08f, pos.z);
        marker.transform.localScale = new Vector3(12f, 0.06f, 12f);
        marker.GetComponent<Renderer>().material = Mats.Emissive(color, 1.3f);
    }

    // ---------- Convoy ----------
    // Escort an armored truck to a friendly base before enemies kill it —
    // a winnable clock defence with the truck as the thing under attack.
    void SetupConvoy()
    {
        Vector3 start = new Vector3(0f, 0f, -55f);
        Vector3 dest = new Vector3(0f, 0f, 55f);
        start.y = MapBuilder.Height(start.x, start.z) + 0.5f;
        // The truck aims at a flat (y = 0) destination and starts 0.5 above the ground.
        ConvoyTruck truck = ConvoyTruck.Build(start, new Vector3(dest.x, 0f, dest.z), 4000f);
        truck.OnArrived = () => EndBattle(true, 300, "КОНВОЙ ДОСТАВЛЕН!");
        truck.GetComponent<Health>().Died += (h) => EndBattle(false, 0, "КОНВОЙ УНИЧТОЖЕН");

        BaseMarker(dest, new Color(0.3f, 0.8f, 0.4f));

        for (int i = 0; i < 2; i++)
            SpawnAI(new Vector3(-8f + i * 16f, 0f, -48f), Team.Player, PlatoonName(i));
        // enemies wait along the convoy's path
        for (int i = 0; i < 5; i++)
        {
            float a = i * Mathf.PI * 0.4f;
            SpawnAI(new Vector3(Mathf.Cos(a) * 28f, 0f, 15f + Mathf.Sin(a) * 18f), Team.Enemy);
        }

        Timed = true;
        TimeLeft = 240f;
    }

    // ---------- Boss ----------
    void SetupBoss()
    {
        // 50/50: sometimes the boss, sometimes against it
        playerIsBoss = Random.value < 0.5f;

        if (playerIsBoss)
        {
            // player is the boss
            PlayerHealth.maxHealth = 25000f;
            PlayerHealth.current = 25000f;
            for (int i = 0; i < 5; i++)
            {
                float a = i * Mathf.PI * 0.4f;
                SpawnAI(new Vector3(Mathf.Cos(a) * 40f, 0f, Mathf.Sin(a) * 40f), Team.Enemy);
            }
        }
        else
        {
            // player with allies against the boss
            for (int i = 0; i < 4; i++) SpawnAI(new Vector3(-15f + i * 10f, 0f, 12f), Team.Player, PlatoonName(i));
            SpawnBoss(new Vector3(0f, 0f, 32f));
        }

        Timed = true;
        TimeLeft = 300f;
    }

    // robot boss with its own chassis; falls back to a random tank with
    // boss health if the robot can't be built
    void SpawnBoss(Vector3 flatPos)
    {
        flatPos.y = MapBuilder.Height(flatPos.x, flatPos.z) + 0.8f;
        // A null result from the robot factory falls back to a random stock tank at level 5 with
        // the same 25000 health.
        GameObject go = RobotBossFactory.Build(flatPos, Team.Enemy, 25000f);
        if (go != null) { go.GetComponent<Health>().Died += OnAITankDied; return; }
        TankStats s = TankStats.All[Random.Range(0, TankStats.All.Length)];
        GameObject fallback = SceneFactory.BuildAITank(flatPos, Team.Enemy, s, 5);
        Health h = fallback.GetComponent<Health>();
        h.maxHealth = 25000f;
        h.current = 25000f;
        h.Died += OnAITankDied;
    }

    void SpawnAI(Vector3 flatPos, Team team, string name = null)
    {
        flatPos.y = MapBuilder.Height(flatPos.x, flatPos.z) + 0.8f;
        TankStats s = TankStats.All[Random.Range(0, TankStats.All.Length)];
        int lvl = Random.Range(0, 6);
        GameObject go = SceneFactory.BuildAITank(flatPos, team, s, lvl, name);
        go.GetComponent<Health>().Died += OnAITankDied;
    }

    // platoon friends give their names to the allied tanks
    static string PlatoonName(int i)
    {
        var names = SocialData.Platoon;
        // Allied slots beyond the platoon list get a null name, which BuildAITank receives as its
        // default.
        if (i < 0 || i >= names.Count) return null;
        return names[i];
    }

    void OnAITankDied(Health h)
    {
        // Only enemy-team deaths add score; allied losses still leave a wreck and an explosion.
        if (h.team == Team.Enemy) Score += 100;
        Explosion.SpawnAt(h.transform.position, new Color(1f, 0.4f, 0.1f), 3.5f);
        Wreck.Make(h.gameObject);
        // Deaths after the battle has ended only leave their effects and cannot start a second
        // ending.
        if (GameOver) return;

        // The battle is won when no enemy-team tank is left in the registry, so every mode that
        // spawns enemies through SpawnAI, SpawnRabbit or SpawnBoss also ends here on the last
        // kill.
        if (TankRegistry.CountAlive(Team.Enemy) == 0)
        {
            int coins = CurrentGame switch
            {
                GameMode.TeamBattle => GarageData.CoinsPerTeamBattle,
                GameMode.Boss => 250,
                GameMode.Hunt => 300,
                GameMode.Destroy => 300,
                _ => 150
            };
            EndBattle(true, coins, "ПОБЕДА!");
        }
    }

    // ---------- airstrike (calls the player's crosshair aim point) ----------
    public void TryAirstrike()
    {
        if (!IsPlaying || airstrikesLeft <= 0 || Time.time < airstrikeReadyTime) return;
        Transform muzzle = PlayerTurret != null ? PlayerTurret.muzzle
            : PlayerArty != null ? PlayerArty.muzzle : null;
        if (muzzle == null) return;
        Vector3 target;
        // The strike lands where the barrel points, up to 600 units away; with no hit it falls 120
        // units ahead, and either point is then snapped to the terrain height.
        if (Physics.Raycast(muzzle.position, muzzle.forward, out RaycastHit hit, 600f))
            target = hit.point;
        else
            target = muzzle.position + muzzle.forward * 120f;
        target.y = MapBuilder.Height(target.x, target.z);
        // A charge and the cooldown are spent only after a target point has been found, so a tank
        // with no muzzle keeps its charges.
        airstrikesLeft--;
        airstrikeReadyTime = Time.time + AirstrikeCooldown;
        Airstrike.Call(target, Team.Player);
    }

    public void TryRecon()
    {
        if (!IsPlaying) return;
        if (!ReconReady) return; // no ammo pool — just the cooldown
        // The reveal window (12 s) ends well before the cooldown (35 s), so two reveals never
        // overlap.
        reconRevealUntil = Time.time + ReconDuration;
        reconReadyTime = Time.time + ReconCooldown;
        ReconDrone.Spawn(PlayerTransform != null ? PlayerTransform.position : Vector3.zero,
            ReconDuration);
    }

    public void TryKamikaze()
    {
        if (!IsPlaying || kamikazeLeft <= 0 || Time.time < kamikazeReadyTime) return;
        if (PlayerTransform == null) return;
        kamikazeLeft--;
        kamikazeReadyTime = Time.time + KamikazeCooldown;
        KamikazeDrone.Launch(PlayerTransform.position, Team.Player, 700f);
    }

    void OnPlayerDied(Health h)
    {
        // Charges are zeroed on death so no call-in can be triggered while the result screen is
        // up.
        airstrikesLeft = 0;
        kamikazeLeft = 0;
        Explosion.SpawnAt(h.transform.position, new Color(1f, 0.5f, 0.1f), 6f);
        Wreck.Make(h.gameObject);
        EndBattle(false, 0, "ПОРАЖЕНИЕ");
    }

    void EndBattle(bool won, int coins, string text)
    {
        // Only the first ending counts. A flag capture, a last kill and a timeout can all land in
        // the same frame, and without this guard rewards and the streak would be paid twice.
        if (GameOver) return;
        GameOver = true;
        Won = won;
        ResultText = text;
        Timed = false;
        // A loss or a zero-coin win pays nothing here. The streak and crew-skill step below still
        // runs for a zero-coin win.
        if (won && coins > 0)
        {
            int m = GarageData.RewardMult;
            GarageData.AddCoins(coins * m);
            GarageData.AddXp(coins * m);
        }
        // outside Survival: a win adds the streak bonus and grows crew skill
        // (up to its cap); a loss resets the win streak.
        if (CurrentGame != GameMode.Survival)
        {
            if (won)
            {
                ResultText += WinStreakBonus();
                // Crew skill grows only while it is below 0.5, so it tops out at the first step
                // that reaches or passes 0.5.
                if (GarageData.CrewSkill < GarageData.CrewSkillMax)
                {
                    GarageData.AddCrewSkill();
                    ResultText += $"\nЭкипаж: +{GarageData.CrewPercent}% к опыту бойцов";
                }
            }
            else
            {
                GarageData.WinStreak = 0;
                GarageData.Save();
            }
        }
        CancelInvoke(); // no more wave checks / respawns running during the result screen
        // A timeScale of 0 freezes physics, AI and Invoke timers behind the result screen;
        // EnterHangar and EnterBattle set it back to 1.
        Time.timeScale = 0f;
    }

    // Win streak rewards: 100 gold every 100 wins in a row, 5 gold every 10,
    // then experience every 5 and 3, coins every 2.
    string WinStreakBonus()
    {
        GarageData.WinStreak++;
        int w = GarageData.WinStreak;
        int m = GarageData.RewardMult;
        // The checks go from the largest divisor down and stop at the first match, so every streak
        // step pays one bonus at most. For example, streak 30 pays 5 gold, not the 3-step
        // experience; 15 pays 200×m experience; 6 pays 100×m experience, not coins.
        if (w % 100 == 0) { GarageData.AddGold(100); return $"\nСерия {w} побед! +100 золота"; }
        if (w % 10 == 0) { GarageData.AddGold(5); return $"\nСерия {w}! +5 золота"; }
        if (w % 5 == 0) { GarageData.AddXp(200 * m); return $"\nСерия {w}! +{200 * m} опыта"; }
        if (w % 3 == 0) { GarageData.AddXp(100 * m); return $"\nСерия {w}! +{100 * m} опыта"; }
        if (w % 2 == 0) { GarageData.AddCoins(100 * m); return $"\nСерия {w}! +{100 * m} монет"; }
        // Only this plain branch saves here. The bonus branches rely on the Add calls to keep the
        // streak increment.
        GarageData.Save();
        return $"\nСерия побед: {w}";
    }

    void ResolveTimeout()
    {
        switch (CurrentGame)
        {
            case GameMode.TeamBattle:
            {
                // A tie in surviving tanks counts as a player win; both counts include tanks from
                // every source registered under each team.
                bool winP = TankRegistry.CountAlive(Team.Player) >= TankRegistry.CountAlive(Team.Enemy);
                EndBattle(winP, winP ? GarageData.CoinsPerTeamBattle : 0, winP ? "ПОБЕДА по времени" : "ПОРАЖЕНИЕ по времени");
                break;
            }
            case GameMode.Hide:
                EndBattle(true, 150, "ВЫ ВЫЖИЛИ!");
                break;
            case GameMode.Boss:
                // In Boss mode the boss outlasting the clock decides the result: a win if the
                // player is the boss, a loss otherwise.
                EndBattle(playerIsBoss, playerIsBoss ? 250 : 0,
                    playerIsBoss ? "ПОБЕДА — босс выжил!" : "ПОРАЖЕНИЕ — босс выжил");
                break;
            case GameMode.Hunt:
                if (HuntAsRabbit)
                    EndBattle(true, 1000, "ВЫ УБЕЖАЛИ!");
                else
                    EndBattle(false, 0, "ВРЕМЯ ВЫШЛО — зайцы ушли");
                break;
            case GameMode.Destroy:
                EndBattle(false, 0, "ВРЕМЯ ВЫШЛО — не всех уничтожил");
                break;
            case GameMode.CaptureFlag:
                EndBattle(false, 0, "ВРЕМЯ ВЫШЛО — флаг не захвачен");
                break;
            case GameMode.Convoy:
                EndBattle(false, 0, "ВРЕМЯ ВЫШЛО — конвой не доехал");
                break;
        }
    }

    // ---------- helpers ----------
    // keyboard shortcuts: Escape pause, R back to hangar, B airstrike,
    // N recon drone, G kamikaze drone
    void Update()
    {
        // A queued battle is handled before anything else and the frame ends here, because
        // EnterBattle rebuilds the scene and the rest of this frame's checks would run against
        // objects that were just destroyed.
        if (pendingBattle) { pendingBattle = false; CurrentGame = pendingMode; EnterBattle(); return; }
        if (pendingExit) { pendingExit = false; EnterHangar(); return; }
        // Escape toggles pause during a battle. Time.timeScale=0 freezes
        // everything, so the timer and the wave-check Invoke don't advance
        // behind the overlay.
        if (CurrentMode == Mode.Battle && !GameOver && Input.GetKeyDown(KeyCode.Escape))
        {
            Paused = !Paused;
            Time.timeScale = Paused ? 0f : 1f;
        }
        // mouse mustn't steer the turret while paused — keep the cursor free
        if (CurrentMode == Mode.Battle && Paused)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        // back to the hangar mid-battle
        if (CurrentMode == Mode.Battle && Input.GetKeyDown(KeyCode.R)) { EnterHangar(); return; }
        // airstrike
        if (CurrentMode == Mode.Battle && !GameOver && Input.GetKeyDown(KeyCode.B)) TryAirstrike();
        // recon drone
        if (CurrentMode == Mode.Battle && !GameOver && Input.GetKeyDown(KeyCode.N)) TryRecon();
        // kamikaze drone
        if (CurrentMode == Mode.Battle && !GameOver && Input.GetKeyDown(KeyCode.G)) TryKamikaze();
        // timed
        if (CurrentMode == Mode.Battle && !GameOver && Timed)
        {
            // Time.deltaTime is 0 while timeScale is 0, so the clock stops during pause.
            TimeLeft -= Time.deltaTime;
            // TimeLeft is clamped to 0 before resolving, and EndBattle clears Timed, so the
            // timeout fires only once.
            if (TimeLeft <= 0f) { TimeLeft = 0f; ResolveTimeout(); }
        }
    }

    Vector3 RingPos(float minR, float maxR)
    {
        // The angle is uniform but the radius is drawn uniformly too, so spawns cluster nearer the
        // inner edge of the ring than an even spread over its area would.
        float a = Random.Range(0f, Mathf.PI * 2f);
        float r = Random.Range(minR, maxR);
        float x = Mathf.Cos(a) * r, z = Mathf.Sin(a) * r;
        return new Vector3(x, MapBuilder.Height(x, z) + 0.8f, z);
    }
}
