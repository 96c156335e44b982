// Stand-in for UnityEngine.AddressableAssets (Addressables, AssetReference, AssetReferenceT<T>): keys resolve through the Provider hook, else Resources.Load; operations complete at once, Failed when nothing is found. Written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
        IEnumerable<object> Keys { get; }
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.AddressableAssets.ResourceLocators;

    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public Type Type { get; }
        public InvalidKeyException(object key, Type type) : base("No Location found for Key=" + key + ", Type=" + type) { Key = key; Type = type; }
    }

    public static class Addressables
    {
        /// <summary>The host's resolver for keys (a GUID string, an address or an AssetReference's RuntimeKey). Null or returning null falls back to Resources.Load.</summary>
        public static Func<object, Type, Object> Provider;

        sealed class Locator : IResourceLocator
        {
            public string LocatorId => "StandIn";
            public IEnumerable<object> Keys => new object[0];
        }

        static readonly HashSet<GameObject> s_Instances = new HashSet<GameObject>();
        public static string BuildPath => "Library/com.unity.addressables/aa";
        public static string RuntimePath => Application.streamingAssetsPath + "/aa";
        public static IEnumerable<IResourceLocator> ResourceLocators => new IResourceLocator[] { new Locator() };

        static OperationState Done(object result, Exception error, string name)
        {
            var s = new OperationState { DebugName = name };
            s.Complete(result, error);
            return s;
        }

        static object Unwrap(object key) => key is AssetReference r ? r.RuntimeKey : key is IResourceLocation l ? l.PrimaryKey : key;

        internal static Object Resolve(object key, Type type)
        {
            key = Unwrap(key);
            if (key == null) return null;
            Object o = null;
            if (Provider != null) o = Provider(key, type);
            if (o == null)
            {
                string path = key.ToString();
                if (!string.IsNullOrEmpty(path))
                    o = Resources.Load(path, typeof(Object).IsAssignableFrom(type) ? type : typeof(Object));
            }
            return o != null && type.IsInstanceOfType(o) ? o : null;
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() => new AsyncOperationHandle<IResourceLocator>(Done(new Locator(), null, "InitializationOperation"));
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync(bool autoReleaseHandle) => InitializeAsync();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var o = Resolve(key, typeof(TObject));
            object result = o;
            Exception err = o == null ? new InvalidKeyException(Unwrap(key), typeof(TObject)) : null;
            if (err != null) Debug.LogError(err.Message);
            return new AsyncOperationHandle<TObject>(Done(result, err, "LoadAssetAsync " + Unwrap(key)));
        }
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location) => LoadAssetAsync<TObject>((object)location);
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            var o = Resolve(key, typeof(TObject));
            var list = new List<TObject>();
            if (o is TObject t) { list.Add(t); callback?.Invoke(t); }
            return new AsyncOperationHandle<IList<TObject>>(Done(list, list.Count == 0 ? new InvalidKeyException(Unwrap(key), typeof(TObject)) : null, "LoadAssetsAsync"));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            var prefab = Resolve(key, typeof(GameObject)) as GameObject;
            if (prefab == null) { var e = new InvalidKeyException(Unwrap(key), typeof(GameObject)); Debug.LogError(e.Message); return new AsyncOperationHandle<GameObject>(Done(null, e, "InstantiateAsync")); }
            var go = parent != null ? Object.Instantiate(prefab, parent, instantiateInWorldSpace) : Object.Instantiate(prefab);
            s_Instances.Add(go);
            return new AsyncOperationHandle<GameObject>(Done(go, null, "InstantiateAsync " + Unwrap(key)));
        }
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
        {
            var prefab = Resolve(key, typeof(GameObject)) as GameObject;
            if (prefab == null) { var e = new InvalidKeyException(Unwrap(key), typeof(GameObject)); Debug.LogError(e.Message); return new AsyncOperationHandle<GameObject>(Done(null, e, "InstantiateAsync")); }
            var go = Object.Instantiate(prefab, position, rotation, parent);
            s_Instances.Add(go);
            return new AsyncOperationHandle<GameObject>(Done(go, null, "InstantiateAsync " + Unwrap(key)));
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null) return false;
            bool tracked = s_Instances.Remove(instance);
            Object.Destroy(instance);
            return tracked;
        }
        public static bool ReleaseInstance(AsyncOperationHandle handle) { Release(handle); return handle.Result is GameObject g && ReleaseInstance(g); }
        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle) { Release(handle); return ReleaseInstance(handle.Result); }
        public static void Release<TObject>(TObject obj) { }
        public static void Release(AsyncOperationHandle handle) { if (handle.m_State != null) handle.m_State.Released = true; }
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { if (handle.m_State != null) handle.m_State.Released = true; }

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) => new AsyncOperationHandle<long>(Done(0L, null, "GetDownloadSize"));
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false) => new AsyncOperationHandle(Done(null, null, "DownloadDependencies"));
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] protected internal string m_AssetGUID = "";
        [SerializeField] string m_SubObjectName = "";
        [NonSerialized] AsyncOperationHandle m_Operation;

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }

        public string AssetGUID => m_AssetGUID;
        public string SubObjectName { get => m_SubObjectName; set => m_SubObjectName = value ?? ""; }
        public virtual object RuntimeKey => string.IsNullOrEmpty(m_SubObjectName) ? m_AssetGUID : m_AssetGUID + "[" + m_SubObjectName + "]";
        // A GUID as in Unity, or, in the data files here, the path of an asset under Resources.
        public virtual bool RuntimeKeyIsValid() => Guid.TryParse(RuntimeKey?.ToString() ?? "", out _)
            || (!string.IsNullOrEmpty(m_AssetGUID) && Resources.Load<TextAsset>(m_AssetGUID) != null);
        public AsyncOperationHandle OperationHandle => m_Operation;
        public bool IsValid() => m_Operation.IsValid();
        public bool IsDone => m_Operation.IsDone;
        public virtual Object Asset => m_Operation.IsValid() ? m_Operation.Result as Object : null;
        public virtual Type Type => typeof(Object);

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (m_Operation.IsValid()) Debug.LogError("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
            var h = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            m_Operation = h;
            return h;
        }
        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
            => Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);
        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
            => Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent);
        public virtual void ReleaseAsset() { if (m_Operation.IsValid()) Addressables.Release(m_Operation); m_Operation = default; }
        public virtual void ReleaseInstance(GameObject obj) => Addressables.ReleaseInstance(obj);
        public virtual bool ValidateAsset(Object obj) => obj != null;
        public virtual bool ValidateAsset(string path) => !string.IsNullOrEmpty(path);
        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
        public AssetReferenceT() { }
        public override Type Type => typeof(TObject);
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
        public new TObject Asset => base.Asset as TObject;
        public override bool ValidateAsset(Object obj) => obj is TObject;
    }

    [Serializable] public class AssetReferenceGameObject : AssetReferenceT<GameObject> { public AssetReferenceGameObject(string guid) : base(guid) { } public AssetReferenceGameObject() { } }
    [Serializable] public class AssetReferenceTexture2D : AssetReferenceT<Texture2D> { public AssetReferenceTexture2D(string guid) : base(guid) { } public AssetReferenceTexture2D() { } }
    [Serializable] public class AssetReferenceSprite : AssetReferenceT<Sprite> { public AssetReferenceSprite(string guid) : base(guid) { } public AssetReferenceSprite() { } }
}
