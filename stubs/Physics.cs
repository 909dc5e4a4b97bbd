// Stand-in for the Unity engine, written for this project: colliders, rigidbodies and physics queries (no dynamics solver).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        /// <summary>
        /// Always the collider's own transform in this stub, while Unity's RaycastHit.transform
        /// gives the hit rigidbody's transform when the collider has one attached and the
        /// collider's transform only otherwise.
        /// </summary>
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    // Declared so that OnCollisionEnter(Collision) compiles; without a solver nothing ever sends one.
    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static bool queriesHitTriggers = true;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static readonly List<RaycastHit> found = new List<RaycastHit>();
        static readonly List<Collider> movers = new List<Collider>();
        static int mark;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false, out hitInfo);

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false, out _);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false, out hitInfo);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, true, out _);
            return found.ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false, out hitInfo);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true, out _);
            return found.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            bool triggers = HitsTriggers(queryTriggerInteraction);
            foreach (Collider c in Collider.all)
            {
                if (!c.Accepts(layerMask, triggers)) continue;
                c.Refresh();
                if (position.x < c.min.x - radius || position.x > c.max.x + radius || position.y < c.min.y - radius
                    || position.y > c.max.y + radius || position.z < c.min.z - radius || position.z > c.max.z + radius) continue;
                if (c.gameObject.activeInHierarchy && c.Overlap(position, radius)) result.Add(c);
            }
            return result.ToArray();
        }

        static bool HitsTriggers(QueryTriggerInteraction q) =>
            q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);

        // Ray (radius 0) or sphere cast. With all, every collider hit goes to found (its nearest hit);
        // otherwise the search narrows to the nearest hit overall.
        static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
            QueryTriggerInteraction q, bool all, out RaycastHit nearest)
        {
            nearest = default;
            found.Clear();
            float len = direction.magnitude;
            if (len < 1e-8f || !(maxDistance >= 0f)) return false;
            Vector3 d = direction / len, pad = new Vector3(radius, radius, radius);
            float limit = Math.Min(maxDistance, 1e7f);
            bool triggers = HitsTriggers(q), any = false;
            Hit h = default;
            foreach (Collider c in Collider.all)
            {
                if (!c.Accepts(layerMask, triggers)) continue;
                c.Refresh();
                if (!Geo.Clip(origin, d, c.min - pad, c.max + pad, limit, out _, out _)) continue;
                if (!c.gameObject.activeInHierarchy || !c.Cast(origin, d, radius, limit, ref h)) continue;
                // A single sphere cast, as Unity's, does not report what the sphere starts inside.
                if (!all && radius > 0f && h.t == 0f) continue;
                var hit = new RaycastHit { m_Collider = c, point = h.p, normal = h.n, distance = h.t };
                if (all) found.Add(hit);
                else limit = h.t;
                if (!any || h.t < nearest.distance) nearest = hit;
                any = true;
            }
            return any;
        }

        // Rigidbody.SweepTestAll: every box or sphere collider of the body moves along the direction;
        // each other collider reports its nearest contact with any of them.
        internal static RaycastHit[] Sweep(Rigidbody body, Vector3 direction, float maxDistance, QueryTriggerInteraction q)
        {
            found.Clear();
            float len = direction.magnitude;
            if (len < 1e-8f || !(maxDistance >= 0f)) return found.ToArray();
            Vector3 d = direction / len;
            float dist = Math.Min(maxDistance, 1e7f);
            bool triggers = HitsTriggers(q);
            int own = ++mark;
            movers.Clear();
            foreach (Collider c in body.GetComponentsInChildren<Collider>(true))
            {
                if (c.attachedRigidbody != body) continue;
                c.ownMark = own;
                if (c.enabled && c.gameObject.activeInHierarchy && (c is BoxCollider || c is SphereCollider)) movers.Add(c);
            }
            Hit h = default;
            foreach (Collider m in movers)
            {
                m.Refresh();
                var box = m as BoxCollider;
                var ball = m as SphereCollider;
                Vector3 lo = Vector3.Min(m.min, m.min + d * dist), hi = Vector3.Max(m.max, m.max + d * dist);
                foreach (Collider c in Collider.all)
                {
                    if (c.ownMark == own || !c.Accepts(AllLayers, triggers)) continue;
                    c.Refresh();
                    if (c.max.x < lo.x || c.min.x > hi.x || c.max.y < lo.y || c.min.y > hi.y || c.max.z < lo.z || c.min.z > hi.z) continue;
                    if (!c.gameObject.activeInHierarchy) continue;
                    bool ok = box != null ? c.SweepBox(box.box, d, dist, lo, hi, ref h) : c.Cast(ball.c, d, ball.r, dist, ref h);
                    if (!ok) continue;
                    if (h.t == 0f)
                    {
                        // As rays cast from inside the body, a sweep does not report a static collider
                        // it starts in. No solver pushes overlapping bodies apart here, so a body already
                        // inside another body may move away from it or along it: only moving further in
                        // is a hit, with the normal pointing out of the obstacle so that a slide works.
                        if (c.attachedRigidbody == null) continue;
                        Vector3 away = (box != null ? box.box.c : ball.c) - h.p;
                        if (Vector3.Dot(d, away) >= 0f) continue;
                        h.n = away.normalized;
                    }
                    var hit = new RaycastHit { m_Collider = c, point = h.p, normal = h.n, distance = h.t };
                    if (c.hitMark != own) { c.hitMark = own; c.hitSlot = found.Count; found.Add(hit); }
                    else if (h.t < found[c.hitSlot].distance) found[c.hitSlot] = hit;
                }
            }
            return found.ToArray();
        }
    }

    public abstract class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        bool m_Enabled = true;
        // World-space data is rebuilt when the transform's WorldVersion or the shape's own version changes.
        int seenWorld, seenVersion = -1;
        internal int version, ownMark, hitMark, hitSlot;
        internal Vector3 min, max;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>
        /// Always computed from the shape here, even when the collider is disabled or its
        /// GameObject is inactive; Unity returns an empty bounding box in those cases.
        /// </summary>
        public Bounds bounds { get { Refresh(); return new Bounds((min + max) * 0.5f, max - min); } }

        internal override void EngineAdded() => all.Add(this);
        internal override void EngineRemoved() => all.Remove(this);

        internal bool Accepts(int layerMask, bool triggers) =>
            m_Enabled && (triggers || !isTrigger) && (layerMask & (1 << gameObject.layer)) != 0;

        internal void Refresh()
        {
            int w = transform.WorldVersion;
            if (w == seenWorld && version == seenVersion) return;
            seenWorld = w;
            seenVersion = version;
            Rebuild();
        }

        internal abstract void Rebuild();
        // Ray (r = 0) or sphere cast from o along the unit direction d, up to maxDist.
        internal abstract bool Cast(Vector3 o, Vector3 d, float r, float maxDist, ref Hit h);
        // The box a moving along d; lo/hi bound the whole sweep.
        internal abstract bool SweepBox(in Obb a, Vector3 d, float maxDist, Vector3 lo, Vector3 hi, ref Hit h);
        internal abstract bool Overlap(Vector3 p, float r);
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center, m_Size = Vector3.one;
        internal Obb box;

        public Vector3 center { get => m_Center; set { m_Center = value; version++; } }
        public Vector3 size { get => m_Size; set { m_Size = value; version++; } }

        internal override void Rebuild()
        {
            Quaternion q = transform.rotation;
            Vector3 s = transform.lossyScale;
            box.c = transform.TransformPoint(m_Center);
            box.a0 = q * Vector3.right;
            box.a1 = q * Vector3.up;
            box.a2 = q * Vector3.forward;
            box.e0 = Math.Abs(m_Size.x * s.x) * 0.5f;
            box.e1 = Math.Abs(m_Size.y * s.y) * 0.5f;
            box.e2 = Math.Abs(m_Size.z * s.z) * 0.5f;
            Vector3 half = box.Half;
            min = box.c - half;
            max = box.c + half;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float r, float maxDist, ref Hit h) => Geo.CastBox(o, d, r, maxDist, box, ref h);
        internal override bool SweepBox(in Obb a, Vector3 d, float maxDist, Vector3 lo, Vector3 hi, ref Hit h) => Geo.SweepBoxBox(a, d, maxDist, box, ref h);
        internal override bool Overlap(Vector3 p, float r) => (p - box.Closest(p)).sqrMagnitude <= r * r;
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;
        internal Vector3 c;
        internal float r;

        public Vector3 center { get => m_Center; set { m_Center = value; version++; } }
        public float radius { get => m_Radius; set { m_Radius = value; version++; } }

        internal override void Rebuild()
        {
            Vector3 s = transform.lossyScale;
            c = transform.TransformPoint(m_Center);
            r = Math.Abs(m_Radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            min = c - new Vector3(r, r, r);
            max = c + new Vector3(r, r, r);
        }

        internal override bool Cast(Vector3 o, Vector3 d, float rr, float maxDist, ref Hit h) => Geo.CastCapsule(o, d, rr, maxDist, c, c, r, ref h);
        internal override bool SweepBox(in Obb a, Vector3 d, float maxDist, Vector3 lo, Vector3 hi, ref Hit h) => Geo.SweepBoxCapsule(a, d, maxDist, c, c, r, ref h);
        internal override bool Overlap(Vector3 p, float rr) => (p - c).sqrMagnitude <= (r + rr) * (r + rr);
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f, m_Height = 2f;
        int m_Direction = 1;
        internal Vector3 p0, p1;
        internal float r;

        public Vector3 center { get => m_Center; set { m_Center = value; version++; } }
        public float radius { get => m_Radius; set { m_Radius = value; version++; } }
        public float height { get => m_Height; set { m_Height = value; version++; } }
        public int direction { get => m_Direction; set { m_Direction = value; version++; } }

        internal override void Rebuild()
        {
            Vector3 s = transform.lossyScale;
            float sx = Math.Abs(s.x), sy = Math.Abs(s.y), sz = Math.Abs(s.z), along, across;
            Vector3 axis;
            if (m_Direction == 0) { axis = Vector3.right; along = sx; across = Math.Max(sy, sz); }
            else if (m_Direction == 2) { axis = Vector3.forward; along = sz; across = Math.Max(sx, sy); }
            else { axis = Vector3.up; along = sy; across = Math.Max(sx, sz); }
            axis = transform.rotation * axis;
            Vector3 c = transform.TransformPoint(m_Center);
            r = Math.Abs(m_Radius) * across;
            float half = Math.Max(Math.Abs(m_Height) * along * 0.5f - r, 0f);
            p0 = c - axis * half;
            p1 = c + axis * half;
            min = Vector3.Min(p0, p1) - new Vector3(r, r, r);
            max = Vector3.Max(p0, p1) + new Vector3(r, r, r);
        }

        internal override bool Cast(Vector3 o, Vector3 d, float rr, float maxDist, ref Hit h) => Geo.CastCapsule(o, d, rr, maxDist, p0, p1, r, ref h);
        internal override bool SweepBox(in Obb a, Vector3 d, float maxDist, Vector3 lo, Vector3 hi, ref Hit h) => Geo.SweepBoxCapsule(a, d, maxDist, p0, p1, r, ref h);
        internal override bool Overlap(Vector3 p, float rr) => (p - Geo.ClosestOnSegment(p, p0, p1)).sqrMagnitude <= (r + rr) * (r + rr);
    }

    // Triangles in world space, double-sided. A uniform grid over x/z lists the triangles reaching
    // into each cell, so queries touch only the cells along their path.
    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        Vector3[] ta, tb, tc, tn;
        int[] start, items, stamp;
        float[] cellLo, cellHi;
        int nx, nz;
        float gx, gz, cw, ch;
        static int stampId;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; version++; } }

        internal override void Rebuild()
        {
            Vector3[] v = m_Mesh != null ? m_Mesh.vertices : new Vector3[0];
            int[] idx = m_Mesh != null ? m_Mesh.triangles : new int[0];
            Matrix4x4 m = transform.localToWorldMatrix;
            var w = new Vector3[v.Length];
            min = max = transform.position;
            for (int i = 0; i < v.Length; i++)
            {
                w[i] = m.MultiplyPoint3x4(v[i]);
                if (i == 0) min = max = w[0];
                min = Vector3.Min(min, w[i]);
                max = Vector3.Max(max, w[i]);
            }
            int n = idx.Length / 3;
            // Fresh arrays every time: Instantiate copies fields, so a clone must not write into ours.
            ta = new Vector3[n]; tb = new Vector3[n]; tc = new Vector3[n]; tn = new Vector3[n];
            stamp = new int[n];
            for (int t = 0; t < n; t++)
            {
                ta[t] = w[idx[3 * t]]; tb[t] = w[idx[3 * t + 1]]; tc[t] = w[idx[3 * t + 2]];
                Vector3 cr = Vector3.Cross(tb[t] - ta[t], tc[t] - ta[t]);
                float l = cr.magnitude;
                tn[t] = l > 1e-12f ? cr / l : Vector3.zero;
            }

            // About two triangles per cell.
            float sx = max.x - min.x, sz = max.z - min.z;
            float cell = (float)Math.Sqrt(Math.Max(sx * sz, 1e-6f) / Math.Max(1, n / 2));
            nx = Math.Clamp((int)Math.Ceiling(sx / cell - 1e-3f), 1, 1024);
            nz = Math.Clamp((int)Math.Ceiling(sz / cell - 1e-3f), 1, 1024);
            gx = min.x; gz = min.z;
            cw = Math.Max(sx / nx, 1e-4f); ch = Math.Max(sz / nz, 1e-4f);
            start = new int[nx * nz + 1];
            cellLo = new float[nx * nz];
            cellHi = new float[nx * nz];
            Array.Fill(cellLo, float.PositiveInfinity);
            Array.Fill(cellHi, float.NegativeInfinity);
            for (int pass = 0; pass < 2; pass++)
            {
                int[] next = pass == 1 ? (int[])start.Clone() : null;
                for (int t = 0; t < n; t++)
                {
                    if (tn[t].sqrMagnitude == 0f) continue;
                    Vector3 a = ta[t], b = tb[t], c = tc[t];
                    int x0 = ClampX(CellX(Math.Min(a.x, Math.Min(b.x, c.x)))), x1 = ClampX(CellX(Math.Max(a.x, Math.Max(b.x, c.x))));
                    int z0 = ClampZ(CellZ(Math.Min(a.z, Math.Min(b.z, c.z)))), z1 = ClampZ(CellZ(Math.Max(a.z, Math.Max(b.z, c.z))));
                    float ylo = Math.Min(a.y, Math.Min(b.y, c.y)), yhi = Math.Max(a.y, Math.Max(b.y, c.y));
                    for (int z = z0; z <= z1; z++)
                        for (int x = x0; x <= x1; x++)
                        {
                            int k = z * nx + x;
                            if (pass == 0)
                            {
                                start[k + 1]++;
                                cellLo[k] = Math.Min(cellLo[k], ylo);
                                cellHi[k] = Math.Max(cellHi[k], yhi);
                            }
                            else items[next[k]++] = t;
                        }
                }
                if (pass == 0)
                {
                    for (int k = 0; k < nx * nz; k++) start[k + 1] += start[k];
                    items = new int[start[nx * nz]];
                }
            }
        }

        int CellX(float x) => (int)Math.Clamp(Math.Floor((x - gx) / cw), -1e6, 1e6);
        int CellZ(float z) => (int)Math.Clamp(Math.Floor((z - gz) / ch), -1e6, 1e6);
        int ClampX(int x) => Math.Clamp(x, 0, nx - 1);
        int ClampZ(int z) => Math.Clamp(z, 0, nz - 1);

        // Walks the grid cells under the ray (2D DDA); a sphere cast also visits the cells within r
        // of each one. A hit no farther than the current cell's exit cannot be beaten by later cells.
        internal override bool Cast(Vector3 o, Vector3 d, float r, float maxDist, ref Hit h)
        {
            if (items == null || items.Length == 0) return false;
            Vector3 pad = new Vector3(r, r, r);
            if (!Geo.Clip(o, d, min - pad, max + pad, maxDist, out float t0, out float t1)) return false;
            int id = ++stampId, kx = 0, kz = 0;
            if (r > 0f) { kx = (int)Math.Ceiling(r / cw + 1e-4f); kz = (int)Math.Ceiling(r / ch + 1e-4f); }
            float px = o.x + d.x * t0, pz = o.z + d.z * t0;
            int ix = CellX(px), iz = CellZ(pz);
            if (r <= 0f) { ix = ClampX(ix); iz = ClampZ(iz); }
            int sx = d.x > 0f ? 1 : -1, sz = d.z > 0f ? 1 : -1;
            bool mx = Math.Abs(d.x) > 1e-9f, mz = Math.Abs(d.z) > 1e-9f;
            float tx = mx ? t0 + (gx + (ix + (sx > 0 ? 1 : 0)) * cw - px) / d.x : float.PositiveInfinity;
            float tz = mz ? t0 + (gz + (iz + (sz > 0 ? 1 : 0)) * ch - pz) / d.z : float.PositiveInfinity;
            float dtx = mx ? cw / Math.Abs(d.x) : 0f, dtz = mz ? ch / Math.Abs(d.z) : 0f;
            float tIn = t0, limit = maxDist;
            bool any = false;
            Hit tmp = default;
            while (true)
            {
                float tOut = Math.Min(Math.Min(tx, tz), t1);
                float ya = o.y + d.y * tIn, yb = o.y + d.y * tOut;
                float ylo = Math.Min(ya, yb) - r, yhi = Math.Max(ya, yb) + r;
                for (int z = Math.Max(iz - kz, 0); z <= Math.Min(iz + kz, nz - 1); z++)
                    for (int x = Math.Max(ix - kx, 0); x <= Math.Min(ix + kx, nx - 1); x++)
                    {
                        int k = z * nx + x;
                        if (cellLo[k] > yhi || cellHi[k] < ylo) continue;
                        for (int j = start[k]; j < start[k + 1]; j++)
                        {
                            int t = items[j];
                            if (stamp[t] == id) continue;
                            stamp[t] = id;
                            // Triangles are hit from either side here. Unity skips back faces of a
                            // mesh collider in raycasts unless Physics.queriesHitBackfaces is set,
                            // and that flag is off by default.
                            if (!Geo.CastTri(o, d, r, limit, ta[t], tb[t], tc[t], tn[t], ref tmp)) continue;
                            if (!any || tmp.t < h.t) { h = tmp; limit = tmp.t; any = true; }
                        }
                    }
                if ((any && h.t <= tOut) || tOut >= t1) break;
                tIn = tOut;
                if (tx < tz) { ix += sx; tx += dtx; }
                else { iz += sz; tz += dtz; }
            }
            return any;
        }

        internal override bool SweepBox(in Obb a, Vector3 d, float maxDist, Vector3 lo, Vector3 hi, ref Hit h)
        {
            if (items == null) return false;
            int id = ++stampId;
            bool any = false;
            Hit tmp = default;
            float limit = maxDist;
            for (int z = ClampZ(CellZ(lo.z)); z <= ClampZ(CellZ(hi.z)); z++)
                for (int x = ClampX(CellX(lo.x)); x <= ClampX(CellX(hi.x)); x++)
                {
                    int k = z * nx + x;
                    if (cellLo[k] > hi.y || cellHi[k] < lo.y) continue;
                    for (int j = start[k]; j < start[k + 1]; j++)
                    {
                        int t = items[j];
                        if (stamp[t] == id) continue;
                        stamp[t] = id;
                        Vector3 p = ta[t], q = tb[t], s = tc[t];
                        if (Math.Max(p.x, Math.Max(q.x, s.x)) < lo.x || Math.Min(p.x, Math.Min(q.x, s.x)) > hi.x
                            || Math.Max(p.y, Math.Max(q.y, s.y)) < lo.y || Math.Min(p.y, Math.Min(q.y, s.y)) > hi.y
                            || Math.Max(p.z, Math.Max(q.z, s.z)) < lo.z || Math.Min(p.z, Math.Min(q.z, s.z)) > hi.z) continue;
                        if (!Geo.SweepBoxTri(a, d, limit, p, q, s, tn[t], ref tmp)) continue;
                        if (!any || tmp.t < h.t) { h = tmp; limit = tmp.t; any = true; }
                        if (h.t <= 0f) return true;
                    }
                }
            return any;
        }

        internal override bool Overlap(Vector3 p, float r)
        {
            if (items == null) return false;
            for (int z = ClampZ(CellZ(p.z - r)); z <= ClampZ(CellZ(p.z + r)); z++)
                for (int x = ClampX(CellX(p.x - r)); x <= ClampX(CellX(p.x + r)); x++)
                {
                    int k = z * nx + x;
                    if (cellLo[k] > p.y + r || cellHi[k] < p.y - r) continue;
                    for (int j = start[k]; j < start[k + 1]; j++)
                    {
                        int t = items[j];
                        if ((p - Geo.ClosestOnTriangle(p, ta[t], tb[t], tc[t])).sqrMagnitude <= r * r) return true;
                    }
                }
            return false;
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Setting this writes the transform at once in this stub. In Unity, setting
        /// Rigidbody.position moves the body, but the transform only follows after the next physics
        /// simulation step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        /// <summary>
        /// useGravity, isKinematic, mass, the velocities, damping, constraints and interpolation
        /// are only stored, and nothing in this stub reads them. In Unity, a non-kinematic body
        /// with useGravity falls by Physics.gravity every physics step; here it never moves unless
        /// its transform is set.
        /// </summary>
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 centerOfMass { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        // No solver: moves happen at once and forces are dropped.
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;

        public RaycastHit[] SweepTestAll(Vector3 direction, float maxDistance = Mathf.Infinity,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Physics.Sweep(this, direction, maxDistance, queryTriggerInteraction);
    }

    internal struct Hit
    {
        public float t;
        public Vector3 n, p;
    }

    // Oriented box: centre, unit axes and half extents.
    internal struct Obb
    {
        public Vector3 c, a0, a1, a2;
        public float e0, e1, e2;

        public Vector3 Axis(int i) => i == 0 ? a0 : i == 1 ? a1 : a2;
        public float Ext(int i) => i == 0 ? e0 : i == 1 ? e1 : e2;
        public float Radius(Vector3 l) =>
            e0 * Math.Abs(Vector3.Dot(a0, l)) + e1 * Math.Abs(Vector3.Dot(a1, l)) + e2 * Math.Abs(Vector3.Dot(a2, l));
        public Vector3 Half => new Vector3(
            e0 * Math.Abs(a0.x) + e1 * Math.Abs(a1.x) + e2 * Math.Abs(a2.x),
            e0 * Math.Abs(a0.y) + e1 * Math.Abs(a1.y) + e2 * Math.Abs(a2.y),
            e0 * Math.Abs(a0.z) + e1 * Math.Abs(a1.z) + e2 * Math.Abs(a2.z));
        public Vector3 Closest(Vector3 p)
        {
            Vector3 d = p - c;
            return c + a0 * Math.Clamp(Vector3.Dot(d, a0), -e0, e0) + a1 * Math.Clamp(Vector3.Dot(d, a1), -e1, e1)
                + a2 * Math.Clamp(Vector3.Dot(d, a2), -e2, e2);
        }
        // The corner furthest along v.
        public Vector3 Support(Vector3 v) => c + a0 * (Vector3.Dot(a0, v) >= 0f ? e0 : -e0)
            + a1 * (Vector3.Dot(a1, v) >= 0f ? e1 : -e1) + a2 * (Vector3.Dot(a2, v) >= 0f ? e2 : -e2);
    }

    internal static class Geo
    {
        // Clips the segment [0, maxDist] of the ray to an axis-aligned box.
        public static bool Clip(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, float maxDist, out float t0, out float t1)
        {
            t0 = 0f;
            t1 = maxDist;
            int axis = 0;
            return Slab(o.x - (lo.x + hi.x) * 0.5f, d.x, (hi.x - lo.x) * 0.5f, 0, ref t0, ref t1, ref axis)
                && Slab(o.y - (lo.y + hi.y) * 0.5f, d.y, (hi.y - lo.y) * 0.5f, 1, ref t0, ref t1, ref axis)
                && Slab(o.z - (lo.z + hi.z) * 0.5f, d.z, (hi.z - lo.z) * 0.5f, 2, ref t0, ref t1, ref axis);
        }

        static bool Slab(float o, float d, float e, int i, ref float t0, ref float t1, ref int axis)
        {
            if (Math.Abs(d) < 1e-12f) return o >= -e && o <= e;
            float a = (-e - o) / d, b = (e - o) / d;
            if (a > b) { float s = a; a = b; b = s; }
            if (a > t0) { t0 = a; axis = i; }
            if (b < t1) t1 = b;
            return t0 <= t1;
        }

        // Slab test against the box with the given half extents; t < 0 means the origin is inside.
        static bool RayBox(Vector3 o, Vector3 d, in Obb b, float x, float y, float z, out float t, out int axis)
        {
            Vector3 p = o - b.c;
            t = float.NegativeInfinity;
            float t1 = float.PositiveInfinity;
            axis = 0;
            return Slab(Vector3.Dot(p, b.a0), Vector3.Dot(d, b.a0), x, 0, ref t, ref t1, ref axis)
                && Slab(Vector3.Dot(p, b.a1), Vector3.Dot(d, b.a1), y, 1, ref t, ref t1, ref axis)
                && Slab(Vector3.Dot(p, b.a2), Vector3.Dot(d, b.a2), z, 2, ref t, ref t1, ref axis) && t1 >= 0f;
        }

        // Entry of a ray starting outside the sphere.
        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
            t = 0f;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            return true;
        }

        // Entry of a ray starting outside the capsule: the side of the cylinder, or either end sphere.
        static bool RayCapsule(Vector3 o, Vector3 d, Vector3 p0, Vector3 p1, float r, out float t)
        {
            t = float.PositiveInfinity;
            Vector3 u = p1 - p0;
            float len = u.magnitude;
            if (len > 1e-6f)
            {
                u /= len;
                Vector3 m = o - p0;
                float mu = Vector3.Dot(m, u), du = Vector3.Dot(d, u);
                Vector3 mp = m - u * mu, dp = d - u * du;
                float a = Vector3.Dot(dp, dp), b = Vector3.Dot(mp, dp), c = Vector3.Dot(mp, mp) - r * r;
                if (a > 1e-12f)
                {
                    float disc = b * b - a * c;
                    if (disc >= 0f)
                    {
                        float tc = (-b - (float)Math.Sqrt(disc)) / a, s = mu + du * tc;
                        if (tc >= 0f && s >= 0f && s <= len) t = tc;
                    }
                }
            }
            if (RaySphere(o, d, p0, r, out float ts) && ts < t) t = ts;
            if (len > 1e-6f && RaySphere(o, d, p1, r, out ts) && ts < t) t = ts;
            return t < float.PositiveInfinity;
        }

        static bool Overlapping(ref Hit h, Vector3 d, Vector3 p)
        {
            h.t = 0f;
            h.n = -d;
            // For a SphereCastAll that starts inside a collider, distance 0 and a normal against
            // the direction match Unity. The point, however, is the closest point found here,
            // while Unity returns the zero vector as the point of such hits.
            h.p = p;
            return true;
        }

        static Vector3 Dir(Vector3 v, Vector3 d)
        {
            float l = v.magnitude;
            return l > 1e-7f ? v / l : -d;
        }

        public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l2 = ab.sqrMagnitude;
            return l2 < 1e-12f ? a : a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / l2, 0f, 1f);
        }

        public static Vector3 CapsuleClosest(Vector3 p, Vector3 p0, Vector3 p1, float r)
        {
            Vector3 s = ClosestOnSegment(p, p0, p1), v = p - s;
            float l = v.magnitude;
            return l <= r ? p : s + v * (r / l);
        }

        public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float den = 1f / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
        }

        static bool InTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, Vector3 n) =>
            Vector3.Dot(Vector3.Cross(b - a, p - a), n) >= 0f && Vector3.Dot(Vector3.Cross(c - b, p - b), n) >= 0f
            && Vector3.Dot(Vector3.Cross(a - c, p - c), n) >= 0f;

        // Sphere and capsule targets: the ray against the capsule grown by the cast radius. A ray
        // starting inside misses, as in Unity; a sphere starting in contact hits at distance 0.
        public static bool CastCapsule(Vector3 o, Vector3 d, float r, float maxDist, Vector3 p0, Vector3 p1, float R, ref Hit h)
        {
            float rr = R + r;
            if ((o - ClosestOnSegment(o, p0, p1)).sqrMagnitude <= rr * rr)
                return r > 0f && Overlapping(ref h, d, CapsuleClosest(o, p0, p1, R));
            if (!RayCapsule(o, d, p0, p1, rr, out float t) || t > maxDist) return false;
            Vector3 cen = o + d * t, s = ClosestOnSegment(cen, p0, p1);
            h.t = t;
            h.n = Dir(cen - s, d);
            h.p = s + h.n * R;
            return true;
        }

        // A sphere cast meets the box grown into a rounded box: three boxes grown along one axis
        // each plus a capsule on every edge.
        public static bool CastBox(Vector3 o, Vector3 d, float r, float maxDist, in Obb b, ref Hit h)
        {
            float t;
            int axis;
            if (r <= 0f)
            {
                if (!RayBox(o, d, b, b.e0, b.e1, b.e2, out t, out axis) || t < 0f || t > maxDist) return false;
                Vector3 a = b.Axis(axis);
                h.t = t;
                h.p = o + d * t;
                h.n = Vector3.Dot(a, d) > 0f ? -a : a;
                return true;
            }
            Vector3 q = b.Closest(o);
            if ((o - q).sqrMagnitude <= r * r) return Overlapping(ref h, d, q);
            if (!RayBox(o, d, b, b.e0 + r, b.e1 + r, b.e2 + r, out t, out axis) || t > maxDist) return false;
            float best = float.PositiveInfinity;
            if (RayBox(o, d, b, b.e0 + r, b.e1, b.e2, out t, out axis) && t >= 0f) best = Math.Min(best, t);
            if (RayBox(o, d, b, b.e0, b.e1 + r, b.e2, out t, out axis) && t >= 0f) best = Math.Min(best, t);
            if (RayBox(o, d, b, b.e0, b.e1, b.e2 + r, out t, out axis) && t >= 0f) best = Math.Min(best, t);
            for (int i = 0; i < 3; i++)
            {
                Vector3 ai = b.Axis(i) * b.Ext(i), aj = b.Axis((i + 1) % 3) * b.Ext((i + 1) % 3), ak = b.Axis((i + 2) % 3) * b.Ext((i + 2) % 3);
                for (int s = 0; s < 4; s++)
                {
                    Vector3 mid = b.c + ((s & 1) == 0 ? aj : -aj) + ((s & 2) == 0 ? ak : -ak);
                    if (RayCapsule(o, d, mid - ai, mid + ai, r, out t)) best = Math.Min(best, t);
                }
            }
            if (best > maxDist) return false;
            Vector3 cen = o + d * best;
            q = b.Closest(cen);
            h.t = best;
            h.p = q;
            h.n = Dir(cen - q, d);
            return true;
        }

        // Ray: Möller–Trumbore. Sphere: the face plane first, then the edges as capsules.
        public static bool CastTri(Vector3 o, Vector3 d, float r, float maxDist, Vector3 a, Vector3 b, Vector3 c, Vector3 n, ref Hit h)
        {
            float t;
            if (r <= 0f)
            {
                Vector3 e1 = b - a, e2 = c - a, pv = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, pv);
                if (Math.Abs(det) < 1e-12f) return false;
                float inv = 1f / det;
                Vector3 s = o - a;
                float u = Vector3.Dot(s, pv) * inv;
                if (u < 0f || u > 1f) return false;
                Vector3 qv = Vector3.Cross(s, e1);
                float v = Vector3.Dot(d, qv) * inv;
                if (v < 0f || u + v > 1f) return false;
                t = Vector3.Dot(e2, qv) * inv;
                if (t < 0f || t > maxDist) return false;
                h.t = t;
                h.p = o + d * t;
                h.n = Vector3.Dot(n, d) > 0f ? -n : n;
                return true;
            }
            Vector3 cp = ClosestOnTriangle(o, a, b, c);
            if ((o - cp).sqrMagnitude <= r * r) return Overlapping(ref h, d, cp);
            float dist = Vector3.Dot(o - a, n);
            Vector3 side = dist < 0f ? -n : n;
            float dn = Vector3.Dot(d, side);
            if (dn < 0f)
            {
                t = (Math.Abs(dist) - r) / -dn;
                Vector3 p = o + d * t - side * r;
                if (t >= 0f && InTriangle(p, a, b, c, n))
                {
                    if (t > maxDist) return false;
                    h.t = t;
                    h.n = side;
                    h.p = p;
                    return true;
                }
            }
            float best = float.PositiveInfinity;
            if (RayCapsule(o, d, a, b, r, out t)) best = Math.Min(best, t);
            if (RayCapsule(o, d, b, c, r, out t)) best = Math.Min(best, t);
            if (RayCapsule(o, d, c, a, r, out t)) best = Math.Min(best, t);
            if (best > maxDist) return false;
            Vector3 cen = o + d * best, q = ClosestOnTriangle(cen, a, b, c);
            h.t = best;
            h.p = q;
            h.n = Dir(cen - q, d);
            return true;
        }

        // One axis of a moving separating-axis test (A moves along d, B stands still): narrows
        // [first, last] to the distances at which the projections overlap. n gets the axis, turned
        // against the motion, whenever it sets a later first contact.
        static bool Moving(Vector3 l, float a0, float a1, float b0, float b1, float v,
            ref float first, ref float last, ref Vector3 n, ref bool apart)
        {
            if (a1 < b0)
            {
                if (v <= 0f) return false;
                float t = (b0 - a1) / v;
                if (t > first) { first = t; n = -l; apart = true; }
                last = Math.Min(last, (b1 - a0) / v);
            }
            else if (b1 < a0)
            {
                if (v >= 0f) return false;
                float t = (b1 - a0) / v;
                if (t > first) { first = t; n = l; apart = true; }
                last = Math.Min(last, (b0 - a1) / v);
            }
            else if (v > 0f) last = Math.Min(last, (b1 - a0) / v);
            else if (v < 0f) last = Math.Min(last, (b0 - a1) / v);
            return first <= last;
        }

        static bool BoxAxis(Vector3 l, in Obb a, in Obb b, Vector3 d, ref float first, ref float last, ref Vector3 n, ref bool apart)
        {
            float ca = Vector3.Dot(a.c, l), ra = a.Radius(l), cb = Vector3.Dot(b.c, l), rb = b.Radius(l);
            return Moving(l, ca - ra, ca + ra, cb - rb, cb + rb, Vector3.Dot(d, l), ref first, ref last, ref n, ref apart);
        }

        static bool TriAxis(Vector3 l, in Obb a, Vector3 p, Vector3 q, Vector3 s, Vector3 d, ref float first, ref float last, ref Vector3 n, ref bool apart)
        {
            float ca = Vector3.Dot(a.c, l), ra = a.Radius(l);
            float x = Vector3.Dot(p, l), y = Vector3.Dot(q, l), z = Vector3.Dot(s, l);
            return Moving(l, ca - ra, ca + ra, Math.Min(x, Math.Min(y, z)), Math.Max(x, Math.Max(y, z)), Vector3.Dot(d, l),
                ref first, ref last, ref n, ref apart);
        }

        // Cross-product axis, or false when the two directions are (nearly) parallel.
        static bool CrossAxis(Vector3 u, Vector3 v, out Vector3 l)
        {
            l = Vector3.Cross(u, v);
            float l2 = l.sqrMagnitude;
            if (l2 < 1e-6f * u.sqrMagnitude * v.sqrMagnitude) return false;
            l /= (float)Math.Sqrt(l2);
            return true;
        }

        public static bool SweepBoxBox(in Obb a, Vector3 d, float maxDist, in Obb b, ref Hit h)
        {
            float first = 0f, last = maxDist;
            Vector3 n = Vector3.zero;
            bool apart = false;
            for (int i = 0; i < 3; i++)
                if (!BoxAxis(a.Axis(i), a, b, d, ref first, ref last, ref n, ref apart)
                    || !BoxAxis(b.Axis(i), a, b, d, ref first, ref last, ref n, ref apart)) return false;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (CrossAxis(a.Axis(i), b.Axis(j), out Vector3 l) && !BoxAxis(l, a, b, d, ref first, ref last, ref n, ref apart)) return false;
            if (!apart) return Overlapping(ref h, d, b.Closest(a.c));
            h.t = first;
            h.n = n;
            h.p = b.Closest(a.Support(-n) + d * first);
            return true;
        }

        public static bool SweepBoxTri(in Obb a, Vector3 d, float maxDist, Vector3 p, Vector3 q, Vector3 s, Vector3 tn, ref Hit h)
        {
            float first = 0f, last = maxDist;
            Vector3 n = Vector3.zero;
            bool apart = false;
            if (!TriAxis(tn, a, p, q, s, d, ref first, ref last, ref n, ref apart)) return false;
            for (int i = 0; i < 3; i++)
                if (!TriAxis(a.Axis(i), a, p, q, s, d, ref first, ref last, ref n, ref apart)) return false;
            Vector3 e0 = q - p, e1 = s - q, e2 = p - s;
            for (int i = 0; i < 3; i++)
            {
                Vector3 ax = a.Axis(i), l;
                if (CrossAxis(ax, e0, out l) && !TriAxis(l, a, p, q, s, d, ref first, ref last, ref n, ref apart)) return false;
                if (CrossAxis(ax, e1, out l) && !TriAxis(l, a, p, q, s, d, ref first, ref last, ref n, ref apart)) return false;
                if (CrossAxis(ax, e2, out l) && !TriAxis(l, a, p, q, s, d, ref first, ref last, ref n, ref apart)) return false;
            }
            if (!apart) return Overlapping(ref h, d, ClosestOnTriangle(a.c, p, q, s));
            h.t = first;
            h.n = n;
            h.p = ClosestOnTriangle(a.Support(-n) + d * first, p, q, s);
            return true;
        }

        // Box against sphere/capsule: the box-to-segment distance is convex along the sweep, so
        // Newton steps from the start approach the first contact from below without overshooting.
        public static bool SweepBoxCapsule(in Obb a, Vector3 d, float maxDist, Vector3 p0, Vector3 p1, float R, ref Hit h)
        {
            Obb m = a;
            float t = 0f;
            for (int it = 0; it < 40; it++)
            {
                m.c = a.c + d * t;
                float dist = (float)Math.Sqrt(SegmentBox(p0, p1, m, out Vector3 s, out Vector3 q));
                float gap = dist - R;
                if (gap <= 1e-3f)
                {
                    if (t == 0f) return Overlapping(ref h, d, CapsuleClosest(a.c, p0, p1, R));
                    h.t = t;
                    h.n = Dir(q - s, d);
                    h.p = s + h.n * R;
                    return true;
                }
                float closing = Vector3.Dot(d, s - q) / dist;
                if (closing <= 1e-6f) return false;
                t += gap / closing;
                if (t > maxDist) return false;
            }
            return false;
        }

        // Squared distance between segment p0-p1 and the box, with the closest points. Along the
        // segment it is quadratic between the crossings of the box's slab planes, so each piece is
        // minimised exactly.
        static float SegmentBox(Vector3 p0, Vector3 p1, in Obb b, out Vector3 onSeg, out Vector3 onBox)
        {
            Vector3 w = p0 - b.c, u = p1 - p0;
            float o0 = Vector3.Dot(w, b.a0), o1 = Vector3.Dot(w, b.a1), o2 = Vector3.Dot(w, b.a2);
            float d0 = Vector3.Dot(u, b.a0), d1 = Vector3.Dot(u, b.a1), d2 = Vector3.Dot(u, b.a2);
            Span<float> cuts = stackalloc float[8];
            int k = 0;
            cuts[k++] = 0f;
            cuts[k++] = 1f;
            Cut(o0, d0, b.e0, cuts, ref k);
            Cut(o1, d1, b.e1, cuts, ref k);
            Cut(o2, d2, b.e2, cuts, ref k);
            for (int i = 1; i < k; i++)
                for (int j = i; j > 0 && cuts[j] < cuts[j - 1]; j--) { float x = cuts[j]; cuts[j] = cuts[j - 1]; cuts[j - 1] = x; }
            float best = float.PositiveInfinity, at = 0f;
            for (int i = 0; i + 1 < k; i++)
            {
                float lo = cuts[i], hi = cuts[i + 1], mid = (lo + hi) * 0.5f, num = 0f, den = 0f;
                Piece(o0, d0, b.e0, mid, ref num, ref den);
                Piece(o1, d1, b.e1, mid, ref num, ref den);
                Piece(o2, d2, b.e2, mid, ref num, ref den);
                float x = den > 1e-12f ? Math.Clamp(-num / den, lo, hi) : lo;
                float f = Out(o0 + d0 * x, b.e0) + Out(o1 + d1 * x, b.e1) + Out(o2 + d2 * x, b.e2);
                if (f < best) { best = f; at = x; }
            }
            onSeg = p0 + u * at;
            onBox = b.Closest(onSeg);
            return best;
        }

        static void Cut(float o, float d, float e, Span<float> cuts, ref int k)
        {
            if (Math.Abs(d) < 1e-12f) return;
            float a = (-e - o) / d, c = (e - o) / d;
            if (a > 0f && a < 1f) cuts[k++] = a;
            if (c > 0f && c < 1f) cuts[k++] = c;
        }

        static void Piece(float o, float d, float e, float x, ref float num, ref float den)
        {
            float p = o + d * x;
            if (p <= e && p >= -e) return;
            num += (o - (p > e ? e : -e)) * d;
            den += d * d;
        }

        static float Out(float p, float e)
        {
            float q = p > e ? p - e : p < -e ? p + e : 0f;
            return q * q;
        }
    }
}
