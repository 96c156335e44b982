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
        public void SetFloat(int id, float v) { Floats[id] = v; Ints.Remove(id); }
        public void SetInt(int id, int v) { Ints[id] = v; Floats.Remove(id); }
        public Color GetColor(int id) => Colors.TryGetValue(id, out var c) ? c : Vectors.TryGetValue(id, out var v) ? new Color(v.x, v.y, v.z, v.w) : new Color(0, 0, 0, 0);
        public void SetColor(int id, Color c) { Colors[id] = c; Vectors.Remove(id); }
        public void SetVector(int id, Vector4 v) { Vectors[id] = v; Colors.Remove(id); }

        public static T[] Arr<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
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

        public Shader() { }
        internal Shader(string shaderName) { name = shaderName; }

        /// <summary>
        /// Any non-empty name yields a shader, which is made on first request and reused
        /// afterwards, whereas Unity's Shader.Find returns null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_found)
            {
                if (!s_found.TryGetValue(name, out var s) || s == null) { s = new Shader(name); s_found[name] = s; }
                return s;
            }
        }
        /// <summary>
        /// This is settable here and starts at a fixed 2000, while Unity's Shader.renderQueue is
        /// read-only and comes from the shader itself.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public static void EnableKeyword(string keyword) { if (keyword != null) Globals.Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { if (keyword != null) Globals.Keywords.Remove(keyword); }

        public static void SetGlobalFloat(string name, float value) => Globals.SetFloat(PropertyToID(name), value);
        public static void SetGlobalInt(string name, int value) => Globals.SetInt(PropertyToID(name), value);
        public static void SetGlobalColor(string name, Color value) => Globals.SetColor(PropertyToID(name), value);
        public static void SetGlobalVector(string name, Vector4 value) => Globals.SetVector(PropertyToID(name), value);
        public static void SetGlobalTexture(string name, Texture value) => Globals.Textures[PropertyToID(name)] = value;
        public static void SetGlobalVectorArray(string name, Vector4[] values) => Globals.VectorArrays[PropertyToID(name)] = PropertyStore.Arr(values);

        public static float GetGlobalFloat(string name) => Globals.GetFloat(PropertyToID(name));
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

        int _renderQueue = -1;
        public int renderQueue { get => _renderQueue >= 0 ? _renderQueue : (_shader != null ? _shader.renderQueue : 2000); set => _renderQueue = value; }
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        /// <summary>
        /// There is always one pass, whatever the shader, and SetPass below only checks that the
        /// index is 0 and prepares nothing for drawing; in Unity both the pass count and what
        /// SetPass does come from the shader.
        /// </summary>
        public int passCount => 1;
        public void EnableKeyword(string keyword) { if (keyword != null) Props.Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { if (keyword != null) Props.Keywords.Remove(keyword); }

        public Color color { get => GetColor(s_Color); set => SetColor(s_Color, value); }
        public Texture mainTexture { get => GetTexture(s_MainTex); set => SetTexture(s_MainTex, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(s_MainTex); set => SetTextureOffset(s_MainTex, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(s_MainTex); set => SetTextureScale(s_MainTex, value); }

        // Known built-in properties that every stand-in shader reports, plus anything that was set.
        static readonly HashSet<string> s_known = new HashSet<string> { "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_Metallic", "_BumpMap", "_EmissionColor", "_TintColor" };
        public bool HasProperty(string name) => name != null && (s_known.Contains(name) || Props.Has(Shader.PropertyToID(name)));

        public void SetFloat(string name, float value) => Props.SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(string name) => Props.GetFloat(Shader.PropertyToID(name));
        public void SetInt(string name, int value) => Props.SetInt(Shader.PropertyToID(name), value);
        public void SetColor(string name, Color value) => Props.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Props.SetColor(nameID, value);
        public Color GetColor(string name) => Props.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Props.GetColor(nameID);
        public void SetVector(string name, Vector4 value) => Props.SetVector(Shader.PropertyToID(name), value);
        public void SetTexture(string name, Texture value) => Props.Textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => Props.Textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Props.Textures.TryGetValue(nameID, out var t) ? t : null;
        public void SetTextureOffset(int nameID, Vector2 value) => Props.TexOffsets[nameID] = value;
        public Vector2 GetTextureOffset(int nameID) => Props.TexOffsets.TryGetValue(nameID, out var v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => Props.TexScales[Shader.PropertyToID(name)] = value;
        public void SetTextureScale(int nameID, Vector2 value) => Props.TexScales[nameID] = value;
        public Vector2 GetTextureScale(string name) => GetTextureScale(Shader.PropertyToID(name));
        public Vector2 GetTextureScale(int nameID) => Props.TexScales.TryGetValue(nameID, out var v) ? v : Vector2.one;
        public void SetVectorArray(string name, Vector4[] values) => Props.VectorArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);
        public void SetColorArray(string name, Color[] values) => Props.ColorArrays[Shader.PropertyToID(name)] = PropertyStore.Arr(values);

        public bool SetPass(int pass) => pass >= 0 && pass < passCount;
    }

    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyStore Props = new PropertyStore();
        public void Clear() => Props.Clear();

        public void SetFloat(string name, float value) => Props.SetFloat(Shader.PropertyToID(name), value);
        public void SetVector(string name, Vector4 value) => Props.SetVector(Shader.PropertyToID(name), value);
    }
}
