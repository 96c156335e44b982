// Stand-in for UnityEngine's Mesh, CombineInstance and BoneWeight (geometry that really holds its data), written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    /// <summary>
    /// Only the four bone indices are kept, while Unity's BoneWeight also carries weight0 to
    /// weight3.
    /// </summary>
    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector4[] _tangents = new Vector4[0];
        Color[] _colors = new Color[0];
        readonly Vector2[][] _uvs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        readonly List<int[]> _indices = new List<int[]> { new int[0] };
        readonly List<MeshTopology> _topologies = new List<MeshTopology> { MeshTopology.Triangles };
        BoneWeight[] _boneWeights = new BoneWeight[0];
        Matrix4x4[] _bindposes = new Matrix4x4[0];
        Bounds _bounds;
        [NonSerialized] internal MeshFilter m_OwnerFilter; // set on copies made by MeshFilter.mesh

        /// <summary>Bumped on every geometry change, so colliders can rebuild their caches.</summary>
        public int Version { get; private set; }
        void Touch() { Version++; }

        public Mesh() { }
        /// <summary>
        /// The format is stored but never checked against the vertex count, whereas in Unity a
        /// UInt16 mesh can hold at most 65535 vertices.
        /// </summary>
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public int vertexCount => _vertices.Length;

        public Bounds bounds { get => _bounds; set { _bounds = value; Touch(); } }

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                var v = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                if (v.Length != _vertices.Length) ResizeChannels(v.Length);
                _vertices = v;
                Touch();
            }
        }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set { _normals = Channel(value); Touch(); } }
        public Vector4[] tangents { get => (Vector4[])_tangents.Clone(); set { _tangents = Channel(value); Touch(); } }
        public Color[] colors { get => (Color[])_colors.Clone(); set { _colors = Channel(value); Touch(); } }
        public Vector2[] uv { get => GetUV(0); set => SetUV(0, value); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])_boneWeights.Clone(); set { _boneWeights = value == null ? new BoneWeight[0] : (BoneWeight[])value.Clone(); Touch(); } }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])_bindposes.Clone(); set { _bindposes = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone(); Touch(); } }

        Vector2[] GetUV(int ch) => (Vector2[])_uvs[ch].Clone();
        void SetUV(int ch, Vector2[] value) { _uvs[ch] = Channel(value); Touch(); }

        static T[] Channel<T>(T[] value) => value == null ? new T[0] : (T[])value.Clone();

        void ResizeChannels(int n)
        {
            if (_normals.Length > 0) Array.Resize(ref _normals, n);
            if (_tangents.Length > 0) Array.Resize(ref _tangents, n);
            if (_colors.Length > 0) Array.Resize(ref _colors, n);
            if (_boneWeights.Length > 0) Array.Resize(ref _boneWeights, n);
            for (int i = 0; i < _uvs.Length; i++) if (_uvs[i].Length > 0) Array.Resize(ref _uvs[i], n);
        }

        // ---- sub-meshes and indices ----
        public int subMeshCount
        {
            get => _indices.Count;
            set
            {
                if (value < 0) value = 0;
                while (_indices.Count > value) { _indices.RemoveAt(_indices.Count - 1); _topologies.RemoveAt(_topologies.Count - 1); }
                while (_indices.Count < value) { _indices.Add(new int[0]); _topologies.Add(MeshTopology.Triangles); }
                Touch();
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < _indices.Count; i++) if (_topologies[i] == MeshTopology.Triangles) all.AddRange(_indices[i]);
                return all.ToArray();
            }
            // This accepts any length and any index values without a check and resets the mesh to
            // one triangle submesh; Unity rejects a triangle array whose length is not a multiple
            // of three or whose indices point past the vertex count, and logs an error.
            set
            {
                _indices.Clear(); _topologies.Clear();
                _indices.Add(value == null ? new int[0] : (int[])value.Clone());
                _topologies.Add(MeshTopology.Triangles);
                RecalculateBoundsInternal();
                Touch();
            }
        }

        void CheckSub(int submesh)
        {
            if (submesh < 0 || submesh >= _indices.Count) throw new IndexOutOfRangeException("Mesh: submesh index " + submesh + " out of range (subMeshCount " + _indices.Count + ")");
        }

        public int[] GetTriangles(int submesh) { CheckSub(submesh); return _topologies[submesh] == MeshTopology.Triangles ? (int[])_indices[submesh].Clone() : new int[0]; }
        public int[] GetIndices(int submesh) { CheckSub(submesh); return (int[])_indices[submesh].Clone(); }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndicesInternal(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndicesInternal(indices, topology, submesh, calculateBounds, baseVertex);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndicesInternal(indices?.ToArray(), topology, submesh, calculateBounds, baseVertex);

        void SetIndicesInternal(int[] idx, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex)
        {
            if (submesh < 0) throw new IndexOutOfRangeException("Mesh: negative submesh index");
            // A submesh index past the end grows subMeshCount to fit, while Unity's SetTriangles
            // and SetIndices report an error for an index at or beyond subMeshCount and set
            // nothing.
            if (submesh >= _indices.Count) subMeshCount = submesh + 1;
            var copy = idx == null ? new int[0] : (int[])idx.Clone();
            if (baseVertex != 0) for (int i = 0; i < copy.Length; i++) copy[i] += baseVertex;
            _indices[submesh] = copy;
            _topologies[submesh] = topology;
            if (calculateBounds) RecalculateBoundsInternal();
            Touch();
        }

        // ---- List-based setters and getters ----
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => SetUV(channel, uvs?.ToArray());

        // ---- recalculation ----
        public void RecalculateBounds() { RecalculateBoundsInternal(); Touch(); }

        void RecalculateBoundsInternal()
        {
            if (_vertices.Length == 0) { _bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            for (int i = 1; i < _vertices.Length; i++)
            {
                var v = _vertices[i];
                if (v.x < min.x) min.x = v.x; if (v.y < min.y) min.y = v.y; if (v.z < min.z) min.z = v.z;
                if (v.x > max.x) max.x = v.x; if (v.y > max.y) max.y = v.y; if (v.z > max.z) max.z = v.z;
            }
            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            int n = _vertices.Length;
            var acc = new Vector3[n];
            for (int s = 0; s < _indices.Count; s++)
            {
                if (_topologies[s] != MeshTopology.Triangles) continue;
                var t = _indices[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int a = t[i], b = t[i + 1], c = t[i + 2];
                    if ((uint)a >= n || (uint)b >= n || (uint)c >= n) continue;
                    // Cross product length is twice the triangle area, so larger faces weigh more.
                    Vector3 fn = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                    acc[a] += fn; acc[b] += fn; acc[c] += fn;
                }
            }
            for (int i = 0; i < n; i++)
            {
                var v = acc[i];
                float len = (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
                acc[i] = len > 1e-20f ? new Vector3(v.x / len, v.y / len, v.z / len) : Vector3.zero;
            }
            _normals = acc;
            Touch();
        }

        public void RecalculateTangents()
        {
            int n = _vertices.Length;
            var uv0 = _uvs[0];
            var tan1 = new Vector3[n];
            var tan2 = new Vector3[n];
            if (uv0.Length == n)
            {
                for (int s = 0; s < _indices.Count; s++)
                {
                    if (_topologies[s] != MeshTopology.Triangles) continue;
                    var t = _indices[s];
                    for (int i = 0; i + 2 < t.Length; i += 3)
                    {
                        int a = t[i], b = t[i + 1], c = t[i + 2];
                        if ((uint)a >= n || (uint)b >= n || (uint)c >= n) continue;
                        Vector3 e1 = _vertices[b] - _vertices[a], e2 = _vertices[c] - _vertices[a];
                        float s1 = uv0[b].x - uv0[a].x, s2 = uv0[c].x - uv0[a].x;
                        float t1 = uv0[b].y - uv0[a].y, t2 = uv0[c].y - uv0[a].y;
                        float d = s1 * t2 - s2 * t1;
                        float r = Math.Abs(d) < 1e-20f ? 0f : 1f / d;
                        var sdir = new Vector3((t2 * e1.x - t1 * e2.x) * r, (t2 * e1.y - t1 * e2.y) * r, (t2 * e1.z - t1 * e2.z) * r);
                        var tdir = new Vector3((s1 * e2.x - s2 * e1.x) * r, (s1 * e2.y - s2 * e1.y) * r, (s1 * e2.z - s2 * e1.z) * r);
                        tan1[a] += sdir; tan1[b] += sdir; tan1[c] += sdir;
                        tan2[a] += tdir; tan2[b] += tdir; tan2[c] += tdir;
                    }
                }
            }
            var res = new Vector4[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 nn = i < _normals.Length ? _normals[i] : Vector3.zero;
                Vector3 tt = tan1[i] - nn * Vector3.Dot(nn, tan1[i]);
                float len = tt.magnitude;
                tt = len > 1e-20f ? tt / len : Vector3.zero;
                float w = Vector3.Dot(Vector3.Cross(nn, tan1[i]), tan2[i]) < 0f ? -1f : 1f;
                res[i] = new Vector4(tt.x, tt.y, tt.z, w);
            }
            _tangents = res;
            Touch();
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored, so every channel is emptied either way, while bindposes,
        /// indexFormat and name stay as they were; in Unity, passing true keeps the vertex
        /// attribute layout.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _tangents = new Vector4[0]; _colors = new Color[0];
            for (int i = 0; i < _uvs.Length; i++) _uvs[i] = new Vector2[0];
            _boneWeights = new BoneWeight[0];
            _indices.Clear(); _topologies.Clear();
            _indices.Add(new int[0]); _topologies.Add(MeshTopology.Triangles);
            _bounds = new Bounds(Vector3.zero, Vector3.zero);
            Touch();
        }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) => CombineMeshes(combine, mergeSubMeshes, useMatrices, false);
        /// <summary>
        /// hasLightmapData is ignored here, whereas Unity uses it to apply each CombineInstance's
        /// lightmap scale and offset to the second UV set.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tans = new List<Vector4>(); var cols = new List<Color>();
            var uvLists = new List<Vector2>[4]; for (int i = 0; i < 4; i++) uvLists[i] = new List<Vector2>();
            var bws = new List<BoneWeight>();
            bool anyNormals = false, anyTangents = false, anyColors = false, anyBW = false; var anyUV = new bool[4];
            var subs = new List<int[]>(); var tops = new List<MeshTopology>();
            var merged = new List<int>();
            foreach (var ci in combine ?? new CombineInstance[0])
            {
                var m = ci.mesh;
                if (ReferenceEquals(m, null)) continue;
                int baseV = verts.Count, count = m._vertices.Length;
                Matrix4x4 mat = ci.transform;
                for (int i = 0; i < count; i++) verts.Add(useMatrices ? RenderMath.MultiplyPoint(mat, m._vertices[i]) : m._vertices[i]);
                anyNormals |= m._normals.Length == count && count > 0;
                anyTangents |= m._tangents.Length == count && count > 0;
                anyColors |= m._colors.Length == count && count > 0;
                anyBW |= m._boneWeights.Length == count && count > 0;
                for (int i = 0; i < count; i++)
                {
                    Vector3 nn = i < m._normals.Length ? m._normals[i] : Vector3.zero;
                    norms.Add(useMatrices ? RenderMath.TransformNormal(mat, nn) : nn);
                    Vector4 t = i < m._tangents.Length ? m._tangents[i] : new Vector4(0, 0, 0, 0);
                    if (useMatrices) { var tv = RenderMath.MultiplyVector(mat, new Vector3(t.x, t.y, t.z)); float l = tv.magnitude; if (l > 1e-20f) tv /= l; t = new Vector4(tv.x, tv.y, tv.z, t.w); }
                    tans.Add(t);
                    cols.Add(i < m._colors.Length ? m._colors[i] : new Color(1, 1, 1, 1));
                    bws.Add(i < m._boneWeights.Length ? m._boneWeights[i] : default(BoneWeight));
                }
                for (int c = 0; c < 4; c++)
                {
                    var src = m._uvs[c];
                    anyUV[c] |= src.Length == count && count > 0;
                    for (int i = 0; i < count; i++) uvLists[c].Add(i < src.Length ? src[i] : Vector2.zero);
                }
                int subFirst = mergeSubMeshes ? 0 : Math.Max(0, ci.subMeshIndex);
                int subLast = mergeSubMeshes ? m._indices.Count - 1 : subFirst;
                if (!mergeSubMeshes && subFirst >= m._indices.Count) continue;
                for (int s = subFirst; s <= subLast; s++)
                {
                    var src = m._indices[s];
                    var dst = new int[src.Length];
                    for (int i = 0; i < src.Length; i++) dst[i] = src[i] + baseV;
                    // A mirroring matrix turns the winding, as Unity does when combining.
                    if (useMatrices && m._topologies[s] == MeshTopology.Triangles && RenderMath.Determinant3x3(mat) < 0f)
                        for (int i = 0; i + 2 < dst.Length; i += 3) { int tmp = dst[i]; dst[i] = dst[i + 1]; dst[i + 1] = tmp; }
                    if (mergeSubMeshes) merged.AddRange(dst);
                    else { subs.Add(dst); tops.Add(m._topologies[s]); }
                }
            }
            _vertices = verts.ToArray();
            _normals = anyNormals ? norms.ToArray() : new Vector3[0];
            _tangents = anyTangents ? tans.ToArray() : new Vector4[0];
            _colors = anyColors ? cols.ToArray() : new Color[0];
            _boneWeights = anyBW ? bws.ToArray() : new BoneWeight[0];
            for (int c = 0; c < 4; c++) _uvs[c] = anyUV[c] ? uvLists[c].ToArray() : new Vector2[0];
            for (int c = 4; c < _uvs.Length; c++) _uvs[c] = new Vector2[0];
            _indices.Clear(); _topologies.Clear();
            if (mergeSubMeshes) { _indices.Add(merged.ToArray()); _topologies.Add(MeshTopology.Triangles); }
            else { _indices.AddRange(subs); _topologies.AddRange(tops); if (_indices.Count == 0) { _indices.Add(new int[0]); _topologies.Add(MeshTopology.Triangles); } }
            RecalculateBoundsInternal();
            Touch();
        }

        /// <summary>A deep copy, as Unity makes for MeshFilter.mesh and Instantiate(mesh).</summary>
        internal Mesh CloneMesh()
        {
            var m = new Mesh();
            m.name = name;
            m._vertices = (Vector3[])_vertices.Clone(); m._normals = (Vector3[])_normals.Clone(); m._tangents = (Vector4[])_tangents.Clone();
            m._colors = (Color[])_colors.Clone(); m._boneWeights = (BoneWeight[])_boneWeights.Clone(); m._bindposes = (Matrix4x4[])_bindposes.Clone();
            for (int i = 0; i < _uvs.Length; i++) m._uvs[i] = (Vector2[])_uvs[i].Clone();
            m._indices.Clear(); m._topologies.Clear();
            foreach (var ix in _indices) m._indices.Add((int[])ix.Clone());
            m._topologies.AddRange(_topologies);
            m._bounds = _bounds; m.indexFormat = indexFormat;
            return m;
        }
    }
}
