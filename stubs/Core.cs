// Stand-in for the Unity engine, written for this project: objects, components, transforms and the MonoBehaviour lifecycle.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum Space { World, Self }

    public class Object
    {
        static int nextId;
        internal readonly int id = ++nextId;
        internal bool destroyed;
        string objName = "";

        public virtual string name { get => objName; set => objName = value ?? ""; }
        public override string ToString() => name;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static void Destroy(Object o) => Engine.ScheduleDestroy(o, 0f);
        public static void Destroy(Object o, float t) => Engine.ScheduleDestroy(o, t);
        public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);

        /// <summary>
        /// Marks the root of the given object's hierarchy, so passing a child keeps its whole tree.
        /// Unity applies this only to root objects and warns for children.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject g = o as GameObject ?? (o as Component)?.gameObject;
            if (g != null) g.transform.root.gameObject.dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject g) return Engine.Clone(g, null, null) as T;
            if (original is Component c)
            {
                GameObject copy = Engine.Clone(c.gameObject, null, null);
                return copy.GetComponent(c.GetType()) as T;
            }
            // Only GameObjects and components can be cloned in this stub. Unity's Instantiate also
            // copies other objects such as materials or ScriptableObjects, where this stub throws.
            throw new NotSupportedException("Instantiate " + original?.GetType());
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
            => Engine.Clone(original, position, rotation);

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (T t in Engine.FindAll<T>()) return t;
            return null;
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();

        /// <summary>
        /// The sort mode is ignored here, so InstanceID order is never applied. Unity sorts when
        /// asked to.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
            => new List<T>(Engine.FindAll<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool active = true, dontDestroy, isPrefab;
        /// <summary>
        /// A plain field with no check, so any string is accepted. Unity throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            isPrefab = prefab;
            transform = new Transform();
            transform.go = this;
            comps.Add(transform);
            if (!prefab) Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy
        {
            get
            {
                if (isPrefab || destroyed) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.go.active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool before = activeInHierarchy;
            active = value;
            if (activeInHierarchy != before) Engine.Propagate(this, !before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            Component c = Engine.Attach(this, type);
            if (c is MonoBehaviour mb && activeInHierarchy) Engine.Wake(mb);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in comps) if (!c.destroyed && c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in comps) if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.go.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.go.active) return;
            foreach (Component c in t.go.comps) if (!c.destroyed && c is T x) list.Add(x);
            foreach (Transform k in t.kids) Collect(k, includeInactive, list);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // Plane and Quad get no collider in this stub. In Unity both come with a MeshCollider.
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cylinder:
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
            }
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }

        // Hooks for stand-in components (colliders, cameras): attached and destroyed.
        internal virtual void EngineAdded() { }
        internal virtual void EngineRemoved() { }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour mb && mb.awoken && go.activeInHierarchy)
                {
                    if (value) { Engine.Call(mb, "OnEnable"); Engine.QueueStart(mb); }
                    else Engine.Call(mb, "OnDisable");
                }
            }
        }
        public bool isActiveAndEnabled => on && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal Action update, fixedUpdate, lateUpdate, onGUI;

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.target == this && i.method.Name == methodName);
    }

    public class Transform : Component
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        static int stampCounter;
        int stamp;
        int cachedVersion = -1;
        Matrix4x4 l2w, w2l;
        Quaternion wrot;

        void Touch() => stamp = ++stampCounter;

        // Changes whenever this transform's world placement may have changed: each change takes a
        // new, larger stamp, so the largest stamp along the parent chain grows with any change.
        internal int WorldVersion
        {
            get
            {
                int v = stamp;
                for (Transform t = par; t != null; t = t.par) if (t.stamp > v) v = t.stamp;
                return v;
            }
        }

        void Refresh()
        {
            int v = WorldVersion;
            if (v == cachedVersion) return;
            Matrix4x4 local = Matrix4x4.TRS(lp, lr, ls);
            l2w = par != null ? par.localToWorldMatrix * local : local;
            w2l = l2w.inverse;
            wrot = par != null ? par.rotation * lr : lr;
            cachedVersion = v;
        }

        public Matrix4x4 localToWorldMatrix { get { Refresh(); return l2w; } }
        public Matrix4x4 worldToLocalMatrix { get { Refresh(); return w2l; } }

        public Vector3 position
        {
            get { Refresh(); return new Vector3(l2w.m03, l2w.m13, l2w.m23); }
            set { lp = par != null ? par.InverseTransformPoint(value) : value; Touch(); }
        }
        public Vector3 localPosition { get => lp; set { lp = value; Touch(); } }
        public Quaternion rotation
        {
            get { Refresh(); return wrot; }
            set { lr = par != null ? Quaternion.Inverse(par.rotation) * value : value; Touch(); }
        }
        public Quaternion localRotation { get => lr; set { lr = value; Touch(); } }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set { lr = Quaternion.Euler(value); Touch(); } }
        public Vector3 localScale { get => ls; set { ls = value; Touch(); } }
        public Vector3 lossyScale => par != null ? Vector3.Scale(par.lossyScale, ls) : ls;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Transform parent { get => par; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.par != null) t = t.par; return t; } }

        /// <summary>
        /// Matches a direct child's name only. Unity's Find also accepts a path such as a/b that
        /// goes through several levels.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (Transform k in kids) if (k.name == n) return k;
            return null;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == par) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            par?.kids.Remove(this);
            par = p;
            p?.kids.Add(this);
            if (worldPositionStays)
            {
                lp = p != null ? p.InverseTransformPoint(wp) : wp;
                lr = p != null ? Quaternion.Inverse(p.rotation) * wr : wr;
                if (p != null)
                {
                    Vector3 s = p.lossyScale;
                    ls = new Vector3(s.x != 0 ? ws.x / s.x : 0, s.y != 0 ? ws.y / s.y : 0, s.z != 0 ? ws.z / s.z : 0);
                }
                else ls = ws;
            }
            Touch();
        }

        public bool IsChildOf(Transform t)
        {
            for (Transform x = this; x != null; x = x.par) if (x == t) return true;
            return false;
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 euler, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRotation = lr * q;
            else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = lr * q;
            else rotation = q * rotation;
        }
        public void LookAt(Vector3 target) => LookAt(target, Vector3.up);
        public void LookAt(Vector3 target, Vector3 worldUp)
        {
            Vector3 d = target - position;
            if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, worldUp);
        }
        public void LookAt(Transform target) => LookAt(target.position);

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
    }

    // ---------- engine internals: object lists, lifecycle calls, destroy, clone ----------
    public static partial class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo mi)) return mi;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (mi != null) break;
            }
            methodCache[(type, name)] = mi;
            return mi;
        }

        internal static Component Attach(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            go.comps.Add(c);
            if (go.isPrefab) return c;
            c.EngineAdded();
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                mb.update = Bind(mb, "Update");
                mb.fixedUpdate = Bind(mb, "FixedUpdate");
                mb.lateUpdate = Bind(mb, "LateUpdate");
                mb.onGUI = Bind(mb, "OnGUI");
            }
            return c;
        }

        static Action Bind(MonoBehaviour mb, string name)
        {
            MethodInfo mi = FindMethod(mb.GetType(), name);
            return mi != null && mi.ReturnType == typeof(void) ? (Action)mi.CreateDelegate(typeof(Action), mb) : null;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo mi = FindMethod(mb.GetType(), name);
            if (mi == null) return;
            // The return value is dropped, so a Start or other message declared as IEnumerator
            // runs none of its body here. Unity starts such a method as a coroutine.
            try { mi.Invoke(mb, null); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
        }

        internal static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { Call(mb, "OnEnable"); QueueStart(mb); }
        }

        internal static void QueueStart(MonoBehaviour mb)
        {
            if (!mb.started && !pendingStart.Contains(mb)) pendingStart.Add(mb);
        }

        internal static void RunStarts()
        {
            if (pendingStart.Count == 0) return;
            MonoBehaviour[] list = pendingStart.ToArray();
            foreach (MonoBehaviour mb in list)
            {
                if (mb.destroyed) { pendingStart.Remove(mb); continue; }
                if (mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                pendingStart.Remove(mb);
                Call(mb, "Start");
            }
        }

        // Awake/OnEnable or OnDisable down a hierarchy whose activeInHierarchy just changed.
        internal static void Propagate(GameObject go, bool nowActive)
        {
            foreach (Component c in go.comps.ToArray())
            {
                if (c is not MonoBehaviour mb || mb.destroyed) continue;
                if (nowActive)
                {
                    if (!mb.awoken) Wake(mb);
                    else if (mb.enabled) { Call(mb, "OnEnable"); QueueStart(mb); }
                }
                else if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
            }
            foreach (Transform k in go.transform.kids.ToArray())
                if (k.go.active) Propagate(k.go, nowActive);
        }

        internal static IEnumerable<T> FindAll<T>() where T : Object
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T g) { yield return g; continue; }
                foreach (Component c in go.comps.ToArray())
                    if (!c.destroyed && c is T t) yield return t;
            }
        }

        static readonly List<(Object obj, float at)> delayed = new List<(Object, float)>();
        static readonly List<Object> destroyQueue = new List<Object>();

        internal static void ScheduleDestroy(Object o, float t)
        {
            if (o is null || o.destroyed) return;
            if (t > 0f) delayed.Add((o, Time.time + t));
            else destroyQueue.Add(o);
        }

        /// <summary>
        /// Destroying a Transform here only flags that Transform as destroyed and leaves its
        /// GameObject in place. Unity refuses and logs an error instead.
        /// </summary>
        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                bool wasActive = go.activeInHierarchy;
                foreach (Transform k in go.transform.kids.ToArray()) DestroyNow(k.go);
                foreach (Component c in go.comps.ToArray()) RemoveComponent(c, wasActive);
                go.destroyed = true;
                go.transform.par?.kids.Remove(go.transform);
            }
            else if (o is Component c && !(c is Transform))
            {
                RemoveComponent(c, c.go.activeInHierarchy);
                c.go.comps.Remove(c);
            }
            else o.destroyed = true;
        }

        static void RemoveComponent(Component c, bool wasActive)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (wasActive && mb.enabled) Call(mb, "OnDisable");
                Call(mb, "OnDestroy");
            }
            c.destroyed = true;
            c.EngineRemoved();
        }

        internal static void ProcessDestroys()
        {
            float now = Time.time;
            for (int i = delayed.Count - 1; i >= 0; i--)
                if (delayed[i].at <= now) { destroyQueue.Add(delayed[i].obj); delayed.RemoveAt(i); }
            while (destroyQueue.Count > 0)
            {
                Object[] list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // Instantiate: same hierarchy, same component types, fields copied, then woken up.
        internal static GameObject Clone(GameObject src, Vector3? pos, Quaternion? rot)
        {
            GameObject copy = CloneTree(src, null);
            copy.name = src.name + "(Clone)";
            if (pos.HasValue) copy.transform.position = pos.Value;
            if (rot.HasValue) copy.transform.rotation = rot.Value;
            // The clone is always made active, even when the original is inactive. Unity's clone
            // keeps the original's active state.
            copy.active = true;
            if (copy.activeInHierarchy) Propagate(copy, true);
            return copy;
        }

        static GameObject CloneTree(GameObject src, Transform parent)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.active = false;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = Attach(go, c.GetType());
                // Copies every non-readonly instance field, private and non-serialized ones
                // included, and object references still point at the original's objects. Unity
                // copies only serialized fields and remaps references inside the cloned hierarchy
                // to the copies.
                for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly) f.SetValue(n, f.GetValue(c));
            }
            foreach (Transform k in src.transform.kids) CloneTree(k.go, go.transform).active = k.go.active;
            if (parent != null) go.active = src.active;
            return go;
        }
    }
}
