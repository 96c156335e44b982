// Stand-in for UnityEngine's AssetBundle family, WWW, Caching and the IMGUI types GUIStyle/GUIStyleState/GUIContent (no bundles exist: loads fail with an error; IMGUI values kept), written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Existing bundle files become empty bundles kept in a static list, asset requests finish at
    /// once with no asset, and IMGUI styles keep their values and estimate text size.
    /// </summary>
    public class AssetBundle : Object
    {
        internal string m_Path;
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        public AssetBundle() { }

        /// <summary>Bundle files are not read here: a missing file gives null, an existing one an empty bundle.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var b = new AssetBundle { m_Path = path, name = Path.GetFileName(path) };
            s_Loaded.Add(b);
            return b;
        }
        /// <summary>
        /// The crc and offset are ignored, whereas Unity checks the crc and reads from that offset.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path);
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) => LoadFromFile(path);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => AssetBundleCreateRequest.Done(LoadFromFile(path));
        /// <summary>
        /// Always gives a null asset, whereas Unity loads the named asset.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name) => AssetBundleRequest.Done(null);
        /// <summary>
        /// The flag is ignored, whereas Unity with true also destroys objects loaded from the
        /// bundle.
        /// </summary>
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
        internal static AssetBundleRequest Done(Object a) { var r = new AssetBundleRequest { asset = a }; r.Complete(); return r; }
    }

    /// <summary>The obsolete WWW: there is no network or bundle cache here, so every request ends at once with an error.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url) { error = "WWW is not available: no network access for '" + url + "'"; }

        public static WWW LoadFromCacheOrDownload(string url, int version) => LoadFromCacheOrDownload(url, version, 0u);
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
            => new WWW(url) { error = "Cannot load AssetBundle '" + url + "' (version " + version + "): asset bundles are not available" };

        public string error { get; private set; }
        public bool isDone => true;
        public string text => "";
        public AssetBundle assetBundle => null;
        public override bool keepWaiting => !isDone;
        public void Dispose() { }
    }

    public static class Caching
    {
        public static bool ready => true;
    }

    // ---------------- IMGUI values ----------------
    [Serializable]
    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0, 0, 0, 1);
    }

    [Serializable]
    public sealed class GUIContent
    {
        public string text { get; set; } = "";
        public GUIContent() { }
    }

    [Serializable]
    public sealed class GUIStyle
    {
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public GUIStyle() { }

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
        float LineWidth(string l)
        {
            float w = 0f;
            foreach (char c in l) w += c >= 0x2E80 ? EffectiveSize : EffectiveSize * 0.5f;
            return w;
        }
    }
}
