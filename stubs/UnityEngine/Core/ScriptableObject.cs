// Stand-in for UnityEngine.ScriptableObject (data assets: CreateInstance with Awake/OnEnable, OnDisable/OnDestroy on destroy), written from the game's callers.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool m_Awoken, m_EnabledCalled;
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = Engine.NewScriptableObject(type);
            Engine.AwakeScriptableObject(so);
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
