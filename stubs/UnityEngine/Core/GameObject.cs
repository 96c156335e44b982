// Stand-in for UnityEngine.GameObject (components, active state, tags, layers, Find, SendMessage), written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_AIH;          // active in hierarchy
        internal bool m_Asset;        // a prefab-like object outside every scene: no messages, not found
        internal bool m_Placeholder;  // made by Engine to fill an unset serialized reference
        internal bool m_Registered;
        internal object m_AssetOwner;  // for a placeholder asset: the object whose field it fills
        internal int m_SceneHandle;
        internal int m_Layer;
        internal string m_Tag = "Untagged";

        /// <summary>
        /// Any layer number is stored as given here, unlike Unity, which reports an error for a
        /// layer outside 0 to 31 and keeps the old one.
        /// </summary>
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            Engine.InitGameObject(this, name, typeof(Transform), false, null);
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, Type transformType, bool asset, Transform parent)
        {
            Engine.InitGameObject(this, name, transformType, asset, parent);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_AIH && !m_Destroyed;
        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.UpdateHierarchy(this);
        }
        [Obsolete] public void SetActiveRecursively(bool state)
        {
            foreach (var ch in m_Transform.m_Children.ToArray()) ch.m_GameObject.SetActiveRecursively(state);
            SetActive(state);
        }
        public bool isStatic { get; set; }
        public int layer { get => m_Layer; set => m_Layer = value; }
        /// <summary>
        /// Any string is stored here, with null or empty becoming "Untagged"; Unity instead rejects
        /// a tag that is not defined.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        /// <summary>
        /// In this stub this is a plain string comparison, so a tag that is not defined just gives
        /// false; Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;
        public Scene scene => new Scene(m_Asset ? 0 : m_SceneHandle);

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        static bool Match(Component c, Type t) => !c.m_Destroyed && t.IsInstanceOfType(c);

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (Match(c, type)) return c;
            return null;
        }

        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) results.Add(t);
        }

        bool Visible(bool includeInactive) => includeInactive || m_AIH;

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            { var c = GetComponent<T>(); if (c != null) return c; } // the object itself even when inactive, as in Unity
            foreach (var ch in m_Transform.m_Children)
            {
                if (!ch.m_GameObject.Visible(includeInactive)) continue;
                var r = ch.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); CollectChildren(includeInactive, results); }
        void CollectChildren<T>(bool includeInactive, List<T> results)
        {
            if (Visible(includeInactive)) foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) results.Add(t);
            foreach (var ch in m_Transform.m_Children) ch.m_GameObject.CollectChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.Visible(includeInactive)) continue;
                var c = t.m_GameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool got = m_AIH && Engine.Message(this, methodName, value);
            if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- static finds ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool path = name.IndexOf('/') >= 0;
            string rel = name.StartsWith("/") ? name.Substring(1) : name;
            foreach (var go in Engine.LiveGameObjects())
            {
                if (!go.m_AIH) continue;
                if (!path) { if (go.name == name) return go; continue; }
                if (go.m_Transform.m_Parent != null) continue;
                int slash = rel.IndexOf('/');
                if (go.name != rel.Substring(0, slash)) continue;
                var t = go.m_Transform.Find(rel.Substring(slash + 1));
                if (t != null && t.m_GameObject.m_AIH) return t.m_GameObject;
            }
            return null;
        }
    }
}
