// Stand-in for UnityEngine's AssetBundle family, WWW, Caching and the IMGUI types GUIStyle/GUIStyleState/GUIContent (no bundles exist: loads fail with an error; IMGUI values kept), written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal string m_Path;
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        public AssetBundle() { }
        public bool isStreamedSceneAssetBundle => false;

        /// <summary>Bundle files are not read here: a missing file gives null, an existing one an empty bundle.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var b = new AssetBundle { m_Path = path, name = Path.GetFileName(path) };
            s_Loaded.Add(b);
            return b;
        }
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path);
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) => LoadFromFile(path);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => AssetBundleCreateRequest.Done(LoadFromFile(path));
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => LoadFromFileAsync(path);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset) => LoadFromFileAsync(path);
        public static AssetBundle LoadFromMemory(byte[] binary) => null;
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => AssetBundleCreateRequest.Done(null);
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_Loaded.ToArray();
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { s_Loaded.Clear(); }

        public bool Contains(string name) => false;
        public string[] GetAllAssetNames() => new string[0];
        public string[] GetAllScenePaths() => new string[0];
        public Object LoadAsset(string name) => null;
        public Object LoadAsset(string name, Type type) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
        public AssetBundleRequest LoadAssetAsync(string name) => AssetBundleRequest.Done(null);
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => AssetBundleRequest.Done(null);
        public AssetBundleRequest LoadAssetAsync<T>(string name) => AssetBundleRequest.Done(null);
        public Object[] LoadAllAssets() => new Object[0];
        public AssetBundleRequest LoadAllAssetsAsync() => AssetBundleRequest.Done(null);
        public void Unload(bool unloadAllLoadedObjects) { s_Loaded.Remove(this); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; private set; }
        internal static AssetBundleCreateRequest Done(AssetBundle b) { var r = new AssetBundleCreateRequest { assetBundle = b }; r.Complete(); return r; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; private set; }
        public Object[] allAssets => asset != null ? new[] { asset } : new Object[0];
        internal static AssetBundleRequest Done(Object a) { var r = new AssetBundleRequest { asset = a }; r.Complete(); return r; }
    }

    /// <summary>The obsolete WWW: there is no network or bundle cache here, so every request ends at once with an error.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url) { this.url = url; error = "WWW is not available: no network access for '" + url + "'"; }
        public WWW(string url, byte[] postData) : this(url) { }
        public WWW(string url, WWWForm form) : this(url) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }

        public static WWW LoadFromCacheOrDownload(string url, int version) => LoadFromCacheOrDownload(url, version, 0u);
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
            => new WWW(url) { error = "Cannot load AssetBundle '" + url + "' (version " + version + "): asset bundles are not available" };
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc = 0u) => LoadFromCacheOrDownload(url, 0, crc);

        public string url { get; }
        public string error { get; private set; }
        public bool isDone => true;
        public float progress => 1f;
        public float uploadProgress => 1f;
        public int bytesDownloaded => 0;
        public byte[] bytes => new byte[0];
        public string text => "";
        public Texture2D texture => new Texture2D(2, 2);
        public AudioClip GetAudioClip() => null;
        public AssetBundle assetBundle => null;
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        public override bool keepWaiting => !isDone;
        public void LoadImageIntoTexture(Texture2D texture) { }
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");
        public void Dispose() { }
    }

    public sealed class WWWForm
    {
        readonly Dictionary<string, string> m_Fields = new Dictionary<string, string>();
        public void AddField(string fieldName, string value) => m_Fields[fieldName] = value;
        public void AddField(string fieldName, int i) => m_Fields[fieldName] = i.ToString();
        public void AddBinaryData(string fieldName, byte[] contents) { }
        public byte[] data => System.Text.Encoding.UTF8.GetBytes(string.Join("&", m_Fields));
    }

    public struct Hash128
    {
        public ulong u64_0, u64_1;
        public bool isValid => u64_0 != 0 || u64_1 != 0;
        public static Hash128 Parse(string hashString) { var h = new Hash128(); h.u64_0 = (ulong)(hashString ?? "").GetHashCode(); return h; }
        public override string ToString() => u64_0.ToString("x16") + u64_1.ToString("x16");
    }

    public static class Caching
    {
        public static bool ready => true;
        public static bool compressionEnabled { get; set; } = true;
        public static long spaceFree => long.MaxValue;
        public static long spaceOccupied => 0;
        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
        public static int expirationDelay { get; set; } = 150 * 24 * 3600;
        public static bool ClearCache() => true;
        public static bool IsVersionCached(string url, int version) => false;
        public static bool IsVersionCached(string url, Hash128 hash) => false;
    }

    // ---------------- IMGUI values ----------------
    [Serializable]
    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0, 0, 0, 1);
        public Texture2D background { get; set; }
    }

    [Serializable]
    public sealed class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, string tooltip) : this(text) { this.tooltip = tooltip ?? ""; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) : this(text) { this.image = image; }
        public GUIContent(GUIContent src) { if (src != null) { text = src.text; image = src.image; tooltip = src.tooltip; } }
    }

    [Serializable]
    public sealed class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public bool clipping { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public Vector2 contentOffset { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            hover = new GUIStyleState { textColor = other.hover.textColor, background = other.hover.background };
            active = new GUIStyleState { textColor = other.active.textColor, background = other.active.background };
            focused = new GUIStyleState { textColor = other.focused.textColor, background = other.focused.background };
        }

        float EffectiveSize => fontSize > 0 ? fontSize : (font != null && font.fontSize > 0 ? font.fontSize : 13);
        public float lineHeight => (float)Math.Ceiling(EffectiveSize * 1.15f);

        /// <summary>Estimated text size: half an em per character (a full em for wide CJK), one line height per line.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string t = content?.text ?? "";
            var lines = t.Replace("\r", "").Split('\n');
            float w = 0f;
            foreach (var l in lines) w = Math.Max(w, LineWidth(l));
            float h = lines.Length * lineHeight;
            int hp = padding != null ? padding.horizontal : 0, vp = padding != null ? padding.vertical : 0;
            return new Vector2(fixedWidth > 0 ? fixedWidth : w + hp, fixedHeight > 0 ? fixedHeight : h + vp);
        }
        public float CalcHeight(GUIContent content, float width)
        {
            if (!wordWrap || width <= 0f) return CalcSize(content).y;
            float total = 0f;
            foreach (var l in (content?.text ?? "").Replace("\r", "").Split('\n'))
                total += Math.Max(1f, (float)Math.Ceiling(LineWidth(l) / width)) * lineHeight;
            return total;
        }
        public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth) { maxWidth = CalcSize(content).x; minWidth = Math.Min(maxWidth, EffectiveSize); }
        float LineWidth(string l)
        {
            float w = 0f;
            foreach (char c in l) w += c >= 0x2E80 ? EffectiveSize : EffectiveSize * 0.5f;
            return w;
        }
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public static implicit operator GUIStyle(string str) => new GUIStyle { name = str };
    }
}
