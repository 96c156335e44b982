// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode, SceneUtility): scenes are made by the host's Engine.SceneBuilder.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        SceneManager.SceneInfo Info => SceneManager.GetInfo(m_Handle);
        public string name { get => Info?.name; set { var i = Info; if (i != null) i.name = value; } }
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name ?? "";
    }

    public static class SceneManager
    {
        internal sealed class SceneInfo { public int handle; public string name, path; public int buildIndex; public bool loaded; }
        sealed class PendingLoad { public string name; public LoadSceneMode mode; public AsyncOperation op; }

        static readonly Dictionary<int, SceneInfo> s_Infos = new Dictionary<int, SceneInfo>();
        static readonly List<int> s_Loaded = new List<int>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static int s_NextHandle, s_Active, s_Loading, s_DontDestroy;

        static SceneManager() { ResetScenes(); }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static SceneInfo GetInfo(int handle) => handle != 0 && s_Infos.TryGetValue(handle, out var i) ? i : null;
        internal static int TargetSceneHandle => s_Loading != 0 ? s_Loading : s_Active;
        internal static int DontDestroyOnLoadHandle
        {
            get
            {
                if (s_DontDestroy == 0) s_DontDestroy = NewScene("DontDestroyOnLoad", -1, "").handle;
                return s_DontDestroy;
            }
        }
        static SceneInfo NewScene(string name, int buildIndex, string path)
        {
            var i = new SceneInfo { handle = ++s_NextHandle, name = name, buildIndex = buildIndex, path = path, loaded = true };
            s_Infos[i.handle] = i;
            return i;
        }
        internal static string PathOf(string name) => "Assets/Scenes/" + name + ".unity";
        static int IndexOf(string name)
        {
            var list = Engine.BuildScenes;
            for (int i = 0; i < list.Count; i++)
                if (list[i] == name || PathOf(list[i]) == name || list[i].EndsWith("/" + name)) return i;
            return -1;
        }
        static string NameOf(string nameOrPath)
        {
            int i = IndexOf(nameOrPath);
            if (i >= 0) return Engine.BuildScenes[i];
            var n = nameOrPath;
            int slash = n.LastIndexOf('/');
            if (slash >= 0) n = n.Substring(slash + 1);
            if (n.EndsWith(".unity")) n = n.Substring(0, n.Length - 6);
            return n;
        }

        internal static void ResetScenes()
        {
            s_Infos.Clear(); s_Loaded.Clear(); s_Pending.Clear();
            s_NextHandle = 0; s_Loading = 0; s_DontDestroy = 0;
            var first = NewScene("", -1, "");
            s_Loaded.Add(first.handle);
            s_Active = first.handle;
        }
        public static int sceneCountInBuildSettings => Engine.BuildScenes.Count;

        public static Scene GetActiveScene() => new Scene(s_Active);

        static bool CheckBuild(string name)
        {
            // With an empty build scene list any name is accepted here; Unity checks every name
            // against the build settings and, for a scene that isn't listed, logs this error and
            // returns null from LoadSceneAsync.
            if (Engine.BuildScenes.Count == 0 || IndexOf(name) >= 0) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!CheckBuild(sceneName)) return null;
            var op = new AsyncOperation();
            s_Pending.Add(new PendingLoad { name = NameOf(sceneName), mode = mode, op = op });
            return op;
        }

        // Called by Engine.Step at the start of a frame: loads what LoadScene/LoadSceneAsync asked for.
        internal static void ProcessPendingLoads()
        {
            while (s_Pending.Count > 0)
            {
                var p = s_Pending[0];
                if (p.op != null && !p.op.allowSceneActivation) { p.op.SetProgress(0.9f); return; }
                s_Pending.RemoveAt(0);
                LoadNow(p.name, p.mode);
                p.op?.Complete();
            }
        }

        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            var oldActive = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in new List<GameObject>(Engine.LiveGameObjects()))
                    if (go.transform.parent == null && go.m_SceneHandle != s_DontDestroy) Engine.DestroyNow(go);
                Engine.SweepOrphanAssets();
                foreach (var h in s_Loaded.ToArray())
                {
                    s_Infos[h].loaded = false;
                    s_Loaded.Remove(h);
                    sceneUnloaded?.Invoke(new Scene(h));
                }
            }
            var info = NewScene(name, IndexOf(name), PathOf(name));
            s_Loaded.Add(info.handle);
            if (mode == LoadSceneMode.Single)
            {
                s_Active = info.handle;
                Time.s_LevelLoadTime = Time.s_Time;
            }
            int prevLoading = s_Loading;
            s_Loading = info.handle;
            Engine.BeginSuspend();
            try { Engine.SceneBuilder?.Invoke(name); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                s_Loading = prevLoading;
                Engine.EndSuspend();
            }
            var scene = new Scene(info.handle);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(oldActive, scene);
            sceneLoaded?.Invoke(scene, mode);
        }
    }

    public static class SceneUtility
    {
        /// <summary>
        /// The path is always formed as Assets/Scenes/&lt;name&gt;.unity from the build scene name,
        /// whereas Unity returns the path stored for that index in the build settings; an index out
        /// of range gives an empty string in both.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex)
            => buildIndex >= 0 && buildIndex < Engine.BuildScenes.Count ? SceneManager.PathOf(Engine.BuildScenes[buildIndex]) : "";
    }
}
