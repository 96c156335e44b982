/*
 * Converts this object's mesh into a set of terrain meshes on a separate OverworldTerrain
 * instance, then hides the source. Convert works on a prepared clone and splits its triangles by
 * average normal into an upward-facing surface mesh and a near-vertical wall mesh. It then builds
 * an overhang strip from the wall triangles that touch surface vertices, and a copy of that strip
 * becomes a flat foam band at a fixed height. Surface vertices are recorded by quantized position
 * so the overhang pass can find wall vertices lying on the surface edge.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProBuilderTerrain : MonoBehaviour
{
    /// <summary>
    /// We use a class so we can look up by key in the later dictionaries, which aren't updated with changes to the vertex list
    /// </summary>
    private class VertData
    {
        public Vector3 Vert;
        public Vector3 Normal;
        public Vector2 UV;
        /// <summary>
        /// Since we change this during construction, need to refer back to what we knew the original index to be
        /// </summary>
        public int OriginalIndex;
        /// <summary>
        /// Index in the output vertex list that this mesh's triangles use for the source vertex.
        /// </summary>
        public int NewIndex;

        /// <summary>
        /// Set in the overhang pass when the vertex position matches a surface vertex; its UV y is
        /// then 0 instead of 1.
        /// </summary>
        public bool Shared;

        public VertData(Vector3 vert, Vector3 norm, Vector2 uv, int oldIndex, int newIndex)
        {
            Vert = vert;
            Normal = norm;
            UV = uv;
            OriginalIndex = oldIndex;
            NewIndex = newIndex;
        }
    }

    private class UVLink
    {
        public int TopIndex;
        public int BottomIndex;
        public int NextIndex;

        public UVLink(int top, int bottom, int next)
        {
            TopIndex = top;
            BottomIndex = bottom;
            NextIndex = next;
        }
    }

    public OverworldTerrain TerrainPrefab;
    public OverworldTerrain SceneInstance;

    /// <summary>
    /// The lower vertex of a vertical overhang edge is moved to this distance below the upper one.
    /// </summary>
    public float OverhangHeight = 0.2f;
    /// <summary>
    /// Distance the moved lower vertex is pushed out along its normal.
    /// </summary>
    public float OverhangPullOutAmount = 0.01f;
    public float BevelSize = 0.3f;
    /// <summary>
    /// Width of the foam band, measured from the upper overhang vertex along that vertex's normal.
    /// </summary>
    public float FoamSize = 0.4f;

    /// <summary>
    /// World-space floor for wall vertices, applied only when the object has no x or z rotation.
    /// </summary>
    public float MinWallY = -999f;

    /// <summary>
    /// Name given to the output instance; because SceneInstance takes this name, it is also the
    /// prefix of the generated mesh names.
    /// </summary>
    public string GetTargetName()
    {
        return name + "_Converted";
    }

    /// <summary>
    /// Needs TerrainPrefab set when SceneInstance is empty. The input mesh must have normals and
    /// UVs for every vertex, since each original index is read from those arrays. Running it again
    /// reuses the meshes already on SceneInstance and overwrites them in place.
    /// </summary>
    public void Convert()
    {
        // Transforms of every TerrainHiddenWallDisabler in the scene go to the preparation step
        // along with BevelSize.
        TerrainHiddenWallDisabler[] hiddenSpots = FindObjectsOfType<TerrainHiddenWallDisabler>();
        List<Transform> hiddenTransforms = new List<Transform>();
        for (int i = 0; i < hiddenSpots.Length; i++)
        {
            hiddenTransforms.Add(hiddenSpots[i].transform);
        }

        // All further reads come from this clone, which is destroyed at the end; the source object
        // itself is only deactivated.
        GameObject inputClone = ProBuilderTerrainHelper.PrepareForConvert(gameObject, BevelSize, hiddenTransforms);
        MeshFilter inputFilter = inputClone.GetComponent<MeshFilter>();
        Vector3[] verts = inputFilter.sharedMesh.vertices;
        Vector3[] normals = inputFilter.sharedMesh.normals;
        int[] tris = inputFilter.sharedMesh.triangles;
        Vector2[] uvs = inputFilter.sharedMesh.uv;

        // The output instance sits beside the source under the same parent and copies its full
        // transform. This matters because the vertex positions below are copied unchanged and must
        // line up in local space.
        if (SceneInstance == null)
        {
            SceneInstance = Instantiate(TerrainPrefab);
            SceneInstance.transform.parent = transform.parent;
        }

        SceneInstance.name = GetTargetName();
        SceneInstance.gameObject.SetActive(true);
        SceneInstance.transform.position = transform.position;
        SceneInstance.transform.rotation = transform.rotation;
        SceneInstance.transform.localScale = transform.localScale;

        MeshFilter surfaceFilter = SceneInstance.SurfaceMesh.GetComponent<MeshFilter>();
        Mesh newSurfaceMesh = surfaceFilter.sharedMesh;
        MeshFilter wallFilter = SceneInstance.WallMesh.GetComponent<MeshFilter>();
        Mesh newWallMesh = wallFilter.sharedMesh;
        MeshFilter sharedFilter = SceneInstance.OverhangMesh.GetComponent<MeshFilter>();
        Mesh newSharedMesh = sharedFilter.sharedMesh;
        MeshFilter foamFilter = SceneInstance.FoamMesh.GetComponent<MeshFilter>();
        Mesh foamMesh = foamFilter.sharedMesh;

        // Only the surface mesh is tested, and a null one makes fresh surface, wall and overhang
        // meshes together; the foam mesh is checked on its own.
        if (newSurfaceMesh == null)
        {
            newSurfaceMesh = new Mesh();
            newSurfaceMesh.name = SceneInstance.name + "_Surface";
            surfaceFilter.sharedMesh = newSurfaceMesh;

            newWallMesh = new Mesh();
            newWallMesh.name = SceneInstance.name + "_Wall";
            wallFilter.sharedMesh = newWallMesh;

            newSharedMesh = new Mesh();
            newSharedMesh.name = SceneInstance.name + "_Overhang";
            sharedFilter.sharedMesh = newSharedMesh;
        }

        if (foamMesh == null)
        {
            foamMesh = new Mesh();
            foamMesh.name = SceneInstance.name + "_Foam";
            foamFilter.sharedMesh = foamMesh;
        }

        // The collider gets the surface mesh only when it has none, so a collider mesh set by hand
        // is left alone.
        if (SceneInstance.SurfaceCollider.sharedMesh == null)
        {
            SceneInstance.SurfaceCollider.sharedMesh = newSurfaceMesh;
        }

        SceneInstance.SourceTerrain = this;

        List<Vector3> surfaceVerts = new List<Vector3>();
        List<int> surfaceTris = new List<int>();
        List<Vector2> surfaceUVs = new List<Vector2>();

        List<Vector3> wallVerts = new List<Vector3>();
        List<int> wallTris = new List<int>();
        List<Vector2> wallUVs = new List<Vector2>();

        List<Vector3> sharedVerts = new List<Vector3>();
        List<int> sharedTris = new List<int>();
        List<Vector2> sharedUVs = new List<Vector2>();

        // These maps go from an index in the input mesh to its record in one output mesh, so a
        // vertex used by several triangles of the same class is emitted once.
        Dictionary<int, VertData> surfaceDictionary = new Dictionary<int, VertData>();
        Dictionary<int, VertData> wallDictionary = new Dictionary<int, VertData>();
        Dictionary<int, VertData> sharedDictionary = new Dictionary<int, VertData>();
        Dictionary<int, VertData> foamDictionary = new Dictionary<int, VertData>();

        // Keys are positions scaled by 50 and rounded, which gives a 0.02-unit grid; e.g. x =
        // 1.013 gives 50.65, rounded to 51. Wall vertices are matched against these keys by
        // position because they may carry different indices from surface vertices at the same
        // spot.
        Dictionary<IntPoint3, VertData> surfaceTriDictionary = new Dictionary<IntPoint3, VertData>();

        for (int i = 0; i < tris.Length; i+=3)
        {
            int originalIndexA = tris[i + 0];
            int originalIndexB = tris[i + 1];
            int originalIndexC = tris[i + 2];

            Vector3 normalA = normals[originalIndexA];
            Vector3 normalB = normals[originalIndexB];
            Vector3 normalC = normals[originalIndexC];

            // Average of the three vertex normals. 0.707 is about cos 45°, so y above it means
            // within 45° of straight up (surface), y from -0.707 up to 0.707 is wall, and anything
            // facing further downward is left out of both meshes.
            Vector3 triangleNormal = (normalA + normalB + normalC)/3;

            VertData data;

            if (triangleNormal.y > 0.707f)
            {
                //Add to the surface set

                if (!surfaceDictionary.TryGetValue(originalIndexA, out data))
                {
                    data = new VertData(verts[originalIndexA],
                        normals[originalIndexA],
                        uvs[originalIndexA],
                        originalIndexA,
                        surfaceVerts.Count);
                    surfaceDictionary[originalIndexA] = data;
                    surfaceVerts.Add(verts[originalIndexA]);
                    // Surface UVs are planar, taken from local x and z, so the top is textured by
                    // position rather than by the input UVs.
                    surfaceUVs.Add(new Vector2(data.Vert.x, data.Vert.z));

                    IntPoint3 key = new IntPoint3(Mathf.RoundToInt(data.Vert.x*50f),
                        Mathf.RoundToInt(data.Vert.y*50f), Mathf.RoundToInt(data.Vert.z*50f));
                    surfaceTriDictionary[key] = data;
                }

                // Adds the index of the existing or new record, which keeps the triangle's winding
                // from the input.
                surfaceTris.Add(data.NewIndex);

                if (!surfaceDictionary.TryGetValue(originalIndexB, out data))
                {
                    data = new VertData(verts[originalIndexB],
                        normals[originalIndexB],
                        uvs[originalIndexB],
                        originalIndexB,
                        surfaceVerts.Count);
                    surfaceDictionary[originalIndexB] = data;
                    surfaceVerts.Add(verts[originalIndexB]);
                    surfaceUVs.Add(new Vector2(data.Vert.x, data.Vert.z));

                    IntPoint3 key = new IntPoint3(Mathf.RoundToInt(data.Vert.x*50f),
                        Mathf.RoundToInt(data.Vert.y*50f), Mathf.RoundToInt(data.Vert.z*50f));
                    surfaceTriDictionary[key] = data;
                }

                surfaceTris.Add(data.NewIndex);

                if (!surfaceDictionary.TryGetValue(originalIndexC, out data))
                {
                    data = new VertData(verts[originalIndexC],
                        normals[originalIndexC],
                        uvs[originalIndexC],
                        originalIndexC,
                        surfaceVerts.Count);
                    surfaceDictionary[originalIndexC] = data;
                    surfaceVerts.Add(verts[originalIndexC]);
                    surfaceUVs.Add(new Vector2(data.Vert.x, data.Vert.z));

                    IntPoint3 key = new IntPoint3(Mathf.RoundToInt(data.Vert.x*50f),
                        Mathf.RoundToInt(data.Vert.y*50f), Mathf.RoundToInt(data.Vert.z*50f));
                    surfaceTriDictionary[key] = data;
                }

                surfaceTris.Add(data.NewIndex);
            }
            else if (triangleNormal.y > -0.707f)
            {
                //Add to the wall set

                if (!wallDictionary.TryGetValue(originalIndexA, out data))
                {
                    data = new VertData(verts[originalIndexA],
                        normals[originalIndexA],
                        uvs[originalIndexA],
                        originalIndexA,
                        wallVerts.Count);
                    wallDictionary[originalIndexA] = data;
                    Vector3 vert = verts[originalIndexA];
                    wallVerts.Add(vert);
                    // Walls keep the input UVs, unlike the surface.
                    wallUVs.Add(uvs[originalIndexA]);
                }
                wallTris.Add(data.NewIndex);

                if (!wallDictionary.TryGetValue(originalIndexB, out data))
                {
                    data = new VertData(verts[originalIndexB],
                        normals[originalIndexB],
                        uvs[originalIndexB],
                        originalIndexB,
                        wallVerts.Count);
                    wallDictionary[originalIndexB] = data;
                    Vector3 vert = verts[originalIndexB];
                    wallVerts.Add(vert);
                    wallUVs.Add(uvs[originalIndexB]);
                }
                wallTris.Add(data.NewIndex);

                if (!wallDictionary.TryGetValue(originalIndexC, out data))
                {
                    data = new VertData(verts[originalIndexC],
                        normals[originalIndexC],
                        uvs[originalIndexC],
                        originalIndexC,
                        wallVerts.Count);
                    wallDictionary[originalIndexC] = data;
                    Vector3 vert = verts[originalIndexC];
                    wallVerts.Add(vert);
                    wallUVs.Add(uvs[originalIndexC]);
                }
                wallTris.Add(data.NewIndex);
            }
        }

        //Surface mesh
        newSurfaceMesh.vertices = surfaceVerts.ToArray();
        newSurfaceMesh.uv = surfaceUVs.ToArray();
        newSurfaceMesh.triangles = surfaceTris.ToArray();
        newSurfaceMesh.RecalculateNormals();
        ObjectHelper.WeldVertices(newSurfaceMesh);
        newSurfaceMesh.RecalculateBounds();

        // The clamp is done in world space, so it is limited to transforms without x or z tilt,
        // where changing a vertex's world y keeps it on the same local vertical line.
        if (MathHelper.FloatEquals(transform.eulerAngles.x, 0f, 0.01f) &&
            MathHelper.FloatEquals(transform.eulerAngles.z, 0f, 0.01f))
        {
            for (int i = 0; i < wallVerts.Count; i++)
            {
                Vector3 wallVert = transform.TransformPoint(wallVerts[i]);
                // E.g. with MinWallY -2, a wall vertex at world y -5 is lifted to y -2 and
                // converted back to local space; vertices at or above the floor stay as they were.
                if (wallVert.y < MinWallY)
                {
                    wallVert.y = MinWallY;
                    wallVert = transform.InverseTransformPoint(wallVert);
                    wallVerts[i] = wallVert;
                }
            }
        }

        //Inner wall mesh
        newWallMesh.vertices = wallVerts.ToArray();
        newWallMesh.uv = wallUVs.ToArray();
        newWallMesh.triangles = wallTris.ToArray();
        newWallMesh.RecalculateNormals();
        ObjectHelper.WeldVertices(newWallMesh);
        newWallMesh.RecalculateNormals();
        newWallMesh.RecalculateTangents();
        newWallMesh.RecalculateBounds();

        Vector2 overhangUVUnwrap = new Vector2(1f, -1f);

        //Overhang mesh
        for (int i = 0; i < tris.Length; i += 3)
        {
            int originalIndexA = tris[i + 0];
            int originalIndexB = tris[i + 1];
            int originalIndexC = tris[i + 2];

            Vector3 normalA = normals[originalIndexA];
            Vector3 normalB = normals[originalIndexB];
            Vector3 normalC = normals[originalIndexC];

            Vector3 triangleNormal = (normalA + normalB + normalC) / 3;

            //Are we a wall type
            if (triangleNormal.y < 0.707f && triangleNormal.y > -0.707f)
            {
                Vector3 originalVertA = verts[originalIndexA];
                Vector3 originalVertB = verts[originalIndexB];
                Vector3 originalVertC = verts[originalIndexC];

                // Quantized the same way as the surface keys, so a wall vertex whose position
                // rounds to the same cell as a surface vertex counts as shared.
                IntPoint3 surfaceKeyA = new IntPoint3(Mathf.RoundToInt(originalVertA.x * 50f),
                    Mathf.RoundToInt(originalVertA.y * 50f),
                    Mathf.RoundToInt(originalVertA.z*50f));
                IntPoint3 surfaceKeyB = new IntPoint3(Mathf.RoundToInt(originalVertB.x * 50f),
                    Mathf.RoundToInt(originalVertB.y * 50f),
                    Mathf.RoundToInt(originalVertB.z*50f));
                IntPoint3 surfaceKeyC = new IntPoint3(Mathf.RoundToInt(originalVertC.x * 50f),
                    Mathf.RoundToInt(originalVertC.y * 50f),
                    Mathf.RoundToInt(originalVertC.z*50f));

                bool sharedA = surfaceTriDictionary.ContainsKey(surfaceKeyA);
                bool sharedB = surfaceTriDictionary.ContainsKey(surfaceKeyB);
                bool sharedC = surfaceTriDictionary.ContainsKey(surfaceKeyC);

                // Only wall triangles with at least one vertex on the surface edge join the
                // overhang strip; at first it is an exact copy of those triangles.
                if (sharedA || sharedB || sharedC)
                {
                    VertData data;
                    
                    //Add to the overhang set
                    if (!sharedDictionary.TryGetValue(originalIndexA, out data))
                    {
                        Vector2 uvToUse = uvs[originalIndexA];
                        // UV y marks the edge: 0 for a vertex on the surface, 1 for one below it.
                        // The foam UV swap later moves this mark into x.
                        uvToUse.y = sharedA ? 0 : 1;
                        
                        data = new VertData(originalVertA,
                            normals[originalIndexA],
                            uvToUse,
                            originalIndexA,
                            sharedVerts.Count);
                        data.Shared = sharedA;
                        sharedDictionary[originalIndexA] = data;
                        
                        sharedVerts.Add(originalVertA);
                        sharedUVs.Add(uvToUse);
                    }
                    sharedTris.Add(data.NewIndex);
                    
                    //Add to the overhang set
                    if (!sharedDictionary.TryGetValue(originalIndexB, out data))
                    {
                        Vector2 uvToUse = uvs[originalIndexB];
                        uvToUse.y = sharedB ? 0 : 1;
                        
                        data = new VertData(originalVertB,
                            normals[originalIndexB],
                            uvToUse,
                            originalIndexB,
                            sharedVerts.Count);
                        data.Shared = sharedB;
                        sharedDictionary[originalIndexB] = data;
                        
                        sharedVerts.Add(originalVertB);
                        sharedUVs.Add(uvToUse);
                    }
                    sharedTris.Add(data.NewIndex);
                    
                    //Add to the overhang set
                    if (!sharedDictionary.TryGetValue(originalIndexC, out data))
                    {
                        Vector2 uvToUse = uvs[originalIndexC];
                        uvToUse.y = sharedC ? 0 : 1;
                        
                        data = new VertData(originalVertC,
                            normals[originalIndexC],
                            uvToUse,
                            originalIndexC,
                            sharedVerts.Count);
                        data.Shared = sharedC;
                        sharedDictionary[originalIndexC] = data;
                        
                        sharedVerts.Add(originalVertC);
                        sharedUVs.Add(uvToUse);
                    }
                    sharedTris.Add(data.NewIndex);
                }
            }
        }

        newSharedMesh.vertices = sharedVerts.ToArray();
        newSharedMesh.uv = sharedUVs.ToArray();
        newSharedMesh.triangles = sharedTris.ToArray();
        newSharedMesh.RecalculateNormals();
        ObjectHelper.WeldVertices(newSharedMesh);

        //Foam mesh
        foamMesh.vertices = sharedVerts.ToArray();
        foamMesh.uv = sharedUVs.ToArray();
        foamMesh.triangles = sharedTris.ToArray();
        foamMesh.RecalculateNormals();
        ObjectHelper.WeldVertices(foamMesh);

        // Arrays are read back after welding, so indices from here on refer to the welded mesh,
        // not to sharedVerts.
        Vector3[] sharedVertArr = newSharedMesh.vertices;
        int[] sharedTrisArr = newSharedMesh.triangles;
        Vector3[] sharedNormals = newSharedMesh.normals;

        // Local-space y of the world point (0, 0.05, 0); every foam vertex ends up at this height.
        float foamY = transform.InverseTransformPoint(new Vector3(0f, 0.05f, 0f)).y;

        Vector3[] foamVerts = foamMesh.vertices;

        List<UVLink> UVLinks = new List<UVLink>(sharedVertArr.Length);
        Dictionary<int, UVLink> linkDictionary = new Dictionary<int, UVLink>();

        // In each triangle, the first vertex pair whose x and z match within 0.05 is treated as a
        // vertical edge. The lower vertex is moved to OverhangHeight below the upper one and
        // pushed out along its normal, leaving a thin strip under the surface edge. In the foam
        // copy, the upper vertex drops to foamY and the lower one is placed FoamSize out from it
        // along the upper vertex's normal. Triangles with no such pair are written back unchanged.
        for (int i = 0; i < sharedTrisArr.Length; i += 3)
        {
            int originalIndexA = sharedTrisArr[i + 0];
            int originalIndexB = sharedTrisArr[i + 1];
            int originalIndexC = sharedTrisArr[i + 2];

            Vector3 vertA = sharedVertArr[originalIndexA];
            Vector3 vertB = sharedVertArr[originalIndexB];
            Vector3 vertC = sharedVertArr[originalIndexC];

            Vector3 foamVertA = foamVerts[originalIndexA];
            Vector3 foamVertB = foamVerts[originalIndexB];
            Vector3 foamVertC = foamVerts[originalIndexC];

            if (MathHelper.FloatEquals(vertA.x, vertB.x, 0.05f) && MathHelper.FloatEquals(vertA.z, vertB.z, 0.05f))
            {
                if (vertA.y < vertB.y)
                {
                    // E.g. upper y 2, lower y 0 and OverhangHeight 0.2: the lower vertex moves to
                    // y 1.8, then OverhangPullOutAmount further along its normal.
                    vertA.y = vertB.y - OverhangHeight;
                    vertA += sharedNormals[originalIndexA] * OverhangPullOutAmount;
                    foamVertB.y = foamY;

                    foamVertA = foamVertB + sharedNormals[originalIndexB] * FoamSize;
                }
                else
                {
                    vertB.y = vertA.y - OverhangHeight;
                    vertB += sharedNormals[originalIndexB] * OverhangPullOutAmount;
                    foamVertA.y = foamY;

                    foamVertB = foamVertA + sharedNormals[originalIndexA] * FoamSize;
                }
            }
            else if (MathHelper.FloatEquals(vertA.x, vertC.x, 0.05f) && MathHelper.FloatEquals(vertA.z, vertC.z, 0.05f))
            {
                if (vertA.y < vertC.y)
                {
                    vertA.y = vertC.y - OverhangHeight;
                    vertA += sharedNormals[originalIndexA] * OverhangPullOutAmount;
                    foamVertC.y = foamY;

                    foamVertA = foamVertC + sharedNormals[originalIndexC] * FoamSize;
                }
                else
                {
                    vertC.y = vertA.y - OverhangHeight;
                    vertC += sharedNormals[originalIndexC] * OverhangPullOutAmount;
                    foamVertA.y = foamY;

                    foamVertC = foamVertA + sharedNormals[originalIndexA] * FoamSize;
                }
            }
            else if (MathHelper.FloatEquals(vertB.x, vertC.x, 0.05f) && MathHelper.FloatEquals(vertB.z, vertC.z, 0.05f))
            {
                if (vertB.y < vertC.y)
                {
                    vertB.y = vertC.y - OverhangHeight;
                    vertB += sharedNormals[originalIndexB] * OverhangPullOutAmount;
                    foamVertC.y = foamY;

                    foamVertB = foamVertC + sharedNormals[originalIndexC] * FoamSize;
                }
                else
                {
                    vertC.y = vertB.y - OverhangHeight;
                    vertC += sharedNormals[originalIndexC] * OverhangPullOutAmount;
                    foamVertB.y = foamY;

                    foamVertC = foamVertB + sharedNormals[originalIndexB] * FoamSize;
                }
            }

            // Values are written back after each triangle, so a later triangle that uses the same
            // vertex reads it in its moved state.
            sharedVertArr[originalIndexA] = vertA;
            sharedVertArr[originalIndexB] = vertB;
            sharedVertArr[originalIndexC] = vertC;

            foamVerts[originalIndexA] = foamVertA;
            foamVerts[originalIndexB] = foamVertB;
            foamVerts[originalIndexC] = foamVertC;
        }

        //To make sure there's no overhang past foam
        for (int i = 0; i < foamVerts.Length; i++)
        {
            // Flattens every foam vertex to foamY, including those placed along a normal that had
            // a y part.
            Vector3 vert = foamVerts[i];
            if (vert.y != foamY)
            {
                vert.y = foamY;
                foamVerts[i] = vert;
            }
        }

        Vector2[] foamUVs = foamMesh.uv;
        // Rotates each UV: x becomes 1 minus the old y and y becomes the old x. So (0.3, 0) turns
        // into (1, 0.3), and the surface-edge flag now sits in x.
        for (int i = 0; i < foamUVs.Length; i++)
        {
            Vector2 uv = foamUVs[i];
            float swap = uv.x;
            uv.x = 1f - uv.y;
            uv.y = swap;
            foamUVs[i] = uv;
        }
        foamMesh.uv = foamUVs;

        // Assigning the edited array replaces the welded positions. sharedFilter.sharedMesh is the
        // same mesh as newSharedMesh here, so its normals, tangents and bounds are recomputed from
        // the moved shape.
        newSharedMesh.vertices = sharedVertArr;

        sharedFilter.sharedMesh.RecalculateNormals();
        sharedFilter.sharedMesh.RecalculateTangents();
        sharedFilter.sharedMesh.RecalculateBounds();

        foamMesh.vertices = foamVerts;

        foamFilter.sharedMesh.RecalculateNormals();
        foamFilter.sharedMesh.RecalculateTangents();
        foamFilter.sharedMesh.RecalculateBounds();

        // The clone is removed at once with DestroyImmediate, and the source is hidden so only the
        // converted instance shows.
        DestroyImmediate(inputClone);
        gameObject.SetActive(false);
    }
}
