// Stand-in for the Unity engine, written for this project: time, camera, plain holders with no output (rendering, light, audio), prefs, scenes and resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot, Directional, Point, Area }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum CursorLockMode { None, Locked, Confined }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t) { loadType = t; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type a) { m_Type0 = a; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
        public RequireComponent(Type a, Type b, Type c) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    public static class Time
    {
        internal static float now, fixedNow, unscaledNow, scale = 1f, fixedStep = 0.02f;
        internal static bool inFixed;
        public const float FrameTime = 1f / 60f;
        public static float time => inFixed ? fixedNow : now;
        /// <summary>
        /// deltaTime is always a fixed 1/60 s times timeScale (about 0.00833 at scale 0.5), not the
        /// measured frame time as in Unity.
        /// </summary>
        public static float deltaTime => inFixed ? fixedStep : FrameTime * scale;
        public static float unscaledDeltaTime => FrameTime;
        public static float unscaledTime => unscaledNow;
        public static float fixedDeltaTime { get => fixedStep; set => fixedStep = value; }
        public static float timeScale { get => scale; set => scale = Mathf.Max(0f, value); }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1280 by 720 here; Unity reports the real window or display size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static bool isBatchMode { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Out.WriteLine(message);
        public static void LogWarning(object message) => Engine.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Engine.Out.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Engine.Out.WriteLine("Exception: " + e);
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f);

        internal override void EngineAdded() => all.Add(this);
        internal override void EngineRemoved() => all.Remove(this);

        public static Camera main
        {
            get
            {
                foreach (Camera c in all)
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        Rect Pixels => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public float aspect { get { Rect p = Pixels; return p.width / p.height; } }

        // Perspective projection: x, y in pixels from the bottom-left, z the depth along the view.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            Rect px = Pixels;
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Mathf.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
            float nx = v.x / (z * t * aspect), ny = v.y / (z * t);
            return new Vector3(px.x + (nx * 0.5f + 0.5f) * px.width, px.y + (ny * 0.5f + 0.5f) * px.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 sp)
        {
            Rect px = Pixels;
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nx = (sp.x - px.x) / px.width * 2f - 1f, ny = (sp.y - px.y) / px.height * 2f - 1f;
            Vector3 dir = transform.rotation * new Vector3(nx * t * aspect, ny * t, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }

    // ---------- plain holders: rendering, light, audio (no output) ----------
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, whereas Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        static Texture2D white;
        readonly Color[] pixels;
        public Texture2D(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        /// <summary>
        /// Its pixels are never set, so they stay (0, 0, 0, 0) rather than white as in Unity.
        /// </summary>
        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4) { name = "white" };
        /// <summary>
        /// Coordinates outside the texture are dropped here; Unity clamps or repeats them by
        /// wrapMode.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void Apply() { }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Material(Shader s) { shader = s; }
        public Material(Material src)
        {
            shader = src.shader; color = src.color; mainTexture = src.mainTexture; name = src.name;
            props = new Dictionary<string, object>(src.props);
            keywords = new HashSet<string>(src.keywords);
        }
        /// <summary>
        /// Setting a colour property only fills this table and leaves color unchanged, whereas in
        /// Unity color reads and writes the main colour property.
        /// </summary>
        public void SetColor(string n, Color c) => props[n] = c;
        public void SetFloat(string n, float f) => props[n] = f;
        public void EnableKeyword(string k) => keywords.Add(k);
    }

    public class Mesh : Object
    {
        static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();
        /// <summary>
        /// These are plain fields, so callers share the arrays; Unity's mesh properties hand out
        /// copies.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Bounds bounds;
        public Rendering.IndexFormat indexFormat;
        /// <summary>
        /// Does nothing here, unlike Unity, which computes normals from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        internal static Mesh Primitive(PrimitiveType t)
        {
            if (!primitives.TryGetValue(t, out Mesh m)) primitives[t] = m = new Mesh { name = t.ToString() };
            return m;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Returns the shared mesh itself here; Unity gives the object its own copy on first
        /// access.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public Material material
        {
            // No per-renderer copy is made, unlike Unity: this returns sharedMaterial itself and
            // creates a Standard material only when none is set.
            get => sharedMaterial ??= new Material(Shader.Find("Standard"));
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace = true;
        public float widthMultiplier = 1f;
        public int numCapVertices;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public void SetPositions(Vector3[] ps) { for (int i = 0; i < ps.Length && i < points.Length; i++) points[i] = ps[i]; }
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f, range = 10f;
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = Color.gray, ambientLight = Color.gray;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static float fogDensity = 0.01f;
    }

    public class Animator : Behaviour
    {
        public bool applyRootMotion;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string n, bool v) => parameters[n] = v;
        public void SetFloat(string n, float v) => parameters[n] = v;
    }

    public class AudioClip : Object
    {
        public int samples, channels, frequency;
        float[] data;
        public float length => frequency > 0 ? samples / (float)frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] d, int offset) { Array.Copy(d, 0, data, offset, Math.Min(d.Length, data.Length - offset)); return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop even for a clip that does not loop; in Unity it turns
        /// false when the clip ends.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { }
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume = 1f) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    // ---------- PlayerPrefs: one text file, its path from PLAYERPREFS_FILE ----------
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        public static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string p && p.Length > 0
            ? p : Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                {
                    string[] f = line.Split('\t');
                    if (f.Length != 3) continue;
                    string key = Unescape(f[0]), v = Unescape(f[2]);
                    values[key] = f[1] switch
                    {
                        "int" => int.Parse(v, CultureInfo.InvariantCulture),
                        "float" => float.Parse(v, CultureInfo.InvariantCulture),
                        _ => (object)v,
                    };
                }
                return values;
            }
        }

        internal static void Forget() => values = null;

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c);
            }
            return sb.ToString();
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in Values)
            {
                string type = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
                string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(Escape(kv.Key)).Append('\t').Append(type).Append('\t').Append(Escape(v)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
        }
    }

    // ---------- Resources: files under Resources/ beside the program ----------
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // A prefab is a text file with one component type name per line.
        public static T Load<T>(string path) where T : Object
        {
            // Any T other than GameObject gives null here, while Unity loads any asset type.
            if (!typeof(T).IsAssignableFrom(typeof(GameObject))) return null;
            if (prefabs.TryGetValue(path, out GameObject cached)) return cached as T;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
            if (!File.Exists(file)) return null;
            var go = new GameObject(Path.GetFileName(path), true);
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Type t = FindType(line) ?? throw new InvalidDataException(file + ": no component type " + line);
                Engine.Attach(go, t);
            }
            prefabs[path] = go;
            return go as T;
        }

        static Type FindType(string name)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type t in a.GetTypes())
                    if ((t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t)) return t;
            return null;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex => 0;
        public string name => "Main";

        // Root objects of the scene: those with no parent and not kept across loads.
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in Engine.objects)
                if (!go.destroyed && !go.dontDestroy && go.transform.parent == null) list.Add(go);
            return list.ToArray();
        }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => default;
        /// <summary>
        /// Both overloads ignore their argument and only set a flag, whereas Unity loads the scene
        /// it names.
        /// </summary>
        public static void LoadScene(int buildIndex) => Engine.sceneLoadPending = true;
        public static void LoadScene(string sceneName) => Engine.sceneLoadPending = true;
        internal static void RaiseLoaded() => sceneLoaded?.Invoke(default, LoadSceneMode.Single);
        internal static void ClearHandlers() => sceneLoaded = null;
    }
}
