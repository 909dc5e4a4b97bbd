/*
 * Builds scenes from Unity primitives at runtime: the battle environment and follow camera, the
 * garage showroom, and player, AI and showcase tanks. Every tank goes through BuildT34, which
 * returns a TankRig of transforms that BuildPlayer and BuildAITank then fill with gameplay
 * components. Part and MakeTrack create the pieces, and both colour them through MakeMaterial.
 * Part removes each piece's collider, so a tank only collides through its root BoxCollider and its
 * two track blocks. BuildEnvironment and BuildHangar first destroy every existing light, so
 * calling either one again does not stack suns.
 */
using UnityEngine;

/// <summary>
/// Stateless: each call only creates or edits scene objects, Camera.main and RenderSettings, and
/// keeps nothing between calls.
/// </summary>
public static class SceneFactory
{
    // Builds the environment: the map and the sun lighting.
    public static void BuildEnvironment()
    {
        // Destroys the whole GameObject of every Light in the scene, not just the component, so
        // any other components on those objects go too.
        foreach (var l in Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
            Object.DestroyImmediate(l.gameObject);
        // The map is built after the old lights are cleared and before the new sun exists.
        MapBuilder.Build();
        var sunGo = new GameObject("Sun");
        var light = sunGo.AddComponent<Light>();
        light.type = LightType.Directional;
        light.color = new Color(1.0f, 0.96f, 0.84f);
        light.intensity = 1.1f;
        sunGo.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
        // Weather receives the sun only after its default colour, intensity and angle are set, so
        // anything it changes overrides those defaults.
        Weather.Apply(light);
    }

    // Ensures there is a follow camera and (re)binds it to the given player tank.
    public static void BuildCamera(Transform tank, TurretController turret, Transform sight)
    {
        // Reuses the camera tagged MainCamera if there is one, and creates and tags one otherwise,
        // so repeated calls never add a second main camera.
        var cam = Camera.main;
        if (cam == null)
        {
            var camGo = new GameObject("MainCamera") { tag = "MainCamera" };
            cam = camGo.AddComponent<Camera>();
        }
        // Adds an AudioListener only when the camera has none.
        if (cam.GetComponent<AudioListener>() == null) cam.gameObject.AddComponent<AudioListener>();
        cam.fieldOfView = 60f;

        // Reuses an existing follow component, so rebinding to a new tank changes its targets
        // instead of adding another follower.
        var follow = cam.GetComponent<TankCameraFollow>();
        if (follow == null) follow = cam.gameObject.AddComponent<TankCameraFollow>();
        // Re-enabled explicitly in case an earlier setup left the follower disabled.
        follow.enabled = true;
        follow.target = tank;
        follow.turret = turret;
        follow.sight = sight;
    }

    // Garage showroom: open grass lot with low-poly trees, clouds and a display tank slowly spinning.
    public static void BuildHangar()
    {
        // Clears lights the same way BuildEnvironment does, and turns fog off for the showroom.
        foreach (var l in Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
            Object.DestroyImmediate(l.gameObject);
        RenderSettings.fog = false;

        // Unlike Part, CreatePrimitive here leaves the default colliders on the ground, soil and
        // pad. Unity's cylinder is 2 units tall with radius 0.5, so a scale of (30, 0.5, 30) makes
        // a disc of radius 15 and height 1 whose top sits at -0.05.
        var ground = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        ground.name = "HangarGrass";
        ground.transform.position = new Vector3(0, -0.55f, 0);
        ground.transform.localScale = new Vector3(30, 0.5f, 30);
        ground.GetComponent<Renderer>().material = MakeMaterial(new Color(0.34f, 0.56f, 0.26f));

        var soil = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        soil.name = "HangarSoil";
        // A y scale of 2.4 gives a 4.8-unit-tall block of radius 14 that spans from -4.8 up to 0.
        soil.transform.position = new Vector3(0, -2.4f, 0);
        soil.transform.localScale = new Vector3(28, 2.4f, 28);
        soil.GetComponent<Renderer>().material = MakeMaterial(new Color(0.34f, 0.25f, 0.16f));

        var pad = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        pad.name = "HangarPad";
        pad.transform.position = new Vector3(0, -0.28f, 0);
        // Display pad of radius 4.5, spanning from -0.56 up to 0.
        pad.transform.localScale = new Vector3(9f, 0.28f, 9f);
        pad.GetComponent<Renderer>().material = MakeMaterial(new Color(0.5f, 0.5f, 0.53f));

        // Places 11 trees on a ring, offset by 0.35 rad. The radius cycles through 11.5, 12.9 and
        // 14.3 with i % 3, and the scale through 0.9, 1.08, 1.26 and 1.44 with i % 4. For example,
        // i = 4 gives a ≈ 2.635 rad, rad = 12.9 and scale = 0.9.
        for (int i = 0; i < 11; i++)
        {
            float a = i / 11f * Mathf.PI * 2f + 0.35f;
            float rad = 11.5f + (i % 3) * 1.4f;
            BuildTree(new Vector3(Mathf.Cos(a) * rad, 0f, Mathf.Sin(a) * rad), 0.9f + (i % 4) * 0.18f);
        }
        // Places 9 clouds evenly on a ring of radius 42, at heights -7, -10 and -13 repeating with
        // i % 3.
        for (int i = 0; i < 9; i++)
        {
            float a = i / 9f * Mathf.PI * 2f;
            BuildCloud(new Vector3(Mathf.Cos(a) * 42f, -7f - (i % 3) * 3f, Mathf.Sin(a) * 42f));
        }

        // The display model follows the selected tank's stats, such as wheels, barrels and
        // casemate. Its colours are fixed here and do not come from BodyColors.
        var stats = TankStats.All[GarageData.Selected];
        Color hangarArmor = new Color(0.22f, 0.30f, 0.16f);
        var tank = BuildT34(Vector3.zero, "HangarTank", hangarArmor, new Color(0.24f, 0.32f, 0.18f), true, false,
            stats.wheeled, stats.doubleBarrel, stats.artillery, stats.tankDestroyer);
        // Made kinematic so the physics engine does not move the display tank while HangarSpin
        // turns it.
        var rb = tank.root.GetComponent<Rigidbody>();
        if (rb != null) rb.isKinematic = true;
        // Raised to 0.4 after building, since BuildT34 placed it at the origin.
        tank.root.transform.position = new Vector3(0, 0.4f, 0);
        tank.root.AddComponent<HangarSpin>();

        var sun = new GameObject("Sun");
        var light = sun.AddComponent<Light>();
        light.type = LightType.Directional;
        light.color = new Color(1.0f, 0.97f, 0.88f);
        light.intensity = 1.2f;
        sun.transform.rotation = Quaternion.Euler(45f, 40f, 0f);

        RenderSettings.ambientLight = new Color(0.5f, 0.52f, 0.58f);

        var cam = Camera.main;
        if (cam == null)
        {
            var camGo = new GameObject("MainCamera") { tag = "MainCamera" };
            cam = camGo.AddComponent<Camera>();
        }
        // Same reuse-or-create camera handling as BuildCamera.
        if (cam.GetComponent<AudioListener>() == null) cam.gameObject.AddComponent<AudioListener>();
        // Strip any leftover combat camera components.
        foreach (var tcf in cam.GetComponents<TankCameraFollow>())
            Kill(tcf);
        // Static camera framing the tank in the lot.
        cam.transform.position = new Vector3(5.2f, 3.5f, -8f);
        // Aims at a point 0.6 units above the origin, roughly the height of the displayed tank.
        cam.transform.rotation = Quaternion.LookRotation(new Vector3(0f, 0.6f, 0f) - cam.transform.position);
        cam.fieldOfView = 46f;
        // A solid sky colour replaces whatever clear mode the battle camera had.
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(0.45f, 0.72f, 0.96f);
    }

    // Low-poly tree: cylinder trunk with overlapping leaf spheres, flat and saturated.
    private static void BuildTree(Vector3 pos, float scale)
    {
        // Every part scales with scale. The trunk's y scale of 1.3·scale gives a height of
        // 2.6·scale around 1.2·scale, so its base sits at -0.1·scale, just below ground level.
        var root = new GameObject("Tree");
        root.transform.position = pos;
        Color bark = new Color(0.36f, 0.25f, 0.14f);
        Color dark = new Color(0.16f, 0.40f, 0.15f);
        Color light = new Color(0.20f, 0.46f, 0.18f);
        Part(PrimitiveType.Cylinder, root.transform, new Vector3(0f, 1.2f * scale, 0f), new Vector3(0.42f, 1.3f, 0.42f) * scale, Vector3.zero, bark, "Trunk");
        // Leaves1 scales only its y position because its x and z are zero. Leaves2 and Leaves3
        // scale their whole offset, so they spread out on bigger trees.
        Part(PrimitiveType.Sphere, root.transform, new Vector3(0f, 2.7f * scale, 0f), new Vector3(2.6f, 2.8f, 2.6f) * scale, Vector3.zero, dark, "Leaves1");
        Part(PrimitiveType.Sphere, root.transform, new Vector3(0.7f, 3.5f, 0.3f) * scale, new Vector3(1.8f, 2.0f, 1.8f) * scale, Vector3.zero, light, "Leaves2");
        Part(PrimitiveType.Sphere, root.transform, new Vector3(-0.6f, 3.3f, -0.3f) * scale, new Vector3(1.7f, 1.9f, 1.7f) * scale, Vector3.zero, light, "Leaves3");
    }

    // Fluffy hangar cloud: few overlapping white spheres.
    private static void BuildCloud(Vector3 pos)
    {
        // The three flattened spheres share one root, so the cloud is placed by moving that root
        // only.
        var root = new GameObject("Cloud");
        root.transform.position = pos;
        Color white = new Color(0.97f, 0.98f, 1f);
        Part(PrimitiveType.Sphere, root.transform, Vector3.zero, new Vector3(9f, 3.4f, 6f), Vector3.zero, white, "C1");
        Part(PrimitiveType.Sphere, root.transform, new Vector3(4.5f, -0.3f, 0.5f), new Vector3(6.5f, 2.8f, 5f), Vector3.zero, white, "C2");
        Part(PrimitiveType.Sphere, root.transform, new Vector3(-4.5f, -0.2f, -0.5f), new Vector3(6.5f, 2.8f, 5f), Vector3.zero, white, "C3");
    }

    // Player tank per stats, with health bar, modules, crew and the matching gun controller.
    public static TankRig BuildPlayer(Vector3 pos, TankStats stats)
    {
        // BodyColors chooses the colours from the stats. The red star is always added to the
        // player's model.
        var (bodyColor, turretColor) = BodyColors(stats);
        var rig = BuildT34(pos, "PlayerTank", bodyColor, turretColor, true, false,
            stats.wheeled, stats.doubleBarrel, stats.artillery, stats.tankDestroyer);
        var health = rig.root.AddComponent<Health>();
        // Init gets the player team and the stats' maximum health before any other component is
        // attached.
        health.Init(Team.Player, stats.maxHealth);
        var bar = rig.root.AddComponent<HealthBar>();
        bar.health = health;
        // The bar's label is the clan prefix followed by the garage player name.
        bar.label = ClanData.Prefix + GarageData.PlayerName;
        rig.root.AddComponent<TankModules>();
        rig.root.AddComponent<TankCrew>();
        rig.root.AddComponent<TankRam>();
        rig.root.AddComponent<TankAudio>();
        rig.root.AddComponent<TankController>();
        rig.root.AddComponent<Consumables>();
        rig.root.AddComponent<ModularArmor>();
        // The sandbag and skirt pieces are parented to the hull root, so they move with the hull
        // and do not turn with the turret.
        AddArmorVisual(rig.root.transform);
        // Artillery and tank destroyers get ArtilleryController, and every other type gets
        // TurretController. Indirect fire and HE shells are switched on only for artillery, so a
        // tank destroyer uses the same controller for direct fire.
        if (stats.artillery || stats.tankDestroyer)
        {
            var arty = rig.root.AddComponent<ArtilleryController>();
            arty.turret = rig.turret;
            arty.gun = rig.gun;
            arty.muzzle = rig.muzzle;
            arty.owner = rig.root;
            arty.indirect = stats.artillery;
            arty.heShell = stats.artillery;
        }
        else
        {
            var tc = rig.root.AddComponent<TurretController>();
            tc.turret = rig.turret;
            tc.gun = rig.gun;
            tc.muzzle = rig.muzzle;
            // For single-barrel rigs BuildT34 sets muzzle2 to the same transform as muzzle, so
            // this field is never null.
            tc.muzzle2 = rig.muzzle2;
            tc.doubleBarrel = stats.doubleBarrel;
            tc.owner = rig.root;
        }
        // Returns the whole rig, not just the root, so callers can still reach the turret, gun and
        // sight transforms.
        return rig;
    }

    // Sandbags on the nose and side skirts.
    private static void AddArmorVisual(Transform root)
    {
        Color sand = new Color(0.66f, 0.58f, 0.36f);
        Color steel = new Color(0.18f, 0.19f, 0.17f);
        // Four sandbags across the nose at x = -0.75, -0.25, 0.25 and 0.75, each tilted -20° to
        // follow the glacis.
        for (int i = 0; i < 4; i++)
        {
            float x = -0.75f + i * 0.5f;
            Part(PrimitiveType.Cube, root, new Vector3(x, 0.34f, 2.05f), new Vector3(0.44f, 0.28f, 0.5f), new Vector3(-20f, 0f, 0f), sand, "Sandbag" + i);
        }
        Part(PrimitiveType.Cube, root, new Vector3(0f, 0.6f, 2f), new Vector3(1.7f, 0.22f, 0.3f), new Vector3(-30f, 0f, 0f), sand, "SandbagTop");
        // Thin steel screens at x = ±1.32, next to the tracks, which are centred at ±1.12.
        Part(PrimitiveType.Cube, root, new Vector3(1.32f, 0f, 0.1f), new Vector3(0.08f, 0.6f, 3.6f), Vector3.zero, steel, "SideScreenR");
        Part(PrimitiveType.Cube, root, new Vector3(-1.32f, 0f, 0.1f), new Vector3(0.08f, 0.6f, 3.6f), Vector3.zero, steel, "SideScreenL");
    }

    // Hull and turret colours by tank type and camouflage.
    private static (Color, Color) BodyColors(TankStats s)
    {
        // Checks run in a fixed order. The "dino" id comes first, then flame, then premium camo,
        // so a flame tank that is also premium gets the flame colours.
        if (s.id == "dino")
            return (new Color(0.55f, 0.16f, 0.14f), new Color(0.5f, 0.2f, 0.16f));
        if (s.flame)
            return (new Color(0.42f, 0.22f, 0.12f), new Color(0.46f, 0.24f, 0.12f));
        if (s.premium)
        {
            // Only the two exact camo strings shown get special colours. Any other premium camo
            // falls back to the olive premium pair.
            if (s.camo == "Зимний")
                return (new Color(0.78f, 0.8f, 0.82f), new Color(0.72f, 0.74f, 0.77f));
            if (s.camo == "Пустыня")
                return (new Color(0.74f, 0.63f, 0.4f), new Color(0.7f, 0.59f, 0.37f));
            return (new Color(0.3f, 0.34f, 0.18f), new Color(0.34f, 0.3f, 0.16f));
        }
        // Non-premium tanks without a special id or flame get the default green.
        return (new Color(0.2f, 0.27f, 0.14f), new Color(0.22f, 0.29f, 0.16f));
    }

    // Plain light-grey tank model for the module screen.
    public static GameObject BuildShowcaseTank(bool wheeled, bool doubleBarrel, bool artillery = false, bool tankDestroyer = false)
    {
        // The red star is off here. The white colours passed in do not matter, because every
        // renderer is given the same grey material below.
        var rig = BuildT34(Vector3.zero, "ModuleTank", Color.white, Color.white, false, false, wheeled, doubleBarrel, artillery, tankDestroyer);
        var rb = rig.root.GetComponent<Rigidbody>();
        if (rb != null) rb.isKinematic = true;
        // GetComponentsInChildren also reaches the track blocks and the turret parts, so the whole
        // model ends up in one uniform colour.
        foreach (var r in rig.root.GetComponentsInChildren<Renderer>())
            r.material = Mats.Lit(new Color(0.86f, 0.88f, 0.92f));
        return rig.root;
    }

    public static GameObject BuildEnemy(Vector3 pos)
    {
        // Shorthand for an enemy built with T34 stats, upgrade level 0 and a random nickname.
        return BuildAITank(pos, Team.Enemy, TankStats.T34, 0, null);
    }

    // AI-driven ally or enemy tank.
    public static GameObject BuildAITank(Vector3 pos, Team team, TankStats stats, int up, string label = null)
    {
        // Allies are on Team.Player and get green colours and the red star. Enemies get grey and
        // no star.
        bool ally = team == Team.Player;
        var rig = BuildT34(pos, ally ? "AllyTank" : "EnemyTank",
            ally ? new Color(0.2f, 0.3f, 0.16f) : new Color(0.2f, 0.2f, 0.22f),
            ally ? new Color(0.22f, 0.32f, 0.18f) : new Color(0.23f, 0.23f, 0.25f),
            ally, false, stats.wheeled, stats.doubleBarrel, stats.artillery, stats.tankDestroyer);
        var health = rig.root.AddComponent<Health>();
        health.Init(team, stats.maxHealth);
        var bar = rig.root.AddComponent<HealthBar>();
        bar.health = health;
        // If no label is given, a random name from Nicknames is used.
        bar.label = label ?? Nicknames.Pick();
        rig.root.AddComponent<TankModules>();
        rig.root.AddComponent<TankCrew>();
        rig.root.AddComponent<TankRam>();
        rig.root.AddComponent<TankAudio>();
        var ai = rig.root.AddComponent<EnemyAI>();
        ai.turret = rig.turret;
        ai.gun = rig.gun;
        ai.muzzle = rig.muzzle;
        ai.passive = false;
        // The AI's consumables are set to use themselves, since no player triggers them.
        rig.root.AddComponent<Consumables>().autoUse = true;
        // ApplyTo runs only after every component above has been added, and it receives the
        // upgrade level up.
        stats.ApplyTo(rig.root, up);
        // Applied after ApplyTo, so the turret turn speed ends up at least 18 whatever the
        // defaults or ApplyTo set.
        ai.turretTurnSpeed = Mathf.Max(ai.turretTurnSpeed, 18f);
        return rig.root;
    }

    // Tank body from primitives: hull, running gear, turret (or casemate), gun, collider and rigidbody.
    private static TankRig BuildT34(Vector3 pos, string name, Color body, Color turret, bool redStar, bool weak = false,
        bool wheeled = false, bool doubleBarrel = false, bool artillery = false, bool tankDestroyer = false)
    {
        // Builds in a fixed order: hull plates, then tracks and wheels, then the turret or
        // casemate, then the gun, muzzles and sight, and finally the collider and rigidbody.
        Color dark = new Color(0.14f, 0.15f, 0.13f);
        Color wheel = new Color(0.17f, 0.17f, 0.17f);
        var root = new GameObject(name);
        root.transform.position = pos;

        Part(PrimitiveType.Cube, root.transform, new Vector3(0f, 0f, 0f), new Vector3(2.3f, 0.55f, 4f), Vector3.zero, body, "HullLower");
        Part(PrimitiveType.Cube, root.transform, new Vector3(0f, 0.32f, -0.1f), new Vector3(2f, 0.35f, 3.4f), Vector3.zero, body, "HullUpper");
        Part(PrimitiveType.Cube, root.transform, new Vector3(0f, 0.16f, 2f), new Vector3(2.15f, 0.5f, 1.15f), new Vector3(-34f, 0f, 0f), body, "Glacis");
        Part(PrimitiveType.Cube, root.transform, new Vector3(0f, 0.12f, -2f), new Vector3(2.15f, 0.45f, 0.95f), new Vector3(30f, 0f, 0f), body, "RearPlate");
        Part(PrimitiveType.Cube, root.transform, new Vector3(1.18f, 0.28f, 0f), new Vector3(0.5f, 0.1f, 4.4f), Vector3.zero, body, "FenderR");
        Part(PrimitiveType.Cube, root.transform, new Vector3(-1.18f, 0.28f, 0f), new Vector3(0.5f, 0.1f, 4.4f), Vector3.zero, body, "FenderL");
        // Artillery and tank destroyers skip the nose, engine deck, hatch, hull gun and fuel
        // tanks, leaving room for the casemate.
        if (!artillery && !tankDestroyer)
        {
            Part(PrimitiveType.Cube, root.transform, new Vector3(0f, -0.12f, 2.05f), new Vector3(2.15f, 0.45f, 0.9f), new Vector3(38f, 0f, 0f), body, "LowerNose");
            Part(PrimitiveType.Cube, root.transform, new Vector3(0f, 0.35f, -1.35f), new Vector3(1.9f, 0.16f, 1.3f), Vector3.zero, body, "EngineDeck");
            Part(PrimitiveType.Cube, root.transform, new Vector3(-0.45f, 0.34f, 1.78f), new Vector3(0.55f, 0.1f, 0.5f), new Vector3(-34f, 0f, 0f), body, "DriverHatch");
            Part(PrimitiveType.Sphere, root.transform, new Vector3(0.5f, 0.16f, 2.28f), new Vector3(0.32f, 0.32f, 0.32f), Vector3.zero, dark, "HullMG");
            Part(PrimitiveType.Cylinder, root.transform, new Vector3(1f, 0.42f, -1.7f), new Vector3(0.32f, 0.5f, 0.32f), new Vector3(90f, 0f, 0f), dark, "FuelR");
            Part(PrimitiveType.Cylinder, root.transform, new Vector3(-1f, 0.42f, -1.7f), new Vector3(0.32f, 0.5f, 0.32f), new Vector3(90f, 0f, 0f), dark, "FuelL");
        }

        // TankDamage is added before the tracks because MakeTrack links each track's HitZone to
        // it.
        var damage = root.AddComponent<TankDamage>();
        damage.rightTrack = MakeTrack(root.transform, TrackSide.Right, damage).transform;
        damage.leftTrack = MakeTrack(root.transform, TrackSide.Left, damage).transform;

        // Track blocks exist for wheeled vehicles too. The wheels are drawn over them.
        if (wheeled)
        {
            for (int i = 0; i < 4; i++)
            {
                // Four large wheels per side at z = -1.7, -0.57, 0.56 and 1.69.
                float z = -1.7f + i * 1.13f;
                Part(PrimitiveType.Cylinder, root.transform, new Vector3(1f, -0.12f, z), new Vector3(1f, 0.2f, 1f), new Vector3(0f, 0f, 90f), wheel, "WheelR" + i);
                Part(PrimitiveType.Cylinder, root.transform, new Vector3(-1f, -0.12f, z), new Vector3(1f, 0.2f, 1f), new Vector3(0f, 0f, 90f), wheel, "WheelL" + i);
            }
        }
        else
        {
            for (int i = 0; i < 5; i++)
            {
                // Five road wheels per side at z = -1.45, -0.73, -0.01, 0.71 and 1.43, plus a
                // sprocket at the rear and an idler at the front.
                float z = -1.45f + i * 0.72f;
                Part(PrimitiveType.Cylinder, root.transform, new Vector3(0.98f, -0.18f, z), new Vector3(0.86f, 0.14f, 0.86f), new Vector3(0f, 0f, 90f), wheel, "WheelR" + i);
                Part(PrimitiveType.Cylinder, root.transform, new Vector3(-0.98f, -0.18f, z), new Vector3(0.86f, 0.14f, 0.86f), new Vector3(0f, 0f, 90f), wheel, "WheelL" + i);
            }
            Part(PrimitiveType.Cylinder, root.transform, new Vector3(0.98f, 0.02f, -2f), new Vector3(0.72f, 0.16f, 0.72f), new Vector3(0f, 0f, 90f), wheel, "SprocketR");
            Part(PrimitiveType.Cylinder, root.transform, new Vector3(-0.98f, 0.02f, -2f), new Vector3(0.72f, 0.16f, 0.72f), new Vector3(0f, 0f, 90f), wheel, "SprocketL");
            Part(PrimitiveType.Cylinder, root.transform, new Vector3(0.98f, 0.02f, 1.95f), new Vector3(0.72f, 0.16f, 0.72f), new Vector3(0f, 0f, 90f), wheel, "IdlerR");
            Part(PrimitiveType.Cylinder, root.transform, new Vector3(-0.98f, 0.02f, 1.95f), new Vector3(0.72f, 0.16f, 0.72f), new Vector3(0f, 0f, 90f), wheel, "IdlerL");
        }

        // The yaw pivot exists for every type, because the gun is always hung from it.
        var yaw = new GameObject("TurretYaw");
        yaw.transform.SetParent(root.transform, false);
        yaw.transform.localPosition = new Vector3(0f, 0.5f, -0.15f);
        if (artillery || tankDestroyer)
        {
            // Casemate plates are parented to the root, not the yaw pivot, so turning the pivot
            // moves only the gun and leaves the armour fixed.
            Part(PrimitiveType.Cube, root.transform, new Vector3(0f, 0.55f, -0.35f), new Vector3(1.95f, 0.7f, 2.2f), Vector3.zero, turret, "Casemate");
            Part(PrimitiveType.Cube, root.transform, new Vector3(0f, 0.62f, 0.8f), new Vector3(1.95f, 0.8f, 0.7f), new Vector3(-24f, 0f, 0f), turret, "CasemateFront");
            Part(PrimitiveType.Cube, root.transform, new Vector3(0.4f, 0.92f, -0.45f), new Vector3(0.5f, 0.12f, 0.5f), Vector3.zero, turret, "Hatch");
        }
        else
        {
            // weak shrinks the turret's horizontal size to 78%.
            float w = weak ? 0.78f : 1f;
            Part(PrimitiveType.Cylinder, yaw.transform, new Vector3(0f, 0f, 0f), new Vector3(1.45f * w, 0.05f, 1.45f * w), Vector3.zero, dark, "TurretRing");
            Part(PrimitiveType.Cylinder, yaw.transform, new Vector3(0f, 0.16f, -0.05f), new Vector3(1.95f * w, 0.18f, 2.15f * w), Vector3.zero, turret, "TurretLower");
            Part(PrimitiveType.Cylinder, yaw.transform, new Vector3(0f, 0.4f, -0.05f), new Vector3(1.7f * w, 0.16f, 1.9f * w), Vector3.zero, turret, "TurretUpper");
            Part(PrimitiveType.Cube, yaw.transform, new Vector3(0f, 0.22f, -1.05f * w), new Vector3(1.45f * w, 0.42f, 0.7f * w), Vector3.zero, turret, "TurretBustle");
            Part(PrimitiveType.Cube, yaw.transform, new Vector3(0f, 0.26f, -1.35f * w), new Vector3(1.2f * w, 0.36f, 0.32f), new Vector3(26f, 0f, 0f), turret, "BustleRear");
            Part(PrimitiveType.Cylinder, yaw.transform, new Vector3(0f, 0.55f, -0.1f), new Vector3(1.55f * w, 0.04f, 1.75f * w), Vector3.zero, turret, "TurretRoof");
            Part(PrimitiveType.Cylinder, yaw.transform, new Vector3(0.45f * w, 0.64f, -0.55f * w), new Vector3(0.58f, 0.13f, 0.58f), Vector3.zero, turret, "Cupola");
            Part(PrimitiveType.Cylinder, yaw.transform, new Vector3(0.45f * w, 0.77f, -0.55f * w), new Vector3(0.48f, 0.04f, 0.48f), Vector3.zero, dark, "CupolaHatch");
            Part(PrimitiveType.Cylinder, yaw.transform, new Vector3(-0.3f, 0.6f, -0.7f * w), new Vector3(0.26f, 0.05f, 0.26f), Vector3.zero, dark, "VentRear");
            Part(PrimitiveType.Cylinder, yaw.transform, new Vector3(0f, 0.6f, 0.5f * w), new Vector3(0.22f, 0.04f, 0.22f), Vector3.zero, dark, "VentFront");
            Part(PrimitiveType.Cylinder, yaw.transform, new Vector3(-0.4f * w, 0.58f, 0.15f), new Vector3(0.48f, 0.05f, 0.48f), Vector3.zero, dark, "LoaderHatch");
            if (redStar)
            {
                Color red = new Color(0.65f, 0.06f, 0.06f);
                Part(PrimitiveType.Cube, yaw.transform, new Vector3(0.96f * w, 0.28f, -0.1f), new Vector3(0.06f, 0.26f, 0.26f), new Vector3(0f, 0f, 45f), red, "StarR");
                Part(PrimitiveType.Cube, yaw.transform, new Vector3(-0.96f * w, 0.28f, -0.1f), new Vector3(0.06f, 0.26f, 0.26f), new Vector3(0f, 0f, 45f), red, "StarL");
            }
        }

        var pitch = new GameObject("GunPitch");
        pitch.transform.SetParent(yaw.transform, false);
        pitch.transform.localPosition = new Vector3(0f, 0.32f, 0.62f);
        // The mantlet is widened to 0.7 for twin barrels, and the round mantlet is left off.
        Part(PrimitiveType.Cube, pitch.transform, new Vector3(0f, 0f, 0.05f), new Vector3(doubleBarrel ? 0.7f : 0.62f, 0.48f, 0.34f), Vector3.zero, turret, "Mantlet");
        if (!doubleBarrel)
            Part(PrimitiveType.Cylinder, pitch.transform, new Vector3(0f, 0f, 0.18f), new Vector3(0.5f, 0.16f, 0.5f), new Vector3(90f, 0f, 0f), turret, "MantletRound");

        var muzzle = new GameObject("Muzzle");
        muzzle.transform.SetParent(pitch.transform, false);
        // Every branch below assigns muzzle2. Only the twin-barrel branch makes a separate
        // transform, and the rest reuse muzzle.
        Transform muzzle2;
        if (doubleBarrel)
        {
            Part(PrimitiveType.Cylinder, pitch.transform, new Vector3(0.2f, 0f, 1.15f), new Vector3(0.12f, 0.95f, 0.12f), new Vector3(90f, 0f, 0f), dark, "BarrelR");
            Part(PrimitiveType.Cylinder, pitch.transform, new Vector3(-0.2f, 0f, 1.15f), new Vector3(0.12f, 0.95f, 0.12f), new Vector3(90f, 0f, 0f), dark, "BarrelL");
            // The right barrel fires from muzzle and the left from Muzzle2, both 2.2 units in
            // front of the pitch pivot.
            muzzle.transform.localPosition = new Vector3(0.2f, 0f, 2.2f);
            var second = new GameObject("Muzzle2");
            second.transform.SetParent(pitch.transform, false);
            second.transform.localPosition = new Vector3(-0.2f, 0f, 2.2f);
            muzzle2 = second.transform;
        }
        else if (artillery)
        {
            // A cylinder's length is 2 × its y scale, so this 2.8-unit barrel centred at z = 1.6
            // ends at 3.0, where the muzzle sits.
            Part(PrimitiveType.Cylinder, pitch.transform, new Vector3(0f, 0f, 1.6f), new Vector3(0.17f, 1.4f, 0.17f), new Vector3(90f, 0f, 0f), dark, "Barrel");
            muzzle.transform.localPosition = new Vector3(0f, 0f, 3f);
            muzzle2 = muzzle.transform;
        }
        else if (tankDestroyer)
        {
            Part(PrimitiveType.Cylinder, pitch.transform, new Vector3(0f, 0f, 1.3f), new Vector3(0.16f, 1f, 0.16f), new Vector3(90f, 0f, 0f), dark, "Barrel");
            muzzle.transform.localPosition = new Vector3(0f, 0f, 2.6f);
            muzzle2 = muzzle.transform;
        }
        else
        {
            Part(PrimitiveType.Cylinder, pitch.transform, new Vector3(0f, 0f, 0.55f), new Vector3(0.16f, 0.35f, 0.16f), new Vector3(90f, 0f, 0f), dark, "BarrelBase");
            // A 2.7-unit barrel centred at z = 1.7 ends at 3.05, matching the muzzle position.
            Part(PrimitiveType.Cylinder, pitch.transform, new Vector3(0f, 0f, 1.7f), new Vector3(0.11f, 1.35f, 0.11f), new Vector3(90f, 0f, 0f), dark, "Barrel");
            muzzle.transform.localPosition = new Vector3(0f, 0f, 3.05f);
            muzzle2 = muzzle.transform;
        }

        var sight = new GameObject("Sight");
        sight.transform.SetParent(pitch.transform, false);
        // The sight is 0.2 units in front of the muzzle, on its x line and level with the pivot.
        // For a standard gun that is (0, 0, 3.25). For twin barrels it is (0.2, 0, 2.4), in line
        // with the right barrel.
        sight.transform.localPosition = new Vector3(muzzle.transform.localPosition.x, 0f, muzzle.transform.localPosition.z + 0.2f);

        // The only collider on the hull, sized 2.4 × 1.4 × 4.3 and centred 0.25 units up, because
        // Part removes the colliders from every visual piece.
        var box = root.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.25f, 0f);
        box.size = new Vector3(2.4f, 1.4f, 4.3f);
        var rb = root.AddComponent<Rigidbody>();
        rb.mass = 60f;
        rb.linearDamping = 1.2f;
        rb.angularDamping = 8f;
        // Gravity is off and no axes are locked. The centre of mass is lowered 0.4 units and the
        // angular damping is high, which resists tipping.
        rb.useGravity = false;
        rb.constraints = RigidbodyConstraints.None;
        rb.centerOfMass = new Vector3(0f, -0.4f, 0f);
        rb.interpolation = RigidbodyInterpolation.Interpolate;

        // The returned rig gives callers the root, both pivots, both muzzles and the sight. For
        // single-barrel rigs muzzle2 is the same transform as muzzle.
        return new TankRig
        {
            root = root,
            turret = yaw.transform,
            gun = pitch.transform,
            muzzle = muzzle.transform,
            muzzle2 = muzzle2,
            sight = sight.transform
        };
    }

    // Track block that keeps its collider and registers as a hit zone of the tank.
    public static GameObject MakeTrack(Transform parent, TrackSide side, TankDamage damage)
    {
        // The block keeps the collider from CreatePrimitive, so hits on it can reach the HitZone.
        var track = GameObject.CreatePrimitive(PrimitiveType.Cube);
        track.name = "Track" + side;
        track.transform.SetParent(parent, false);
        // The x offset is mirrored by side: +1.12 for the right track and -1.12 for the left.
        track.transform.localPosition = new Vector3(side == TrackSide.Right ? 1.12f : -1.12f, -0.18f, 0f);
        track.transform.localScale = new Vector3(0.5f, 0.5f, 4.3f);
        track.GetComponent<Renderer>().material = MakeMaterial(new Color(0.1f, 0.1f, 0.1f));
        var zone = track.AddComponent<HitZone>();
        zone.tank = damage;
        zone.side = side;
        return track;
    }

    /// <summary>
    /// Unity's overloaded == treats destroyed objects as null, so objects that are already gone are
    /// skipped. In play mode Destroy is deferred to the end of the frame, while in the editor
    /// DestroyImmediate is used because Destroy may not be called outside play mode.
    /// </summary>
    private static void Kill(Object o)
    {
        if (o == null) return;
        if (Application.isPlaying) Object.Destroy(o);
        else Object.DestroyImmediate(o);
    }

    // Coloured primitive without collider, placed in the parent's local space.
    private static GameObject Part(PrimitiveType type, Transform parent, Vector3 localPos, Vector3 localScale, Vector3 localEuler, Color color, string name)
    {
        // The collider is removed first, so none of the tank's visual parts adds its own collision
        // shape.
        var go = GameObject.CreatePrimitive(type);
        go.name = name;
        var col = go.GetComponent<Collider>();
        if (col != null) Kill(col);
        // Passing false to SetParent keeps the local values set next, so localPos is measured from
        // the parent.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        go.transform.localEulerAngles = localEuler;
        go.transform.localScale = localScale;
        go.GetComponent<Renderer>().material = MakeMaterial(color);
        return go;
    }

    /// <summary>
    /// Every primitive built in this class is coloured through this method, which returns the
    /// result of Mats.Lit for the colour.
    /// </summary>
    public static Material MakeMaterial(Color color)
    {
        return Mats.Lit(color);
    }
}
