// Stand-in for UnityEngine's Physics (settings, ray/sphere casts and overlaps, and the simulation step with contacts,
// bounces, friction, sleeping and the trigger/collision messages), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        const float Inf = float.PositiveInfinity;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static float defaultContactOffset { get; set; } = 0.01f;
        public static float bounceThreshold { get; set; } = 2f;
        public static float sleepThreshold { get; set; } = 0.005f;
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSimulation { get; set; } = true;
        // As in Unity (2018.3 on, autoSyncTransforms off), queries see colliders where they were at the last simulation step,
        // the start of the frame or the last SyncTransforms; with autoSyncTransforms on they see every change at once.
        public static bool autoSyncTransforms { get; set; }

        static readonly List<Collider> s_Colliders = new List<Collider>();
        static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        internal static void Register(Collider c) { s_Colliders.Add(c); Invalidate(); }
        internal static void Register(Rigidbody r) { s_Bodies.Add(r); Invalidate(); }

        // ---- broad phase: the live colliders at the last sync, binned in a grid of square cells over x and z ----
        sealed class Entry
        {
            public Collider Col; public ShapeCache Shape; public Rigidbody Body; public int Mark;
            // A mesh edited since the sync is rebaked when next looked at.
            public bool Current() { if (Shape.Kind == ShapeKind.Mesh && Shape.ParamObj is Mesh m && m.Version != Shape.ParamVer) Shape = Col.Sync(); return true; }
        }
        static readonly List<Entry> s_Entries = new List<Entry>();
        static readonly List<Entry> s_Wide = new List<Entry>();        // too wide for the grid: always tested
        static readonly List<Collider> s_Dormant = new List<Collider>(); // not live at the sync: looked at when queried
        static readonly List<Entry> s_Moving = new List<Entry>();      // colliders on rigidbodies: kept out of the grid, looked at where they are now
        static readonly List<Entry> s_Found = new List<Entry>();
        static readonly Dictionary<Collider, Rigidbody> s_BodyOf = new Dictionary<Collider, Rigidbody>(ReferenceEqualityComparer.Instance);
        static int[] s_CellStart = new int[1];                         // cell i holds s_CellItems[s_CellStart[i] .. s_CellStart[i + 1]]
        static Entry[] s_CellItems = new Entry[0];
        static int[] s_Fill = new int[0];
        static float s_CellSize = 4f, s_GridX, s_GridZ;
        static int s_GridW, s_GridH;
        static int s_Stamp, s_Built = -1, s_Frame = -1, s_Mark;

        internal static void Invalidate() => s_Stamp++;
        static int Clamp(float v, int n) => !(v > 0f) ? 0 : v >= n - 1 ? n - 1 : (int)v;
        static void CellRange(ShapeCache c, out int x0, out int x1, out int z0, out int z1) => CellRange(c.Min, c.Max, out x0, out x1, out z0, out z1);
        static void CellRange(Vector3 min, Vector3 max, out int x0, out int x1, out int z0, out int z1)
        {
            x0 = Clamp((min.x - s_GridX) / s_CellSize, s_GridW); x1 = Clamp((max.x - s_GridX) / s_CellSize, s_GridW);
            z0 = Clamp((min.z - s_GridZ) / s_CellSize, s_GridH); z1 = Clamp((max.z - s_GridZ) / s_CellSize, s_GridH);
        }

        static void Refresh()
        {
            if (autoSyncTransforms || Time.frameCount != s_Frame) { s_Frame = Time.frameCount; s_Stamp++; }
            if (s_Built == s_Stamp) return;
            s_Built = s_Stamp;
            s_Colliders.RemoveAll(c => c.m_Destroyed);
            s_Bodies.RemoveAll(b => b.m_Destroyed);
            s_Entries.Clear(); s_Wide.Clear(); s_Dormant.Clear(); s_Moving.Clear(); s_BodyOf.Clear();
            foreach (var rb in s_Bodies)
            {
                if (!LiveBody(rb)) continue;
                rb.GetComponentsInChildren(s_BodyCols);
                foreach (var c in s_BodyCols) if (!s_BodyOf.ContainsKey(c) && c.attachedRigidbody == rb) s_BodyOf[c] = rb;
            }
            float size = 0f, minX = float.MaxValue, minZ = float.MaxValue, maxX = float.MinValue, maxZ = float.MinValue;
            foreach (var col in s_Colliders)
            {
                if (col.m_GameObject != null && col.m_GameObject.m_Asset) continue;
                if (!col.Live) { s_Dormant.Add(col); continue; }
                var shape = col.Sync();
                if (shape.Kind == ShapeKind.None) continue;
                var e = new Entry { Col = col, Shape = shape, Body = s_BodyOf.TryGetValue(col, out var body) ? body : null };
                if (e.Body != null) { s_Moving.Add(e); continue; }
                s_Entries.Add(e);
                size += Mathf.Max(shape.Max.x - shape.Min.x, shape.Max.z - shape.Min.z);
                minX = Mathf.Min(minX, shape.Min.x); maxX = Mathf.Max(maxX, shape.Max.x);
                minZ = Mathf.Min(minZ, shape.Min.z); maxZ = Mathf.Max(maxZ, shape.Max.z);
            }
            // Cells about twice the average collider, at most 256 a side; colliders over more than 16 cells are kept aside.
            int n = s_Entries.Count;
            s_CellSize = n > 0 ? Mathf.Max(2f * size / n, 0.25f) : 4f;
            if (n > 0) s_CellSize = Mathf.Max(s_CellSize, Mathf.Max(maxX - minX, maxZ - minZ) / 256f);
            s_GridX = n > 0 ? minX : 0f; s_GridZ = n > 0 ? minZ : 0f;
            s_GridW = n > 0 ? Mathf.Max(1, Mathf.CeilToInt((maxX - minX) / s_CellSize) + 1) : 1;
            s_GridH = n > 0 ? Mathf.Max(1, Mathf.CeilToInt((maxZ - minZ) / s_CellSize) + 1) : 1;
            int cells = s_GridW * s_GridH;
            if (s_CellStart.Length < cells + 1) s_CellStart = new int[cells + 1];
            Array.Clear(s_CellStart, 0, cells + 1);
            int total = 0;
            foreach (var e in s_Entries)
            {
                CellRange(e.Shape, out int x0, out int x1, out int z0, out int z1);
                if ((x1 - x0 + 1) * (z1 - z0 + 1) > 16) { s_Wide.Add(e); e.Mark = -1; continue; }
                e.Mark = 0;
                for (int z = z0; z <= z1; z++) for (int x = x0; x <= x1; x++) { s_CellStart[z * s_GridW + x + 1]++; total++; }
            }
            for (int i = 0; i < cells; i++) s_CellStart[i + 1] += s_CellStart[i];
            if (s_CellItems.Length < total) s_CellItems = new Entry[total];
            if (s_Fill.Length < cells) s_Fill = new int[cells];
            var fill = s_Fill;
            Array.Clear(fill, 0, cells);
            foreach (var e in s_Entries)
            {
                if (e.Mark < 0) continue;
                CellRange(e.Shape, out int x0, out int x1, out int z0, out int z1);
                for (int z = z0; z <= z1; z++) for (int x = x0; x <= x1; x++) { int c = z * s_GridW + x; s_CellItems[s_CellStart[c] + fill[c]++] = e; }
            }
        }

        // Colliders whose bounds may meet the box [min, max].
        static List<Entry> Candidates(Vector3 min, Vector3 max)
        {
            Refresh();
            s_Found.Clear();
            s_Mark++;
            CellRange(min, max, out int x0, out int x1, out int z0, out int z1);
            for (int z = z0; z <= z1; z++)
                for (int x = x0; x <= x1; x++)
                {
                    int c = z * s_GridW + x;
                    for (int i = s_CellStart[c]; i < s_CellStart[c + 1]; i++)
                    {
                        var e = s_CellItems[i];
                        if (e.Mark != s_Mark) { e.Mark = s_Mark; if (e.Current() && Meets(e.Shape, min, max)) s_Found.Add(e); }
                    }
                }
            foreach (var e in s_Wide) if (e.Current() && Meets(e.Shape, min, max)) s_Found.Add(e);
            foreach (var e in s_Moving)
                if (e.Col.Live) { e.Shape = e.Col.Sync(); if (e.Shape.Kind != ShapeKind.None && Meets(e.Shape, min, max)) s_Found.Add(e); }
            foreach (var col in s_Dormant)
            {
                if (!col.Live) continue;
                var shape = col.Sync();
                if (shape.Kind != ShapeKind.None && Meets(shape, min, max)) s_Found.Add(new Entry { Col = col, Shape = shape, Body = col.attachedRigidbody });
            }
            return s_Found;
        }
        static bool Meets(ShapeCache c, Vector3 min, Vector3 max) =>
            c.Min.x <= max.x && c.Max.x >= min.x && c.Min.y <= max.y && c.Max.y >= min.y && c.Min.z <= max.z && c.Max.z >= min.z;


        // ---- collision filtering ----
        static readonly int[] s_LayerIgnore = new int[32];
        static readonly HashSet<long> s_IgnoredPairs = new HashSet<long>();
        static long Key(Object a, Object b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x << 32) ^ (uint)y : (y << 32) ^ (uint)x;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);
        /// <summary>
        /// Unity drops a pair's ignore state once either collider is deactivated. Here the pair,
        /// keyed by the two instance IDs in either order, stays in s_IgnoredPairs until this is
        /// called with ignore false.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) s_IgnoredPairs.Add(Key(collider1, collider2)); else s_IgnoredPairs.Remove(Key(collider1, collider2));
        }
        public static void IgnoreLayerCollision(int layer1, int layer2) => IgnoreLayerCollision(layer1, layer2, true);
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) { Debug.LogError("layer numbers must be between 0 and 31"); return; }
            if (ignore) { s_LayerIgnore[layer1] |= 1 << layer2; s_LayerIgnore[layer2] |= 1 << layer1; }
            else { s_LayerIgnore[layer1] &= ~(1 << layer2); s_LayerIgnore[layer2] &= ~(1 << layer1); }
        }

        static bool PairCollides(Collider a, Collider b) =>
            (s_LayerIgnore[a.m_GameObject.m_Layer & 31] & (1 << b.m_GameObject.m_Layer)) == 0 && !s_IgnoredPairs.Contains(Key(a, b));

        // ---- queries ----
        internal static float ClampDistance(float d) => float.IsNaN(d) || d < 0f ? 0f : Mathf.Min(d, 1e9f);
        static bool HitsTriggers(QueryTriggerInteraction q) => q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        static bool Accept(Collider c, int mask, bool triggers) => c.Live && (mask & (1 << c.m_GameObject.m_Layer)) != 0 && (triggers || !c.isTrigger);

        static readonly List<RaycastHit> s_Hits = new List<RaycastHit>();
        static readonly Comparison<RaycastHit> s_ByDistance = (a, b) => a.m_Distance.CompareTo(b.m_Distance);

        // Hits of a ray (radius < 0) or sphere cast, one per collider, nearest first. keepOverlaps: colliders the sphere
        // starts in are reported at distance 0 (point zero, normal against the cast) instead of left out.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction q, bool keepOverlaps)
        {
            s_Hits.Clear();
            float len = direction.magnitude;
            if (!(len > 1e-12f)) return s_Hits;
            Vector3 d = direction / len;
            float maxT = ClampDistance(maxDistance), grow = Mathf.Max(radius, 0f);
            bool trig = HitsTriggers(q);
            Vector3 end = origin + d * Mathf.Min(maxT, 1e6f), g = new Vector3(grow, grow, grow);
            foreach (var e in Candidates(Vector3.Min(origin, end) - g, Vector3.Max(origin, end) + g))
            {
                var col = e.Col;
                if (!Accept(col, mask, trig)) continue;
                var c = e.Shape;
                if (!Geo.RayAabb(origin, d, c.Min, c.Max, grow, maxT, out _)) continue;
                var hit = new RaycastHit { m_Collider = col, m_FaceID = -1 };
                if (radius < 0f)
                {
                    if (!Collider.RayTest(c, origin, d, maxT, ref hit)) continue;
                }
                else
                {
                    if (!Collider.SweepTest(c, origin, d, radius, maxT, queriesHitBackfaces, false, ref hit, out bool overlap)) continue;
                    if (overlap)
                    {
                        if (!keepOverlaps) continue;
                        hit.m_Distance = 0f; hit.m_Point = Vector3.zero; hit.m_Normal = -d;
                    }
                }
                s_Hits.Add(hit);
            }
            s_Hits.Sort(s_ByDistance);
            return s_Hits;
        }
        static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, -1f, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, -1f, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// Hits come nearest first here because Cast sorts them by distance. Unity returns
        /// RaycastAll hits in no set order, so an order relied on here is not one Unity gives.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, -1f, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        /// <summary>
        /// Unity also has a Linecast without the hit out parameter; this stub has only this form.
        /// </summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        // As documented, a single sphere cast leaves out colliders the sphere starts in; the All/NonAlloc forms report them at distance 0.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, Mathf.Max(radius, 0f), maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        /// <summary>
        /// As with RaycastAll, the sorted order is this stub's own; Unity's SphereCastAll does not
        /// sort its hits.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, Mathf.Max(radius, 0f), maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        static readonly List<Collider> s_Overlaps = new List<Collider>();
        static List<Collider> Overlap(ShapeCache shape, int mask, QueryTriggerInteraction q, bool firstOnly)
        {
            s_Overlaps.Clear();
            bool trig = HitsTriggers(q);
            foreach (var e in Candidates(shape.Min, shape.Max))
            {
                if (!Accept(e.Col, mask, trig) || !Collider.Overlaps(shape, e.Shape)) continue;
                s_Overlaps.Add(e.Col);
                if (firstOnly) break;
            }
            return s_Overlaps;
        }
        static ShapeCache SphereShape(Vector3 c, float r) => new ShapeCache { Kind = ShapeKind.Sphere, C = c, Rad = Mathf.Max(r, 0f), Min = c - Vector3.one * r, Max = c + Vector3.one * r };

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(SphereShape(position, radius), layerMask, queryTriggerInteraction, true).Count > 0;
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(SphereShape(position, radius), layerMask, queryTriggerInteraction, false).ToArray();

        // ---- simulation ----
        const float Skin = 0.001f;            // gap kept to a surface after a swept stop
        const float Touch = 0.003f;           // separation below which a contact pushes back
        const float SleepDelay = 0.4f;        // seconds below the sleep energy before sleeping
        const float RollingResistance = 0.05f; // times the combined dynamic friction: rolling slows on rough ground
        const int SolverIterations = 8;

        public static void Simulate(float step) { if (step > 0f) Step(step); }
        // Called by the frame loop after each FixedUpdate.
        internal static void EngineStep(float dt) { if (autoSimulation && dt > 0f) Step(dt); }

        /// <summary>
        /// Unity collides each collider with its real shape. In this stub's step, a body's own
        /// colliders meet the world only as these spheres from Collider.BodySpheres, while the
        /// colliders they meet keep their full shapes for contacts and sweeps.
        /// </summary>
        struct Proxy { public Vector3 Offset; public float R; public Collider Col; }
        sealed class Contact
        {
            public Collider Self, Other;
            public Rigidbody OtherBody;
            public Vector3 Point, Normal;
            public float Sep, Target, Mu, MuS, J;
            public Vector3 Jt, Rel;
        }
        sealed class Pair
        {
            public Collider A, B;                 // A is the moving body's collider; contact normals point towards A
            public List<ContactPoint> Points = new List<ContactPoint>();
            public Vector3 Impulse, RelVel;
            public int Gather;
            public bool Quiet;                    // kept alive by a sleeping body: no Stay message
        }

        static readonly List<Rigidbody> s_LiveBodies = new List<Rigidbody>();
        static Dictionary<long, Pair> s_Pairs = new Dictionary<long, Pair>(), s_PrevPairs = new Dictionary<long, Pair>();
        static Dictionary<long, Pair> s_Triggers = new Dictionary<long, Pair>(), s_PrevTriggers = new Dictionary<long, Pair>();
        static readonly List<Proxy> s_Proxies = new List<Proxy>();
        static readonly List<Entry> s_Candidates = new List<Entry>(), s_Near = new List<Entry>();
        static readonly List<PhysContact> s_Raw = new List<PhysContact>();
        static readonly List<Entry> s_RawEntry = new List<Entry>();
        static int s_Gather;
        static readonly List<Contact> s_Contacts = new List<Contact>();
        static readonly List<Vector4> s_Spheres = new List<Vector4>();
        static readonly List<Collider> s_BodyCols = new List<Collider>();
        static bool s_Stepping;

        static bool LiveBody(Rigidbody rb) => rb != null && !rb.m_Destroyed && rb.m_GameObject != null && rb.m_GameObject.m_AIH && !rb.m_GameObject.m_Asset;
        static PhysicMaterial Mat(Collider c) => c.sharedMaterial != null ? c.sharedMaterial : PhysicMaterial.Default;

        // The live, non-trigger colliders of a body as spheres relative to its position.
        static void GetProxies(Rigidbody rb, List<Proxy> result)
        {
            result.Clear();
            rb.GetComponentsInChildren(s_BodyCols);
            Vector3 p = rb.transform.position;
            foreach (var col in s_BodyCols)
            {
                if (col.isTrigger || !col.Live || col.attachedRigidbody != rb) continue;
                s_Spheres.Clear();
                Collider.BodySpheres(col.Sync(), s_Spheres);
                foreach (var s in s_Spheres) result.Add(new Proxy { Offset = new Vector3(s.x, s.y, s.z) - p, R = s.w, Col = col });
            }
        }
        /// <summary>
        /// Unity works out the automatic centre of mass from the shapes of the colliders. Here each
        /// sphere weighs r cubed: spheres of radius 1 and 2 at offsets 0 and 3 weigh 1 and 8, which
        /// puts the centre at 8·3/9 ≈ 2.67 from the first.
        /// </summary>
        internal static Vector3 AutoCenterOfMass(Rigidbody rb)
        {
            var list = new List<Proxy>();
            GetProxies(rb, list);
            if (list.Count == 0) return Vector3.zero;
            Vector3 sum = Vector3.zero; float w = 0f;
            foreach (var pr in list) { float m = pr.R * pr.R * pr.R; sum += pr.Offset * m; w += m; }
            return rb.transform.InverseTransformPoint(rb.transform.position + sum / w);
        }
        // A single (isotropic) moment of inertia from the body's spheres.
        static float InertiaOf(Rigidbody rb, List<Proxy> proxies, Vector3 comOffset)
        {
            if (proxies.Count == 0) return Mathf.Max(rb.mass, 1e-7f) * 0.1f;
            float k = 0f;
            foreach (var pr in proxies) k += 0.4f * pr.R * pr.R + (pr.Offset - comOffset).sqrMagnitude;
            return Mathf.Max(rb.mass, 1e-7f) * Mathf.Max(k / proxies.Count, 1e-8f);
        }
        /// <summary>
        /// Unity gives each Rigidbody a three-axis inertia tensor with its own rotation. This stub
        /// uses one number for every axis: the mass times the mean, over the spheres, of 0.4r² plus
        /// the squared offset from the centre of mass. For example, a lone sphere of radius 0.5 and
        /// mass 2 gets 2·0.1 = 0.2, and a long body turns as easily about its length as across it.
        /// </summary>
        internal static float Inertia(Rigidbody rb)
        {
            var list = new List<Proxy>();
            GetProxies(rb, list);
            return InertiaOf(rb, list, rb.transform.TransformPoint(rb.centerOfMass) - rb.transform.position);
        }

        static void Step(float dt)
        {
            if (s_Stepping) return;
            s_Stepping = true;
            try { StepCore(dt); }
            finally { s_Stepping = false; }
            Dispatch();
        }

        static void StepCore(float dt)
        {
            s_Bodies.RemoveAll(b => b.m_Destroyed);

            // Bodies: moves asked for with MovePosition/MoveRotation, and wake-ups from outside moves.
            s_LiveBodies.Clear();
            foreach (var rb in s_Bodies)
            {
                if (!LiveBody(rb)) continue;
                s_LiveBodies.Add(rb);
                var t = rb.transform;
                // A dynamic body moved from outside wakes up; a kinematic one only wakes from MovePosition/MoveRotation.
                if (!rb.isKinematic && rb.m_HasLast && (t.position != rb.m_LastPos || t.rotation != rb.m_LastRot)) rb.WakeUp();
                Vector3 before = rb.m_HasLast ? rb.m_LastPos : t.position;
                rb.m_Targeted = rb.m_HasTargetPos || rb.m_HasTargetRot;
                if (rb.m_HasTargetPos) { t.position = rb.m_TargetPos; rb.m_HasTargetPos = false; }
                if (rb.m_HasTargetRot) { t.rotation = rb.m_TargetRot; rb.m_HasTargetRot = false; }
                rb.m_KinematicVelocity = rb.isKinematic ? (t.position - before) / dt : Vector3.zero;
                rb.m_Energy = 0f;
            }

            Refresh();

            var tmp = s_PrevPairs; s_PrevPairs = s_Pairs; s_Pairs = tmp; s_Pairs.Clear();
            foreach (var rb in s_LiveBodies)
            {
                if (rb.isKinematic) continue;
                if (rb.m_Sleeping) { KeepSleepingPairs(rb); continue; }
                SimulateBody(rb, dt);
            }

            // Sleeping: mass-normalised kinetic energy below the threshold for a while (a kinematic body: not moved).
            foreach (var rb in s_LiveBodies)
            {
                var t = rb.transform;
                rb.m_LastPos = t.position; rb.m_LastRot = t.rotation; rb.m_HasLast = true;
                if (rb.m_Sleeping) continue;
                float energy = rb.isKinematic ? (rb.m_Targeted ? Inf : 0f) : rb.m_Energy;
                if (energy < rb.sleepThreshold) { rb.m_SleepTimer += dt; if (rb.m_SleepTimer >= SleepDelay) rb.PutToSleep(); }
                else rb.m_SleepTimer = 0f;
            }

            FindTriggers();
        }

        // A sleeping body keeps its contacts (no Stay while asleep) unless what it rests on is gone.
        static void KeepSleepingPairs(Rigidbody rb)
        {
            foreach (var kv in s_PrevPairs)
            {
                var p = kv.Value;
                if (p.A == null || p.A.attachedRigidbody != rb) continue;
                if (!p.B.Live || !p.A.Live) { rb.WakeUp(); continue; }
                p.Quiet = true;
                s_Pairs[kv.Key] = p;
            }
        }

        static Vector3 BodyVelocityAt(Rigidbody rb, Vector3 point)
        {
            if (rb == null) return Vector3.zero;
            if (rb.isKinematic) return rb.m_KinematicVelocity;
            return rb.m_Velocity + Vector3.Cross(rb.m_AngularVelocity, point - rb.worldCenterOfMass);
        }

        static void SimulateBody(Rigidbody rb, float dt)
        {
            var t = rb.transform;
            float mass = Mathf.Max(rb.mass, 1e-7f), invM = 1f / mass;
            GetProxies(rb, s_Proxies);
            Vector3 p = t.position;
            Vector3 comOff = t.TransformPoint(rb.centerOfMass) - p;
            float inertia = InertiaOf(rb, s_Proxies, comOff), invI = 1f / inertia;

            // Forces, gravity and drag (PhysX-style semi-implicit Euler).
            Vector3 v = rb.m_Velocity + rb.m_DeltaV, w = rb.m_AngularVelocity + rb.m_DeltaW;
            if (rb.useGravity) v += gravity * dt;
            v += rb.m_Force * (invM * dt);
            w += rb.m_Torque * (invI * dt);
            rb.m_Force = rb.m_Torque = rb.m_DeltaV = rb.m_DeltaW = Vector3.zero;
            v *= Mathf.Clamp01(1f - rb.drag * dt);
            w *= Mathf.Clamp01(1f - rb.angularDrag * dt);
            if (w.magnitude > rb.maxAngularVelocity) w = w.normalized * rb.maxAngularVelocity;
            Constrain(rb, ref v, ref w);

            if (s_Proxies.Count == 0 || !rb.detectCollisions)
            {
                p += v * dt;
                Finish(rb, p, v, w, dt, inertia);
                return;
            }

            // Broad phase: everything within reach of this step's motion.
            float ext = 0f;
            foreach (var pr in s_Proxies) ext = Mathf.Max(ext, pr.Offset.magnitude + pr.R);
            float reach = ext + v.magnitude * dt + 0.1f;
            var r3 = new Vector3(reach, reach, reach);
            s_Near.Clear(); s_Near.AddRange(Candidates(p - r3, p + r3));
            s_Candidates.Clear();
            foreach (var lc in s_Near)
            {
                if (lc.Col.isTrigger || lc.Body == rb || !lc.Col.Live) continue;
                if (lc.Body != null && !lc.Body.detectCollisions) continue;
                bool any = false;
                foreach (var pr in s_Proxies) if (PairCollides(pr.Col, lc.Col)) { any = true; break; }
                if (any) s_Candidates.Add(lc);
            }

            // Continuous motion: solve the contacts touching now, sweep to the next surface, repeat.
            float remaining = dt;
            Vector3 prev = p;
            // Unity sweeps a body only when a continuous collision detection mode is set, and by
            // default a fast body can pass through thin colliders. Here every dynamic body that
            // detects collisions is swept, up to four times per step, and its spheres stop Skin
            // short of the first surface they meet.
            for (int iter = 0; iter < 4 && remaining > 0f; iter++)
            {
                Gather(rb, p, prev, invM, invI, comOff, v, w);
                Solve(rb, p, comOff, invM, invI, ref v, ref w);
                Constrain(rb, ref v, ref w);
                Vector3 disp = v * remaining;
                float len = disp.magnitude;
                if (len < 1e-9f) break;
                Vector3 dir = disp / len;
                float tHit = len;
                bool hit = false;
                foreach (var pr in s_Proxies)
                {
                    foreach (var lc in s_Candidates)
                    {
                        if (!PairCollides(pr.Col, lc.Col)) continue;
                        var sh = lc.Shape;
                        var h = new RaycastHit();
                        // Swept a hair thinner than it is, so that edges level with the surface it rolls on never stop it.
                        if (Collider.SweepTest(sh, p + pr.Offset, dir, Mathf.Max(pr.R - Skin, pr.R * 0.5f), tHit, true, true, ref h, out _) && h.m_Distance < tHit)
                        {
                            tHit = h.m_Distance; hit = true;
                        }
                    }
                }
                prev = p;
                if (!hit) { p += disp; remaining = 0f; break; }
                p += dir * Mathf.Max(0f, tHit - Skin);
                remaining *= 1f - tHit / len;
            }

            // Final contacts: velocities, then push out of anything still overlapped.
            Gather(rb, p, prev, invM, invI, comOff, v, w);
            Solve(rb, p, comOff, invM, invI, ref v, ref w);
            Constrain(rb, ref v, ref w);
            float maxPush = rb.maxDepenetrationVelocity * dt;
            for (int k = 0; k < 4; k++)
            {
                Vector3 push = Vector3.zero;
                foreach (var c in s_Contacts)
                {
                    float sep = c.Sep + Vector3.Dot(push, c.Normal);
                    if (sep < 0f) push += c.Normal * Mathf.Min(-sep + Skin * 0.5f, maxPush);
                }
                if (push == Vector3.zero) break;
                foreach (var c in s_Contacts) c.Sep += Vector3.Dot(push, c.Normal);
                p += push;
            }
            Finish(rb, p, v, w, dt, inertia);
        }

        static void Constrain(Rigidbody rb, ref Vector3 v, ref Vector3 w)
        {
            var c = rb.constraints;
            if (c == RigidbodyConstraints.None) return;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
        }

        static void Finish(Rigidbody rb, Vector3 p, Vector3 v, Vector3 w, float dt, float inertia)
        {
            rb.m_Energy = 0.5f * (v.sqrMagnitude + w.sqrMagnitude * inertia / Mathf.Max(rb.mass, 1e-7f));
            var t = rb.transform;
            t.position = p;
            float angle = w.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 1e-6f) t.rotation = Quaternion.AngleAxis(angle, w.normalized) * t.rotation;
            rb.m_Velocity = v;
            rb.m_AngularVelocity = w;
        }

        // Contacts of the body's spheres at position p with the candidates; all within the contact offset are kept
        // for the messages, those touching also for the solver.
        static void Gather(Rigidbody rb, Vector3 p, Vector3 prev, float invM, float invI, Vector3 comOff, Vector3 v, Vector3 w)
        {
            s_Contacts.Clear();
            s_Gather++;
            Vector3 com = p + comOff;
            foreach (var pr in s_Proxies)
            {
                Vector3 center = p + pr.Offset;
                s_Raw.Clear(); s_RawEntry.Clear();
                foreach (var lc in s_Candidates)
                {
                    if (!PairCollides(pr.Col, lc.Col)) continue;
                    Collider.SphereContacts(lc.Shape, center, pr.R, pr.Col.contactOffset + lc.Col.contactOffset, prev + pr.Offset, s_Raw);
                    while (s_RawEntry.Count < s_Raw.Count) s_RawEntry.Add(lc);
                }
                for (int i = 0; i < s_Raw.Count; i++)
                {
                    var raw = s_Raw[i];
                    if (raw.Edge && OnAFace(raw)) continue; // an internal edge between faces that carry the sphere: no bump
                    var lc = s_RawEntry[i];
                    // Messages are reported once per pair: by the first of two bodies that meet.
                    long key = Key(pr.Col, lc.Col);
                    if (!s_Pairs.TryGetValue(key, out var pair)) s_Pairs[key] = pair = new Pair { A = pr.Col, B = lc.Col };
                    bool report = pair.A == pr.Col;
                    if (report && pair.Gather != s_Gather)
                    {
                        pair.Gather = s_Gather;
                        pair.Points.Clear();
                        pair.RelVel = BodyVelocityAt(lc.Body, center) - (v + Vector3.Cross(w, center - com));
                    }
                    if (report) pair.Points.Add(new ContactPoint { m_Point = raw.Point, m_Normal = raw.Normal, m_Separation = raw.Separation, m_This = pr.Col, m_Other = lc.Col });
                    if (raw.Separation > Touch) continue;
                    if (lc.Body != null && !lc.Body.isKinematic && lc.Body.m_Sleeping) lc.Body.WakeUp();
                    var ma = Mat(pr.Col); var mb = Mat(lc.Col);
                    s_Contacts.Add(new Contact
                    {
                        Self = pr.Col, Other = lc.Col, OtherBody = lc.Body, Point = raw.Point, Normal = raw.Normal, Sep = raw.Separation,
                        Mu = PhysicMaterial.Combine(ma.dynamicFriction, ma.frictionCombine, mb.dynamicFriction, mb.frictionCombine),
                        MuS = PhysicMaterial.Combine(ma.staticFriction, ma.frictionCombine, mb.staticFriction, mb.frictionCombine),
                        Target = PhysicMaterial.Combine(ma.bounciness, ma.bounceCombine, mb.bounciness, mb.bounceCombine),
                    });
                }
            }
        }
        static bool OnAFace(PhysContact e)
        {
            foreach (var f in s_Raw)
                if (!f.Edge && Vector3.Dot(e.Normal, f.Normal) > 0f && Mathf.Abs(Vector3.Dot(e.Point - f.Point, f.Normal)) < 1e-3f) return true;
            return false;
        }

        // Sequential impulses over the touching contacts: no approach along the normal (bouncing above the threshold),
        // Coulomb friction in the plane, and rolling resistance.
        static void Solve(Rigidbody rb, Vector3 p, Vector3 comOff, float invM, float invI, ref Vector3 v, ref Vector3 w)
        {
            if (s_Contacts.Count == 0) return;
            Vector3 com = p + comOff;
            foreach (var c in s_Contacts)
            {
                c.Rel = c.Point - com;
                Vector3 u = v + Vector3.Cross(w, c.Rel) - BodyVelocityAt(c.OtherBody, c.Point);
                float un = Vector3.Dot(u, c.Normal);
                float e = Mathf.Clamp01(c.Target);
                c.Target = -un > bounceThreshold ? -un * e : 0f;
                // Static friction holds a contact that barely slides; a sliding one gets dynamic friction.
                c.MuS = (u - c.Normal * un).magnitude < 0.1f ? Mathf.Max(c.MuS, c.Mu) : c.Mu;
            }
            for (int it = 0; it < SolverIterations; it++)
            {
                foreach (var c in s_Contacts)
                {
                    var ob = c.OtherBody != null && !c.OtherBody.isKinematic && !c.OtherBody.m_Sleeping ? c.OtherBody : null;
                    Vector3 n = c.Normal, r = c.Rel;
                    Vector3 u = v + Vector3.Cross(w, r) - BodyVelocityAt(c.OtherBody, c.Point);
                    float un = Vector3.Dot(u, n);
                    float kn = invM + Vector3.Cross(r, n).sqrMagnitude * invI + OtherK(ob, c.Point, n);
                    float j = Mathf.Max(0f, c.J + (c.Target - un) / kn);
                    Apply(rb, ob, c, n * (j - c.J), ref v, ref w, invM, invI);
                    c.J = j;

                    u = v + Vector3.Cross(w, r) - BodyVelocityAt(c.OtherBody, c.Point);
                    Vector3 ut = u - n * Vector3.Dot(u, n);
                    float slip = ut.magnitude;
                    if (slip < 1e-9f) continue;
                    Vector3 td = ut / slip;
                    float kt = invM + Vector3.Cross(r, td).sqrMagnitude * invI + OtherK(ob, c.Point, td);
                    Vector3 jt = c.Jt - td * (slip / kt);
                    float limit = c.MuS * c.J;
                    if (jt.magnitude > limit) jt = jt.normalized * (c.Mu * c.J);
                    Apply(rb, ob, c, jt - c.Jt, ref v, ref w, invM, invI);
                    c.Jt = jt;
                }
            }
            // Rolling resistance: the part of the motion along the surface loses speed with the normal load.
            foreach (var c in s_Contacts)
            {
                // Unity's physics has no rolling resistance, so a ball rolls on until drag stops
                // it. Here each touching contact with friction takes 0.05·Mu·J/mass off the speed
                // along the surface and scales w by the same factor. For example, Mu 0.6, J 1,
                // mass 1 and speed 2 give f = (2 − 0.03)/2 = 0.985.
                if (c.J <= 0f || c.Mu <= 0f) continue;
                Vector3 vo = BodyVelocityAt(c.OtherBody, c.Point);
                Vector3 rel = v - vo, vt = rel - c.Normal * Vector3.Dot(rel, c.Normal);
                float s = vt.magnitude;
                if (s < 1e-9f) continue;
                float f = Mathf.Max(0f, s - RollingResistance * c.Mu * c.J * invM) / s;
                v = vo + (rel - vt) + vt * f;
                w *= f;
            }
        }
        static float OtherK(Rigidbody ob, Vector3 point, Vector3 dir)
        {
            if (ob == null) return 0f;
            float m = Mathf.Max(ob.mass, 1e-7f);
            return 1f / m + Vector3.Cross(point - ob.worldCenterOfMass, dir).sqrMagnitude / Inertia(ob);
        }
        static void Apply(Rigidbody rb, Rigidbody ob, Contact c, Vector3 impulse, ref Vector3 v, ref Vector3 w, float invM, float invI)
        {
            v += impulse * invM;
            w += Vector3.Cross(c.Rel, impulse) * invI;
            if (ob != null)
            {
                ob.m_Velocity -= impulse / Mathf.Max(ob.mass, 1e-7f);
                ob.m_AngularVelocity -= Vector3.Cross(c.Point - ob.worldCenterOfMass, impulse) / Inertia(ob);
            }
            if (s_Pairs.TryGetValue(Key(c.Self, c.Other), out var pair)) pair.Impulse += pair.A == c.Self ? impulse : -impulse;
        }

        // Trigger pairs: a body's collider overlapping another collider, one of the two a trigger.
        static void FindTriggers()
        {
            var tmp = s_PrevTriggers; s_PrevTriggers = s_Triggers; s_Triggers = tmp; s_Triggers.Clear();
            foreach (var rb in s_LiveBodies)
            {
                if (!rb.detectCollisions) continue;
                rb.GetComponentsInChildren(s_BodyCols);
                foreach (var a in s_BodyCols)
                {
                    if (!a.Live || a.attachedRigidbody != rb) continue;
                    var sa = a.Sync();
                    s_Near.Clear(); s_Near.AddRange(Candidates(sa.Min, sa.Max));
                    foreach (var lc in s_Near)
                    {
                        if (lc.Body == rb || (!a.isTrigger && !lc.Col.isTrigger) || !PairCollides(a, lc.Col)) continue;
                        if (lc.Body != null && !lc.Body.detectCollisions) continue;
                        long key = Key(a, lc.Col);
                        if (s_Triggers.ContainsKey(key)) continue;
                        if (!lc.Col.Live || !Collider.Overlaps(sa, lc.Shape)) continue;
                        bool asleep = rb.m_Sleeping && (lc.Body == null || lc.Body.m_Sleeping);
                        s_Triggers[key] = new Pair { A = a, B = lc.Col, Quiet = asleep };
                    }
                }
            }
        }

        // ---- messages ----
        static GameObject Receiver(Collider c)
        {
            var rb = c.attachedRigidbody;
            return rb != null ? rb.gameObject : c.gameObject;
        }
        static void Send(GameObject go, string msg, object arg)
        {
            if (go != null && !go.m_Destroyed && go.m_AIH) go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
        }
        static void SendTrigger(string msg, Collider self, Collider other)
        {
            if (self == null || (object)self.m_GameObject == null) return;
            Send(self.gameObject, msg, other);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Send(rb.gameObject, msg, other);
        }
        static Collision MakeCollision(Pair p, bool forA)
        {
            var self = forA ? p.A : p.B;
            var other = forA ? p.B : p.A;
            var pts = new ContactPoint[p.Points.Count];
            for (int i = 0; i < pts.Length; i++)
            {
                var cp = p.Points[i];
                pts[i] = forA ? cp : new ContactPoint { m_Point = cp.m_Point, m_Normal = -cp.m_Normal, m_Separation = cp.m_Separation, m_This = self, m_Other = other };
            }
            return new Collision
            {
                m_Collider = other, m_Rigidbody = other != null ? other.attachedRigidbody : null, m_Contacts = pts,
                m_Impulse = forA ? p.Impulse : -p.Impulse, m_RelativeVelocity = forA ? p.RelVel : -p.RelVel,
            };
        }

        static void Dispatch()
        {
            var calls = new List<Action>();
            foreach (var kv in s_Triggers)
            {
                var p = kv.Value;
                bool stay = s_PrevTriggers.ContainsKey(kv.Key);
                if (stay && p.Quiet) continue;
                string msg = stay ? "OnTriggerStay" : "OnTriggerEnter";
                calls.Add(() => { SendTrigger(msg, p.A, p.B); SendTrigger(msg, p.B, p.A); });
            }
            foreach (var kv in s_PrevTriggers)
            {
                var p = kv.Value;
                if (s_Triggers.ContainsKey(kv.Key) || !p.A.Live || !p.B.Live) continue;
                calls.Add(() => { SendTrigger("OnTriggerExit", p.A, p.B); SendTrigger("OnTriggerExit", p.B, p.A); });
            }
            foreach (var kv in s_Pairs)
            {
                var p = kv.Value;
                bool stay = s_PrevPairs.ContainsKey(kv.Key);
                if (stay && p.Quiet) continue;
                string msg = stay ? "OnCollisionStay" : "OnCollisionEnter";
                calls.Add(() => { Send(Receiver(p.A), msg, MakeCollision(p, true)); Send(Receiver(p.B), msg, MakeCollision(p, false)); });
            }
            foreach (var kv in s_PrevPairs)
            {
                var p = kv.Value;
                if (s_Pairs.ContainsKey(kv.Key)) continue;
                p.Points.Clear();
                calls.Add(() =>
                {
                    if (!p.A.m_Destroyed) Send(Receiver(p.A), "OnCollisionExit", MakeCollision(p, true));
                    if (!p.B.m_Destroyed) Send(Receiver(p.B), "OnCollisionExit", MakeCollision(p, false));
                });
            }
            foreach (var call in calls) call();
        }
    }
}
