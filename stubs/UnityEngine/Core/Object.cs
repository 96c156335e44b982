// Stand-in for UnityEngine.Object (base of every engine object: null semantics, Instantiate, Destroy, Find*), written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_InstanceID = ++s_NextId;
        internal static int NewInstanceId() => ++s_NextId;
        internal string m_Name = "";
        internal bool m_Destroyed;      // really gone: compares equal to null
        internal bool m_DestroyQueued;  // Destroy called, waits for the end of the frame
        internal bool m_Dying;          // OnDisable/OnDestroy under way

        public string name { get => GetNameInternal(); set => SetNameInternal(value); }
        internal virtual string GetNameInternal() => m_Name;
        internal virtual void SetNameInternal(string value) => m_Name = value ?? "";
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            if (!(other is Object o)) return false;
            return Compare(this, o);
        }
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        internal static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;
        static bool Compare(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator ==(Object x, Object y) => Compare(x, y);
        public static bool operator !=(Object x, Object y) => !Compare(x, y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        internal Object ShallowCloneInternal() => (Object)MemberwiseClone();

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Engine.Clone(original, null, false, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
            => Engine.Clone(original, parent, true, instantiateInWorldSpace, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Engine.Clone(original, null, false, false, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Engine.Clone(original, parent, true, false, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Instantiate((Object)original, position, rotation, parent);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.QueueDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!allowDestroyingAssets && Engine.IsAssetObject(obj)) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target) => Engine.MarkDontDestroyOnLoad(target);

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (var o in Engine.FindObjects(typeof(T), includeInactive)) return (T)o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in Engine.FindObjects(typeof(T), includeInactive)) list.Add((T)o);
            return list.ToArray();
        }
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => new List<Object>(Engine.FindObjects(type, includeInactive)).ToArray();
    }
}
