/*
 * Builds each round's arena from Unity primitives and answers speed queries against it. Build
 * clears the two static lists, lays a mesh terrain and the border, then picks one of five themed
 * layouts at random and scatters bushes, exploding props and, except in the desert, mud. Every
 * placement takes its ground height from Height, a pure function of x and z, so objects sit on the
 * rendered and colliding terrain. GroundPatch fills SpeedPatches while building, and
 * TerrainSpeedMul later reads that list together with Height and Weather.TractionMul to scale
 * vehicle speed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Closed square arena with boundary walls. Each round is one of several enclosed maps.</summary>
public static class MapBuilder
{
    /// <summary>
    /// MAP is the half-width of the terrain mesh, which spans -140 to 140 on x and z. PLAY bounds
    /// almost every scatter range and places the border dashes and walls.
    /// </summary>
    public const float MAP = 140f,
        PLAY = 85f; // drivable half-extent; walls just outside

    /// <summary>
    /// GRID is the number of cells per side. The mesh has 191 by 191 vertices spaced 280 / 190,
    /// about 1.47 world units apart.
    /// </summary>
    const int GRID = 190; // high-res Perlin terrain that rolls over the whole play field

    // Patches of ground that change how the local terrain behaves (static list, read by
    // TerrainSpeedMul). mul is the speed multiplier applied on the patch.
    public struct SpeedPatch
    {
        /// <summary>
        /// Only x and z of center are used: GroundPatch passes y = 0 and the containment test
        /// ignores height.
        /// </summary>
        public Vector3 center;
        public float radius, mul;
    }

    /// <summary>
    /// Refilled by GroundPatch on every Build after being cleared, so it only holds patches from
    /// the current round.
    /// </summary>
    public static readonly List<SpeedPatch> SpeedPatches = new List<SpeedPatch>();

    // Speed multiplier for a position: 1 on flat ground, slower/faster on patches, slower going
    // uphill, weather on top. TankController and EnemyAI call this.
    public static float TerrainSpeedMul(Vector3 pos, Vector3 fwd)
    {
        // The result is the product of three factors (patch, uphill, weather), clamped to 0.25 to
        // 1.35.
        float m = 1f;

        // Ground patches: the one that deviates most from 1 wins.
        float patch = 1f;
        // Patches are not multiplied together. Where mud (0.55) overlaps a run-up strip (1.2), the
        // mud wins because 0.45 is further from 1 than 0.2. With no matching patch the factor
        // stays 1.
        for (int i = 0; i < SpeedPatches.Count; i++)
        {
            SpeedPatch p = SpeedPatches[i];
            float dx = pos.x - p.center.x, dz = pos.z - p.center.z;
            // A flat circle test in the xz plane, matching the disc drawn by GroundPatch.
            // Comparing squared distances avoids a square root.
            if (dx * dx + dz * dz <= p.radius * p.radius && Mathf.Abs(p.mul - 1f) > Mathf.Abs(patch - 1f))
                patch = p.mul;
        }
        m *= patch;

        // Slope (along the travel direction): going up slows down.
        fwd.y = 0f;
        // A forward vector that is (near) vertical or zero has no horizontal heading, so the slope
        // step is skipped rather than normalising a zero vector.
        if (fwd.sqrMagnitude > 0.0001f)
        {
            fwd.Normalize();
            float h0 = Height(pos.x, pos.z);
            // Samples the terrain 2.5 units ahead. For example, a rise of 0.5 gives slope 0.2 and
            // a factor of 1 - 0.22 = 0.78. Downhill leaves the factor at 1, and a slope of about
            // 0.91 or more drives it to 0 before the final clamp.
            float h1 = Height(pos.x + fwd.x * 2.5f, pos.z + fwd.z * 2.5f);
            float slope = (h1 - h0) / 2.5f; // positive = uphill
            if (slope > 0f) m *= Mathf.Clamp01(1f - slope * 1.1f);
        }

        // Weather affects every vehicle (rain/snow) on top of terrain.
        m *= Weather.TractionMul;

        // The floor of 0.25 keeps vehicles moving on steep slopes or heavy mud. The ceiling of
        // 1.35 caps the boost from fast strips and any weather factor.
        return Mathf.Clamp(m, 0.25f, 1.35f);
    }

    // Flat coloured patch on the ground + a matching speed patch.
    static void GroundPatch(Vector3 center, float radius, Color color, float speedMul)
    {
        // Unity's cylinder is 1 wide and 2 tall, so scaling x and z by twice the radius gives the
        // requested radius and a y scale of 0.05 makes a 0.1-thick disc. Removing its collider
        // lets vehicles drive across it. It is placed at the terrain height of its centre plus
        // 0.06 and does not bend with the slope.
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        Object.Destroy(g.GetComponent<Collider>());
        g.name = "GroundPatch";
        g.transform.position = new Vector3(center.x, Height(center.x, center.z) + 0.06f, center.z);
        g.transform.localScale = new Vector3(radius * 2f, 0.05f, radius * 2f);
        g.GetComponent<Renderer>().material = Mats.Lit(color);
        SpeedPatches.Add(new SpeedPatch { center = center, radius = radius, mul = speedMul });
    }

    // A few muddy patches scattered around: slows you down a bit.
    static void ScatterMud()
    {
        // Random.Range with integers excludes the upper bound, so this makes 4 to 6 attempts.
        // Attempts landing in the central 20 by 20 box are dropped, so fewer patches can appear.
        int n = Random.Range(4, 7);
        for (int i = 0; i < n; i++)
        {
            float x = Random.Range(-PLAY + 12f, PLAY - 12f);
            float z = Random.Range(-PLAY + 12f, PLAY - 12f);
            if (Mathf.Abs(x) < 10f && Mathf.Abs(z) < 10f) continue; // keep center clear
            GroundPatch(new Vector3(x, 0, z), Random.Range(5f, 8f), new Color(0.26f, 0.2f, 0.12f), 0.55f);
        }
    }

    // Rolling terrain height: smooth Perlin waves plus finer bumps, flatter in the middle so vehicles
    // and the map centre stay grounded. Deterministic -> every client builds identical terrain.
    public static float Height(float x, float z)
    {
        // Unity's PerlinNoise returns roughly 0 to 1, so the raw height is about 0 to 5.6. The
        // offsets only shift where each layer samples the noise field.
        float h = 0f;
        h += Mathf.PerlinNoise((x + 1000f) * 0.012f, (z + 1000f) * 0.012f) * 4.5f; // big gentle rolls
        h += Mathf.PerlinNoise((x + 327f) * 0.05f, (z - 211f) * 0.05f) * 1.1f; // finer bumps
        // flatten towards the centre: full height only outside radius ~30
        float r = Mathf.Sqrt(x * x + z * z);
        // flat is 0 within 6 units of the origin and 1 beyond 30. The multiplier therefore runs
        // from 0.3 to 1: at r = 18, flat is 0.5 and heights are scaled by 0.65.
        float flat = Mathf.InverseLerp(6f, 30f, r);
        return h * (0.3f + 0.7f * flat);
    }

    public static readonly List<Vector3> Bushes = new List<Vector3>(); // bushes hide tank silhouettes

    /// <summary>
    /// Called to build a fresh round. Objects from an earlier round are not removed here.
    /// </summary>
    public static void Build()
    {
        // Both lists are static, so clearing them first keeps bushes and speed patches from a
        // previous round out of gameplay queries.
        Bushes.Clear();
        SpeedPatches.Clear();
        BuildTerrain();
        BuildBorder();
        // One map per round: Forest with factory ruins, City, Rocks, Containers or Desert.
        // The open desert gets no mud.
        bool open = false;
        // The integer overload excludes 5, so cases 0 to 3 and the default (4, Desert) are each
        // equally likely.
        switch (Random.Range(0, 5))
        {
            case 0: BuildForest(); BuildFactory(); break; // Forest + factory
            case 1: City(); break;
            case 2: Rocks(); break;
            case 3: Containers(); break;
            default: Desert(); open = true; break;
        }

        ScatterBushes();
        ScatterBarrels();
        ScatterAmmoCrates();
        // open is set only in the desert case, so every other layout gets mud patches.
        if (!open) ScatterMud();
    }

    // Small props around the play area: explosive barrels and clusters of ammo crates with a
    // bigger blast.
    static void ScatterBarrels()
    {
        // Makes 14 attempts, skipping those inside the central 18 by 18 box. The cylinder is 2
        // tall, so a y scale of 0.9 gives height 1.8, and raising it by 0.9 puts its base on the
        // ground.
        for (int i = 0; i < 14; i++)
        {
            float x = Random.Range(-PLAY + 8f, PLAY - 8f), z = Random.Range(-PLAY + 8f, PLAY - 8f);
            if (Mathf.Abs(x) < 9f && Mathf.Abs(z) < 9f) continue;
            GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            g.name = "Barrel";
            g.transform.position = new Vector3(x, Height(x, z) + 0.9f, z);
            g.transform.localScale = new Vector3(1.1f, 0.9f, 1.1f);
            g.GetComponent<Renderer>().material = Mat(new Color(0.85f, 0.4f, 0.1f));
            g.AddComponent<Barrel>();
        }
    }

    /// <summary>
    /// Random.Range(3, 5) gives 3 or 4 cluster attempts. A cluster whose centre falls in the
    /// central 24 by 24 box is skipped whole. Each cluster holds 2 or 3 crates jittered up to 2.2
    /// units, so crates can overlap one another.
    /// </summary>
    static void ScatterAmmoCrates()
    {
        int cluster = Random.Range(3, 5);
        for (int c = 0; c < cluster; c++)
        {
            float px = Random.Range(-PLAY + 12f, PLAY - 12f), pz = Random.Range(-PLAY + 12f, PLAY - 12f);
            if (Mathf.Abs(px) < 12f && Mathf.Abs(pz) < 12f) continue;
            int crates = Random.Range(2, 4);
            for (int j = 0; j < crates; j++)
            {
                float x = px + Random.Range(-2.2f, 2.2f), z = pz + Random.Range(-2.2f, 2.2f);
                float baseH = Height(x, z);
                GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
                g.name = "AmmoCrate";
                // The cube is 1.5 tall after scaling, so a lift of 0.8 leaves its base just above
                // the ground point under its own centre.
                g.transform.position = new Vector3(x, baseH + 0.8f, z);
                g.transform.rotation = Quaternion.Euler(0, Random.Range(0f, 90f), 0);
                g.transform.localScale = new Vector3(1.7f, 1.5f, 2.4f);
                g.GetComponent<Renderer>().material = Mat(new Color(0.35f, 0.4f, 0.22f));
                Barrel b = g.AddComponent<Barrel>();
                // These values replace the component's defaults, giving crates a bigger blast than
                // the plain barrels.
                b.damage = 600f;
                b.radius = 12f;
            }
        }
    }

    // ---------------- bushes (gameplay: hide tank silhouettes) ----------------

    static void ScatterBushes()
    {
        // Unlike the other scatter loops, bushes have no central exclusion zone, so they can
        // appear at the spawn centre.
        int n = 38;
        for (int i = 0; i < n; i++)
        {
            float x = Random.Range(-PLAY + 6f, PLAY - 6f);
            float z = Random.Range(-PLAY + 6f, PLAY - 6f);
            Bush(new Vector3(x, Height(x, z), z));
        }
    }

    /// <summary>
    /// Each bush is 2 or 3 sphere puffs without colliders, so vehicles pass through them. Only the
    /// base position is recorded in Bushes for other code to query.
    /// </summary>
    static void Bush(Vector3 basePos)
    {
        GameObject root = new GameObject("Bush");
        root.transform.position = basePos;
        int puffs = Random.Range(2, 4);
        for (int p = 0; p < puffs; p++)
        {
            GameObject leaf = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Object.Destroy(leaf.GetComponent<Collider>());
            leaf.name = "BushLeaf";
            leaf.transform.SetParent(root.transform, false);
            float s = Random.Range(2.2f, 3.4f);
            // A puff is s * 0.7 tall, so its centre at s * 0.32 leaves its lower edge about 0.03 *
            // s below ground level, which hides the seam on gentle slopes.
            leaf.transform.localPosition = new Vector3(Random.Range(-1.2f, 1.2f), s * 0.32f, Random.Range(-1.2f, 1.2f));
            leaf.transform.localScale = new Vector3(s, s * 0.7f, s);
            leaf.GetComponent<Renderer>().material = Mat(new Color(0.18f, 0.4f, 0.16f) * Random.Range(0.8f, 1.1f));
        }
        Bushes.Add(basePos);
    }

    // ---------------- City ----------------

    static void City()
    {
        // street grid of buildings that avoids the centre
        for (float x = -73f; x <= 73f; x += 24f)
        for (float z = -73f; z <= 73f; z += 24f)
        {
            // Grid lines fall at -73, -49, -25, -1, 23, 47 and 71 on each axis, a 7 by 7 grid.
            // Only the cell at (-1, -1) passes the centre test, so 48 buildings are placed, each
            // jittered up to 3 units.
            if (Mathf.Abs(x) < 14f && Mathf.Abs(z) < 14f) continue;
            float px = x + Random.Range(-3f, 3f), pz = z + Random.Range(-3f, 3f);
            Building(new Vector3(px, Height(px, pz), pz));
        }
    }

    /// <summary>
    /// The cube's pivot is its centre, so raising it by half the random height rests it on basePos.
    /// The cube keeps its collider and gains a Destructible with 1300 hit points.
    /// </summary>
    static void Building(Vector3 basePos)
    {
        GameObject b = GameObject.CreatePrimitive(PrimitiveType.Cube);
        b.name = "Building";
        float w = Random.Range(5f, 9f), h = Random.Range(4f, 13f), d = Random.Range(5f, 9f);
        b.transform.position = basePos + new Vector3(0, h / 2f, 0);
        b.transform.localScale = new Vector3(w, h, d);
        b.GetComponent<Renderer>().material = Mat(new Color(0.4f, 0.4f, 0.43f) * Random.Range(0.7f, 1.05f));
        b.AddComponent<Destructible>().hp = 1300f;
    }

    // ---------------- Rocks ----------------

    static void Rocks()
    {
        // Boulders (70 attempts) and trees (50 attempts) share the same range and the same central
        // 22 by 22 exclusion. Overlaps between them are not checked.
        int n = 70;
        for (int i = 0; i < n; i++)
        {
            float x = Random.Range(-PLAY + 5f, PLAY - 5f);
            float z = Random.Range(-PLAY + 5f, PLAY - 5f);
            if (Mathf.Abs(x) < 11f && Mathf.Abs(z) < 11f) continue;
            Boulder(new Vector3(x, Height(x, z), z));
        }
        int trees = 50;
        for (int i = 0; i < trees; i++)
        {
            float x = Random.Range(-PLAY + 5f, PLAY - 5f);
            float z = Random.Range(-PLAY + 5f, PLAY - 5f);
            if (Mathf.Abs(x) < 11f && Mathf.Abs(z) < 11f) continue;
            Tree(new Vector3(x, Height(x, z), z));
        }
    }

    /// <summary>
    /// The sphere has diameter s and is lifted by only 0.3 * s, so part of the rock sinks into the
    /// ground. Its random full rotation and flattened y scale vary the shape. Rocks keep their
    /// collider and have no Destructible.
    /// </summary>
    static void Boulder(Vector3 p)
    {
        GameObject r = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        r.name = "Rock";
        float s = Random.Range(2f, 5.5f);
        r.transform.position = p + new Vector3(0, s * 0.3f, 0);
        r.transform.rotation = Random.rotation;
        r.transform.localScale = new Vector3(s, s * Random.Range(0.6f, 0.9f), s);
        r.GetComponent<Renderer>().material = Mat(new Color(0.35f, 0.34f, 0.32f) * Random.Range(0.8f, 1.05f));
    }

    // ---------------- Containers ----------------

    static void Containers()
    {
        // A random entry from cols is dimmed or brightened per container by a factor of 0.8 to
        // 1.05.
        Color[] cols = { new Color(0.5f, 0.25f, 0.2f), new Color(0.2f, 0.4f, 0.5f), new Color(0.5f, 0.45f, 0.2f), new Color(0.3f, 0.5f, 0.3f) };
        int n = 22;
        for (int i = 0; i < n; i++)
        {
            float x = Random.Range(-PLAY + 8f, PLAY - 8f);
            float z = Random.Range(-PLAY + 8f, PLAY - 8f);
            if (Mathf.Abs(x) < 11f && Mathf.Abs(z) < 11f) continue;
            bool alongX = Random.Range(0, 2) == 0;
            int stack = Random.Range(1, 3);
            float gh = Height(x, z);
            for (int s = 0; s < stack; s++)
            {
                GameObject c = GameObject.CreatePrimitive(PrimitiveType.Cube);
                c.name = "Container";
                // Each box is 2.5 tall. The first sits 0.05 above ground (centre at 1.3), and a
                // second is stacked 2.55 higher, leaving a 0.05 gap between them.
                c.transform.position = new Vector3(x, gh + 1.3f + s * 2.55f, z);
                // A yaw of 0 or 90 degrees turns the 6.5-long side along z or x. Both boxes in a
                // stack share that orientation.
                c.transform.rotation = Quaternion.Euler(0, alongX ? 0f : 90f, 0);
                c.transform.localScale = new Vector3(2.6f, 2.5f, 6.5f);
                c.GetComponent<Renderer>().material = Mat(cols[Random.Range(0, cols.Length)] * Random.Range(0.8f, 1.05f));
                c.AddComponent<Destructible>().hp = 800f;
            }
        }
    }

    // ---------------- Desert ----------------

    // Open desert: soft sand patches, a pyramid, a ring village plus scattered houses, cacti and a
    // raised plateau with a ramp.
    static void Desert()
    {
        // The six sand patches have no central exclusion and may overlap. Their 0.85 multiplier
        // only wins over another patch further from 1.
        for (int i = 0; i < 6; i++)
        {
            float x = Random.Range(-PLAY + 14f, PLAY - 14f);
            float z = Random.Range(-PLAY + 14f, PLAY - 14f);
            GroundPatch(new Vector3(x, 0, z), Random.Range(7f, 11f), new Color(0.74f, 0.63f, 0.4f), 0.85f);
        }

        // The pyramid and the village centre at (-30, -35) are fixed points, so only their details
        // vary between rounds.
        Pyramid(new Vector3(-45f, 0, 30f), 18f, 14f);

        // village: houses in a loose ring
        for (int i = 0; i < 7; i++)
        {
            // Houses are spaced 2π/7 apart in angle, each at a random radius of 6 to 13 from the
            // village centre. Houses are not checked for overlap.
            float ang = i / 7f * Mathf.PI * 2f;
            float r = Random.Range(6f, 13f);
            House(new Vector3(-30f + Mathf.Cos(ang) * r, 0, -35f + Mathf.Sin(ang) * r));
        }

        for (int i = 0; i < 5; i++)
        {
            float x = Random.Range(-PLAY + 12f, PLAY - 12f);
            float z = Random.Range(-PLAY + 12f, PLAY - 12f);
            if (Mathf.Abs(x) < 12f && Mathf.Abs(z) < 12f) continue;
            House(new Vector3(x, 0, z));
        }

        for (int i = 0; i < 26; i++)
        {
            float x = Random.Range(-PLAY + 5f, PLAY - 5f);
            float z = Random.Range(-PLAY + 5f, PLAY - 5f);
            if (Mathf.Abs(x) < 9f && Mathf.Abs(z) < 9f) continue;
            Cactus(new Vector3(x, Height(x, z), z));
        }

        Mesa();
    }

    // Raised plateau east of the centre with a ramp up to it, fast strips leading to the ramp and
    // glowing posts along the far edge.
    static void Mesa()
    {
        // The block is 10 tall with its centre 5 below top, so it spans ground - 6 to ground + 4.
        // It is 12 wide on x, spanning x = 29 to 41.
        float mx = 35f, mz = 0f;
        float ground = Height(mx, mz);
        float top = ground + 4f;

        GameObject block = GameObject.CreatePrimitive(PrimitiveType.Cube);
        block.name = "Drivable";
        // Both the block and the ramp have trigger colliders, so they do not physically push
        // vehicles.
        block.GetComponent<Collider>().isTrigger = true;
        block.transform.position = new Vector3(mx, top - 5f, mz);
        block.transform.localScale = new Vector3(12f, 10f, 10f);
        block.GetComponent<Renderer>().material = Mat(new Color(0.72f, 0.58f, 0.36f));

        GameObject ramp = GameObject.CreatePrimitive(PrimitiveType.Cube);
        ramp.name = "Drivable";
        ramp.GetComponent<Collider>().isTrigger = true;
        // About 10.3 degrees, the angle of a 4-unit rise over 22 units. A positive z rotation
        // lifts the +x end, so the 22-long ramp centred at x = 20, ground + 2 runs from about
        // ground level near x = 9 to about ground + 4 near x = 31, the mesa's west edge.
        float angle = Mathf.Atan2(4f, 22f) * Mathf.Rad2Deg;
        ramp.transform.position = new Vector3(20f, ground + 2f, mz);
        ramp.transform.rotation = Quaternion.Euler(0f, 0f, angle);
        ramp.transform.localScale = new Vector3(22f, 0.8f, 6f);
        ramp.GetComponent<Renderer>().material = Mat(new Color(0.4f, 0.38f, 0.34f));

        // hard-packed run-up: speeds you up towards the ramp
        for (float x = 0f; x <= 9f; x += 4.5f)
            GroundPatch(new Vector3(x, 0, mz), 3.5f, new Color(0.34f, 0.33f, 0.31f), 1.2f);

        // Three posts at z = -4, 0 and 4, standing 0.6 above the top at x = 41, the mesa's east
        // edge. Their colliders are removed.
        for (float dz = -4f; dz <= 4f; dz += 4f)
        {
            GameObject post = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Object.Destroy(post.GetComponent<Collider>());
            post.name = "CliffPost";
            post.transform.position = new Vector3(41f, top + 0.6f, mz + dz);
            post.transform.localScale = new Vector3(0.3f, 0.6f, 0.3f);
            post.GetComponent<Renderer>().material = Mats.Emissive(new Color(0.9f, 0.7f, 0.1f), 1.2f);
        }
    }

    // ---------------- Terrain ----------------

    // High-resolution mesh terrain built from the deterministic Height().
    static void BuildTerrain()
    {
        // The mesh is built and rendered from the same Height function that every placement uses,
        // and the MeshCollider shares that mesh. Objects placed with Height therefore rest on both
        // the visible and the physical ground.
        GameObject g = new GameObject("Terrain");
        MeshFilter mf = g.AddComponent<MeshFilter>();
        MeshRenderer mr = g.AddComponent<MeshRenderer>();

        int vertsPerSide = GRID + 1;
        Vector3[] verts = new Vector3[vertsPerSide * vertsPerSide];
        Vector2[] uvs = new Vector2[verts.Length];

        for (int z = 0; z < vertsPerSide; z++)
        {
            for (int x = 0; x < vertsPerSide; x++)
            {
                // Grid index 0 maps to -MAP and index GRID to +MAP. For example, x = 95 is the
                // middle column and lands at world x = 0.
                float wx = (x / (float)GRID * 2f - 1f) * MAP;
                float wz = (z / (float)GRID * 2f - 1f) * MAP;
                int idx = z * vertsPerSide + x;
                verts[idx] = new Vector3(wx, Height(wx, wz), wz);
                // UVs run 0 to 1 across the whole map, so the ground texture is stretched once
                // over the terrain rather than tiled.
                uvs[idx] = new Vector2(x / (float)GRID, z / (float)GRID);
            }
        }

        int[] indices = new int[GRID * GRID * 6];
        int ii = 0;
        for (int z = 0; z < GRID; z++)
        {
            for (int x = 0; x < GRID; x++)
            {
                int i00 = z * vertsPerSide + x;
                int i10 = i00 + 1;
                int i01 = i00 + vertsPerSide;
                int i11 = i01 + 1;
                // Each cell becomes two triangles wound so they face upward under Unity's
                // clockwise front-face rule. That gives 190 * 190 * 6 = 216,600 indices.
                indices[ii++] = i00; indices[ii++] = i01; indices[ii++] = i10;
                indices[ii++] = i10; indices[ii++] = i01; indices[ii++] = i11;
            }
        }

        // The 32-bit index format lifts Unity's default 65,535-vertex limit on mesh indices.
        Mesh mesh = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.triangles = indices;
        // Normals are recalculated for lighting and bounds for culling, because neither is derived
        // automatically when vertices are set.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mf.sharedMesh = mesh;

        Material mat = Mats.Lit(Color.white);
        mat.mainTexture = BuildGroundTexture();
        mat.SetFloat("_Glossiness", 0.05f);
        mr.material = mat;

        MeshCollider mc = g.AddComponent<MeshCollider>();
        mc.sharedMesh = mesh;
    }

    // Runtime ground texture: Perlin-tinted green on one half, grey with brown spots on the other,
    // blended smoothly across the middle.
    static Texture2D BuildGroundTexture()
    {
        // Every pixel is computed with SetPixel, and Apply uploads the result to the GPU.
        int size = 256;
        Texture2D tex = new Texture2D(size, size) { wrapMode = TextureWrapMode.Repeat };
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // v runs from -1 at the left column to just under 1 at the right. Because the
                // terrain UVs start at world -MAP, the grey side lies under negative x and the
                // green side under positive x.
                float v = (x / (float)size) * 2f - 1f;
                float n = Mathf.PerlinNoise(x * 0.08f, y * 0.08f);
                Color green = Color.Lerp(new Color(0.22f, 0.34f, 0.16f), new Color(0.3f, 0.42f, 0.2f), n);
                Color grey = Color.Lerp(new Color(0.3f, 0.3f, 0.31f), new Color(0.42f, 0.4f, 0.37f), n);
                // Brown spots appear only in the grey half, and only where the noise is above 0.7.
                if (v < 0f && n > 0.7f)
                    grey = Color.Lerp(grey, new Color(0.45f, 0.27f, 0.15f), 0.6f);
                // The blend happens for v from -0.1 to 0.1, roughly pixel columns 115 to 141, and
                // is smoothed so the edge has no hard line.
                float t = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(-0.1f, 0.1f, v));
                tex.SetPixel(x, y, Color.Lerp(grey, green, t));
            }
        }
        tex.Apply();
        return tex;
    }

    // ---------------- Arena border ----------------

    // Red dashes following the terrain + invisible walls just outside the play area.
    static void BuildBorder()
    {
        // a takes the values -85, -81, and so on up to 83 (87 is past PLAY). That gives 43
        // positions times 4 sides, 172 dashes. Each dash is 2.2 long at 4-unit spacing, leaving
        // 1.8-unit gaps.
        Color red = new Color(0.9f, 0.1f, 0.1f);
        for (float a = -PLAY; a <= PLAY; a += 4f)
        {
            Dash(new Vector3(a, 0, PLAY), red, true);
            Dash(new Vector3(a, 0, -PLAY), red, true);
            Dash(new Vector3(PLAY, 0, a), red, false);
            Dash(new Vector3(-PLAY, 0, a), red, false);
        }
        // walls just beyond the dashes
        float wallH = 14f;
        // Each wall is 1 thick and centred 0.5 beyond PLAY, so its inner face is exactly at ±85.
        // It is 14 tall centred at y = 3 (spanning -4 to 10) and 174 long, overlapping the
        // perpendicular walls at the corners.
        Wall(new Vector3(PLAY + 0.5f, wallH / 2f - 4f, 0), new Vector3(1f, wallH, PLAY * 2f + 4f));
        Wall(new Vector3(-PLAY - 0.5f, wallH / 2f - 4f, 0), new Vector3(1f, wallH, PLAY * 2f + 4f));
        Wall(new Vector3(0, wallH / 2f - 4f, PLAY + 0.5f), new Vector3(PLAY * 2f + 4f, wallH, 1f));
        Wall(new Vector3(0, wallH / 2f - 4f, -PLAY - 0.5f), new Vector3(PLAY * 2f + 4f, wallH, 1f));
    }

    /// <summary>
    /// The height is sampled at each dash's own position, so the dashes follow the terrain. Their
    /// colliders are removed so they never block a vehicle.
    /// </summary>
    static void Dash(Vector3 pos, Color c, bool alongX)
    {
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Object.Destroy(g.GetComponent<Collider>());
        g.name = "BorderDash";
        pos.y = Height(pos.x, pos.z) + 0.15f;
        g.transform.position = pos;
        g.transform.localScale = alongX ? new Vector3(2.2f, 0.1f, 0.35f) : new Vector3(0.35f, 0.1f, 2.2f);
        g.GetComponent<Renderer>().material = Mats.Emissive(c, 1.6f);
    }

    /// <summary>
    /// The wall is an empty GameObject with only a BoxCollider, so it blocks movement but has no
    /// renderer and cannot be seen.
    /// </summary>
    static void Wall(Vector3 pos, Vector3 size)
    {
        GameObject w = new GameObject("BorderWall");
        w.transform.position = pos;
        w.AddComponent<BoxCollider>().size = size;
    }

    // ---------------- Forest ----------------

    static void BuildForest()
    {
        // The x range reaches 135, past the walls at PLAY, so some of the 140 trees stand outside
        // the drivable area as scenery.
        int n = 140;
        for (int i = 0; i < n; i++)
        {
            // trees only on the positive x side, clear of the centre
            float x = Random.Range(12f, 135f);
            float z = Random.Range(-135f, 135f);
            Tree(new Vector3(x, Height(x, z), z));
        }
    }

    /// <summary>
    /// The trunk cylinder is 2 tall, so a y scale of 1.1 * scale gives height 2.2 * scale, and
    /// centring it at 1.1 * scale puts its base at ground level.
    /// </summary>
    static void Tree(Vector3 basePos)
    {
        float scale = Random.Range(0.8f, 1.6f);
        GameObject root = new GameObject("Tree");
        root.transform.position = basePos;

        GameObject trunk = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        Object.Destroy(trunk.GetComponent<Collider>());
        trunk.name = "Trunk";
        trunk.transform.SetParent(root.transform, false);
        trunk.transform.localPosition = new Vector3(0, 1.1f * scale, 0);
        trunk.transform.localScale = new Vector3(0.35f * scale, 1.1f * scale, 0.35f * scale);
        trunk.GetComponent<Renderer>().material = Mat(new Color(0.33f, 0.24f, 0.14f));

        Foliage(root.transform, new Vector3(0, 2.4f * scale, 0), 2.0f * scale);
        Foliage(root.transform, new Vector3(0, 3.2f * scale, 0), 1.4f * scale);

        // Child colliders are removed, and a single capsule on the root covers the trunk and the
        // foliage, 4 * scale tall from the ground up.
        CapsuleCollider cap = root.AddComponent<CapsuleCollider>();
        cap.height = 4f * scale;
        cap.radius = 0.5f * scale;
        cap.center = new Vector3(0, 2f * scale, 0);
    }

    /// <summary>
    /// Foliage is parented without keeping world position, so localPos and size are measured in the
    /// tree root's space.
    /// </summary>
    static void Foliage(Transform parent, Vector3 localPos, float size)
    {
        GameObject f = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        Object.Destroy(f.GetComponent<Collider>());
        f.name = "Foliage";
        f.transform.SetParent(parent, false);
        f.transform.localPosition = localPos;
        f.transform.localScale = Vector3.one * size;
        f.GetComponent<Renderer>().material = Mat(new Color(0.16f, 0.3f, 0.12f) * Random.Range(0.85f, 1.15f));
    }

    // ---------------- Factory ----------------

    static void BuildFactory()
    {
        // The ruins fill the negative-x half, opposite BuildForest. Some x ranges again extend
        // past PLAY.
        int walls = 12;
        for (int i = 0; i < walls; i++)
        {
            // only in the left (negative x) half; the forest fills the right half
            float x = Random.Range(-132f, -12f);
            float z = Random.Range(-132f, 132f);
            Wallpiece(new Vector3(x, Height(x, z), z));
        }
        int chimneys = 6;
        for (int i = 0; i < chimneys; i++)
        {
            float x = Random.Range(-132f, -14f);
            float z = Random.Range(-132f, 132f);
            Chimney(new Vector3(x, Height(x, z), z));
        }
        int debris = 45;
        for (int i = 0; i < debris; i++)
        {
            float x = Random.Range(-135f, -8f);
            float z = Random.Range(-135f, 135f);
            Rubble(new Vector3(x, Height(x, z), z));
        }
    }

    /// <summary>
    /// The cube is scaled to a random length and height with a thickness of 0.4 to 0.7, raised by
    /// half its height and given a random yaw with up to 6 degrees of tilt. It keeps its collider
    /// and a Destructible with 700 hit points.
    /// </summary>
    static void Wallpiece(Vector3 basePos)
    {
        GameObject w = GameObject.CreatePrimitive(PrimitiveType.Cube);
        w.name = "FactoryWall";
        float len = Random.Range(2.5f, 6f);
        float h = Random.Range(2.5f, 6f);
        w.transform.position = basePos + new Vector3(0, h / 2f, 0);
        w.transform.rotation = Quaternion.Euler(Random.Range(-6f, 6f), Random.Range(0f, 360f), Random.Range(-6f, 6f));
        w.transform.localScale = new Vector3(len, h, Random.Range(0.4f, 0.7f));
        w.GetComponent<Renderer>().material = Mat(new Color(0.34f, 0.33f, 0.32f) * Random.Range(0.8f, 1.05f));
        w.AddComponent<Destructible>().hp = 700f;
    }

    /// <summary>
    /// The cylinder is 2 tall, so a y scale of h / 2 makes it h tall, and centring it at h / 2
    /// stands it on the ground.
    /// </summary>
    static void Chimney(Vector3 basePos)
    {
        GameObject c = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        c.name = "Chimney";
        float h = Random.Range(6f, 12f);
        c.transform.position = basePos + new Vector3(0, h / 2f, 0);
        c.transform.rotation = Quaternion.Euler(Random.Range(-4f, 4f), 0f, Random.Range(-4f, 4f));
        c.transform.localScale = new Vector3(1.4f, h / 2f, 1.4f);
        c.GetComponent<Renderer>().material = Mat(new Color(0.38f, 0.3f, 0.24f));
        c.AddComponent<Destructible>().hp = 600f;
    }

    /// <summary>
    /// Rubble keeps its collider but has no Destructible. Its random rotation and squashed y scale
    /// make each chunk differ.
    /// </summary>
    static void Rubble(Vector3 basePos)
    {
        GameObject c = GameObject.CreatePrimitive(PrimitiveType.Cube);
        c.name = "Rubble";
        float s = Random.Range(0.4f, 1.4f);
        c.transform.position = basePos + new Vector3(0, s * 0.4f, 0);
        c.transform.rotation = Random.rotation;
        c.transform.localScale = new Vector3(s, s * Random.Range(0.5f, 1f), s);
        c.GetComponent<Renderer>().material = Mat(new Color(0.36f, 0.35f, 0.33f) * Random.Range(0.7f, 1f));
    }

    /// <summary>
    /// Every themed object except the patches and the glowing meshes gets its material through this
    /// shorthand for Mats.Lit.
    /// </summary>
    static Material Mat(Color c) => Mats.Lit(c);

    // Stepped pyramid: stacked tiers that shrink towards the top.
    static void Pyramid(Vector3 basePos, float baseSize, float height)
    {
        // Each tier is height / 6 tall, and tier t is centred at (t + 0.5) tiers up, so the tiers
        // stack without gaps. With a base of 18, widths shrink from 18 to 5.25 at the top tier (t
        // = 5, lerp 5/6).
        basePos.y = Height(basePos.x, basePos.z);
        int tiers = 6;
        Color c = new Color(0.8f, 0.7f, 0.46f);
        for (int t = 0; t < tiers; t++)
        {
            float lerpPos = (float)t / tiers;
            float size = Mathf.Lerp(baseSize, baseSize * 0.15f, lerpPos);
            float y = height / tiers;
            GameObject tier = GameObject.CreatePrimitive(PrimitiveType.Cube);
            tier.name = "Pyramid";
            tier.transform.position = basePos + new Vector3(0f, y * (t + 0.5f), 0f);
            tier.transform.localScale = new Vector3(size, y, size);
            tier.GetComponent<Renderer>().material = Mat(c * Random.Range(0.95f, 1.05f));
        }
    }

    // A cube house with a flat roof slab.
    static void House(Vector3 basePos)
    {
        // The body gets a Destructible with 1000 hit points. The roof has no collider of its own.
        basePos.y = Height(basePos.x, basePos.z);
        float w = Random.Range(4.0f, 6.0f);
        float h = Random.Range(2.6f, 4.0f);
        float d = Random.Range(4.0f, 6.0f);
        Color wall = new Color(0.78f, 0.62f, 0.42f) * Random.Range(0.9f, 1.08f);

        GameObject body = GameObject.CreatePrimitive(PrimitiveType.Cube);
        body.name = "House";
        body.transform.position = basePos + new Vector3(0f, h / 2f, 0f);
        body.transform.localScale = new Vector3(w, h, d);
        body.GetComponent<Renderer>().material = Mat(wall);
        body.AddComponent<Destructible>().hp = 1000f;

        GameObject roof = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Object.Destroy(roof.GetComponent<Collider>());
        roof.name = "Roof";
        roof.transform.SetParent(body.transform, false);
        // The roof is parented without keeping world position, so its values are fractions of the
        // body's size. The body's top face is at 0.5, so the slab spans 0.5 to 0.62 and overhangs
        // by 5% on each side.
        roof.transform.localPosition = new Vector3(0f, 0.56f, 0f);
        roof.transform.localScale = new Vector3(1.10f, 0.12f, 1.10f);
        roof.GetComponent<Renderer>().material = Mat(new Color(0.55f, 0.42f, 0.28f));
    }

    // A cactus: vertical trunk plus 1-2 side arms.
    static void Cactus(Vector3 basePos)
    {
        // The colliders on the trunk and arms are removed and replaced by one capsule on the root.
        // That capsule spans from 0.1 * scale below the base to 3.1 * scale above it.
        float scale = Random.Range(0.9f, 1.5f);
        GameObject c = new GameObject("Cactus");
        c.transform.position = basePos;
        Color green = new Color(0.22f, 0.45f, 0.22f) * Random.Range(0.85f, 1.10f);

        GameObject trunk = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        Object.Destroy(trunk.GetComponent<Collider>());
        trunk.name = "CactusTrunk";
        trunk.transform.SetParent(c.transform, false);
        trunk.transform.localPosition = new Vector3(0f, 1.4f * scale, 0f);
        trunk.transform.localScale = new Vector3(0.5f * scale, 1.4f * scale, 0.5f * scale);
        trunk.GetComponent<Renderer>().material = Mat(green);

        int arms = Random.Range(1, 3); // 1 or 2 arms.
        for (int i = 0; i < arms; i++)
        {
            // The first arm goes on the +x side, tilted +35 degrees. The second, when present,
            // mirrors it on -x.
            float side = i == 0 ? 1f : -1f;
            GameObject arm = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Object.Destroy(arm.GetComponent<Collider>());
            arm.name = "CactusArm";
            arm.transform.SetParent(c.transform, false);
            arm.transform.localPosition = new Vector3(0.45f * scale * side, 1.7f * scale, 0f);
            arm.transform.localEulerAngles = new Vector3(0f, 0f, 35f * side);
            arm.transform.localScale = new Vector3(0.28f * scale, 0.7f * scale, 0.28f * scale);
            arm.GetComponent<Renderer>().material = Mat(green);
        }

        // Trunk collider covers the whole cactus so nobody drives through it.
        CapsuleCollider coll = c.AddComponent<CapsuleCollider>();
        coll.height = 3.2f * scale;
        coll.radius = 0.4f * scale;
        coll.center = new Vector3(0f, 1.5f * scale, 0f);
    }
}
