// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode, SceneUtility): scenes are made by the host's Engine.SceneBuilder.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum LocalPhysicsMode { None = 0, Physics2D = 1, Physics3D = 2 }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
        public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode) { loadSceneMode = mode; localPhysicsMode = physicsMode; }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        SceneManager.SceneInfo Info => SceneManager.GetInfo(m_Handle);

        public int handle => m_Handle;
        public string name { get => Info?.name; set { var i = Info; if (i != null) i.name = value; } }
        public string path => Info?.path ?? "";
        public int buildIndex => Info?.buildIndex ?? -1;
        public bool isLoaded => Info?.loaded ?? false;
        public bool isDirty => false;
        public bool isSubScene { get; set; }
        public int rootCount { get { int n = 0; foreach (var _ in Engine.RootsOfScene(m_Handle)) n++; return n; } }
        public bool IsValid() => Info != null;
        public GameObject[] GetRootGameObjects() => new List<GameObject>(Engine.RootsOfScene(m_Handle)).ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(Engine.RootsOfScene(m_Handle));
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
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

        public static int sceneCount => s_Loaded.Count;
        public static int loadedSceneCount => s_Loaded.Count;
        public static int sceneCountInBuildSettings => Engine.BuildScenes.Count;

        public static Scene GetActiveScene() => new Scene(s_Active);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded || scene.m_Handle == s_DontDestroy) return false;
            var old = GetActiveScene();
            s_Active = scene.m_Handle;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Loaded.Count) throw new ArgumentException("Index out of range");
            return new Scene(s_Loaded[index]);
        }
        public static Scene GetSceneByName(string name)
        {
            foreach (var h in s_Loaded) if (s_Infos[h].name == name || s_Infos[h].path == name) return new Scene(h);
            return default;
        }
        public static Scene GetSceneByPath(string scenePath) => GetSceneByName(scenePath);
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var h in s_Loaded) if (s_Infos[h].buildIndex == buildIndex) return new Scene(h);
            return default;
        }
        public static Scene CreateScene(string sceneName)
        {
            var i = NewScene(sceneName, -1, "");
            s_Loaded.Add(i.handle);
            return new Scene(i.handle);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || !scene.IsValid() || go.transform.parent != null) return;
            Engine.SetSceneRecursive(go, scene.m_Handle);
        }

        static bool CheckBuild(string name)
        {
            if (Engine.BuildScenes.Count == 0 || IndexOf(name) >= 0) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }
        static string NameAt(int index)
        {
            if (index >= 0 && index < Engine.BuildScenes.Count) return Engine.BuildScenes[index];
            Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
            return null;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!CheckBuild(sceneName)) return;
            s_Pending.Add(new PendingLoad { name = NameOf(sceneName), mode = mode });
        }
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { LoadScene(sceneName, parameters.loadSceneMode); return default; }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { var n = NameAt(sceneBuildIndex); if (n != null) LoadScene(n, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!CheckBuild(sceneName)) return null;
            var op = new AsyncOperation();
            s_Pending.Add(new PendingLoad { name = NameOf(sceneName), mode = mode, op = op });
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { var n = NameAt(sceneBuildIndex); return n == null ? null : LoadSceneAsync(n, mode); }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(NameOf(sceneName)));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded || s_Loaded.Count <= 1) return null;
            Unload(scene.m_Handle);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
        [Obsolete] public static bool UnloadScene(string sceneName) => UnloadSceneAsync(sceneName) != null;
        [Obsolete] public static bool UnloadScene(Scene scene) => UnloadSceneAsync(scene) != null;

        static void Unload(int handle)
        {
            foreach (var go in new List<GameObject>(Engine.RootsOfScene(handle))) Engine.DestroyNow(go);
            s_Infos[handle].loaded = false;
            s_Loaded.Remove(handle);
            if (s_Active == handle && s_Loaded.Count > 0)
            {
                s_Active = s_Loaded[0];
                activeSceneChanged?.Invoke(new Scene(handle), new Scene(s_Active));
            }
            sceneUnloaded?.Invoke(new Scene(handle));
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
        public static string GetScenePathByBuildIndex(int buildIndex)
            => buildIndex >= 0 && buildIndex < Engine.BuildScenes.Count ? SceneManager.PathOf(Engine.BuildScenes[buildIndex]) : "";
        public static int GetBuildIndexByScenePath(string scenePath)
        {
            for (int i = 0; i < Engine.BuildScenes.Count; i++)
                if (SceneManager.PathOf(Engine.BuildScenes[i]) == scenePath || Engine.BuildScenes[i] == scenePath) return i;
            return -1;
        }
    }
}
