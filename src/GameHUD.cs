/*
 * Draws the in-battle overlay with immediate-mode GUI, reading all game state from
 * GameManager.Instance on every GUI pass and drawing nothing outside Battle mode. Update handles
 * the minimap key, keeps one subscription to the player's Health.Damaged event, and decays the
 * concussion and glass-crack effects that the damage handler raises. OnGUI builds its styles
 * lazily, then paints in layers: concussion tint, scope or crosshair, gun aim marker, status text,
 * bars, consumables, minimap, help, and finally the result screen or pause dialog on top. The
 * Fill, Bar and DrawLine helpers save and restore GUI.color (and the GUI matrix) so each draw
 * leaves shared GUI state as it found it.
 */
using UnityEngine;

/// <summary>
/// In-battle HUD: crosshair, armor/reload bars, score, timer, result screen.
/// All drawn with OnGUI (no UI prefab assets needed).
/// </summary>
public class GameHUD : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several HUDs exist, the last one to wake overwrites it.
    /// </summary>
    public static GameHUD Instance;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Filled in by EnsureStyles rather than at construction, because GUI.skin can only be read
    /// inside OnGUI.
    /// </summary>
    GUIStyle big, mid, center, small, resultBody;
    bool stylesReady;
    bool bigMap;              // M toggles bigger minimap
    bool confirmExit;         // pause → confirm exit

    /// <summary>
    /// Does the same flip as the M key in Update.
    /// </summary>
    public void ToggleMap() { bigMap = !bigMap; }

    void Update()
    {
        var gm = GameManager.Instance;
        // The M key is read only in Battle mode, so it cannot change the map size from menus.
        if (gm != null && gm.CurrentMode == GameManager.Mode.Battle && Input.GetKeyDown(KeyCode.M))
            bigMap = !bigMap;

        // Concussion (close hits with a thick shell) + glass cracks.
        var ph = gm != null ? gm.PlayerHealth : null;
        // Compares references, so a new or cleared PlayerHealth is noticed. The old handler is
        // detached first so damage to a stale health object is ignored and the handler is never
        // attached twice.
        if (ph != subbedHealth)
        {
            if (subbedHealth != null) subbedHealth.Damaged -= OnPlayerDamaged;
            subbedHealth = ph;
            if (subbedHealth != null) subbedHealth.Damaged += OnPlayerDamaged;
        }
        // Unscaled time lets the effects keep fading even when Time.timeScale is zero.
        float dt = Time.unscaledDeltaTime;
        concussionT = Mathf.Max(0f, concussionT - dt);
        // At 0.08 per second a full level of 1.0 fades in 12.5 s, and a single hit's 0.30 fades in
        // about 3.75 s.
        cracksLevel = Mathf.Max(0f, cracksLevel - 0.08f * dt);   // ~12s to fully fade
        // The listener volume is global and is set on every frame: muffled to 25% while dazed,
        // back to full otherwise.
        AudioListener.volume = concussionT > 0f ? 0.25f : 1f;
    }

    /// <summary>
    /// Seconds of daze left, from 1.6 down to 0; cracksLevel runs from 0 to 1.
    /// </summary>
    float concussionT;
    float cracksLevel;
    Health subbedHealth;

    /// <summary>
    /// Update stops once the component is destroyed, so the event is detached and the muffled
    /// volume restored here.
    /// </summary>
    void OnDestroy()
    {
        if (subbedHealth != null) subbedHealth.Damaged -= OnPlayerDamaged;
        AudioListener.volume = 1f;
    }

    /// <summary>
    /// Each hit adds 0.30 to the crack level, capped at 1, so four hits saturate it: 0.3, 0.6, 0.9,
    /// 1.0.
    /// </summary>
    void OnPlayerDamaged(Health h)
    {
        cracksLevel = Mathf.Min(1f, cracksLevel + 0.30f);
        // A hit of at least 150 damage restarts the daze at its full 1.6 s; a second heavy hit
        // resets it rather than extending it.
        if (h.LastDamage >= 150f) concussionT = 1.6f;   // thick-shell hit: briefly daze
    }

    void EnsureStyles()
    {
        // Styles are built once and reused on every later GUI pass.
        if (stylesReady) return;
        big = new GUIStyle(GUI.skin.label) { fontSize = 26, fontStyle = FontStyle.Bold };
        big.normal.textColor = Color.white;
        mid = new GUIStyle(GUI.skin.label) { fontSize = 16 };
        mid.normal.textColor = Color.white;
        small = new GUIStyle(GUI.skin.label) { fontSize = 14, alignment = TextAnchor.MiddleCenter };
        small.normal.textColor = new Color(0.8f, 1f, 0.8f);
        center = new GUIStyle(GUI.skin.label) { fontSize = 40, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
        center.normal.textColor = Color.white;
        resultBody = new GUIStyle(GUI.skin.label) { fontSize = 24, fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperCenter, wordWrap = true };
        resultBody.normal.textColor = Color.white;
        stylesReady = true;
    }

    void OnGUI()
    {
        GameManager gm = GameManager.Instance;
        if (gm == null) return;

        // Every HUD element, including the result and pause screens, is skipped outside Battle
        // mode.
        if (gm.CurrentMode != GameManager.Mode.Battle)
            return;

        EnsureStyles();

        // --- concussion flash: brief dark bloom when hit hard ---
        if (concussionT > 0f)
        {
            // Alpha follows the remaining daze: with 0.8 s left, a = 0.5 and the dark overlay
            // alpha is 0.3.
            float a = Mathf.Clamp01(concussionT / 1.6f);
            Color prev = GUI.color;
            GUI.color = new Color(0.04f, 0.04f, 0.05f, a * 0.6f);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = prev;
        }

        // --- scoped view (sniper optic overlay) or normal crosshair ---
        bool turretScoped = gm.PlayerTurret != null && gm.PlayerTurret.IsSighting;
        // When both are scoped, the turret's magnification is the one shown.
        bool artyScoped = gm.PlayerArty != null && gm.PlayerArty.DirectScoped;
        if (turretScoped || artyScoped)
        {
            DrawScope(turretScoped ? gm.PlayerTurret.Magnification : gm.PlayerArty.Magnification);
            // Cracks are drawn only in the scoped view, and only once the level is above 0.02.
            if (cracksLevel > 0.02f) DrawCracks(cracksLevel);
        }
        else
        {
            DrawCrosshair();
            // Small zoom indicator + reload status under the crosshair.
            if (gm.PlayerTurret != null && gm.PlayerTurret.Zoom01 > 0.02f)
                GUI.Label(new Rect(Screen.width / 2f - 40, 12, 80, 24), $"x{gm.PlayerTurret.Magnification:0.0}", small);
            // Remaining reload time is shown under the crosshair; at 0.05 s or less it switches to
            // the ready text.
            if (gm.PlayerTurret != null)
            {
                float rs = gm.PlayerTurret.ReloadSecondsLeft;
                GUI.Label(new Rect(Screen.width / 2f - 40, Screen.height / 2f + 14, 80, 20),
                    rs > 0.05f ? $"{rs:0.0}" : "ГОТОВ", small);
            }
        }

        // --- ground crosshair: where the gun is pointing (angle-aware on slopes) ---
        DrawGunAim(gm);

        // --- top-left info ---
        GUI.Label(new Rect(16, 10, 400, 40), $"Очки: {gm.Score}", big);
        // The second status line shows the wave number in Survival and living tank counts per team
        // in other modes.
        if (gm.CurrentGame == GameManager.GameMode.Survival)
            GUI.Label(new Rect(16, 48, 400, 30), $"Волна: {gm.Wave}", mid);
        else
            GUI.Label(new Rect(16, 48, 400, 30), $"Наши: {TankRegistry.CountAlive(Team.Player)}   Враги: {TankRegistry.CountAlive(Team.Enemy)}", mid);

        // weather
        if (Weather.Current != WeatherKind.Clear)
            GUI.Label(new Rect(16, 76, 400, 26), "Погода: " + Weather.Name, mid);

        // The airstrike row is hidden once no charges remain; a cooldown of 0.05 s or less counts
        // as ready and gets the orange tint and larger font.
        if (gm.AirstrikesLeft > 0)
        {
            float cd = gm.AirstrikeCdLeft;
            if (cd <= 0.05f)
            {
                Color prev = GUI.color; GUI.color = new Color(1f, 0.55f, 0.2f);
                GUI.Label(new Rect(16, 104, 460, 26), $"АВИАУДАР готов (B) — осталось {gm.AirstrikesLeft}", big);
                GUI.color = prev;
            }
            else
                GUI.Label(new Rect(16, 104, 460, 24), $"Авиаудар: {cd:0} с · осталось {gm.AirstrikesLeft}", mid);
        }

        // Unlike the airstrike and kamikaze rows, the recon row is always drawn, either as active,
        // ready, or counting down.
        if (gm.ReconActive)
        {
            Color prev = GUI.color; GUI.color = new Color(0.4f, 0.85f, 1f);
            GUI.Label(new Rect(16, 128, 460, 24), "Разведдрон: цели подсвечены", mid);
            GUI.color = prev;
        }
        else
            GUI.Label(new Rect(16, 128, 460, 24), gm.ReconReady ? "Разведдрон готов (N)" : $"Разведдрон: {gm.ReconCdLeft:0} с", mid);

        if (gm.KamikazeLeft > 0)
        {
            float cd = gm.KamikazeCdLeft;
            if (cd <= 0.05f)
            {
                Color prev = GUI.color; GUI.color = new Color(1f, 0.5f, 0.4f);
                GUI.Label(new Rect(16, 152, 460, 24), $"Камикадзе готов (G) — осталось {gm.KamikazeLeft}", mid);
                GUI.color = prev;
            }
            else
                GUI.Label(new Rect(16, 152, 460, 24), $"Камикадзе: {cd:0} с · осталось {gm.KamikazeLeft}", mid);
        }

        // CeilToInt rounds partial seconds up, so 125.3 s shows as 2:06 and 0.2 s still shows
        // 0:01.
        if (gm.Timed)
        {
            int sec = Mathf.CeilToInt(gm.TimeLeft);
            GUI.Label(new Rect(Screen.width / 2f - 100, 6, 200, 50), $"{sec / 60}:{sec % 60:00}", center);
        }

        // --- bottom-left bars ---
        if (gm.PlayerHealth != null)
        {
            // A zero maxHealth gives an empty bar instead of a division by zero.
            float f = gm.PlayerHealth.maxHealth > 0 ? gm.PlayerHealth.current / gm.PlayerHealth.maxHealth : 0f;
            GUI.Label(new Rect(20, Screen.height - 58, 260, 24), "Броня", mid);
            Bar(new Rect(16, Screen.height - 56, 260, 22), f, new Color(0.15f, 0.15f, 0.15f, 0.8f), new Color(0.85f, 0.2f, 0.2f));
        }

        // Turret reload takes priority over artillery; -1 means neither exists and hides the bar.
        float reload = gm.PlayerTurret != null ? gm.PlayerTurret.ReloadProgress
                      : (gm.PlayerArty != null ? gm.PlayerArty.ReloadProgress : -1f);
        if (reload >= 0f)
        {
            Bar(new Rect(16, Screen.height - 28, 260, 14), reload,
                new Color(0.15f, 0.15f, 0.15f, 0.8f),
                reload >= 1f ? new Color(0.3f, 0.8f, 1f) : new Color(0.5f, 0.5f, 0.55f));
        }

        // --- capture-the-flag objective ---
        if (gm.CurrentGame == GameManager.GameMode.CaptureFlag)
            GUI.Label(new Rect(Screen.width / 2f - 280, 64, 560, 24),
                "Забери вражеский флаг (север) и привези на свою базу (юг)", mid);

        // Bird's-eye artillery mode shows its own banner; DrawGunAim skips its marker in this
        // mode.
        if (gm.PlayerArty != null && gm.PlayerArty.BirdsEye)
            GUI.Label(new Rect(Screen.width / 2f - 210, 40, 420, 26), "ПРИЦЕЛ СОКОЛА · колесо — зум · ЛКМ — огонь", big);

        // --- drive: speed readout + propulsion state ---
        if (gm.PlayerDrive != null)
        {
            // Speed is the absolute value times 12, so reversing reads positive; a speed of 5
            // displays as 60.
            float kmh = Mathf.Abs(gm.PlayerDrive.CurrentSpeed) * 12f;
            GUI.Label(new Rect(290, Screen.height - 56, 160, 24), $"{kmh:0} км/ч", mid);
            // Wheeled drives are checked first, so a drive that is both wheeled and has engine
            // modes shows only the wheel text.
            if (gm.PlayerDrive.wheeled)
                GUI.Label(new Rect(290, Screen.height - 32, 280, 24),
                    gm.PlayerDrive.WheelMode == 1 ? "Колёса: мега-скорость (X)" : "Колёса: быстрый поворот (X)", mid);
            else if (gm.PlayerDrive.engineModes)
                GUI.Label(new Rect(290, Screen.height - 32, 300, 24),
                    gm.PlayerDrive.MegaMode ? "Двигатель: МЕГА СКОРОСТЬ (X)" : "Двигатель: ОБЫЧНАЯ (X)", mid);
        }

        // --- autoloader: drum ammo readout ---
        if (gm.PlayerTurret != null && gm.PlayerTurret.AmmoLeft >= 0)
            GUI.Label(new Rect(290, Screen.height - 80, 240, 22),
                $"Барабан: {gm.PlayerTurret.AmmoLeft}/{gm.PlayerTurret.MagCapacity}", mid);

        // --- shell type (C) ---
        if (gm.PlayerTurret != null && gm.PlayerTurret.ShellSelectable)
        {
            // The shell label is tinted with that shell's tracer colour.
            Color prev = GUI.color;
            GUI.color = ShellInfo.Tracer(gm.PlayerTurret.Shell);
            GUI.Label(new Rect(290, Screen.height - 104, 280, 22),
                "Снаряд (C): " + ShellInfo.Name(gm.PlayerTurret.Shell), mid);
            GUI.color = prev;
        }

        // --- consumables row (1/2/3/4) ---
        DrawConsumables(gm);

        // --- mini-map of battlefield, top-right ---
        DrawMinimap(gm);

        // --- artillery reload bar (bottom-middle) ---
        if (gm.PlayerArty != null)
            DrawArtyReload(gm);

        // Fixed key-help panel in the bottom-right corner.
        GUI.Label(new Rect(Screen.width - 360, Screen.height - 118, 350, 114),
            "WASD — движение · A/D — корпус\nМышь — камера и башня · ЛКМ/Пробел — огонь\nПКМ/колесо — прицел · зум · X — двигатель · V — кабина\nC — снаряд · 4 — дым · M — миникарта · 1/2/3 — ремонт/аптечка/огонь\nB — авиаудар · N — разведдрон · G — камикадзе\nEsc — меню/выход · R — заново", mid);

        // --- victory / defeat ---
        if (gm.GameOver)
        {
            // Drawn after every other HUD element so the near-opaque fill covers them.
            Fill(new Rect(0f, 0f, Screen.width, Screen.height), new Color(0f, 0f, 0f, 0.86f));
            string text = string.IsNullOrEmpty(gm.ResultText) ? "БОЙ ОКОНЧЕН" : gm.ResultText;
            // The first line becomes the heading and the rest the body, e.g. "Victory\n+50" gives
            // head "Victory" and body "+50\n".
            string[] lines = text.Split('\n');
            // An empty first line falls back to the default heading.
            string head = lines.Length > 0 && lines[0].Length > 0 ? lines[0] : "БОЙ ОКОНЧЕН";
            string body = lines.Length > 1 ? string.Join("\n", lines, 1, lines.Length - 1) + "\n" : "";
            Color prevC = GUI.color;
            // Heading colour is green on a win and red otherwise.
            GUI.color = gm.Won ? new Color(0.45f, 0.95f, 0.5f) : new Color(1f, 0.45f, 0.4f);
            GUI.Label(new Rect(0, Screen.height / 2f - 190, Screen.width, 80), head, center);
            GUI.color = prevC;
            string stats = body + $"Очки: {gm.Score}\nМонеты: {GarageData.Coins}\n\nНажмите R — выйти в ангар";
            GUI.Label(new Rect(0, Screen.height / 2f - 100, Screen.width, 300), stats, resultBody);
        }

        // --- pause: resume / exit to hangar (with confirmation) ---
        if (!gm.Paused) confirmExit = false;
        // The pause dialog is hidden on the game-over screen. Clearing confirmExit whenever the
        // game is unpaused makes each new pause open on the first page, not the confirmation.
        if (gm.Paused && !gm.GameOver)
        {
            Fill(new Rect(0f, 0f, Screen.width, Screen.height), new Color(0f, 0f, 0f, 0.6f));
            float pw = 380f, ph = 200f;
            // Centres a 380 by 200 panel on screen.
            float px = (Screen.width - pw) * 0.5f, py = (Screen.height - ph) * 0.5f;
            Fill(new Rect(px, py, pw, ph), new Color(0.12f, 0.16f, 0.13f, 0.97f));
            // backgroundColor tints the buttons below and is restored after both pages.
            Color prevBg = GUI.backgroundColor;
            if (!confirmExit)
            {
                GUI.Label(new Rect(px, py + 16, pw, 40), "ПАУЗА", center);
                GUI.backgroundColor = new Color(0.95f, 0.55f, 0.12f);
                // Exit takes two steps: this button only switches to the confirmation page.
                if (GUI.Button(new Rect(px + 50, py + 80, pw - 100, 44), "← Выход в ангар"))
                    confirmExit = true;
                GUI.backgroundColor = new Color(0.30f, 0.60f, 0.30f);
                if (GUI.Button(new Rect(px + 50, py + 132, pw - 100, 40), "Продолжить (Esc)"))
                    gm.Resume();
            }
            else
            {
                GUI.Label(new Rect(px, py + 18, pw, 40), "Выйти в ангар?", center);
                GUI.backgroundColor = new Color(0.85f, 0.25f, 0.20f);
                if (GUI.Button(new Rect(px + 40, py + 90, 140, 56), "Да"))
                { confirmExit = false; gm.RequestExitToHangar(); }
                GUI.backgroundColor = new Color(0.30f, 0.60f, 0.30f);
                if (GUI.Button(new Rect(px + pw - 180, py + 90, 140, 56), "Нет"))
                    confirmExit = false;
            }
            GUI.backgroundColor = prevBg;
        }
    }

    /// <summary>Sniper/arty scope: black surround + large circular optic with
    /// fine crosshair, graduated range marks, zoom readout.</summary>
    void DrawScope(float zoom)
    {
        float w = Screen.width, h = Screen.height;
        // The optic radius is 42% of screen height, about 454 px on a 1080-pixel-high screen.
        float r = h * 0.42f;
        Vector2 c = new Vector2(w / 2f, h / 2f);

        // Dark surround everywhere outside the optic.
        Color vignette = new Color(0f, 0f, 0f, 0.9f);
        // Four rectangles cover everything outside the 2r square centred on the screen: left,
        // right, top and bottom strips.
        Fill(new Rect(0, 0, c.x - r, h), vignette);
        Fill(new Rect(c.x + r, 0, w - (c.x + r), h), vignette);
        Fill(new Rect(c.x - r, 0, 2 * r, c.y - r), vignette);
        Fill(new Rect(c.x - r, c.y + r, 2 * r, h - (c.y + r)), vignette);

        // Fine crosshair inside the optic.
        Color line = new Color(0.05f, 0.12f, 0.05f, 0.95f);
        // Each arm stops 26 px short of the centre, leaving the target area clear apart from the
        // centre dot.
        float gap = 26f, t = 2f;
        Fill(new Rect(c.x - t / 2f, c.y - r, t, r - gap), line);   // up
        Fill(new Rect(c.x - t / 2f, c.y + gap, t, r - gap), line); // down
        Fill(new Rect(c.x - r, c.y - t / 2f, r - gap, t), line);   // left
        Fill(new Rect(c.x + gap, c.y - t / 2f, r - gap, t), line); // right
        Fill(new Rect(c.x - 2f, c.y - 2f, 4f, 4f), line);          // center dot

        // Vertical range marks below the crosshair (fake ballistic hold).
        for (int i = 1; i <= 4; i++)
        {
            // Marks sit 22 px apart below the gap; even-numbered marks are 16 px wide, odd ones 9
            // px.
            float py = c.y + gap + i * 22f;
            float lenW = (i % 2 == 0) ? 16f : 9f;
            Fill(new Rect(c.x - lenW / 2f, py, lenW, t), line);
        }

        GUI.Label(new Rect(c.x - 60, c.y + r - 28, 120, 22), $"x{zoom:0.0}", small);
    }

    /// <summary>Ground aim marker: a short cross projected from where the gun
    /// is actually pointing, so players see where the round will go on slopes
    /// and uneven ground.</summary>
    static void DrawGunAim(GameManager gm)
    {
        // The turret muzzle is preferred over the artillery muzzle; with neither there is nothing
        // to mark.
        Transform barrel = gm.PlayerTurret != null ? gm.PlayerTurret.muzzle
                           : (gm.PlayerArty != null ? gm.PlayerArty.muzzle : null);
        if (barrel == null) return;
        if (gm.PlayerArty != null && gm.PlayerArty.BirdsEye) return; // own camera overlay

        Camera cam = Camera.main;
        if (cam == null) return;

        Vector3 point;
        // The marker goes at the first surface hit within 800 units, or a fixed 400 units along
        // the barrel if nothing is hit.
        if (Physics.Raycast(barrel.position, barrel.forward, out RaycastHit hit, 800f))
            point = hit.point;
        else
            point = barrel.position + barrel.forward * 400f;

        Vector3 sp = cam.WorldToScreenPoint(point);
        // A point behind the camera would project to a mirrored screen position, so it is skipped.
        if (sp.z <= 0f) return;   // behind the camera
        float x = sp.x;
        // Screen coordinates grow upward while GUI coordinates grow downward, so y is flipped.
        float y = Screen.height - sp.y;

        Color c = new Color(1f, 0.55f, 0.1f, 0.95f);
        // Four short arms around the point, leaving a small gap at its centre.
        Fill(new Rect(x - 8, y - 1, 5, 2), c);
        Fill(new Rect(x + 4, y - 1, 5, 2), c);
        Fill(new Rect(x - 1, y - 8, 2, 5), c);
        Fill(new Rect(x - 1, y + 4, 2, 5), c);
    }

    /// <summary>Single-key consumable slots: ready (bright) or cooling down.</summary>
    void DrawConsumables(GameManager gm)
    {
        Consumables cons = gm.PlayerConsumables;
        if (cons == null) return;
        float slotW = 70f, gap = 10f;
        // Four 70 px slots with three 10 px gaps make 310 px, centred horizontally.
        float total = 4 * slotW + 3 * gap;
        float sx = Screen.width / 2f - total / 2f;
        float sy = Screen.height - 56f;
        DrawItem(sx,                  sy, slotW, 46f, "1  Ремонт", new Color(0.30f, 0.55f, 0.90f), cons.RepairCd, cons.cooldown);
        DrawItem(sx + slotW + gap,    sy, slotW, 46f, "2  Аптечка", new Color(0.85f, 0.30f, 0.30f), cons.MedCd,    cons.cooldown);
        DrawItem(sx + 2 * (slotW + gap), sy, slotW, 46f, "3  Огонь", new Color(0.95f, 0.55f, 0.20f), cons.ExtCd,    cons.cooldown);
        DrawItem(sx + 3 * (slotW + gap), sy, slotW, 46f, "4  Дым",  new Color(0.65f, 0.65f, 0.70f), cons.SmokeCd,  cons.cooldown);
    }

    /// <summary>
    /// cd is a readiness fraction where 1 means ready. A dark cover of height h*(1-cd) shrinks as
    /// it recharges, and seconds left are (1-cd)*cdTime: cd 0.25 with a 20 s cooldown shows 15.
    /// </summary>
    void DrawItem(float x, float y, float w, float h, string label, Color color, float cd, float cdTime)
    {
        Fill(new Rect(x, y, w, h), new Color(0.1f, 0.1f, 0.12f, 0.85f));
        // Coloured strip across the top identifies the slot.
        Fill(new Rect(x, y, w, 4f), color);
        if (cd < 1f)   // cooling down
        {
            // dark fill shrinking as it recharges
            Fill(new Rect(x, y, w, h * (1f - cd)), new Color(0f, 0f, 0f, 0.6f));
        }
        GUI.Label(new Rect(x, y + h - 20, w, 18), label, small);
        if (cd < 1f)
        {
            float left = (1f - cd) * cdTime;
            GUI.Label(new Rect(x, y + 6, w, 20), $"{Mathf.CeilToInt(left)}", small);
        }
    }

    /// <summary>Top-down minimap of the field. Losing the radio or the commander
    /// hides distant enemies unless recon is active.</summary>
    void DrawMinimap(GameManager gm)
    {
        // The map is 440 px square when enlarged and 180 px otherwise, anchored to the top-right.
        float size = bigMap ? 440f : 180f;
        float margin = 12f;
        float x = Screen.width - size - margin;
        float y = margin;
        Fill(new Rect(x, y, size, size), new Color(0f, 0f, 0f, 0.55f));
        Color border = new Color(0.5f, 0.55f, 0.6f, 0.85f);
        Fill(new Rect(x, y, size, 2f), border);
        Fill(new Rect(x, y + size - 2f, size, 2f), border);
        Fill(new Rect(x, y, 2f, size), border);
        Fill(new Rect(x + size - 2f, y, 2f, size), border);

        // Positions are mapped from -PLAY..+PLAY onto 0..1, so x = 0 lands in the middle of the
        // map and positions beyond the range are clamped to the edge.
        const float extent = MapBuilder.PLAY;
        // Fog applies when the radio is dead or the commander is down, unless recon is active.
        bool fog = !gm.ReconActive && (
            (gm.PlayerModules != null && gm.PlayerModules.RadioDead) ||
            (gm.PlayerCrew != null && gm.PlayerCrew.CommanderDown));

        Vector3 pp = gm.PlayerTransform != null ? gm.PlayerTransform.position : Vector3.zero;
        foreach (var t in TankRegistry.Tanks)
        {
            // Null entries and tanks with no health left are not drawn.
            if (t == null || t.current <= 0f) continue;
            Vector3 wp = t.transform.position;
            // Under fog, enemies farther than 40 units from the player are hidden; squared
            // distances avoid a square root.
            if (fog && t.team == Team.Enemy && (wp - pp).sqrMagnitude > 40f * 40f)
                continue;     // not spotted — hidden
            float nx = Mathf.Clamp01(wp.x / extent * 0.5f + 0.5f);
            float nz = Mathf.Clamp01(wp.z / extent * 0.5f + 0.5f);
            float px = x + nx * size;
            // World z is inverted so larger z is drawn toward the top of the map.
            float py = y + (1f - nz) * size;
            // The player's own tank gets a larger white dot; allies are green and enemies red.
            bool isPlayer = gm.PlayerTransform != null && t.transform == gm.PlayerTransform;
            Color c = isPlayer ? Color.white : (t.team == Team.Enemy ? new Color(1f, 0.3f, 0.25f) : new Color(0.4f, 1f, 0.5f));
            float s = isPlayer ? 7f : 5f;
            Fill(new Rect(px - s / 2f, py - s / 2f, s, s), c);
        }
        GUI.Label(new Rect(x, y + size + 1f, size, 16f), bigMap ? "Карта (M — свернуть)" : "Карта (M — увеличить)", small);
    }

    void DrawArtyReload(GameManager gm)
    {
        // At 1 or more the bar turns green and shows the ready text; below that it is orange with
        // seconds left.
        float r = gm.PlayerArty.ReloadProgress;
        float w = 360f, h = 26f;
        float x = Screen.width / 2f - w / 2f;
        float y = Screen.height - 128f;
        GUI.Label(new Rect(x, y - 24, w, 22),
            r >= 1f ? "ОРУДИЕ ГОТОВО" : $"Перезарядка: {gm.PlayerArty.ReloadSecondsLeft:0.0} с", mid);
        Bar(new Rect(x, y, w, h), r, new Color(0.1f, 0.1f, 0.1f, 0.85f),
            r >= 1f ? new Color(0.3f, 0.85f, 0.3f) : new Color(0.9f, 0.6f, 0.2f));
    }

    static void DrawCrosshair()
    {
        float cx = Screen.width / 2f, cy = Screen.height / 2f;
        // The selected index is clamped into range before indexing the tank table.
        var selected = TankStats.All[Mathf.Clamp(GarageData.Selected, 0, GarageData.TankCount - 1)];
        Color color = SettingsData.CrosshairCol(selected.premium);
        color.a = 0.85f;
        // Style 1 is a dot, 2 a T without a top bar, 3 a cross with a centre gap, and any other
        // value the classic plus.
        switch (SettingsData.CrosshairStyle)
        {
            case 1: Fill(new Rect(cx - 2.5f, cy - 2.5f, 5, 5), color); break;               // dot
            case 2: Fill(new Rect(cx - 11, cy - 1, 22, 2), color);                          // T (no top bar)
                    Fill(new Rect(cx - 1, cy, 2, 13), color); break;
            case 3: Fill(new Rect(cx - 1, cy - 11, 2, 6), color);                           // gap cross
                    Fill(new Rect(cx - 1, cy + 5, 2, 6), color);
                    Fill(new Rect(cx - 11, cy - 1, 6, 2), color);
                    Fill(new Rect(cx + 5, cy - 1, 6, 2), color); break;
            default: Fill(new Rect(cx - 1, cy - 9, 2, 18), color);                          // classic +
                    Fill(new Rect(cx - 9, cy - 1, 18, 2), color); break;
        }
    }

    static void Bar(Rect rect, float fill01, Color bg, Color fg)
    {
        // Fill is clamped so out-of-range progress never draws past or before the bar.
        fill01 = Mathf.Clamp01(fill01);
        Fill(rect, bg);
        Fill(new Rect(rect.x, rect.y, rect.width * fill01, rect.height), fg);
    }

    static void Fill(Rect rect, Color color)
    {
        // GUI.color tints the white texture, and the previous colour is restored for later draws.
        Color prev = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = prev;
    }

    /// <summary>Cracks across the cockpit glass, drawn as line segments
    /// made of GUI textures.</summary>
    static void DrawCracks(float level)
    {
        float cx = Screen.width * 0.5f, cy = Screen.height * 0.5f;
        // Crack opacity is half the level, so a fully cracked glass is drawn at 50% alpha.
        Color c = new Color(0.85f, 0.88f, 0.92f, Mathf.Clamp01(level) * 0.5f);
        // A small network of jagged cracks radiating from an impact point.
        Vector2 hit = new Vector2(cx, cy);
        DrawLine(hit, new Vector2(cx - 190, cy - 80), 2f, c);
        DrawLine(new Vector2(cx - 190, cy - 80), new Vector2(cx - 320, cy - 40), 2f, c);
        DrawLine(hit, new Vector2(cx + 160, cy + 120), 2f, c);
        DrawLine(new Vector2(cx + 160, cy + 120), new Vector2(cx + 250, cy + 260), 2f, c);
        DrawLine(hit, new Vector2(cx + 210, cy - 150), 2f, c);
        DrawLine(hit, new Vector2(cx - 130, cy + 210), 2f, c);
    }

    /// <summary>
    /// Draws a segment by rotating the GUI matrix around the start point and drawing a horizontal
    /// rectangle of the segment's length.
    /// </summary>
    static void DrawLine(Vector2 a, Vector2 b, float width, Color color)
    {
        Vector2 d = b - a;
        float len = d.magnitude;
        // Segments shorter than 0.1 px are skipped, since their angle is meaningless.
        if (len < 0.1f) return;
        float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
        Matrix4x4 old = GUI.matrix;
        Color oldC = GUI.color;
        GUI.color = color;
        GUIUtility.RotateAroundPivot(ang, a);
        GUI.DrawTexture(new Rect(a.x, a.y - width * 0.5f, len, width), Texture2D.whiteTexture);
        // The matrix is restored so later GUI drawing is not left rotated.
        GUI.matrix = old;
        GUI.color = oldC;
    }
}
