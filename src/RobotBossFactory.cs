using UnityEngine;

/// <summary>
/// Builds the robot boss that BossMech drives: a skeletal humanoid of primitives with a plasma
/// cannon for a right arm. The model is a child that BossMech turns; the root carries the
/// kinematic body, one capsule that shells hit, the health and its bar.
/// </summary>
public static class RobotBossFactory
{
    public static GameObject Build(Vector3 pos, Team team, float hp)
    {
        var root = new GameObject("RobotBoss");
        root.transform.position = pos;
        var model = new GameObject("Model");
        model.transform.SetParent(root.transform, false);
        // Built at twice its size and halved: 3.3 high, with the cannon at hip height, low enough
        // for its shots to strike the tanks' sides rather than glance off their roofs.
        model.transform.localScale = Vector3.one * 0.5f;
        Transform m = model.transform;

        Color steel = new Color(0.32f, 0.33f, 0.36f);
        Color dark = new Color(0.14f, 0.14f, 0.16f);
        Color glow = team == Team.Enemy ? new Color(1f, 0.25f, 0.15f) : new Color(0.3f, 1f, 0.4f);

        // Legs stand on y = 0, so the root sits on the ground with BossMech's footClearance at 0.
        for (int s = -1; s <= 1; s += 2)
        {
            float x = 0.8f * s;
            Part(PrimitiveType.Cube, m, new Vector3(x, 0.2f, 0.25f), new Vector3(0.9f, 0.4f, 1.6f), Vector3.zero, dark, "Foot");
            Part(PrimitiveType.Cylinder, m, new Vector3(x, 1.2f, 0f), new Vector3(0.45f, 0.8f, 0.45f), Vector3.zero, steel, "Shin");
            Part(PrimitiveType.Sphere, m, new Vector3(x, 2.05f, 0.05f), new Vector3(0.65f, 0.65f, 0.65f), Vector3.zero, dark, "Knee");
            Part(PrimitiveType.Cylinder, m, new Vector3(x, 2.85f, 0f), new Vector3(0.55f, 0.75f, 0.55f), Vector3.zero, steel, "Thigh");
        }
        Part(PrimitiveType.Cube, m, new Vector3(0f, 3.75f, 0f), new Vector3(2.2f, 0.5f, 1.1f), Vector3.zero, dark, "Pelvis");
        Part(PrimitiveType.Cylinder, m, new Vector3(0f, 4.25f, 0f), new Vector3(0.5f, 0.35f, 0.5f), Vector3.zero, steel, "Spine");
        Part(PrimitiveType.Cube, m, new Vector3(0f, 5.15f, 0f), new Vector3(2.8f, 1.5f, 1.6f), Vector3.zero, steel, "Torso");
        Glow(Part(PrimitiveType.Sphere, m, new Vector3(0f, 5.2f, 0.75f), new Vector3(0.6f, 0.6f, 0.3f), Vector3.zero, glow, "Core"), glow);
        Part(PrimitiveType.Cube, m, new Vector3(0f, 6.25f, 0.1f), new Vector3(0.9f, 0.6f, 0.9f), Vector3.zero, steel, "Head");
        Glow(Part(PrimitiveType.Cube, m, new Vector3(0f, 6.3f, 0.56f), new Vector3(0.7f, 0.14f, 0.06f), Vector3.zero, glow, "Visor"), glow);

        // left arm: a plain limb
        Part(PrimitiveType.Sphere, m, new Vector3(-1.75f, 5.6f, 0f), new Vector3(0.8f, 0.8f, 0.8f), Vector3.zero, dark, "ShoulderL");
        Part(PrimitiveType.Cylinder, m, new Vector3(-1.85f, 4.8f, 0f), new Vector3(0.4f, 0.6f, 0.4f), Vector3.zero, steel, "UpperArmL");
        Part(PrimitiveType.Cylinder, m, new Vector3(-1.85f, 3.8f, 0.2f), new Vector3(0.35f, 0.5f, 0.35f), new Vector3(-20f, 0f, 0f), steel, "ForearmL");

        // right arm: the plasma cannon held forward, with the muzzle just past the glowing tip
        Part(PrimitiveType.Sphere, m, new Vector3(1.75f, 5.6f, 0f), new Vector3(0.8f, 0.8f, 0.8f), Vector3.zero, dark, "ShoulderR");
        Part(PrimitiveType.Cylinder, m, new Vector3(1.85f, 4.6f, 0f), new Vector3(0.4f, 0.6f, 0.4f), Vector3.zero, steel, "UpperArmR");
        var arm = new GameObject("CannonArm");
        arm.transform.SetParent(m, false);
        arm.transform.localPosition = new Vector3(1.85f, 3.4f, 0f);
        Part(PrimitiveType.Cube, arm.transform, new Vector3(0f, 0f, 0.4f), new Vector3(0.8f, 0.8f, 1.6f), Vector3.zero, steel, "CannonBody");
        Part(PrimitiveType.Cylinder, arm.transform, new Vector3(0f, 0f, 1.9f), new Vector3(0.35f, 0.8f, 0.35f), new Vector3(90f, 0f, 0f), dark, "CannonBarrel");
        Glow(Part(PrimitiveType.Cylinder, arm.transform, new Vector3(0f, 0f, 2.7f), new Vector3(0.45f, 0.06f, 0.45f), new Vector3(90f, 0f, 0f), glow, "CannonTip"), glow);
        var muzzle = new GameObject("Muzzle");
        muzzle.transform.SetParent(arm.transform, false);
        muzzle.transform.localPosition = new Vector3(0f, 0f, 3f);

        // One upright capsule covers the whole body; being round, it fits whichever way the model
        // faces, since BossMech turns the model and not the root.
        var capsule = root.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 1.65f, 0f);
        capsule.radius = 0.85f;
        capsule.height = 3.3f;
        capsule.direction = 1;
        var rb = root.AddComponent<Rigidbody>();
        rb.mass = 500f;
        rb.useGravity = false;
        rb.isKinematic = true;
        rb.interpolation = RigidbodyInterpolation.Interpolate;

        Health h = root.AddComponent<Health>();
        h.Init(team, hp);
        HealthBar bar = root.AddComponent<HealthBar>();
        bar.health = h;
        bar.label = "РОБОТ-БОСС";
        bar.heightOffset = 4.2f;
        // Added after Health and the body, which BossMech picks up in Start; anim stays null.
        BossMech mech = root.AddComponent<BossMech>();
        mech.model = m;
        mech.muzzle = muzzle.transform;
        return root;
    }

    // Coloured primitive without collider, placed in the parent's local space.
    static GameObject Part(PrimitiveType type, Transform parent, Vector3 localPos, Vector3 localScale, Vector3 localEuler, Color color, string name)
    {
        var go = GameObject.CreatePrimitive(type);
        Object.Destroy(go.GetComponent<Collider>());
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        go.transform.localEulerAngles = localEuler;
        go.transform.localScale = localScale;
        go.GetComponent<Renderer>().material = Mats.Lit(color);
        return go;
    }

    static void Glow(GameObject go, Color color)
    {
        go.GetComponent<Renderer>().material = Mats.Emissive(color, 2f);
    }
}
