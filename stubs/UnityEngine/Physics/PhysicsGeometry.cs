// Stand-in for the engine's collision geometry (closest points, ray and sphere sweeps, triangle-mesh BVH) behind UnityEngine's physics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Geo
    {
        static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        internal static Vector3 SafeNormal(Vector3 v, Vector3 fallback)
        {
            float m = v.magnitude;
            return m > 1e-9f ? v / m : fallback;
        }

        public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float d = Dot(ab, ab);
            float t = d > 1e-12f ? Mathf.Clamp01(Dot(p - a, ab) / d) : 0f;
            return a + ab * t;
        }

        // Closest point on triangle abc to p (Ericson 5.1.5).
        public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Dot(ab, ap), d2 = Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Dot(ab, bp), d4 = Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Dot(ab, cp), d6 = Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = va + vb + vc;
            if (Mathf.Abs(denom) < 1e-20f) return a;
            return a + ab * (vb / denom) + ac * (vc / denom);
        }

        // Entry distance of a ray (unit d) into a sphere; inside: the origin already lies in it.
        public static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out bool inside)
        {
            Vector3 m = o - c;
            float b = Dot(m, d), cc = Dot(m, m) - r * r;
            t = 0f;
            inside = cc <= 0f;
            if (inside) return true;
            if (b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
            return true;
        }

        // Entry distance of a ray into the capsule around segment ab.
        public static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out bool inside)
        {
            inside = false;
            t = float.MaxValue;
            if ((o - ClosestOnSegment(o, a, b)).sqrMagnitude <= r * r) { t = 0f; inside = true; return true; }
            bool hit = false;
            Vector3 ab = b - a;
            float abl = Dot(ab, ab);
            if (abl > 1e-12f)
            {
                Vector3 ao = o - a;
                Vector3 dp = d - ab * (Dot(d, ab) / abl), op = ao - ab * (Dot(ao, ab) / abl);
                float A = Dot(dp, dp), B = Dot(op, dp), C = Dot(op, op) - r * r;
                if (A > 1e-12f)
                {
                    float disc = B * B - A * C;
                    if (disc >= 0f)
                    {
                        float tc = (-B - Mathf.Sqrt(disc)) / A;
                        float s = Dot(ao + d * tc, ab) / abl;
                        if (tc >= 0f && s >= 0f && s <= 1f) { t = tc; hit = true; }
                    }
                }
            }
            if (RaySphere(o, d, a, r, out float ta, out _) && ta < t) { t = ta; hit = true; }
            if (RaySphere(o, d, b, r, out float tb, out _) && tb < t) { t = tb; hit = true; }
            return hit;
        }

        // Möller–Trumbore, both faces; (1-u-v, u, v) are the weights of a, b, c at the hit.
        public static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, float maxT, out float t, out float u, out float v)
        {
            t = u = v = 0f;
            Vector3 e1 = b - a, e2 = c - a, p = Cross(d, e2);
            float det = Dot(e1, p);
            if (Mathf.Abs(det) < 1e-14f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            u = Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Cross(s, e1);
            v = Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Dot(e2, q) * inv;
            return t >= 0f && t <= maxT;
        }

        static bool InTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, Vector3 n) =>
            Dot(Cross(b - a, p - a), n) >= 0f && Dot(Cross(c - b, p - b), n) >= 0f && Dot(Cross(a - c, p - c), n) >= 0f;

        // A sphere (radius r) moving from o along unit d against triangle abc (unit face normal fn). twoSided false:
        // only a sphere in front of the face is stopped. overlap: the sphere already touches it at o.
        public static bool SweepSphereTriangle(Vector3 o, Vector3 d, float r, Vector3 a, Vector3 b, Vector3 c, Vector3 fn, bool twoSided, float maxT,
            out float t, out Vector3 point, out Vector3 normal, out bool overlap)
        {
            t = 0f; point = normal = Vector3.zero; overlap = false;
            Vector3 n = fn;
            float dist = Dot(o - a, n);
            if (dist < 0f) { if (!twoSided) return false; n = -n; dist = -dist; }
            Vector3 cp = ClosestOnTriangle(o, a, b, c);
            Vector3 diff = o - cp;
            if (diff.sqrMagnitude <= r * r)
            {
                overlap = true; point = cp; normal = SafeNormal(diff, n);
                return true;
            }
            float dn = Dot(d, n);
            if (dn < 0f)
            {
                float tp = (dist - r) / -dn;
                if (tp >= 0f && tp <= maxT)
                {
                    Vector3 pc = o + d * tp - n * r;
                    if (InTriangle(pc, a, b, c, fn)) { t = tp; point = pc; normal = n; return true; }
                }
            }
            float best = maxT;
            bool hit = false;
            for (int e = 0; e < 3; e++)
            {
                Vector3 p0 = e == 0 ? a : e == 1 ? b : c, p1 = e == 0 ? b : e == 1 ? c : a;
                if (RayCapsule(o, d, p0, p1, r, out float te, out bool ins) && !ins && te <= best) { best = te; hit = true; }
            }
            if (!hit) return false;
            t = best;
            Vector3 center = o + d * t;
            point = ClosestOnTriangle(center, a, b, c);
            normal = SafeNormal(center - point, n);
            return true;
        }

        // Weights of a, b, c for a point on the triangle.
        public static Vector3 Barycentric(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 v0 = b - a, v1 = c - a, v2 = p - a;
            float d00 = Dot(v0, v0), d01 = Dot(v0, v1), d11 = Dot(v1, v1), d20 = Dot(v2, v0), d21 = Dot(v2, v1);
            float den = d00 * d11 - d01 * d01;
            if (Mathf.Abs(den) < 1e-20f) return new Vector3(1f, 0f, 0f);
            float v = (d11 * d20 - d01 * d21) / den, w = (d00 * d21 - d01 * d20) / den;
            return new Vector3(1f - v - w, v, w);
        }

        // Slab test of a ray against an axis-aligned box grown by 'grow'; returns the entry distance.
        public static bool RayAabb(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float grow, float maxT, out float tEnter)
        {
            float t0 = 0f, t1 = maxT;
            tEnter = 0f;
            if (!Slab(o.x, d.x, min.x - grow, max.x + grow, ref t0, ref t1) || !Slab(o.y, d.y, min.y - grow, max.y + grow, ref t0, ref t1)
                || !Slab(o.z, d.z, min.z - grow, max.z + grow, ref t0, ref t1)) return false;
            tEnter = t0;
            return true;
        }
        static bool Slab(float o, float d, float lo, float hi, ref float t0, ref float t1)
        {
            if (d > -1e-12f && d < 1e-12f) return o >= lo && o <= hi;
            float ta = (lo - o) / d, tb = (hi - o) / d;
            if (ta > tb) { float tmp = ta; ta = tb; tb = tmp; }
            if (ta > t0) t0 = ta;
            if (tb < t1) t1 = tb;
            return t0 <= t1;
        }

        // ---- oriented boxes: centre c, unit axes ax[3], half extents h ----
        public static Vector3 ClosestOnBox(Vector3 p, Vector3 c, Vector3[] ax, Vector3 h, out bool inside)
        {
            Vector3 d = p - c, q = c;
            inside = true;
            for (int i = 0; i < 3; i++)
            {
                float x = Dot(d, ax[i]), e = h[i];
                if (x > e) { x = e; inside = false; } else if (x < -e) { x = -e; inside = false; }
                q += ax[i] * x;
            }
            return q;
        }

        public static bool RayBox(Vector3 o, Vector3 d, Vector3 c, Vector3[] ax, Vector3 h, float maxT, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Vector3 m = o - c;
            float t0 = 0f, t1 = maxT;
            int axis = -1; float sign = 0f;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                float oi = Dot(m, ax[i]), di = Dot(d, ax[i]), e = h[i];
                if (oi < -e || oi > e) inside = false;
                if (Mathf.Abs(di) < 1e-12f) { if (oi < -e || oi > e) return false; continue; }
                float ta = (-e - oi) / di, tb = (e - oi) / di;
                float s = -1f;
                if (ta > tb) { float tmp = ta; ta = tb; tb = tmp; s = 1f; }
                if (ta > t0) { t0 = ta; axis = i; sign = s; }
                if (tb < t1) t1 = tb;
                if (t0 > t1) return false;
            }
            if (inside || axis < 0) return false;
            t = t0;
            normal = ax[axis] * sign;
            return true;
        }

        public static void BoxCorners(Vector3 c, Vector3[] ax, Vector3 h, Vector3[] corners)
        {
            for (int i = 0; i < 8; i++)
                corners[i] = c + ax[0] * ((i & 1) != 0 ? h.x : -h.x) + ax[1] * ((i & 2) != 0 ? h.y : -h.y) + ax[2] * ((i & 4) != 0 ? h.z : -h.z);
        }
        // The 12 triangles of a box as corner indices, wound so that Cross(b-a, c-a) points outward.
        public static readonly int[] BoxTris =
        {
            0, 2, 3, 0, 3, 1,  4, 5, 7, 4, 7, 6,  0, 1, 5, 0, 5, 4,  2, 6, 7, 2, 7, 3,  0, 4, 6, 0, 6, 2,  1, 3, 7, 1, 7, 5,
        };

        // Separating-axis overlap of an oriented box with a triangle or another box (points given as a hull).
        static void Project(Vector3[] pts, int n, Vector3 axis, out float lo, out float hi)
        {
            lo = hi = Dot(pts[0], axis);
            for (int i = 1; i < n; i++) { float x = Dot(pts[i], axis); if (x < lo) lo = x; else if (x > hi) hi = x; }
        }
        static bool Separated(Vector3 axis, Vector3 c, Vector3[] ax, Vector3 h, Vector3[] pts, int n)
        {
            if (axis.sqrMagnitude < 1e-12f) return false;
            float bc = Dot(c, axis), br = h.x * Mathf.Abs(Dot(ax[0], axis)) + h.y * Mathf.Abs(Dot(ax[1], axis)) + h.z * Mathf.Abs(Dot(ax[2], axis));
            Project(pts, n, axis, out float lo, out float hi);
            return lo > bc + br || hi < bc - br;
        }
        // pts: 3 triangle corners (edgeAxes = its 3 edges, faceAxes = its normal) or 8 box corners (other box's axes).
        public static bool BoxOverlapsHull(Vector3 c, Vector3[] ax, Vector3 h, Vector3[] pts, int n, Vector3[] hullAxes)
        {
            for (int i = 0; i < 3; i++) if (Separated(ax[i], c, ax, h, pts, n)) return false;
            foreach (var a in hullAxes)
            {
                if (Separated(a, c, ax, h, pts, n)) return false;
                for (int i = 0; i < 3; i++) if (Separated(Cross(ax[i], a), c, ax, h, pts, n)) return false;
            }
            return true;
        }
    }

    // World-space triangles of a mesh collider with a bounding-volume tree over them.
    internal sealed class MeshShape
    {
        public readonly Vector3[] V;
        public readonly int[] T;
        public readonly Vector3[] N;
        public readonly Vector3 Min, Max;
        readonly int[] m_Order;
        float[] m_Keys;
        readonly List<Node> m_Nodes = new List<Node>();
        struct Node { public Vector3 Min, Max; public int Left, Right, Start, Count; }
        static readonly int[] s_Stack = new int[256];

        public MeshShape(Vector3[] local, int[] tris, Matrix4x4 m)
        {
            V = new Vector3[local.Length];
            for (int i = 0; i < local.Length; i++) V[i] = m.MultiplyPoint3x4(local[i]);
            bool flip = m.determinant < 0f;
            int count = tris.Length / 3;
            T = tris;
            N = new Vector3[count];
            var order = new List<int>(count);
            Min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Max = -Min;
            for (int i = 0; i < count; i++)
            {
                int a = tris[i * 3], b = tris[i * 3 + 1], c = tris[i * 3 + 2];
                if (a < 0 || b < 0 || c < 0 || a >= V.Length || b >= V.Length || c >= V.Length) continue;
                Vector3 n = Vector3.Cross(V[b] - V[a], V[c] - V[a]);
                float len = n.magnitude;
                if (len < 1e-12f) continue;
                N[i] = flip ? -n / len : n / len;
                order.Add(i);
                Min = Vector3.Min(Min, Vector3.Min(V[a], Vector3.Min(V[b], V[c])));
                Max = Vector3.Max(Max, Vector3.Max(V[a], Vector3.Max(V[b], V[c])));
            }
            m_Order = order.ToArray();
            if (m_Order.Length == 0) { Min = Max = m.MultiplyPoint3x4(Vector3.zero); return; }
            var centres = new float[count * 3];
            foreach (int i in m_Order)
            {
                Vector3 ce = (V[tris[i * 3]] + V[tris[i * 3 + 1]] + V[tris[i * 3 + 2]]) / 3f;
                centres[i * 3] = ce.x; centres[i * 3 + 1] = ce.y; centres[i * 3 + 2] = ce.z;
            }
            m_Keys = new float[m_Order.Length];
            Build(0, m_Order.Length, centres);
            m_Keys = null;
        }
        public Vector3 A(int tri) => V[T[tri * 3]];
        public Vector3 B(int tri) => V[T[tri * 3 + 1]];
        public Vector3 C(int tri) => V[T[tri * 3 + 2]];

        int Build(int start, int count, float[] centres)
        {
            Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = -mn;
            Vector3 cmn = mn, cmx = mx;
            for (int k = start; k < start + count; k++)
            {
                int i = m_Order[k];
                for (int j = 0; j < 3; j++) { var v = V[T[i * 3 + j]]; mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
                var ce = new Vector3(centres[i * 3], centres[i * 3 + 1], centres[i * 3 + 2]);
                cmn = Vector3.Min(cmn, ce); cmx = Vector3.Max(cmx, ce);
            }
            int index = m_Nodes.Count;
            m_Nodes.Add(new Node { Min = mn, Max = mx, Start = start, Count = count });
            if (count <= 4) return index;
            Vector3 ext = cmx - cmn;
            int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            if (ext[axis] <= 0f) return index;
            for (int k = start; k < start + count; k++) m_Keys[k] = centres[m_Order[k] * 3 + axis];
            Array.Sort(m_Keys, m_Order, start, count);
            int half = count / 2;
            int left = Build(start, half, centres);
            int right = Build(start + half, count - half, centres);
            m_Nodes[index] = new Node { Min = mn, Max = mx, Left = left, Right = right, Count = 0 };
            return index;
        }

        // Triangles whose bounds meet the box [min, max].
        public void Overlap(Vector3 min, Vector3 max, List<int> result) => Walk(min, max, Vector3.zero, Vector3.zero, 0f, 0f, false, result);
        // Triangles whose bounds, grown by 'grow', the segment o + d*[0, maxT] passes through.
        public void Along(Vector3 o, Vector3 d, float maxT, float grow, List<int> result) => Walk(Vector3.zero, Vector3.zero, o, d, maxT, grow, true, result);

        void Walk(Vector3 min, Vector3 max, Vector3 o, Vector3 d, float maxT, float grow, bool ray, List<int> result)
        {
            result.Clear();
            if (m_Nodes.Count == 0) return;
            int top = 0;
            s_Stack[top++] = 0;
            while (top > 0)
            {
                var n = m_Nodes[s_Stack[--top]];
                if (ray) { if (!Geo.RayAabb(o, d, n.Min, n.Max, grow, maxT, out _)) continue; }
                else if (n.Min.x > max.x || n.Max.x < min.x || n.Min.y > max.y || n.Max.y < min.y || n.Min.z > max.z || n.Max.z < min.z) continue;
                if (n.Count > 0) { for (int k = n.Start; k < n.Start + n.Count; k++) result.Add(m_Order[k]); continue; }
                s_Stack[top++] = n.Left;
                s_Stack[top++] = n.Right;
            }
        }
    }
}
