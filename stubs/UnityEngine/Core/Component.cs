// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (messages, coroutines, Invoke), written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_EnabledCalled, m_Started, m_StartQueued, m_PendingAwake;

        public GameObject gameObject => m_GameObject;
        /// <summary>
        /// After this component is destroyed, gameObject and transform still return its former
        /// GameObject and Transform, because Engine.DestroyComponent leaves m_GameObject set. Unity
        /// throws a MissingReferenceException there instead.
        /// </summary>
        public Transform transform => m_GameObject?.m_Transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        internal override string GetNameInternal() => m_GameObject != null ? m_GameObject.name : m_Name;
        internal override void SetNameInternal(string value) { if (m_GameObject != null) m_GameObject.name = value; else m_Name = value ?? ""; }
        internal virtual bool EnabledFlag => true;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal override bool EnabledFlag => m_Enabled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (value) Engine.ActivateComponent(this);
                else Engine.DisableComponent(this);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.m_AIH && !m_Destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> m_Coroutines;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.StopCoroutines(this, c => c == routine); }
        public void StopAllCoroutines() => Engine.StopCoroutines(this, null);
    }
}
