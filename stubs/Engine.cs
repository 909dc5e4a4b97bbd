// Stand-in for the Unity engine, written for this project: start-up, the frame loop and the start program's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static TextWriter Out = Console.Out;
        internal static bool sceneLoadPending;
        static bool quit;

        internal class Click { public Vector2 point; public string caption; public bool used; }
        internal static Click click;
        internal static (int field, string text)? typed;
        static List<GuiRecord> lastGui = new List<GuiRecord>();
        // What the last frame drew.
        public static IReadOnlyList<GuiRecord> LastGui => lastGui;

        internal struct Pending { public MonoBehaviour target; public MethodInfo method; public float at; }
        internal static readonly List<Pending> invokes = new List<Pending>();

        internal static void AddInvoke(MonoBehaviour mb, string name, float delay)
        {
            MethodInfo mi = FindMethod(mb.GetType(), name);
            if (mi == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called."); return; }
            invokes.Add(new Pending { target = mb, method = mi, at = Time.time + delay });
        }

        // Calls every [RuntimeInitializeOnLoadMethod] of the game, as the engine does at start-up.
        public static void Boot(string[] args, params Assembly[] game)
        {
            Application.isBatchMode = args.Contains("-batchmode");
            // Any load type other than BeforeSceneLoad sorts after it here, whereas Unity runs its
            // earlier load types, such as SubsystemRegistration, ahead of BeforeSceneLoad methods.
            var methods = game.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, attr: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.attr != null)
                .OrderBy(x => x.attr.loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1);
            foreach (var (m, _) in methods)
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
            }
        }

        static bool Ready(MonoBehaviour mb) => !mb.destroyed && mb.started && mb.enabled && mb.go.activeInHierarchy;

        // One frame of 1/60 s: starts, fixed steps, Update, Invoke, LateUpdate, OnGUI, then end-of-frame work.
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledNow += Time.FrameTime;
            Time.now += Time.FrameTime * Time.scale;
            Input.BeginFrame();
            RunStarts();
            while (Time.scale > 0f && Time.fixedNow + Time.fixedStep <= Time.now + 1e-5f)
            {
                Time.fixedNow += Time.fixedStep;
                Time.inFixed = true;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (mb.fixedUpdate != null && Ready(mb)) Run(mb.fixedUpdate);
                Time.inFixed = false;
            }
            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.update != null && Ready(mb)) Run(mb.update);
            RunInvokes();
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.lateUpdate != null && Ready(mb)) Run(mb.lateUpdate);
            GUI.frame = new List<GuiRecord>();
            GUI.fieldIndex = 0;
            // Each OnGUI runs only once a frame here, while Unity calls it several times a frame,
            // once for each GUI event such as layout, repaint and input.
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.onGUI != null && Ready(mb)) { GUI.ResetState(); Run(mb.onGUI); }
            lastGui = GUI.frame;
            click = null;
            typed = null;
            ProcessDestroys();
            if (sceneLoadPending)
            {
                // Everything not kept across loads goes, then sceneLoaded is raised.
                sceneLoadPending = false;
                foreach (GameObject go in default(Scene).GetRootGameObjects()) DestroyNow(go);
                ProcessDestroys();
                SceneManager.RaiseLoaded();
            }
            Input.EndFrame();
        }

        static void RunInvokes()
        {
            List<Pending> due = invokes.Where(i => i.at <= Time.time).OrderBy(i => i.at).ToList();
            if (due.Count == 0) return;
            invokes.RemoveAll(i => i.at <= Time.time);
            foreach (Pending p in due)
            {
                if (p.target.destroyed) continue;
                try { p.method.Invoke(p.target, null); }
                catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
            }
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n && !quit; i++) Step();
        }

        // Drops every object and all engine state (tests start each game from here).
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); invokes.Clear();
            delayed.Clear(); destroyQueue.Clear(); Camera.all.Clear();
            Time.now = Time.fixedNow = Time.unscaledNow = 0f;
            Time.scale = 1f; Time.fixedStep = 0.02f; Time.frameCount = 0;
            Input.Reset();
            lastGui = new List<GuiRecord>();
            click = null; typed = null; sceneLoadPending = false; quit = false;
            SceneManager.ClearHandlers();
            PlayerPrefs.Forget();
            Exceptions.Clear();
            Application.isBatchMode = false;
        }

        // ---------- the start program's commands, one a line ----------
        static void Press(KeyCode k) { Input.pendingDown.Add(k); Step(); Input.pendingUp.Add(k); Step(); }

        static Vector2 GuiPoint(string x, string y) => new Vector2(Num(x), Num(y));
        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static void MoveMouse(Vector2 p) => Input.mouse = new Vector3(p.x, Screen.height - p.y, 0f);

        static KeyCode ParseKey(string s)
        {
            switch (s.ToLowerInvariant())
            {
                case "esc": return KeyCode.Escape;
                case "enter": return KeyCode.Return;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
            }
            if (s.Length == 1 && char.IsDigit(s[0])) return KeyCode.Alpha0 + (s[0] - '0');
            return Enum.Parse<KeyCode>(s, true);
        }

        // Returns false once the program should stop.
        public static bool Execute(string line)
        {
            string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            string rest = line.Trim().Substring(w[0].Length).Trim();
            try
            {
                switch (w[0].ToLowerInvariant())
                {
                    case "frames": Frames(w.Length > 1 ? int.Parse(w[1]) : 1); break;
                    case "seconds": Frames(Mathf.RoundToInt(Num(w[1]) * 60f)); break;
                    case "press": Press(ParseKey(w[1])); break;
                    case "hold": Input.pendingDown.Add(ParseKey(w[1])); break;
                    case "release": Input.pendingUp.Add(ParseKey(w[1])); break;
                    case "mouse": MoveMouse(GuiPoint(w[1], w[2])); break;
                    case "axis": Input.axes[Input.Norm(w[1].Replace("_", ""))] = (Num(w[2]), w.Length > 3 ? int.Parse(w[3]) : 0); break;
                    case "touch": Input.pendingTouch[int.Parse(w[1])] = (ScreenPoint(w[2], w[3]), 0); break;
                    case "touchmove": Input.pendingTouch[int.Parse(w[1])] = (ScreenPoint(w[2], w[3]), 1); break;
                    case "touchup": Input.pendingTouch[int.Parse(w[1])] = (Vector2.zero, 2); break;
                    case "click": ClickCaption(w); break;
                    case "clickat": ClickAt(GuiPoint(w[1], w[2]), null); break;
                    case "type":
                        bool numbered = w.Length > 2 && int.TryParse(w[1], out _);
                        typed = (numbered ? int.Parse(w[1]) : 1, numbered ? rest.Substring(w[1].Length).Trim() : rest);
                        Step(); Step();
                        break;
                    case "gui": PrintGui(rest); break;
                    case "quit": case "exit": quit = true; break;
                    default: Out.WriteLine("unknown command: " + w[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
            {
                Out.WriteLine("bad command: " + line.Trim());
            }
            return !quit;
        }

        static Vector2 ScreenPoint(string x, string y) { Vector2 g = GuiPoint(x, y); return new Vector2(g.x, Screen.height - g.y); }

        static void ClickAt(Vector2 point, string caption)
        {
            MoveMouse(point);
            Input.pendingDown.Add(KeyCode.Mouse0);
            click = new Click { point = point, caption = caption };
            Step();
            click = null;
            Input.pendingUp.Add(KeyCode.Mouse0);
            Step();
        }

        // click TEXT [N]: the N-th button or toggle of the last frame whose caption is TEXT, or else
        // contains it. A trailing number is N only when the whole text matches no caption.
        static void ClickCaption(string[] w)
        {
            if (Time.frameCount == 0) Step();   // nothing drawn yet
            string text = string.Join(" ", w, 1, w.Length - 1);
            List<GuiRecord> matches = Matching(text);
            int n = 1;
            if (matches.Count == 0 && w.Length > 2 && int.TryParse(w[^1], out n))
                matches = Matching(text = string.Join(" ", w, 1, w.Length - 2));
            if (n < 1 || n > matches.Count) { Out.WriteLine($"no button \"{text}\" ({matches.Count} found)"); return; }
            GuiRecord rec = matches[n - 1];
            ClickAt(rec.Rect.center, rec.Text);
        }

        static List<GuiRecord> Matching(string text)
        {
            var clickable = lastGui.Where(r => r.Kind == "button" || r.Kind == "toggle").ToList();
            var exact = clickable.Where(r => string.Equals(r.Text, text, StringComparison.OrdinalIgnoreCase)).ToList();
            return exact.Count > 0 ? exact : clickable.Where(r => r.Text != null && r.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        static void PrintGui(string filter)
        {
            if (Time.frameCount == 0) Step();
            bool all = filter == "all";
            foreach (GuiRecord r in lastGui)
            {
                if (r.Kind == "texture" && !all) continue;
                if (!all && filter.Length > 0 && (r.Text == null || r.Text.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0)) continue;
                Out.WriteLine(r);
            }
        }
    }
}
