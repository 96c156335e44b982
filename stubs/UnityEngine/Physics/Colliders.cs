// Stand-in for UnityEngine's Collider family (Sphere, Box, Capsule, Mesh, Terrain colliders, CharacterController) in world space, written from the game's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal enum ShapeKind { None, Sphere, Capsule, Box, Mesh }

    // A collider's shape in world space, rebuilt when its transform chain or its parameters change.
    internal sealed class ShapeCache
    {
        public Transform[] Chain = new Transform[0];
        public Vector3[] P, S;
        public Quaternion[] R;
        public Vector3 ParamA, ParamB;
        public object ParamObj;
        public int ParamVer;
        public bool Valid;

        public ShapeKind Kind;
        public Vector3 C, A, B, H;      // sphere/box centre; capsule segment; box half extents
        public float Rad;
        public readonly Vector3[] Ax = { Vector3.right, Vector3.up, Vector3.forward };
        public MeshShape Mesh;
        public Vector3 Min, Max;        // world bounds
    }

    // One contact of a sphere with a collider: point on the collider, normal towards the sphere, separation;
    // Edge: on a mesh triangle's edge or corner rather than its face.
    internal struct PhysContact
    {
        public Vector3 Point, Normal;
        public float Separation;
        public bool Edge;
    }

    public class Collider : Component
    {
        internal bool m_Enabled = true;
        PhysicMaterial m_Instance;
        // Kept outside the component's fields so that Instantiate does not copy it.
        static readonly ConditionalWeakTable<Collider, ShapeCache> s_Caches = new ConditionalWeakTable<Collider, ShapeCache>();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        internal override bool EnabledFlag => m_Enabled;
        public bool isTrigger;
        public float contactOffset = Physics.defaultContactOffset;
        public PhysicMaterial sharedMaterial;
        public PhysicMaterial material
        {
            get
            {
                if (m_Instance == null || !ReferenceEquals(sharedMaterial, m_Instance))
                {
                    var src = sharedMaterial != null ? sharedMaterial : PhysicMaterial.Default;
                    m_Instance = new PhysicMaterial(src.name + " (Instance)")
                    {
                        dynamicFriction = src.dynamicFriction, staticFriction = src.staticFriction, bounciness = src.bounciness,
                        frictionCombine = src.frictionCombine, bounceCombine = src.bounceCombine,
                    };
                    sharedMaterial = m_Instance;
                }
                return m_Instance;
            }
            set => sharedMaterial = value;
        }

        public Collider() { Physics.Register(this); }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.m_Parent)
                {
                    var rb = t.m_GameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal bool Live => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.m_AIH && !m_GameObject.m_Asset && !m_GameObject.m_Destroyed;

        public Bounds bounds
        {
            get
            {
                if (!Live) return new Bounds(Vector3.zero, Vector3.zero);
                var c = Sync();
                var b = new Bounds();
                b.SetMinMax(c.Min, c.Max);
                return b;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit { m_Collider = this, m_FaceID = -1 };
            if (!Live || !RayTest(Sync(), ray.origin, ray.direction, Physics.ClampDistance(maxDistance), ref hitInfo)) { hitInfo = default; return false; }
            return true;
        }

        // ---- world shape ----
        internal virtual void GetParams(out Vector3 a, out Vector3 b, out object obj, out int ver) { a = b = Vector3.zero; obj = null; ver = 0; }
        internal virtual void Rebuild(ShapeCache c) { c.Kind = ShapeKind.None; c.Min = c.Max = transform.position; }

        static bool Same(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        static bool Same(Quaternion a, Quaternion b) => a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w;

        internal ShapeCache Sync()
        {
            if (!s_Caches.TryGetValue(this, out var c)) s_Caches.Add(this, c = new ShapeCache());
            GetParams(out var pa, out var pb, out var obj, out int ver);
            if (c.Valid && Same(pa, c.ParamA) && Same(pb, c.ParamB) && ReferenceEquals(obj, c.ParamObj) && ver == c.ParamVer && ChainSame(c)) return c;
            c.ParamA = pa; c.ParamB = pb; c.ParamObj = obj; c.ParamVer = ver;
            int depth = 0;
            for (var t = transform; t != null; t = t.m_Parent) depth++;
            if (c.Chain.Length != depth)
            {
                c.Chain = new Transform[depth]; c.P = new Vector3[depth]; c.S = new Vector3[depth]; c.R = new Quaternion[depth];
            }
            int i = 0;
            for (var t = transform; t != null; t = t.m_Parent, i++)
            {
                c.Chain[i] = t; c.P[i] = t.m_LocalPosition; c.R[i] = t.m_LocalRotation; c.S[i] = t.m_LocalScale;
            }
            Rebuild(c);
            c.Valid = true;
            return c;
        }

        bool ChainSame(ShapeCache c)
        {
            int i = 0;
            for (var t = transform; t != null; t = t.m_Parent, i++)
            {
                if (i >= c.Chain.Length || !ReferenceEquals(c.Chain[i], t) || !Same(c.P[i], t.m_LocalPosition) || !Same(c.R[i], t.m_LocalRotation) || !Same(c.S[i], t.m_LocalScale))
                    return false;
            }
            return i == c.Chain.Length;
        }

        internal void SetBoundsFromSphere(ShapeCache c, Vector3 a, Vector3 b, float r)
        {
            var e = new Vector3(r, r, r);
            c.Min = Vector3.Min(a, b) - e;
            c.Max = Vector3.Max(a, b) + e;
        }

        // A capsule of local centre/radius/height along local axis dir (0 x, 1 y, 2 z), scaled as Unity does.
        internal void BuildCapsule(ShapeCache c, Vector3 center, float radius, float height, int dir)
        {
            var t = transform;
            Vector3 s = t.lossyScale;
            float sa = Mathf.Abs(s[dir]), so = Mathf.Max(Mathf.Abs(s[(dir + 1) % 3]), Mathf.Abs(s[(dir + 2) % 3]));
            c.Kind = ShapeKind.Capsule;
            c.Rad = Mathf.Abs(radius) * so;
            float half = Mathf.Max(Mathf.Abs(height) * sa * 0.5f, c.Rad) - c.Rad;
            Vector3 axis = Vector3.zero;
            axis[dir] = 1f;
            axis = t.rotation * axis;
            c.C = t.TransformPoint(center);
            c.A = c.C - axis * half;
            c.B = c.C + axis * half;
            SetBoundsFromSphere(c, c.A, c.B, c.Rad);
        }

        // ---- queries against the world shape ----
        static readonly List<int> s_Tris = new List<int>();
        static readonly Vector3[] s_Corners = new Vector3[8];
        static readonly Vector3[] s_Tri = new Vector3[3];

        internal static bool RayTest(ShapeCache c, Vector3 o, Vector3 d, float maxT, ref RaycastHit hit)
        {
            float t; Vector3 n;
            switch (c.Kind)
            {
                case ShapeKind.Sphere:
                case ShapeKind.Capsule:
                {
                    bool ok = c.Kind == ShapeKind.Sphere ? Geo.RaySphere(o, d, c.C, c.Rad, out t, out bool ins) : Geo.RayCapsule(o, d, c.A, c.B, c.Rad, out t, out ins);
                    if (!ok || ins || t > maxT) return false;
                    Vector3 p = o + d * t;
                    n = Geo.SafeNormal(p - (c.Kind == ShapeKind.Sphere ? c.C : Geo.ClosestOnSegment(p, c.A, c.B)), -d);
                    SetHit(ref hit, p, n, t, -1, Vector3.zero);
                    return true;
                }
                case ShapeKind.Box:
                    if (!Geo.RayBox(o, d, c.C, c.Ax, c.H, maxT, out t, out n)) return false;
                    SetHit(ref hit, o + d * t, n, t, -1, Vector3.zero);
                    return true;
                case ShapeKind.Mesh:
                {
                    var m = c.Mesh;
                    m.Along(o, d, maxT, 0f, s_Tris);
                    bool got = false;
                    float best = maxT;
                    bool cull = !Physics.queriesHitBackfaces;
                    foreach (int i in s_Tris)
                    {
                        Vector3 a = m.A(i), b = m.B(i), cc = m.C(i);
                        // Back faces (Unity's clockwise winding: Cross(b-a, c-a) points to the front) only with queriesHitBackfaces.
                        bool front = Vector3.Dot(d, m.N[i]) < 0f;
                        if (cull && !front) continue;
                        if (!Geo.RayTriangle(o, d, a, b, cc, best, out t, out float u, out float v)) continue;
                        best = t; got = true;
                        SetHit(ref hit, o + d * t, front ? m.N[i] : -m.N[i], t, i, new Vector3(1f - u - v, u, v));
                    }
                    return got;
                }
            }
            return false;
        }

        // A sphere cast against this collider. overlap: the sphere already touches it where it starts.
        internal static bool SweepTest(ShapeCache c, Vector3 o, Vector3 d, float r, float maxT, bool twoSided, bool skipOverlap, ref RaycastHit hit, out bool overlap)
        {
            overlap = false;
            float t;
            switch (c.Kind)
            {
                case ShapeKind.Sphere:
                case ShapeKind.Capsule:
                {
                    bool ok = c.Kind == ShapeKind.Sphere ? Geo.RaySphere(o, d, c.C, c.Rad + r, out t, out bool ins) : Geo.RayCapsule(o, d, c.A, c.B, c.Rad + r, out t, out ins);
                    if (!ok || t > maxT || (ins && skipOverlap)) return false;
                    Vector3 center = o + d * t;
                    Vector3 q = c.Kind == ShapeKind.Sphere ? c.C : Geo.ClosestOnSegment(center, c.A, c.B);
                    Vector3 n = Geo.SafeNormal(center - q, -d);
                    overlap = ins;
                    SetHit(ref hit, q + n * c.Rad, n, t, -1, Vector3.zero);
                    return true;
                }
                case ShapeKind.Box:
                {
                    Vector3 q0 = Geo.ClosestOnBox(o, c.C, c.Ax, c.H, out bool ins);
                    if (ins || (q0 - o).sqrMagnitude <= r * r)
                    {
                        if (skipOverlap) return false;
                        overlap = true;
                        SetHit(ref hit, q0, Geo.SafeNormal(o - q0, -d), 0f, -1, Vector3.zero);
                        return true;
                    }
                    Geo.BoxCorners(c.C, c.Ax, c.H, s_Corners);
                    bool got = false;
                    float best = maxT;
                    for (int i = 0; i < 36; i += 3)
                    {
                        Vector3 a = s_Corners[Geo.BoxTris[i]], b = s_Corners[Geo.BoxTris[i + 1]], cc = s_Corners[Geo.BoxTris[i + 2]];
                        Vector3 fn = Vector3.Cross(b - a, cc - a).normalized;
                        if (Geo.SweepSphereTriangle(o, d, r, a, b, cc, fn, false, best, out t, out var p, out var n, out _) && t <= best)
                        {
                            best = t; got = true;
                            SetHit(ref hit, p, n, t, -1, Vector3.zero);
                        }
                    }
                    return got;
                }
                case ShapeKind.Mesh:
                {
                    var m = c.Mesh;
                    m.Along(o, d, maxT, r, s_Tris);
                    bool got = false;
                    float best = maxT;
                    foreach (int i in s_Tris)
                    {
                        if (!Geo.SweepSphereTriangle(o, d, r, m.A(i), m.B(i), m.C(i), m.N[i], twoSided, best, out t, out var p, out var n, out bool ov)) continue;
                        if (ov) { if (skipOverlap) continue; overlap = true; t = 0f; }
                        if (t > best || (got && t == best)) continue;
                        best = t; got = true;
                        SetHit(ref hit, p, n, t, i, Geo.Barycentric(p, m.A(i), m.B(i), m.C(i)));
                    }
                    return got;
                }
            }
            return false;
        }

        internal static bool OverlapsSphere(ShapeCache c, Vector3 center, float r)
        {
            if (center.x + r < c.Min.x || center.x - r > c.Max.x || center.y + r < c.Min.y || center.y - r > c.Max.y || center.z + r < c.Min.z || center.z - r > c.Max.z)
                return false;
            switch (c.Kind)
            {
                case ShapeKind.Sphere: return (center - c.C).sqrMagnitude <= (c.Rad + r) * (c.Rad + r);
                case ShapeKind.Capsule: return (center - Geo.ClosestOnSegment(center, c.A, c.B)).sqrMagnitude <= (c.Rad + r) * (c.Rad + r);
                case ShapeKind.Box:
                {
                    Vector3 q = Geo.ClosestOnBox(center, c.C, c.Ax, c.H, out bool inside);
                    return inside || (q - center).sqrMagnitude <= r * r;
                }
                case ShapeKind.Mesh:
                {
                    var e = new Vector3(r, r, r);
                    c.Mesh.Overlap(center - e, center + e, s_Tris);
                    foreach (int i in s_Tris)
                        if ((Geo.ClosestOnTriangle(center, c.Mesh.A(i), c.Mesh.B(i), c.Mesh.C(i)) - center).sqrMagnitude <= r * r) return true;
                    return false;
                }
            }
            return false;
        }

        // Contacts of a sphere (centre, radius r) with this collider, counted while closer than 'margin'. prev: the
        // sphere's centre before this step, which decides the side of a mesh face it came from.
        internal static void SphereContacts(ShapeCache c, Vector3 center, float r, float margin, Vector3 prev, List<PhysContact> result)
        {
            float reach = r + margin;
            switch (c.Kind)
            {
                case ShapeKind.Sphere:
                case ShapeKind.Capsule:
                {
                    Vector3 q = c.Kind == ShapeKind.Sphere ? c.C : Geo.ClosestOnSegment(center, c.A, c.B);
                    Vector3 d = center - q;
                    float dist = d.magnitude;
                    if (dist > reach + c.Rad) return;
                    Vector3 n = Geo.SafeNormal(d, Geo.SafeNormal(prev - q, Vector3.up));
                    Add(result, q + n * c.Rad, n, dist - c.Rad - r);
                    return;
                }
                case ShapeKind.Box:
                {
                    Vector3 q = Geo.ClosestOnBox(center, c.C, c.Ax, c.H, out bool inside);
                    if (!inside)
                    {
                        float dist = (center - q).magnitude;
                        if (dist <= reach) Add(result, q, (center - q) / Mathf.Max(dist, 1e-9f), dist - r);
                        return;
                    }
                    // Centre inside: leave through the nearest face.
                    Vector3 local = center - c.C;
                    int axis = 0; float depth = float.MaxValue, sign = 1f;
                    for (int i = 0; i < 3; i++)
                    {
                        float x = Vector3.Dot(local, c.Ax[i]), pen = c.H[i] - Mathf.Abs(x);
                        if (pen < depth) { depth = pen; axis = i; sign = x >= 0f ? 1f : -1f; }
                    }
                    Vector3 n = c.Ax[axis] * sign;
                    Add(result, center + n * depth, n, -depth - r);
                    return;
                }
                case ShapeKind.Mesh:
                {
                    var m = c.Mesh;
                    var e = new Vector3(reach, reach, reach);
                    m.Overlap(center - e, center + e, s_Tris);
                    int first = result.Count;
                    foreach (int i in s_Tris)
                    {
                        Vector3 a = m.A(i);
                        Vector3 q = Geo.ClosestOnTriangle(center, a, m.B(i), m.C(i));
                        Vector3 d = center - q;
                        float dist = d.magnitude;
                        if (dist > reach) continue;
                        Vector3 fn = m.N[i];
                        // The side the sphere came from: a centre that crossed the face is pushed back, not through.
                        float side = Vector3.Dot(prev - a, fn) >= 0f ? 1f : -1f;
                        Vector3 n;
                        float sep;
                        bool face = (q - (center - fn * Vector3.Dot(center - a, fn))).sqrMagnitude < 1e-8f;
                        if (face && Vector3.Dot(center - a, fn) * side < 0f)
                        {
                            n = fn * side;
                            sep = -dist - r;
                        }
                        else
                        {
                            n = Geo.SafeNormal(d, fn * side);
                            sep = dist - r;
                        }
                        // Neighbouring triangles often report the same point: keep the deepest.
                        bool dup = false;
                        for (int k = first; k < result.Count; k++)
                        {
                            if ((result[k].Point - q).sqrMagnitude < 1e-6f && Vector3.Dot(result[k].Normal, n) > 0.999f)
                            {
                                dup = true;
                                if (sep < result[k].Separation) result[k] = new PhysContact { Point = q, Normal = n, Separation = sep, Edge = !face };
                                break;
                            }
                        }
                        if (!dup) result.Add(new PhysContact { Point = q, Normal = n, Separation = sep, Edge = !face });
                    }
                    return;
                }
            }
        }

        static void Add(List<PhysContact> result, Vector3 p, Vector3 n, float sep) => result.Add(new PhysContact { Point = p, Normal = n, Separation = sep });

        // The spheres that stand for this collider when it moves with a rigidbody (world space, w = radius).
        internal static void BodySpheres(ShapeCache c, List<Vector4> result)
        {
            switch (c.Kind)
            {
                case ShapeKind.Sphere: result.Add(new Vector4(c.C.x, c.C.y, c.C.z, c.Rad)); return;
                case ShapeKind.Capsule:
                {
                    int n = Mathf.Max(1, Mathf.CeilToInt((c.B - c.A).magnitude / Mathf.Max(c.Rad, 1e-4f) * 2f)) + 1;
                    for (int i = 0; i < n; i++)
                    {
                        Vector3 p = Vector3.Lerp(c.A, c.B, n == 1 ? 0.5f : i / (float)(n - 1));
                        result.Add(new Vector4(p.x, p.y, p.z, c.Rad));
                    }
                    return;
                }
                case ShapeKind.None: return;
            }
            // Boxes (and meshes by their bounds) as a grid of spheres as thick as the thinnest side.
            Vector3 cc = c.C, h = c.H;
            Vector3[] ax = c.Ax;
            if (c.Kind == ShapeKind.Mesh) { cc = (c.Min + c.Max) * 0.5f; h = (c.Max - c.Min) * 0.5f; ax = new[] { Vector3.right, Vector3.up, Vector3.forward }; }
            float r = Mathf.Max(Mathf.Min(h.x, Mathf.Min(h.y, h.z)), 1e-4f);
            int nx = Mathf.Max(1, Mathf.CeilToInt((h.x - r) / r) + 1), ny = Mathf.Max(1, Mathf.CeilToInt((h.y - r) / r) + 1), nz = Mathf.Max(1, Mathf.CeilToInt((h.z - r) / r) + 1);
            for (int i = 0; i < nx; i++)
                for (int j = 0; j < ny; j++)
                    for (int k = 0; k < nz; k++)
                    {
                        Vector3 p = cc + ax[0] * Lerp(h.x - r, nx, i) + ax[1] * Lerp(h.y - r, ny, j) + ax[2] * Lerp(h.z - r, nz, k);
                        result.Add(new Vector4(p.x, p.y, p.z, r));
                    }
        }
        static float Lerp(float ext, int n, int i) => n == 1 ? 0f : -ext + 2f * ext * i / (n - 1);

        // Overlap of two colliders, for triggers.
        internal static bool Overlaps(ShapeCache ca, ShapeCache cb)
        {
            if (ca.Kind == ShapeKind.None || cb.Kind == ShapeKind.None) return false;
            if (ca.Min.x > cb.Max.x || ca.Max.x < cb.Min.x || ca.Min.y > cb.Max.y || ca.Max.y < cb.Min.y || ca.Min.z > cb.Max.z || ca.Max.z < cb.Min.z) return false;
            if (ca.Kind == ShapeKind.Sphere) return OverlapsSphere(cb, ca.C, ca.Rad);
            if (cb.Kind == ShapeKind.Sphere) return OverlapsSphere(ca, cb.C, cb.Rad);
            if (cb.Kind == ShapeKind.Capsule) { var tc = ca; ca = cb; cb = tc; }
            if (ca.Kind == ShapeKind.Capsule)
            {
                // Unity tests a capsule exactly, but here it becomes a row of spheres of its
                // radius spaced at most half a radius apart. Between two spheres the surface sags
                // inward by up to about 3% of the radius (1 - sqrt(1 - 1/16) ≈ 0.032), so a box or
                // mesh that barely grazes the capsule's side can be missed.
                var spheres = new List<Vector4>();
                BodySpheres(ca, spheres);
                foreach (var s in spheres) if (OverlapsSphere(cb, new Vector3(s.x, s.y, s.z), s.w)) return true;
                return false;
            }
            if (cb.Kind == ShapeKind.Box) { var tc = ca; ca = cb; cb = tc; }
            if (ca.Kind != ShapeKind.Box) return true; // mesh against mesh: by bounds
            if (cb.Kind == ShapeKind.Box)
            {
                var corners = new Vector3[8];
                Geo.BoxCorners(cb.C, cb.Ax, cb.H, corners);
                return Geo.BoxOverlapsHull(ca.C, ca.Ax, ca.H, corners, 8, cb.Ax);
            }
            cb.Mesh.Overlap(ca.Min, ca.Max, s_Tris);
            var edges = new Vector3[4];
            foreach (int i in s_Tris)
            {
                s_Tri[0] = cb.Mesh.A(i); s_Tri[1] = cb.Mesh.B(i); s_Tri[2] = cb.Mesh.C(i);
                edges[0] = cb.Mesh.N[i]; edges[1] = s_Tri[1] - s_Tri[0]; edges[2] = s_Tri[2] - s_Tri[1]; edges[3] = s_Tri[0] - s_Tri[2];
                if (Geo.BoxOverlapsHull(ca.C, ca.Ax, ca.H, s_Tri, 3, edges)) return true;
            }
            return false;
        }

        static void SetHit(ref RaycastHit hit, Vector3 p, Vector3 n, float t, int face, Vector3 bary)
        {
            hit.m_Point = p; hit.m_Normal = n; hit.m_Distance = t; hit.m_FaceID = face; hit.m_Bary = bary;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override void GetParams(out Vector3 a, out Vector3 b, out object obj, out int ver) { a = center; b = new Vector3(radius, 0f, 0f); obj = null; ver = 0; }
        internal override void Rebuild(ShapeCache c)
        {
            var t = transform;
            Vector3 s = t.lossyScale;
            c.Kind = ShapeKind.Sphere;
            c.C = t.TransformPoint(center);
            c.Rad = Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            SetBoundsFromSphere(c, c.C, c.C, c.Rad);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void GetParams(out Vector3 a, out Vector3 b, out object obj, out int ver) { a = center; b = size; obj = null; ver = 0; }
        internal override void Rebuild(ShapeCache c)
        {
            var t = transform;
            Vector3 s = t.lossyScale;
            Quaternion q = t.rotation;
            c.Kind = ShapeKind.Box;
            c.C = t.TransformPoint(center);
            c.Ax[0] = q * Vector3.right; c.Ax[1] = q * Vector3.up; c.Ax[2] = q * Vector3.forward;
            c.H = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
            Vector3 e = Vector3.zero;
            for (int i = 0; i < 3; i++) e += new Vector3(Mathf.Abs(c.Ax[i].x), Mathf.Abs(c.Ax[i].y), Mathf.Abs(c.Ax[i].z)) * c.H[i];
            c.Min = c.C - e; c.Max = c.C + e;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override void GetParams(out Vector3 a, out Vector3 b, out object obj, out int ver) { a = center; b = new Vector3(radius, height, direction); obj = null; ver = 0; }
        internal override void Rebuild(ShapeCache c) => BuildCapsule(c, center, radius, height, Mathf.Clamp(direction, 0, 2));
    }

    /// <summary>
    /// Unlike Unity's CharacterController, this one has no Move, SimpleMove, isGrounded, skinWidth,
    /// stepOffset or slopeLimit. It takes part in queries only as an upright capsule along local y.
    /// </summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override void GetParams(out Vector3 a, out Vector3 b, out object obj, out int ver) { a = center; b = new Vector3(radius, height, 1f); obj = null; ver = 0; }
        internal override void Rebuild(ShapeCache c) => BuildCapsule(c, center, radius, height, 1);
    }

    /// <summary>
    /// Unlike Unity's MeshCollider, there is no convex or cookingOptions setting. The mesh is
    /// always queried triangle by triangle, the way Unity treats a non-convex one.
    /// </summary>
    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        int m_Assigned;
        // Assigning (even the same mesh again) rebakes the collider, as in Unity; edits of the mesh are picked up too.
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Assigned++; Physics.Invalidate(); } }

        internal override void GetParams(out Vector3 a, out Vector3 b, out object obj, out int ver)
        {
            a = new Vector3(m_Assigned, 0f, 0f); b = Vector3.zero;
            obj = (object)m_Mesh != null && m_Mesh ? m_Mesh : null;
            // A new mesh Version rebuilds the shape on the next Sync without any reassignment.
            // Unity's MeshCollider, by contrast, keeps its baked mesh until sharedMesh is set
            // again.
            ver = obj != null ? m_Mesh.Version : 0;
        }
        internal override void Rebuild(ShapeCache c)
        {
            if ((object)c.ParamObj == null) { base.Rebuild(c); return; }
            c.Kind = ShapeKind.Mesh;
            c.Mesh = new MeshShape(m_Mesh.vertices, m_Mesh.triangles, transform.localToWorldMatrix);
            c.Min = c.Mesh.Min; c.Max = c.Mesh.Max;
        }
    }

    // No terrain heightmaps here: a terrain collider takes part as an empty shape.
    public class TerrainCollider : Collider { }
}
