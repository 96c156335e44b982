/*
 * Builds a tube mesh along the inherited path at Start, then scatters random prefabs along it.
 * Start samples the path every DistPerSegment units. For each sample, AddShapeForPos appends a
 * ring of vertices facing the direction from the previous sample and stitches it to the ring
 * before with triangles. Ring UVs run along the path by accumulated distance and around the ring
 * from 0 to 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathMesh : iTweenPath
{
    public float DistPerSegment = 0.3f;
    public float Radius = 0.2f;
    public float WidthScalar = 1f;
    public int NumSides = 4;
    public List<GameObject> SpawnPrefabs = new List<GameObject>();
    public float MinSpawnDist = 1f;
    public float MaxSpawnDist = 1f;
    public float SpawnOffset = 0.2f;

    void Start()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        bool local = true;

        // Path step as a fraction of the whole length. E.g. DistPerSegment 0.3 on a length of 1
        // samples at 0.3, 0.6 and 0.9, and the block after the loop adds the end point at 1.
        float normalizedSeg = DistPerSegment / TotalLength;

        List<Vector3> verts = new List<Vector3>();
        List<int> tris = new List<int>();
        List<Vector2> UVs = new List<Vector2>();
        Vector3 last = GetPosition(0f, local);
        if (IsLocal)
        {
            last = transform.InverseTransformPoint(last);
        }

        int numIterations = 0;
        float distance = 0f;
        float i = normalizedSeg;
        for (; i <= 1f; i += normalizedSeg)
        {
            Vector3 current = GetPosition(i, local);
            if (IsLocal)
            {
                current = transform.InverseTransformPoint(current);
            }
            // Before the first real step, an extra ring without triangles is laid at the start
            // point, using the first segment's direction, because nothing precedes it to stitch
            // to.
            if (numIterations == 0)
            {
                AddShapeForPos(last, current-last, false, 0f, ref verts, ref tris, ref UVs);
                numIterations++;
            }

            distance += Vector3.Distance(last, current);
            AddShapeForPos(current, current-last, true, distance, ref verts, ref tris, ref UVs);
            numIterations++;
            last = current;
        }
        if (i > 1f)
        {
            Vector3 current = GetPosition(1f, local);
            if (IsLocal)
            {
                current = transform.InverseTransformPoint(current);
            }
            if (numIterations == 0)
            {
                AddShapeForPos(last, current-last, false, 0f, ref verts, ref tris, ref UVs);
            }
            distance += Vector3.Distance(last, current);
            AddShapeForPos(current, current-last, true, distance, ref verts, ref tris, ref UVs);
        }
        
        Mesh mesh = new Mesh();
        mesh.name = name;
        mesh.vertices = verts.ToArray();//set verts of new mesh
        mesh.uv = UVs.ToArray();
        mesh.triangles = tris.ToArray();

        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        mesh.RecalculateTangents();
        ObjectHelper.RecalculateNormals(mesh, 60f, true);

        filter.sharedMesh = mesh;

        if (SpawnPrefabs.Count == 0)
        {
            return;
        }
        // Spawn points are spaced by independent random gaps in [MinSpawnDist, MaxSpawnDist],
        // converted to path fractions and lowered by SpawnOffset on y.
        distance = Random.Range(MinSpawnDist, MaxSpawnDist);
        for (; distance < TotalLength; distance += Random.Range(MinSpawnDist, MaxSpawnDist))
        {
            float normal = distance / TotalLength;
            Vector3 current = GetPosition(normal, local);
            int index = Random.Range(0, SpawnPrefabs.Count);
            current.y -= SpawnOffset;
            GameObject.Instantiate(SpawnPrefabs[index], current, Quaternion.identity, transform);
        }
    }

    /// <summary>
    /// Appends NumSides + 1 vertices in a ring around position, in the plane at right angles to up.
    /// When addTris is set it joins them to the previous ring, which must be the last NumSides + 1
    /// vertices already in verts.
    /// </summary>
    void AddShapeForPos(Vector3 position, Vector3 up, bool addTris, float distance, ref List<Vector3> verts, ref List<int> tris, ref List<Vector2> UVs)
    {
        Vector3 forward = up.normalized * Radius;
        // Halfway along a slerp between forward and its opposite lies a vector at right angles to
        // forward, with the same length Radius.
        Vector3 perpendicular = Vector3.Slerp(forward, -forward, 0.5f);
        Vector3 right = Vector3.Cross(forward, perpendicular).normalized * Radius;

        // The single-index setter is column-major, so columns 0, 1 and 2 become right, forward and
        // perpendicular. Translation stays zero, so a local point (cos, 0, sin) maps to right*cos
        // + perpendicular*sin*WidthScalar.
        Matrix4x4 matrix = new Matrix4x4();
        matrix[0] = right.x;
        matrix[1] = right.y;
        matrix[2] = right.z;
        matrix[4] = forward.x;
        matrix[5] = forward.y;
        matrix[6] = forward.z;
        matrix[8] = perpendicular.x;
        matrix[9] = perpendicular.y;
        matrix[10] = perpendicular.z;

        Vector3 vert = Vector3.zero;

        int vertOffset = verts.Count;
        float step = (Mathf.PI*2f) / NumSides;

        int i = 0;

        float dist = distance;
        float UVY = 0f;
        float UVStep = (1f/NumSides);
        // Runs NumSides + 1 times; the last vertex repeats the first position with UVY at 1, so
        // the texture wraps around the ring.
        for (float r = 0f; i <= NumSides; r += step)
        {
            vert.x = Mathf.Cos(r);
            vert.z = Mathf.Sin(r) * WidthScalar;
            vert.y = 0f;
            vert = position + matrix.MultiplyPoint3x4(vert);

            verts.Add(vert);
            
            UVs.Add(new Vector2(dist, UVY));

            i++;

            UVY += UVStep;
        }

        if (addTris)
        {
            // With NumSides 4 there are 5 vertices per ring. For the second ring vertOffset is 5
            // and previousOffset is 0, so the first quad yields triangles (5, 6, 0) and (6, 1, 0).
            int previousOffset = vertOffset - (NumSides + 1);
            for (int i2 = 1; i2 <= NumSides; i2++)
            {
                int offset = i2 - 1;
                int nextOffset = i2;

                tris.Add(vertOffset + offset);
                tris.Add(vertOffset + nextOffset);
                tris.Add(previousOffset + offset);

                tris.Add(vertOffset + nextOffset);
                tris.Add(previousOffset + nextOffset);
                tris.Add(previousOffset + offset);
            }
        }
    }
}
