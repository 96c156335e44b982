// Stand-in for UnityEngine's GeometryUtility and the Space enum (engine maths), written from the game's callers and Unity's documented behaviour.
using System;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public static partial class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        // Planes in Unity's order: left, right, bottom, top, near, far; normals point inward.
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }

        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            if (planes == null) throw new ArgumentNullException(nameof(planes));
            if (planes.Length != 6) throw new ArgumentException("Planes array must be of length 6.", nameof(planes));
            Vector4 r0 = worldToProjectionMatrix.GetRow(0), r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2), r3 = worldToProjectionMatrix.GetRow(3);
            planes[0] = MakePlane(r3 + r0);
            planes[1] = MakePlane(r3 - r0);
            planes[2] = MakePlane(r3 + r1);
            planes[3] = MakePlane(r3 - r1);
            planes[4] = MakePlane(r3 + r2);
            planes[5] = MakePlane(r3 - r2);
        }

        static Plane MakePlane(Vector4 p)
        {
            Vector3 n = new Vector3(p.x, p.y, p.z);
            float len = n.magnitude;
            Plane plane = default;
            if (len > 0f) { plane.normal = n / len; plane.distance = p.w / len; }
            return plane;
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float dist = Vector3.Dot(n, c) + planes[i].distance;
                float radius = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
                if (dist + radius < 0f) return false;
            }
            return true;
        }
    }
}
