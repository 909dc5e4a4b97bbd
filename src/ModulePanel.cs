/*
 * Shows the selected tank during battle as a picture-in-picture. Update builds a spinning showcase
 * model at height 2000 and aims a dedicated camera at it, and it sizes that camera's viewport from
 * the PX/PB/PW/PH pixel constants. OnGUI draws a frame over the same screen area, with module
 * labels coloured by state, a health and speed line, and crew markers. The model is rebuilt only
 * when GarageData.Selected differs from builtFor. Outside battle the camera is switched off and
 * OnGUI draws nothing.
 */
using UnityEngine;

/// <summary>
/// Панель модулей в бою: отдельная камера показывает вращающуюся модель выбранного танка,
/// вокруг — состояние модулей, экипаж, здоровье и скорость.
/// Активна только в бою; модель пересобирается лишь при смене танка.
/// </summary>
public class ModulePanel : MonoBehaviour
{
    Camera cam;
    GameObject model;
    GUIStyle lbl, ttl;
    /// <summary>
    /// Tank index the current model was built for; -1 matches no tank, so the first battle frame
    /// builds.
    /// </summary>
    int builtFor = -1;
    /// <summary>
    /// Panel geometry in pixels: left edge, gap above the bottom, width and height.
    /// </summary>
    const float PX = 8f, PB = 84f, PW = 210f, PH = 168f;

    void Update()
    {
        GameManager gm = GameManager.Instance;
        if (gm == null) return;
        if (gm.CurrentMode == GameManager.Mode.Battle)
        {
            if (model == null || builtFor != GarageData.Selected)
                Build(GarageData.Selected);
            if (cam != null)
            {
                cam.enabled = true;
                // Viewport rects take 0..1 fractions from the bottom-left, e.g. 8/1920 ≈ 0.004 and
                // 84/1080 ≈ 0.078 on a 1920x1080 screen; recomputing each frame keeps the pixel
                // size after a resize.
                cam.rect = new Rect(PX / Screen.width, PB / Screen.height, PW / Screen.width, PH / Screen.height);
            }
        }
        else if (cam != null) cam.enabled = false;
    }

