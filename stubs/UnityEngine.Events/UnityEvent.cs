// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T0..T3>, UnityAction), written from the game's callers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    // Base of every UnityEvent: persistent calls (what a scene or prefab would have wired, target + method name,
    // invoked by reflection) run first, then the runtime listeners, each from a snapshot taken at Invoke.
    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        sealed class PersistentCall
        {
            public Object target; public string methodName; public object argument; public bool hasArgument;
            public UnityEventCallState state = UnityEventCallState.RuntimeOnly;
        }

        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        List<PersistentCall> PCalls => m_PersistentCalls ??= new List<PersistentCall>();
        [NonSerialized] List<Delegate> m_Calls = new List<Delegate>();

        protected void AddCall(Delegate d) { if (d != null) (m_Calls ??= new List<Delegate>()).Add(d); }
        protected void RemoveCall(Delegate d)
        {
            if (m_Calls == null) return;
            // Removes only the first matching listener, while Unity's RemoveListener removes every
            // registered copy of it.
            int i = m_Calls.IndexOf(d);
            if (i >= 0) m_Calls.RemoveAt(i);
        }

        // What the inspector would serialize: call target.methodName (with the event's arguments, or none,
        // or the given fixed argument) when the event fires. Used by the host to wire absent prefabs.
        public void AddPersistentListener(Object target, string methodName, Object argument = null)
            => PCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = argument != null });

        public static MethodInfo GetValidMethodInfo(object obj, string functionName, Type[] argumentTypes)
        {
            if (obj == null || string.IsNullOrEmpty(functionName)) return null;
            for (Type t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(functionName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, argumentTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        protected List<Delegate> SnapshotCalls() => m_Calls == null ? new List<Delegate>() : new List<Delegate>(m_Calls);

        protected void InvokePersistent(object[] args, Type[] argTypes)
        {
            if (PCalls.Count == 0) return;
            foreach (PersistentCall call in PCalls.ToArray())
            {
                if (call.state == UnityEventCallState.Off || call.target == null || string.IsNullOrEmpty(call.methodName)) continue;
                MethodInfo m = null; object[] callArgs = null;
                if (call.hasArgument)
                {
                    Type at = call.argument != null ? call.argument.GetType() : typeof(Object);
                    m = GetValidMethodInfo(call.target, call.methodName, new[] { at }) ?? FindSingleArg(call.target, call.methodName, call.argument);
                    callArgs = new[] { call.argument };
                }
                else
                {
                    m = GetValidMethodInfo(call.target, call.methodName, argTypes);
                    callArgs = args;
                    if (m == null) { m = GetValidMethodInfo(call.target, call.methodName, Type.EmptyTypes); callArgs = Array.Empty<object>(); }
                }
                if (m == null) { Debug.LogError("UnityEvent: no method " + call.methodName + " on " + call.target); continue; }
                try { m.Invoke(m.IsStatic ? null : call.target, callArgs); }
                catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            }
        }

        static MethodInfo FindSingleArg(Object target, string name, object arg)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length == 1 && (arg == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(arg))) return m;
                }
            return null;
        }

        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>(), Type.EmptyTypes);
            foreach (Delegate d in SnapshotCalls()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 }, new[] { typeof(T0) });
            foreach (Delegate d in SnapshotCalls()) ((UnityAction<T0>)d)(arg0);
        }
    }

    /// <summary>
    /// Empty in this stub, unlike Unity's UnityEvent with two, three or four arguments, which has
    /// AddListener, RemoveListener and Invoke.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
    }
}
