// Stand-in for the Unity engine, written for this project: input fed by the start program and IMGUI that records what it draws.
using System.Collections.Generic;

namespace UnityEngine
{
    // Values as Unity's.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, (float value, int frames)> axes = new Dictionary<string, (float, int)>();
        internal static readonly List<Touch> touchList = new List<Touch>();
        internal static readonly Dictionary<int, (Vector2 pos, int kind)> pendingTouch = new Dictionary<int, (Vector2, int)>();
        internal static Vector3 mouse;

        public static Vector3 mousePosition => mouse;
        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => up.Contains(k);
        public static bool GetMouseButton(int b) => held.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => down.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => up.Contains(KeyCode.Mouse0 + b);
        public static int touchCount => touchList.Count;
        public static Touch GetTouch(int i) => touchList[i];
        public static Touch[] touches => touchList.ToArray();

        static float Keys(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2)
            => (held.Contains(plus) || held.Contains(plus2) ? 1f : 0f) - (held.Contains(minus) || held.Contains(minus2) ? 1f : 0f);

        public static float GetAxisRaw(string name)
        {
            float set = axes.TryGetValue(Norm(name), out var a) ? a.value : 0f;
            switch (Norm(name))
            {
                case "vertical": return Mathf.Clamp(set + Keys(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow), -1f, 1f);
                case "horizontal": return Mathf.Clamp(set + Keys(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow), -1f, 1f);
                // An axis name with no value set gives 0 here, unlike Unity, which throws an
                // ArgumentException for an axis not defined in its input settings; mouse axes such
                // as Mouse X likewise read only what the start program set, never the pointer's
                // movement.
                default: return set;
            }
        }
        /// <summary>
        /// This stub returns the raw value, unlike Unity, where GetAxis smooths keyboard input over
        /// several frames by the axis's sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string name) => GetAxisRaw(name);

        internal static string Norm(string axis)
        {
            string n = axis.Replace(" ", "").ToLowerInvariant();
            return n == "scroll" || n == "scrollwheel" ? "mousescrollwheel" : n;
        }

