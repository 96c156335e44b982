// Stand-in for UnityEngine's Material, Shader and MaterialPropertyBlock (properties kept in dictionaries, nothing drawn), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Property storage shared by Material, MaterialPropertyBlock and Shader globals.</summary>
    internal sealed class PropertyStore
    {
        public readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        public readonly Dictionary<int, int> Ints = new Dictionary<int, int>();
        public readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        public readonly Dictionary<int, Vector4> Vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Matrix4x4> Matrices = new Dictionary<int, Matrix4x4>();
        public readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();
        public readonly Dictionary<int, Vector2> TexOffsets = new Dictionary<int, Vector2>();
        public readonly Dictionary<int, Vector2> TexScales = new Dictionary<int, Vector2>();
        public readonly Dictionary<int, float[]> FloatArrays = new Dictionary<int, float[]>();
        public readonly Dictionary<int, Vector4[]> VectorArrays = new Dictionary<int, Vector4[]>();
        public readonly Dictionary<int, Color[]> ColorArrays = new Dictionary<int, Color[]>();
        public readonly Dictionary<int, Matrix4x4[]> MatrixArrays = new Dictionary<int, Matrix4x4[]>();
        public readonly HashSet<string> Keywords = new HashSet<string>();

        public bool Has(int id) => Floats.ContainsKey(id) || Ints.ContainsKey(id) || Colors.ContainsKey(id) || Vectors.ContainsKey(id)
            || Matrices.ContainsKey(id) || Textures.ContainsKey(id) || TexOffsets.ContainsKey(id) || TexScales.ContainsKey(id)
            || FloatArrays.ContainsKey(id) || VectorArrays.ContainsKey(id) || ColorArrays.ContainsKey(id) || MatrixArrays.ContainsKey(id);

        public bool IsEmpty => Floats.Count + Ints.Count + Colors.Count + Vectors.Count + Matrices.Count + Textures.Count + TexOffsets.Count
            + TexScales.Count + FloatArrays.Count + VectorArrays.Count + ColorArrays.Count + MatrixArrays.Count == 0;

        public void CopyFrom(PropertyStore o)
        {
            Clear();
            foreach (var kv in o.Floats) Floats[kv.Key] = kv.Value;
            foreach (var kv in o.Ints) Ints[kv.Key] = kv.Value;
            foreach (var kv in o.Colors) Colors[kv.Key] = kv.Value;
            foreach (var kv in o.Vectors) Vectors[kv.Key] = kv.Value;
            foreach (var kv in o.Matrices) Matrices[kv.Key] = kv.Value;
            foreach (var kv in o.Textures) Textures[kv.Key] = kv.Value;
            foreach (var kv in o.TexOffsets) TexOffsets[kv.Key] = kv.Value;
            foreach (var kv in o.TexScales) TexScales[kv.Key] = kv.Value;
            foreach (var kv in o.FloatArrays) FloatArrays[kv.Key] = (float[])kv.Value.Clone();
            foreach (var kv in o.VectorArrays) VectorArrays[kv.Key] = (Vector4[])kv.Value.Clone();
            foreach (var kv in o.ColorArrays) ColorArrays[kv.Key] = (Color[])kv.Value.Clone();
            foreach (var kv in o.MatrixArrays) MatrixArrays[kv.Key] = (Matrix4x4[])kv.Value.Clone();
            foreach (var k in o.Keywords) Keywords.Add(k);
        }

        public void Clear()
        {
            Floats.Clear(); Ints.Clear(); Colors.Clear(); Vectors.Clear(); Matrices.Clear(); Textures.Clear(); TexOffsets.Clear(); TexScales.Clear();
            FloatArrays.Clear(); VectorArrays.Clear(); ColorArrays.Clear(); MatrixArrays.Clear(); Keywords.Clear();
        }

        // Reading a float that was stored as an int (or the reverse) gives the value back, as on a shader.
        public float GetFloat(int id) => Floats.TryGetValue(id, out var f) ? f : Ints.TryGetValue(id, out var i) ? i : 0f;
        public int GetInt(int id) => Ints.TryGetValue(id, out var i) ? i : Floats.TryGetValue(id, out var f) ? (int)f : 0;
        public void SetFloat(int id, float v) { Floats[id] = v; Ints.Remove(id); }
        public void SetInt(int id, int v) { Ints[id] = v; Floats.Remove(id); }
        public Color GetColor(int id) => Colors.TryGetValue(id, out var c) ? c : Vectors.TryGetValue(id, out var v) ? new Color(v.x, v.y, v.z, v.w) : new Color(0, 0, 0, 0);
        public Vector4 GetVector(int id) => Vectors.TryGetValue(id, out var v) ? v : Colors.TryGetValue(id, out var c) ? new Vector4(c.r, c.g, c.b, c.a) : new Vector4(0, 0, 0, 0);
        public void SetColor(int id, Color c) { Colors[id] = c; Vectors.Remove(id); }
        public void SetVector(int id, Vector4 v) { Vectors[id] = v; Colors.Remove(id); }

        public static T[] Arr<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        public static T[] Arr<T>(List<T> a) => a == null ? new T[0] : a.ToArray();
        public static T[] Get<T>(Dictionary<int, T[]> d, int id) => d.TryGetValue(id, out var a) ? (T[])a.Clone() : null;
        public static void Fill<T>(Dictionary<int, T[]> d, int id, List<T> into) { into.Clear(); if (d.TryGetValue(id, out var a)) into.AddRange(a); }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly List<string> s_names = new List<string>();
        static readonly Dictionary<string, Shader> s_found = new Dictionary<string, Shader>();
        internal static readonly PropertyStore Globals = new PropertyStore();

        public static int PropertyToID(string name)
        {
            name = name ?? "";
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out int id)) { id = s_names.Count + 1; s_ids[name] = id; s_names.Add(name); }
                return id;
            }
        }
        internal static string IDToName(int id) { lock (s_ids) return id >= 1 && id <= s_names.Count ? s_names[id - 1] : null; }

        public Shader() { }
        internal Shader(string shaderName) { name = shaderName; }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_found)
            {
                if (!s_found.TryGetValue(name, out var s) || s == null) { s = new Shader(name); s_found[name] = s; }
                return s;
            }
        }

        public int maximumLOD { get; set; } = -1;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        public static string globalRenderPipeline { get; set; } = "";
        public bool isSupported => true;
        public int renderQueue { get; set; } = 2000;
        public int passCount => 1;
        public static void WarmupAllShaders() { }

        public static void EnableKeyword(string keyword) { if (keyword != null) Globals.Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { if (keyword != null) Globals.Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) => keyword != null && Globals.Keywords.Contains(keyword);

        public static void SetGlobalFloat(string name, float value) => Globals.SetFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) => Globals.SetFloat(nameID, value);
        public static void SetGlobalInt(string name, int value) => Globals.SetInt(PropertyToID(name), value);
        public static void SetGlobalInt(int nameID, int value) => Globals.SetInt(nameID, value);
        public static void SetGlobalColor(string name, Color value) => Globals.SetColor(PropertyToID(name), value);
        public static void SetGlobalColor(int nameID, Color value) => Globals.SetColor(nameID, value);
        public static void SetGlobalVector(string name, Vector4 value) => Globals.SetVector(PropertyToID(name), value);
        public static void SetGlobalVector(int nameID, Vector4 value) => Globals.SetVector(nameID, value);
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => Globals.Matrices[PropertyToID(name)] = value;
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => Globals.Matrices[nameID] = value;
        public static void SetGlobalTexture(string name, Texture value) => Globals.Textures[PropertyToID(name)] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => Globals.Textures[nameID] = value;
        public static void SetGlobalFloatArray(string name, float[] values) => Globals.FloatArrays[PropertyToID(name)] = PropertyStore.Arr(values);
        public static void SetGlobalFloatArray(string name, List<float> values) => Globals.FloatArrays[PropertyToID(name)] = PropertyStore.Arr(values);
        public static void SetGlobalFloatArray(int nameID, float[] values) => Globals.FloatArrays[nameID] = PropertyStore.Arr(values);
        public static void SetGlobalFloatArray(int nameID, List<float> values) => Globals.FloatArrays[nameID] = PropertyStore.Arr(values);
        public static void SetGlobalVectorArray(string name, Vector4[] values) => Globals.VectorArrays[PropertyToID(name)] = PropertyStore.Arr(values);
        public static void SetGlobalVectorArray(string name, List<Vector4> values) => Globals.VectorArrays[PropertyToID(name)] = PropertyStore.Arr(values);
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) => Globals.VectorArrays[nameID] = PropertyStore.Arr(values);
        public static void SetGlobalVectorArray(int nameID, List<Vector4> values) => Globals.VectorArrays[nameID] = PropertyStore.Arr(values);
        public static void SetGlobalMatrixArray(string name, Matrix4x4[] values) => Globals.MatrixArrays[PropertyToID(name)] = PropertyStore.Arr(values);
        public static void SetGlobalMatrixArray(int nameID, Matrix4x4[] values) => Globals.MatrixArrays[nameID] = PropertyStore.Arr(values);

        public static float GetGlobalFloat(string name) => Globals.GetFloat(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => Globals.GetFloat(nameID);
        public static int GetGlobalInt(string name) => Globals.GetInt(PropertyToID(name));
        public static int GetGlobalInt(int nameID) => Globals.GetInt(nameID);
        public static Color GetGlobalColor(string name) => Globals.GetColor(PropertyToID(name));
        public static Color GetGlobalColor(int nameID) => Globals.GetColor(nameID);
        public static Vector4 GetGlobalVector(string name) => Globals.GetVector(PropertyToID(name));
        public static Vector4 GetGlobalVector(int nameID) => Globals.GetVector(nameID);
        public static Matrix4x4 GetGlobalMatrix(string name) => Globals.Matrices.TryGetValue(PropertyToID(name), out var m) ? m : Matrix4x4.identity;
        public static Texture GetGlobalTexture(string name) => Globals.Textures.TryGetValue(PropertyToID(name), out var t) ? t : null;
        public static Texture GetGlobalTexture(int nameID) => Globals.Textures.TryGetValue(nameID, out var t) ? t : null;
        public static float[] GetGlobalFloatArray(string name) => PropertyStore.Get(Globals.FloatArrays, PropertyToID(name));
        public static Vector4[] GetGlobalVectorArray(string name) => PropertyStore.Get(Globals.VectorArrays, PropertyToID(name));
        public static Vector4[] GetGlobalVectorArray(int nameID) => PropertyStore.Get(Globals.VectorArrays, nameID);
    }

    public class Material : Object
    {
        PropertyStore m_Props = new PropertyStore();
        int m_PropsOwner;
        // Instantiate copies a material shallowly: the copy takes its own property store on first use.
        internal PropertyStore Props
        {
            get
            {
                if (m_PropsOwner != GetInstanceID()) { var p = new PropertyStore(); p.CopyFrom(m_Props); m_Props = p; m_PropsOwner = GetInstanceID(); }
                return m_Props;
            }
        }
        Shader _shader;
        [NonSerialized] internal Renderer m_OwnerRenderer; // set on copies made by Renderer.material

        static readonly int s_Color = Shader.PropertyToID("_Color");
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        public Material(Shader shader) { _shader = shader; }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            _shader = source._shader;
            Props.CopyFrom(source.Props);
            _renderQueue = source._renderQueue;
            enableInstancing = source.enableInstancing;
            globalIlluminationFlags = source.globalIlluminationFlags;
            doubleSidedGI = source.doubleSidedGI;
            name = source.name;
        }
        public Material() : this((Shader)null) { }

        public Shader shader { get => _shader; set => _shader = value; }

        int _renderQueue = -1;
        public int renderQueue { get => _renderQueue >= 0 ? _renderQueue : (_shader != null ? _shader.renderQueue : 2000); set => _renderQueue = value; }
        public int rawRenderQueue => _renderQueue;
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public int passCount => 1;

        public string[] shaderKeywords
        {
            get { var a = new string[Props.Keywords.Count]; Props.Keywords.CopyTo(a); return a; }
            set { Props.Keywords.Clear(); if (value != null) foreach (var k in value) Props.Keywords.Add(k); }
        }
        public void EnableKeyword(string keyword) { if (keyword != null) Props.Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { if (keyword != null) Props.Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) => keyword != null && Props.Keywords.Contains(keyword);

        public Color color { get => GetColor(s_Color); set => SetColor(s_Color, value); }
        public Texture mainTexture { get => GetTexture(s_MainTex); set => SetTexture(s_MainTex, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(s_MainTex); set => SetTextureOffset(s_MainTex, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(s_MainTex); set => SetTextureScale(s_MainTex, value); }

        // Known built-in properties that every stand-in shader reports, plus anything that was set.
        static readonly HashSet<string> s_known = new HashSet<string> { "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_Metallic", "_BumpMap", "_EmissionColor", "_TintColor" };
        public bool HasProperty(string name) => name != null && (s_known.Contains(name) || Props.Has(Shader.PropertyToID(name)));
        public bool HasProperty(int nameID) => Props.Has(nameID) || (Shader.IDToName(nameID) is string n && s_known.Contains(n));

        public void SetFloat(string name, float value) => Props.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Props.SetFloat(nameID, value);
        public float GetFloat(string name) => Props.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Props.GetFloat(nameID);
        public void SetInt(string name, int value) => Props.SetInt(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => Props.SetInt(nameID, value);
        public int GetInt(string name) => Props.GetInt(Shader.PropertyToID(name));
        public int GetInt(int nameID) => Props.GetInt(nameID);
        public void SetInteger(string name, int value) => SetInt(name, value);
        public int GetInteger(string name) => GetInt(name);
        public void SetColor(string name, Color value) => Props.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Props.SetColor(nameID, value);
        public Color GetColor(string name) => Props.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Props.GetColor(nameID);
        public void SetVector(string name, Vector4 value) => Props.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Props.SetVector(nameID, value);
        public Vector4 GetVector(string name) => Props.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => Props.GetVector(nameID);
        public void SetMatrix(string name, Matrix4x4 value) => Props.Matrices[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => Props.Matrices[nameID] = value;
        public Matrix4x4 GetMatrix(string name) => Props.Matrices.TryGetValue(Shader.PropertyToID(name), out var m) ? m : Matrix4x4.identity;
        public Matrix4x4 GetMatrix(int nameID) => Props.Matrices.TryGetValue(nameID, out var m) ? m : Matrix4x4.identity;
        public void SetTexture(string name, Texture value) => Props.Textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => Props.Textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Props.Textures.TryGetValue(nameID, out var t) ? t : null;
        public bool HasTexture(string name) => Props.Textures.ContainsKey(Shader.PropertyToID(name));
        public void SetTextureOffset(string name, Vector2 value) => Props.TexOffsets[Shader.PropertyToID(name)] = value;
        public void SetTextureOffset(int nameID, Vector2 value) => Props.TexOffsets[nameID] = value;
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));
        public Vector2 GetTextureOffset(int nameID) => Props.TexOffsets.TryGetValue(nameID, out var v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => Props.TexScales[Shader.PropertyToID(name)] = value;
        public void SetTextureScale(int nameID, Vector2 value) => Props.TexScales[nameID] = value;
        public Vector2 GetTextureScale(string name) => GetTextureScale(Shader.PropertyToID(name));
        public Vector2 GetTextureScale(int nameID) => Props.TexScales.TryGetValue(nameID, out var v) ? v : Vector2.one;

        public void SetFloatArray(string name, float[] values) => Props.FloatArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetFloatArray(string name, List<float> values) => Props.FloatArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetFloatArray(int nameID, float[] values) => Props.FloatArrays[nameID] = PropertyStore.Arr(values);
        public void SetVectorArray(string name, Vector4[] values) => Props.VectorArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetVectorArray(string name, List<Vector4> values) => Props.VectorArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetVectorArray(int nameID, Vector4[] values) => Props.VectorArrays[nameID] = PropertyStore.Arr(values);
        public void SetVectorArray(int nameID, List<Vector4> values) => Props.VectorArrays[nameID] = PropertyStore.Arr(values);
        public void SetColorArray(string name, Color[] values) => Props.ColorArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetColorArray(string name, List<Color> values) => Props.ColorArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetColorArray(int nameID, Color[] values) => Props.ColorArrays[nameID] = PropertyStore.Arr(values);
        public void SetColorArray(int nameID, List<Color> values) => Props.ColorArrays[nameID] = PropertyStore.Arr(values);
        public void SetMatrixArray(string name, Matrix4x4[] values) => Props.MatrixArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetMatrixArray(string name, List<Matrix4x4> values) => Props.MatrixArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public float[] GetFloatArray(string name) => PropertyStore.Get(Props.FloatArrays, Shader.PropertyToID(name));
        public Vector4[] GetVectorArray(string name) => PropertyStore.Get(Props.VectorArrays, Shader.PropertyToID(name));
        public void GetVectorArray(string name, List<Vector4> values) => PropertyStore.Fill(Props.VectorArrays, Shader.PropertyToID(name), values);
        public Color[] GetColorArray(string name) => PropertyStore.Get(Props.ColorArrays, Shader.PropertyToID(name));
        public Matrix4x4[] GetMatrixArray(string name) => PropertyStore.Get(Props.MatrixArrays, Shader.PropertyToID(name));

        public bool SetPass(int pass) => pass >= 0 && pass < passCount;
        public int FindPass(string passName) => -1;
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => defaultValue;
        public void SetOverrideTag(string tag, string val) { }
        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            Props.CopyFrom(mat.Props);
        }
        public void Lerp(Material start, Material end, float t)
        {
            Props.Clear();
            Props.CopyFrom(start.Props);
            foreach (var kv in end.Props.Floats) Props.SetFloat(kv.Key, start.Props.GetFloat(kv.Key) + (kv.Value - start.Props.GetFloat(kv.Key)) * t);
            foreach (var kv in end.Props.Colors) { var a = start.Props.GetColor(kv.Key); var b = kv.Value; Props.SetColor(kv.Key, new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t)); }
        }
    }

    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore Props = new PropertyStore();
        public bool isEmpty => Props.IsEmpty;
        public void Clear() => Props.Clear();

        public void SetFloat(string name, float value) => Props.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Props.SetFloat(nameID, value);
        public float GetFloat(string name) => Props.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Props.GetFloat(nameID);
        public void SetInt(string name, int value) => Props.SetInt(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => Props.SetInt(nameID, value);
        public int GetInt(string name) => Props.GetInt(Shader.PropertyToID(name));
        public void SetColor(string name, Color value) => Props.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Props.SetColor(nameID, value);
        public Color GetColor(string name) => Props.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Props.GetColor(nameID);
        public void SetVector(string name, Vector4 value) => Props.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Props.SetVector(nameID, value);
        public Vector4 GetVector(string name) => Props.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => Props.GetVector(nameID);
        public void SetMatrix(string name, Matrix4x4 value) => Props.Matrices[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => Props.Matrices[nameID] = value;
        public Matrix4x4 GetMatrix(string name) => Props.Matrices.TryGetValue(Shader.PropertyToID(name), out var m) ? m : Matrix4x4.identity;
        public void SetTexture(string name, Texture value) => Props.Textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => Props.Textures[nameID] = value;
        public Texture GetTexture(string name) => Props.Textures.TryGetValue(Shader.PropertyToID(name), out var t) ? t : null;
        public Texture GetTexture(int nameID) => Props.Textures.TryGetValue(nameID, out var t) ? t : null;
        public void SetFloatArray(string name, float[] values) => Props.FloatArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetFloatArray(string name, List<float> values) => Props.FloatArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetVectorArray(string name, Vector4[] values) => Props.VectorArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetVectorArray(string name, List<Vector4> values) => Props.VectorArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetVectorArray(int nameID, Vector4[] values) => Props.VectorArrays[nameID] = PropertyStore.Arr(values);
        public void SetVectorArray(int nameID, List<Vector4> values) => Props.VectorArrays[nameID] = PropertyStore.Arr(values);
        public void SetMatrixArray(string name, Matrix4x4[] values) => Props.MatrixArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public float[] GetFloatArray(string name) => PropertyStore.Get(Props.FloatArrays, Shader.PropertyToID(name));
        public Vector4[] GetVectorArray(string name) => PropertyStore.Get(Props.VectorArrays, Shader.PropertyToID(name));
    }
}
