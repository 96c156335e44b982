// Stand-in for UnityEngine.AddressableAssets (Addressables, AssetReference): keys resolve through the Provider hook, else Resources.Load; operations complete at once, Failed when nothing is found. Written from the game's callers.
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

        /// <summary>
        /// Unlike Addressables, which loads the content catalogs before completing, this returns a
        /// locator whose Keys list is empty.
        /// </summary>
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() => new AsyncOperationHandle<IResourceLocator>(Done(new Locator(), null, "InitializationOperation"));

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var o = Resolve(key, typeof(TObject));
            object result = o;
            Exception err = o == null ? new InvalidKeyException(Unwrap(key), typeof(TObject)) : null;
            if (err != null) Debug.LogError(err.Message);
            return new AsyncOperationHandle<TObject>(Done(result, err, "LoadAssetAsync " + Unwrap(key)));
        }
        /// <summary>
        /// Gives at most one asset, the one the key resolves to, so the callback runs once or not
        /// at all; in Addressables a key such as a label can load many assets, with the callback
        /// run for each.
        /// </summary>
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            var o = Resolve(key, typeof(TObject));
            var list = new List<TObject>();
            if (o is TObject t) { list.Add(t); callback?.Invoke(t); }
            return new AsyncOperationHandle<IList<TObject>>(Done(list, list.Count == 0 ? new InvalidKeyException(Unwrap(key), typeof(TObject)) : null, "LoadAssetsAsync"));
        }

        /// <summary>
        /// trackHandle is ignored in both overloads here, and every instance goes into s_Instances;
        /// Addressables uses trackHandle to decide whether the instance is tracked so it can be
        /// released through its result.
        /// </summary>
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
        /// <summary>
        /// Only flags the shared state as released, so IsValid turns false on every copy of the
        /// handle; nothing is unloaded. Addressables instead lowers a reference count and frees the
        /// asset when that count reaches zero.
        /// </summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { if (handle.m_State != null) handle.m_State.Released = true; }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] protected internal string m_AssetGUID = "";
        [SerializeField] string m_SubObjectName = "";

        public AssetReference() { }
        public virtual object RuntimeKey => string.IsNullOrEmpty(m_SubObjectName) ? m_AssetGUID : m_AssetGUID + "[" + m_SubObjectName + "]";
        // A GUID as in Unity, or, in the data files here, the path of an asset under Resources.
        public virtual bool RuntimeKeyIsValid() => Guid.TryParse(RuntimeKey?.ToString() ?? "", out _)
            || (!string.IsNullOrEmpty(m_AssetGUID) && Resources.Load<TextAsset>(m_AssetGUID) != null);
        public virtual Type Type => typeof(Object);
        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
            => Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);
        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
            => Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent);
        public override string ToString() => "[" + m_AssetGUID + "]";
    }
}