        internal static void BeginFrame()
        {
            foreach (KeyCode k in pendingDown) { held.Add(k); down.Add(k); }
            foreach (KeyCode k in pendingUp) { held.Remove(k); up.Add(k); }
            pendingDown.Clear(); pendingUp.Clear();
            touchList.RemoveAll(t => t.phase == TouchPhase.Ended);
            for (int i = 0; i < touchList.Count; i++)
            {
                Touch t = touchList[i];
                t.deltaPosition = Vector2.zero;
                t.phase = TouchPhase.Stationary;
                if (pendingTouch.TryGetValue(t.fingerId, out var p))
                {
                    if (p.kind == 2) t.phase = TouchPhase.Ended;
                    else { t.deltaPosition = p.pos - t.position; t.position = p.pos; t.phase = TouchPhase.Moved; }
                    pendingTouch.Remove(t.fingerId);
                }
                touchList[i] = t;
            }
            foreach (var kv in pendingTouch)
                if (kv.Value.kind == 0) touchList.Add(new Touch { fingerId = kv.Key, position = kv.Value.pos, phase = TouchPhase.Began });
            pendingTouch.Clear();
        }

        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            foreach (string k in new List<string>(axes.Keys))
            {
                var a = axes[k];
                if (a.frames > 0 && --a.frames == 0) axes.Remove(k); else axes[k] = a;
            }
        }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); pendingDown.Clear(); pendingUp.Clear();
            axes.Clear(); touchList.Clear(); pendingTouch.Clear(); mouse = Vector3.zero;
        }
    }

    // ---------- IMGUI ----------
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.white;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText = true;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            hover = new GUIStyleState { textColor = other.hover.textColor, background = other.hover.background };
            active = new GUIStyleState { textColor = other.active.textColor, background = other.active.background };
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), button = new GUIStyle { alignment = TextAnchor.MiddleCenter },
            box = new GUIStyle { alignment = TextAnchor.UpperCenter }, textField = new GUIStyle(), toggle = new GUIStyle(), window = new GUIStyle();
    }

    // One recorded control of a frame: its kind, text, screen rect, colour and state.
    public class GuiRecord
    {
        public string Kind, Text;
        public Rect Rect;
        public Color Color;
        public bool Enabled = true, On;
        public float Value;
        public override string ToString()
        {
            string state = Kind == "toggle" ? (On ? " [x]" : " [ ]") : Kind == "slider" ? " = " + Value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "";
            return $"{Kind}{(Enabled ? "" : "(disabled)")} [{Rect.x:0},{Rect.y:0},{Rect.width:0},{Rect.height:0}] \"{Text?.Replace("\n", "\\n")}\"{state}";
        }
    }

    public static class GUI
    {
        static readonly GUISkin defaultSkin = new GUISkin();
        /// <summary>
        /// Assigning a skin is ignored in this stub, unlike Unity, where the assigned skin replaces
        /// the one controls draw with.
        /// </summary>
        public static GUISkin skin { get => defaultSkin; set { } }
        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static bool enabled = true;
        /// <summary>
        /// Nothing here reads depth, so controls are recorded in behaviour order whatever its
        /// value, unlike Unity, which uses it to order drawing across scripts.
        /// </summary>
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        internal static List<GuiRecord> frame = new List<GuiRecord>();
        internal static int fieldIndex;

        internal static void ResetState()
        {
            color = backgroundColor = contentColor = Color.white;
            enabled = true;
            matrix = Matrix4x4.identity;
        }

        static GuiRecord Record(string kind, Rect r, string text)
        {
            Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0f)), b = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0f));
            Vector3 c = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0f)), d = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0f));
            Rect screen = Rect.MinMaxRect(Mathf.Min(a.x, b.x, c.x, d.x), Mathf.Min(a.y, b.y, c.y, d.y), Mathf.Max(a.x, b.x, c.x, d.x), Mathf.Max(a.y, b.y, c.y, d.y));
            var rec = new GuiRecord { Kind = kind, Text = text, Rect = screen, Color = color, Enabled = enabled };
            frame.Add(rec);
            return rec;
        }

        // True once in the frame the start program clicks inside this control (by caption, or at a point).
        static bool Clicked(GuiRecord rec)
        {
            Engine.Click c = Engine.click;
            if (c == null || c.used || !enabled || !rec.Rect.Contains(c.point)) return false;
            if (c.caption != null && c.caption != rec.Text) return false;
            c.used = true;
            return true;
        }

        public static void Label(Rect r, string text) => Record("label", r, text);
        /// <summary>
        /// The style argument is ignored in these overloads, as it is for Box and Button below,
        /// unlike Unity, where it sets font, alignment, padding and colours.
        /// </summary>
        public static void Label(Rect r, string text, GUIStyle style) => Record("label", r, text);
        public static void Box(Rect r, string text) => Record("box", r, text);
        public static void Box(Rect r, string text, GUIStyle style) => Record("box", r, text);
        public static void DrawTexture(Rect r, Texture image) => Record("texture", r, image?.name);
        public static bool Button(Rect r, string text) => Clicked(Record("button", r, text));
        public static bool Button(Rect r, string text, GUIStyle style) => Clicked(Record("button", r, text));

        public static bool Toggle(Rect r, bool value, string text) => Toggle(r, value, text, null);
        public static bool Toggle(Rect r, bool value, string text, GUIStyle style)
        {
            GuiRecord rec = Record("toggle", r, text);
            if (Clicked(rec)) value = !value;
            rec.On = value;
            return value;
        }

        public static float HorizontalSlider(Rect r, float value, float leftValue, float rightValue)
        {
            GuiRecord rec = Record("slider", r, null);
            if (Clicked(rec))
                value = Mathf.Lerp(leftValue, rightValue, Mathf.InverseLerp(rec.Rect.xMin, rec.Rect.xMax, Engine.click.point.x));
            rec.Value = value;
            return value;
        }

        public static string TextField(Rect r, string text) => TextField(r, text, -1, null);
        public static string TextField(Rect r, string text, int maxLength) => TextField(r, text, maxLength, null);
        public static string TextField(Rect r, string text, GUIStyle style) => TextField(r, text, -1, style);
        public static string TextField(Rect r, string text, int maxLength, GUIStyle style)
        {
            fieldIndex++;
            if (enabled && Engine.typed.HasValue && Engine.typed.Value.field == fieldIndex)
            {
                text = Engine.typed.Value.text;
                Engine.typed = null;
            }
            if (maxLength >= 0 && text != null && text.Length > maxLength) text = text.Substring(0, maxLength);
            Record("field", r, text);
            return text;
        }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            Vector3 p = new Vector3(pivot.x, pivot.y, 0f);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }

    }
}
