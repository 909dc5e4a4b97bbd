/*
 * Turns touches, or the left mouse button acting as one finger, into per-frame values that
 * TankInput reads. A floating joystick in the left zone sets MoveH/MoveV, dragging in the
 * middle-right zone adds up LookX/LookY, a fire square sets FireHeld/FireDown, and a set of
 * buttons triggers actions on GameManager, GameHUD and ChatHUD. Update resets the continuous
 * values, gathers points in GUI coordinates, then handles began, held and ended points in three
 * passes. LateUpdate clears the one-frame flags, and OnGUI draws the same rectangles the hit tests
 * use. Nothing runs unless SettingsData.TouchUI is on and either NetMode is set or the game is in
 * battle mode.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Управление для телефона: виртуальный джойстик (слева) для корпуса и наведение
/// перетаскиванием (правая зона), отдельная кнопка огня. Игрок Drive и Turret читают
/// значения через <see cref="TankInput"/> — так же как ПК.
/// </summary>
public class TouchControls : MonoBehaviour
{
    public float MoveV;     // −1..1 вперёд/назад
    public float MoveH;     // −1..1 вправо/влево
    public float LookX;     // приращение угла за фрейм, градусы (+ направо)
    public float LookY;     // приращение угла за фрейм, градусы (+ вверх)
    /// <summary>
    /// Adds 0.03 for each frame a finger rests on zoom +, and subtracts 0.03 for zoom −.
    /// </summary>
    public float ZoomDelta;
    public bool FireHeld;
    /// <summary>
    /// FireDown and SightDown are set only when a touch begins and are cleared in LateUpdate.
    /// Readers must poll them in Update of the same frame.
    /// </summary>
    public bool FireDown;
    public bool SightDown;
    /// <summary>
    /// The look rate is in degrees per pixel dragged. A 100 px drag turns 6°.
    /// </summary>
    public float lookSens = 0.06f;

    public bool Active => SettingsData.TouchUI;

    /// <summary>UI 720 пп → масштаб 1; выше — пропорционально, но не больше 3.</summary>
    float Ui => Mathf.Clamp(Screen.height / 720f, 1f, 3f);
    /// <summary>
    /// At a screen height of 1080, Ui is 1.5 and the radius is 195 px.
    /// </summary>
    float JoyRadius => 130f * Ui;

    /// <summary>
    /// -999 means no finger is assigned. It must differ from the mouse's id -1 and from any real
    /// fingerId.
    /// </summary>
    int joyId = -999;
    Vector2 joyOrigin;
    Vector2 joyKnob;
    int lookId = -999;
    /// <summary>
    /// The last position seen, so that LookX/LookY carry only this frame's movement.
    /// </summary>
    Vector2 lookPrev;

    /// <summary>Сетевой режим: управление работает вне проверки режима боя,
    /// кнопок показывается меньше.</summary>
    public static bool NetMode;

    void Awake() => TankInput.Touch = this;

    /// <summary>Кнопка огня в правом нижнем углу.</summary>
    Rect FireRect => new Rect(Screen.width - 250f * Ui, Screen.height - 250f * Ui, 200f * Ui, 200f * Ui);
    /// <summary>Первые 8 кнопок — правый столбец, остальные — слева.</summary>
    Rect BtnRect(int i) => i < 8 ? new Rect(Screen.width - 170f * Ui, (60f + i * 58f) * Ui, 155f * Ui, 50f * Ui)
        : LeftBtn(i - 8);
    /// <summary>Слева по 2 в ряд.</summary>
    Rect LeftBtn(int stackPos)
    {
        // Worked example: stackPos 3 at Ui 1 gives column 1, row 1, a rectangle at (136, 156). The
        // base offsets 16 and 110 do not scale with Ui.
        int col = stackPos % 2, row = stackPos / 2;
        return new Rect(16f + col * 120f * Ui, 110f + row * 46f * Ui, 112f * Ui, 42f * Ui);
    }

    /// <summary>
    /// The left 42% of the width belongs to the joystick.
    /// </summary>
    bool InJoyZone(Vector2 g) => g.x < Screen.width * 0.42f;
    /// <summary>
    /// This zone excludes the right button column and the fire square. Buttons are also tested
    /// earlier in Update, so they win over the zone.
    /// </summary>
    bool InLookZone(Vector2 g) => g.x >= Screen.width * 0.42f && g.x < Screen.width - 175f * Ui
        && !FireRect.Contains(g);

    /// <summary>
    /// g is in GUI space, with y measured down from the top.
    /// </summary>
    struct TouchPoint { public int id; public Vector2 g; public bool began, ended; }
    readonly List<TouchPoint> pts = new List<TouchPoint>();

    /// <summary>Пальцы через Input.touches; без касаний — ЛКМ как один палец.</summary>
    void Gather()
    {
        // Rebuilt from scratch every frame.
        pts.Clear();
        if (Input.touchCount > 0)
        {
            for (int k = 0; k < Input.touchCount; k++)
            {
                var t = Input.GetTouch(k);
                // Input reports y from the bottom. Flipping it makes g match the top-left origin
                // used by Rect.Contains and OnGUI.
                pts.Add(new TouchPoint { id = t.fingerId,
                    g = new Vector2(t.position.x, Screen.height - t.position.y),
                    began = t.phase == TouchPhase.Began,
                    ended = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled });
            }
            // When any real touch exists, the mouse is ignored for this frame.
            return;
        }
        // Including the release frame produces an ended point, which lets the third pass free
        // joyId or lookId.
        if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
            pts.Add(new TouchPoint { id = -1,
                g = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y),
                began = Input.GetMouseButtonDown(0), ended = Input.GetMouseButtonUp(0) });
    }

    void Update()
    {
        // Zeroed every frame, so movement and look stop as soon as no finger drives them.
        MoveV = MoveH = LookX = LookY = ZoomDelta = 0f;
        FireHeld = false;
        // Dropping the finger ids here keeps a stale finger from steering when controls are
        // enabled again.
        if (!Active) { joyId = -999; lookId = -999; return; }
        var gm = GameManager.Instance;
        if (!NetMode && (gm == null || gm.CurrentMode != GameManager.Mode.Battle))
        { joyId = -999; lookId = -999; return; }

        Gather();

        // Новые касания: кнопки — на нажатии фрейма; огонь — триггер на нажатии, а не удержание;
        // джойстик/взгляд — первое касание в своей зоне
        foreach (var t in pts)
        {
            // Priority for a new touch: button, then fire, then joystick, then look. Each role
            // takes only one finger, so a second touch in the joystick zone is ignored.
            if (!t.began) continue;
            int hit = HitButton(t.g);
            if (hit >= 0) OnButtonDown(hit, gm);
            else if (FireRect.Contains(t.g)) FireDown = true;
            else if (joyId == -999 && InJoyZone(t.g)) { joyId = t.id; joyOrigin = t.g; joyKnob = t.g; }
            else if (lookId == -999 && InLookZone(t.g)) { lookId = t.id; lookPrev = t.g; }
        }
        foreach (var t in pts)
        {
            if (t.ended) continue;
            // This checks position rather than ownership. A finger that slides onto the fire
            // square counts as held without ever raising FireDown.
            if (FireRect.Contains(t.g)) FireHeld = true;
            int hit = HitButton(t.g);
            if (hit == 1) ZoomDelta += 0.03f;
            if (hit == 2) ZoomDelta -= 0.03f;
            // Worked example with radius 130: an offset of (260, 0) clamps to (130, 0), giving
            // MoveH 1. An offset of (0, -65) gives MoveV 0.5, because negative GUI y points up the
            // screen.
            if (t.id == joyId)
            {
                Vector2 off = t.g - joyOrigin;
                if (off.magnitude > JoyRadius) off = off.normalized * JoyRadius;
                joyKnob = joyOrigin + off;
                MoveH = Mathf.Clamp(off.x / JoyRadius, -1f, 1f);
                MoveV = Mathf.Clamp(-off.y / JoyRadius, -1f, 1f);
            }
            if (t.id == lookId)
            {
                // Subtracting flips GUI y, so dragging upward raises the aim.
                Vector2 d = t.g - lookPrev;
                LookX += d.x * lookSens;
                LookY -= d.y * lookSens;
                lookPrev = t.g;
            }
        }
        // Runs after the held pass, so a finger that lifts contributes nothing this frame and
        // frees its role for a touch that begins in a later frame.
        foreach (var t in pts)
        {
            if (!t.ended) continue;
            if (t.id == joyId) joyId = -999;
            if (t.id == lookId) lookId = -999;
        }
    }

    /// <summary>Одноразовые флаги <see cref="FireDown"/>/<see cref="SightDown"/>
    /// сбрасываются в конце кадра.</summary>
    void LateUpdate() { FireDown = false; SightDown = false; }

    /// <summary>
    /// Index order must match the cases in OnButtonDown and the special cases in BtnText. Indices 1
    /// and 2 act as continuous zoom in Update instead.
    /// </summary>
    static readonly string[] BtnLabels =
    {
        "Прицел", "Зум +", "Зум −", "X дв.",
        "Карта", "Ремонт", "Аптечка", "Огнет.",
        "R", "Снаряд", "Дым", "Кабина",
        "Авиа", "Чат", "Дрон", "Камикадзе",
    };

    /// <summary>В сети — только прицел и зум.</summary>
    int BtnCount => NetMode ? 3 : BtnLabels.Length;

    int HitButton(Vector2 g)
    {
        // Returns the lowest matching index. In NetMode only the first three can be hit.
        for (int i = 0; i < BtnCount; i++) if (BtnRect(i).Contains(g)) return i;
        return -1;
    }

    void OnButtonDown(int i, GameManager gm)
    {
        // Cases 1 and 2 are missing on purpose, since zoom is handled while held.
        switch (i)
        {
            case 0: SightDown = true; break;
            case 3: gm?.PlayerDrive?.ToggleMode(); break;
            case 4: GameHUD.Instance?.ToggleMap(); break;       // карта
            case 5: UseConsumable(gm, 0); break;                // ремонт
            case 6: UseConsumable(gm, 1); break;                // аптечка
            case 7: UseConsumable(gm, 2); break;                // огнетушитель
            case 8: gm?.RequestRestart(); break;                // R
            case 9: gm?.PlayerTurret?.CycleShell(); break;
            case 10: UseConsumable(gm, 3); break;               // дым
            case 11: gm?.PlayerTurret?.ToggleCockpit(); break;
            case 12: gm?.TryAirstrike(); break;
            case 13: ChatHUD.QuickSend(); break;                // чат
            case 14: gm?.TryRecon(); break;                     // дрон
            case 15: gm?.TryKamikaze(); break;                  // камикадзе
        }
    }

    /// <summary>
    /// kind 0..3 selects repair, medkit, extinguisher or smoke. A press during cooldown does
    /// nothing.
    /// </summary>
    static void UseConsumable(GameManager gm, int kind)
    {
        var c = gm != null ? gm.PlayerConsumables : null;
        if (c == null) return;
        if (kind == 0 && c.RepairCd >= 1f) c.UseRepair();       // только
        else if (kind == 1 && c.MedCd >= 1f) c.UseMed();        // когда откат кончился
        else if (kind == 2 && c.ExtCd >= 1f) c.UseExt();
        else if (kind == 3 && c.SmokeCd >= 1f) c.UseSmoke();
    }

    /// <summary>
    /// When set, the overlay is drawn even if the touch UI is off or the game is not in battle.
    /// </summary>
    public static bool DebugTouch = false;

    /// <summary>
    /// Created lazily inside OnGUI because GUI.skin can only be read there.
    /// </summary>
    GUIStyle btnStyle;
    void OnGUI()
    {
        if (DebugTouch) DrawDebug();
        if (!Active) return;
        var gm = GameManager.Instance;
        if (!NetMode && (gm == null || gm.CurrentMode != GameManager.Mode.Battle)) return;
        // A lower depth draws over OnGUI scripts that have a higher depth.
        GUI.depth = -100;
        if (btnStyle == null)
            btnStyle = new GUIStyle(GUI.skin.box) { alignment = TextAnchor.MiddleCenter, wordWrap = true };
        // Set on every call so the size follows the current screen height.
        btnStyle.fontSize = Mathf.RoundToInt(15 * Ui);
        btnStyle.normal.textColor = Color.white;
        // Джойстик в покое — в левом нижнем углу
        Vector2 center = joyId != -999 ? joyOrigin
            : new Vector2(JoyRadius + 50f, Screen.height - JoyRadius - 50f);
        // While no finger is on the joystick, the knob sits at the resting centre in the
        // lower-left corner.
        Vector2 knob = joyId != -999 ? joyKnob : center;
        Circle(center, JoyRadius, new Color(1, 1, 1, 0.22f));
        Circle(knob, 52 * Ui, new Color(1, 1, 1, joyId != -999 ? 0.45f : 0.3f));
        if (joyId == -999)
            GUI.Label(new Rect(center.x - JoyRadius, center.y - JoyRadius - 30f * Ui, JoyRadius * 2f, 26f * Ui),
                "движение", btnStyle);
        Rect f = FireRect;
        // The fire square turns brighter and more opaque while it is held.
        GUI.color = FireHeld ? new Color(1, 0.4f, 0.2f, 0.8f) : new Color(1, 0.3f, 0.2f, 0.55f);
        GUI.DrawTexture(f, Texture2D.whiteTexture);
        GUI.color = Color.white;
        GUI.Label(f, "ОГОНЬ", btnStyle);
        for (int i = 0; i < BtnCount; i++)
        {
            Rect r = BtnRect(i);
            GUI.color = new Color(1, 1, 1, 0.32f);
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.Label(r, BtnText(i, gm), btnStyle);
        }
        GUI.Label(new Rect(Screen.width * 0.5f - 160f * Ui, 50f, 320f * Ui, 24f * Ui),
            "перетаскивание — наводка", btnStyle);
    }

    /// <summary>Подписи с состоянием таймеров — авиаудар, дрон, камикадзе.</summary>
    static string BtnText(int i, GameManager gm)
    {
        // Without a GameManager, the labels stay static.
        if (gm == null) return BtnLabels[i];
        // Worked example: with 7.4 s left, the label reads Авиа 7с. Once 0.1 s or less remains, it
        // shows the number of airstrikes left instead.
        if (i == 12) return gm.AirstrikeCdLeft > 0.1f
            ? $"Авиа {gm.AirstrikeCdLeft:0}с"
            : $"Авиа {gm.AirstrikesLeft}";
        // Shows a tick while the drone is active, otherwise the remaining cooldown or a plain
        // ready label.
        if (i == 14) return !gm.ReconActive
            ? (gm.ReconReady ? "Дрон" : $"Дрон {gm.ReconCdLeft:0}с")
            : "Дрон✓";
        if (i == 15) return gm.KamikazeCdLeft > 0.1f
            ? $"Кмкз {gm.KamikazeCdLeft:0}с"
            : $"Кмкз {gm.KamikazeLeft}";
        return BtnLabels[i];
    }

    /// <summary>
    /// Fills the bounding square with white tinted c. It then resets GUI.color so the draws that
    /// follow are not tinted.
    /// </summary>
    static void Circle(Vector2 center, float radius, Color c)
    {
        GUI.color = c;
        GUI.DrawTexture(new Rect(center.x - radius, center.y - radius, radius * 2, radius * 2),
            Texture2D.whiteTexture);
        GUI.color = Color.white;
    }

    void DrawDebug()
    {
        // A new style is built on every call, sized by Ui.
        var st = new GUIStyle(GUI.skin.label) { fontSize = Mathf.RoundToInt(20 * Ui), fontStyle = FontStyle.Bold };
        st.normal.textColor = Color.yellow;
        string s = $"touchCount={Input.touchCount}  mouseBtn0={Input.GetMouseButton(0)}";
        if (Input.touchCount > 0)
        {
            // Only the first touch is shown.
            var t = Input.GetTouch(0);
            s += $"\nt0=({t.position.x:0},{t.position.y:0}) phase={t.phase}";
        }
        s += $"\nFire H/D={FireHeld}/{FireDown}  Move=({MoveH:0.0},{MoveV:0.0})";
        GUI.Label(new Rect(20f, 20f, Screen.width - 40f, 200f * Ui), s, st);
    }
}