    void Build(int sel)
    {
        // The old model is destroyed first so only one showcase tank exists at a time.
        if (model != null) Destroy(model);
        TankStats st = TankStats.All[sel];
        model = SceneFactory.BuildShowcaseTank(st.wheeled, st.doubleBarrel, st.artillery, st.tankDestroyer);
        model.transform.SetParent(transform, false);
        model.transform.position = new Vector3(0f, 2000f, 0f);
        model.AddComponent<HangarSpin>().speed = 35f;

        // The camera is made once and reused across rebuilds; depth 20 renders it after
        // lower-depth cameras, so it draws on top of them.
        if (cam == null)
        {
            cam = new GameObject("ModulePanelCam").AddComponent<Camera>();
            cam.transform.SetParent(transform, false);
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0.07f, 0.08f, 0.10f, 1f);
            cam.depth = 20f;
            cam.fieldOfView = 32f;
            cam.nearClipPlane = 0.1f; cam.farClipPlane = 50f;
        }
        // The camera sits 5 right, 1.6 up and 7 back from the model at (0, 2000, 0) and looks at a
        // point 0.4 above that origin.
        cam.transform.position = new Vector3(5f, 2001.6f, -7f);
        cam.transform.rotation = Quaternion.LookRotation(new Vector3(0f, 2000.4f, 0f) - cam.transform.position);
        builtFor = sel;
    }

    void OnGUI()
    {
        GameManager gm = GameManager.Instance;
        if (gm == null || gm.CurrentMode != GameManager.Mode.Battle) return;
        if (lbl == null)
        {
            lbl = new GUIStyle(GUI.skin.label) { fontSize = 11, alignment = TextAnchor.MiddleCenter };
            lbl.normal.textColor = new Color(0.9f, 0.95f, 1f);
            ttl = new GUIStyle(GUI.skin.label) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            ttl.normal.textColor = Color.white;
        }
        // Uses the same selection index as the model, so the title and labels match the tank
        // shown.
        TankStats st = TankStats.All[GarageData.Selected];
        // This IMGUI rectangle (measured from the top) covers the same area as the camera viewport
        // (measured from the bottom).
        float panelTop = Screen.height - PB - PH, footY = Screen.height - PB, cx = 113f;

        // The GUI panel top is Screen.height - 84 - 168, e.g. 828 on a 1080-pixel screen; cx 113
        // is the panel centre, PX + PW/2 = 8 + 105.
        Frame(new Rect(PX, panelTop, PW, PH), new Color(0.5f, 0.55f, 0.6f, 0.8f));
        GUI.Label(new Rect(PX, panelTop - 16, PW, 16), "МОДУЛИ — " + st.display, ttl);
        // Drawn only when both player components exist: HP is floored at 0 and rounded up, and
        // speed is the absolute drive speed times 12, so 5 shows as 60 км/ч.
        if (gm.PlayerHealth != null && gm.PlayerDrive != null)
            GUI.Label(new Rect(PX, footY + 1, PW, 16), string.Format("HP {0}/{1}  ·  {2:0} км/ч",
                Mathf.CeilToInt(Mathf.Max(0f, gm.PlayerHealth.current)),
                Mathf.RoundToInt(gm.PlayerHealth.maxHealth),
                Mathf.Abs(gm.PlayerDrive.CurrentSpeed) * 12f), lbl);
        // With no TankModules, State reports every module as Ok.
        TankModules m = gm.PlayerModules;
        Mod(new Rect(cx - 40f, panelTop + 2, 80f, 15f), "Башня", State(m, ModuleId.Turret));
        Mod(new Rect(PX + 2f, panelTop + 30f, 84f, 15f), "Мотор", State(m, ModuleId.Engine));
        Mod(new Rect(PX + 114f, panelTop + 30f, 94f, 15f), st.doubleBarrel ? "2-ств. пушка" : "Пушка", State(m, ModuleId.Gun));
        Mod(new Rect(PX + 2f, panelTop + 70f, 94f, 15f), "Боеукладка", State(m, ModuleId.Ammo));
        Mod(new Rect(PX + 114f, panelTop + 70f, 94f, 15f), "Топл. бак", State(m, ModuleId.Fuel));
        Mod(new Rect(PX + 2f, panelTop + 110f, 84f, 15f), "Радио", State(m, ModuleId.Radio));
        // The running gear gets one label, Broken if any part is broken and otherwise Ok; it never
        // shows Damaged.
        bool whBroken = gm.PlayerDamage != null && gm.PlayerDamage.AnyBroken;
        Mod(new Rect(cx - 50f, footY - 18, 100f, 15f), st.wheeled ? "Колёса" : "Гусеницы",
            whBroken ? ModState.Broken : ModState.Ok);

        TankCrew cr = gm.PlayerCrew;
        if (cr != null)
        {
            // Three 9-pixel squares, 13 pixels apart from x = cx - 17, span 96..131 and centre on
            // cx; i is cast to CrewRole 0..2, blue if alive, red if not.
            float y = panelTop + PB;
            for (int i = 0; i < 3; i++)
            {
                Color old = GUI.color;
                GUI.color = cr.IsAlive((CrewRole)i) ? new Color(0.3f, 0.6f, 1f) : new Color(1f, 0.3f, 0.3f);
                GUI.DrawTexture(new Rect(cx - 17f + i * 13f, y, 9f, 9f), Texture2D.whiteTexture);
                GUI.color = old;
            }
        }
    }

    static ModState State(TankModules m, ModuleId id) { return m != null ? m.Get(id) : ModState.Ok; }

    void Mod(Rect r, string text, ModState s)
    {
        Color old = GUI.color;
        // Red for Broken, yellow for Damaged, green for anything else.
        GUI.color = s == ModState.Broken ? new Color(1f, 0.3f, 0.3f)
                  : s == ModState.Damaged ? new Color(1f, 0.85f, 0.25f)
                  : new Color(0.5f, 1f, 0.55f);
        GUI.Label(r, text, lbl);
        // Restoring GUI.color stops the tint from spreading to later draws.
        GUI.color = old;
    }

    static void Frame(Rect r, Color c)
    {
        // Draws a 2-pixel outline as four strips tinted by c.
        Color old = GUI.color; GUI.color = c;
        GUI.DrawTexture(new Rect(r.x, r.y, r.width, 2), Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(r.x, r.yMax - 2, r.width, 2), Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(r.x, r.y, 2, r.height), Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(r.xMax - 2, r.y, 2, r.height), Texture2D.whiteTexture);
        GUI.color = old;
    }
}
