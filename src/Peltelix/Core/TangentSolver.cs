using UnityEngine;

namespace Peltelix.Core
{
    /// <summary>
    /// Computes per-vertex tangents for a mesh from its positions, UVs and normals, then writes
    /// them back to the mesh. The first pass goes over each triangle. It solves for the surface
    /// directions along which U and V increase and adds them to all three corners. The second pass
    /// makes each summed U direction orthogonal to the vertex normal, which gives xyz. It stores
    /// the handedness sign in w.
    /// </summary>
    public class TangentSolver
    {
        public static void calculateMeshTangents(Mesh mesh)
        {
            //speed up math by copying the mesh arrays
            int[] triangles = mesh.triangles;
            Vector3[] vertices = mesh.vertices;
            Vector2[] uv = mesh.uv;
            // The uv and normals arrays are indexed with the same vertex indices as vertices, so
            // they must hold at least vertexCount entries.
            Vector3[] normals = mesh.normals;

            //variable definitions
            int triangleCount = triangles.Length;
            int vertexCount = vertices.Length;

            Vector3[] tan1 = new Vector3[vertexCount];
            Vector3[] tan2 = new Vector3[vertexCount];

            Vector4[] tangents = new Vector4[vertexCount];

            for (long a = 0; a < triangleCount; a += 3)
            {
                long i1 = triangles[a + 0];
                long i2 = triangles[a + 1];
                long i3 = triangles[a + 2];

                Vector3 v1 = vertices[i1];
                Vector3 v2 = vertices[i2];
                Vector3 v3 = vertices[i3];

                Vector2 w1 = uv[i1];
                Vector2 w2 = uv[i2];
                Vector2 w3 = uv[i3];

                float x1 = v2.x - v1.x;
                float x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y;
                float y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z;
                float z2 = v3.z - v1.z;

                float s1 = w2.x - w1.x;
                float s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y;
                float t2 = w3.y - w1.y;

                // r is the inverse of the triangle's UV determinant. If a triangle has zero UV
                // area, r becomes infinite and its directions can turn into NaN or infinity.
                float r = 1.0f / (s1 * t2 - s2 * t1);

                // Example: for UVs (0,0), (1,0) and (0,1), s1=1, t2=1 and s2=t1=0, so r=1. Then
                // sdir is the edge v2-v1 and tdir is the edge v3-v1.
                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;
                tan2[i1] += tdir;
                tan2[i2] += tdir;
                tan2[i3] += tdir;
            }


            for (long a = 0; a < vertexCount; ++a)
            {
                Vector3 n = normals[a];
                Vector3 t = tan1[a];
                // This makes t unit-length and perpendicular to n. NaN components left by
                // degenerate triangles are replaced with 1 below.
                Vector3.OrthoNormalize(ref n, ref t);
                tangents[a].x = (float.IsNaN(t.x)) ? 1f : t.x;
                tangents[a].y = (float.IsNaN(t.y)) ? 1f : t.y;
                tangents[a].z = (float.IsNaN(t.z)) ? 1f : t.z;
                // w is -1 when cross(n,t) points away from the summed V direction, which marks
                // mirrored UVs. Otherwise it is +1.
                tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1f : 1.0f;
            }

            mesh.tangents = tangents;
        }
    }
}
