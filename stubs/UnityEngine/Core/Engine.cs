// Stand-in for the Unity player loop: object registry, message dispatch, activation, coroutines, Invoke, destroy and the frame driver (Engine.Step).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        // ---- host settings ----
        public static Action<string> SceneBuilder;                 // makes the objects of the named scene
        public static List<string> BuildScenes = new List<string>(); // the build settings' scene list
        public static bool Quit { get; private set; }
        public static void RequestQuit() => Quit = true;

        // ---- registries ----
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        static readonly List<Component> s_Loop = new List<Component>();
        static readonly List<Component> s_StartQueue = new List<Component>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly List<Component> s_Pending = new List<Component>();
        static int s_Suspend;

        sealed class InvokeEntry { public MonoBehaviour owner; public string name; public MethodInfo method; public double time; public float rate; public bool dead; }

        internal static bool Live(GameObject g) => g != null && g.m_AIH && !g.m_Asset && !g.m_Destroyed;

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
            {
                var g = s_GameObjects[i];
                if (!g.m_Destroyed && !g.m_Asset) yield return g;
            }
        }
        internal static IEnumerable<GameObject> RootsOfScene(int handle)
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
            {
                var g = s_GameObjects[i];
                if (!g.m_Destroyed && !g.m_Asset && g.m_Transform.m_Parent == null && g.m_SceneHandle == handle) yield return g;
            }
        }
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            bool wantComp = type.IsInterface || typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component));
            bool wantSo = type.IsInterface || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject));
            if (wantGo || wantComp)
                for (int i = 0; i < s_GameObjects.Count; i++)
                {
                    var g = s_GameObjects[i];
                    if (g.m_Destroyed || g.m_Asset || (!includeInactive && !g.m_AIH)) continue;
                    if (wantGo) yield return g;
                    if (wantComp)
                        for (int j = 0; j < g.m_Components.Count; j++)
                        {
                            var c = g.m_Components[j];
                            if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
                        }
                }
            if (wantSo)
                for (int i = 0; i < s_ScriptableObjects.Count; i++)
                {
                    var so = s_ScriptableObjects[i];
                    if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
                }
        }
        public static bool IsPlaceholder(GameObject go) => go != null && go.m_Placeholder;
        public static bool IsAsset(GameObject go) => go != null && go.m_Asset;
        internal static bool IsAssetObject(Object o) => o is GameObject g ? g.m_Asset : o is Component c && c.m_GameObject != null && c.m_GameObject.m_Asset;

        // ---- message lookup ----
        internal sealed class Msgs
        {
            public MethodInfo Awake, Start, Update, LateUpdate, FixedUpdate, OnEnable, OnDisable, OnDestroy;
            public bool Loop;
        }
        static readonly Dictionary<Type, Msgs> s_Msgs = new Dictionary<Type, Msgs>();
        const BindingFlags kDeclared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static bool IsCoreBase(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);

        internal static Msgs GetMsgs(Type t)
        {
            if (s_Msgs.TryGetValue(t, out var m)) return m;
            m = new Msgs
            {
                Awake = FindMethod(t, "Awake", 0, null), Start = FindMethod(t, "Start", 0, null),
                Update = FindMethod(t, "Update", 0, null), LateUpdate = FindMethod(t, "LateUpdate", 0, null),
                FixedUpdate = FindMethod(t, "FixedUpdate", 0, null), OnEnable = FindMethod(t, "OnEnable", 0, null),
                OnDisable = FindMethod(t, "OnDisable", 0, null), OnDestroy = FindMethod(t, "OnDestroy", 0, null),
            };
            m.Loop = m.Update != null || m.LateUpdate != null || m.FixedUpdate != null;
            s_Msgs[t] = m;
            return m;
        }

        // A message method by name, declared anywhere up the class chain, public or private.
        // args: 0 = no parameter, 1 = one parameter accepting arg (or none at all).
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_Methods1 = new Dictionary<(Type, string, Type), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int args, object arg)
        {
            var key = (type, name, args == 0 ? typeof(void) : arg?.GetType());
            if (s_Methods1.TryGetValue(key, out var cached)) return cached;
            MethodInfo zero = null, one = null;
            for (var t = type; t != null && !IsCoreBase(t); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(kDeclared))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    var ps = mi.GetParameters();
                    if (ps.Length == 0) { if (zero == null) zero = mi; }
                    else if (ps.Length == 1 && args == 1 && one == null)
                    {
                        var pt = ps[0].ParameterType;
                        if (arg == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(arg)) one = mi;
                    }
                }
                if (zero != null || one != null) break;
            }
            var r = args == 1 ? (one ?? zero) : zero;
            s_Methods1[key] = r;
            return r;
        }

        static readonly Dictionary<MethodInfo, int> s_ParamCount = new Dictionary<MethodInfo, int>();
        static int ParamCount(MethodInfo m)
        {
            if (!s_ParamCount.TryGetValue(m, out int n)) s_ParamCount[m] = n = m.GetParameters().Length;
            return n;
        }
        internal static void Call(object target, MethodInfo m, object arg = null)
        {
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, ParamCount(m) == 0 ? null : new[] { arg }, null);
                if (r is IEnumerator e && target is MonoBehaviour mb && Live(mb.m_GameObject)) StartCoroutine(mb, e, m.Name);
            }
            catch (Exception ex) { Debug.LogException(ex, target as Object); }
        }

        // Sends a message to every MonoBehaviour of a GameObject (disabled ones too, as Unity does).
        // Public so that other stand-ins (physics triggers and collisions) can deliver their messages.
        public static bool Message(GameObject go, string name, object arg)
        {
            if (go == null || go.m_Destroyed) return false;
            bool got = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
                var m = FindMethod(c.GetType(), name, 1, arg);
                if (m == null) continue;
                got = true;
                Call(c, m, arg);
            }
            return got;
        }

        // ---- objects ----
        internal static void InitGameObject(GameObject go, string name, Type transformType, bool asset, Transform parent)
        {
            go.m_Name = name ?? "";
            var tr = (Transform)Activator.CreateInstance(transformType, true);
            tr.m_GameObject = go;
            go.m_Transform = tr;
            go.m_Components.Add(tr);
            go.m_Asset = asset;
            go.m_SceneHandle = asset ? 0 : SceneManager.TargetSceneHandle;
            if (parent != null)
            {
                tr.m_Parent = parent;
                parent.m_Children.Add(tr);
                go.m_SceneHandle = parent.m_GameObject.m_SceneHandle;
                go.m_Asset = parent.m_GameObject.m_Asset;
            }
            go.m_AIH = parent == null || parent.m_GameObject.m_AIH;
            go.m_Registered = true;
            s_GameObjects.Add(go);
        }

        internal static Component CreateComponentRaw(GameObject go, Type t)
        {
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            catch (Exception e) { Debug.LogException(e); return null; }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (GetMsgs(t).Loop) s_Loop.Add(c);
            if (s_Suspend > 0) AddPending(c);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type t)
        {
            if (t == null) { Debug.LogError("AddComponent asking for invalid type"); return null; }
            // A destroyed GameObject gives null here with no message, where Unity throws a
            // MissingReferenceException.
            if (go == null || go.m_Destroyed) return null;
            if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface)
            {
                Debug.LogError("AddComponent: '" + t.Name + "' is not a non-abstract component type.");
                return null;
            }
            if (t == typeof(Transform)) return go.m_Transform;
            if (t == typeof(RectTransform)) return ConvertToRect(go);
            // Only RequireComponent is honoured here. No DisallowMultipleComponent check is made,
            // so a second component of such a type is added, where Unity refuses to add it.
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && !req.IsInterface && go.GetComponent(req) == null) AddComponent(go, req);
            var c = CreateComponentRaw(go, t);
            if (c != null && s_Suspend == 0) ActivateComponent(c);
            return c;
        }

        internal static RectTransform ConvertToRect(GameObject go)
        {
            var old = go.m_Transform;
            if (old is RectTransform r) return r;
            var rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
            rt.m_GameObject = go;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (var ch in old.m_Children) { ch.m_Parent = rt; rt.m_Children.Add(ch); }
            old.m_Children.Clear();
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            rt.localPosition = old.m_LocalPosition;
            old.m_Destroyed = true;
            return rt;
        }

        internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
        {
            if (t == null || t.m_Destroyed) return;
            if ((object)p != null && p.m_Destroyed) p = null;
            if (ReferenceEquals(t.m_Parent, p)) return;
            if (p != null && p.IsChildOf(t)) { Debug.LogError("Cannot set the parent of the GameObject '" + t.name + "' to one of its children."); return; }
            var wp = t.position; var wr = t.rotation; var ls = t.lossyScale;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            t.m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(t);
                SetSceneRecursive(t.m_GameObject, p.m_GameObject.m_SceneHandle);
            }
            if (worldPositionStays)
            {
                t.rotation = wr;
                t.position = wp;
                var pl = p != null ? p.lossyScale : Vector3.one;
                t.m_LocalScale = new Vector3(Div(ls.x, pl.x), Div(ls.y, pl.y), Div(ls.z, pl.z));
            }
            UpdateHierarchy(t.m_GameObject);
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        internal static void SetSceneRecursive(GameObject go, int handle)
        {
            go.m_SceneHandle = handle;
            foreach (var ch in go.m_Transform.m_Children) SetSceneRecursive(ch.m_GameObject, handle);
        }

        internal static void MarkDontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go == null || go.m_Destroyed || go.m_Asset) return;
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SetSceneRecursive(go, SceneManager.DontDestroyOnLoadHandle);
        }

        // ---- activation ----
        // Recomputes active-in-hierarchy below go and sends OnDisable / Awake+OnEnable where it changed.
        internal static void UpdateHierarchy(GameObject go)
        {
            var p = go.m_Transform.m_Parent;
            var on = new List<GameObject>();
            var off = new List<GameObject>();
            Recompute(go, p == null || p.m_GameObject.m_AIH, p?.m_GameObject.m_Asset, on, off);
            foreach (var g in off) DeactivateGameObject(g);
            foreach (var g in on)
                foreach (var c in g.m_Components.ToArray()) ActivateComponent(c);
        }
        static void Recompute(GameObject g, bool parentActive, bool? parentAsset, List<GameObject> on, List<GameObject> off)
        {
            bool was = Live(g);
            g.m_AIH = g.m_ActiveSelf && parentActive;
            if (parentAsset.HasValue) g.m_Asset = parentAsset.Value;
            bool now = Live(g);
            if (was && !now) off.Add(g); else if (!was && now) on.Add(g);
            foreach (var ch in g.m_Transform.m_Children) Recompute(ch.m_GameObject, g.m_AIH, g.m_Asset, on, off);
        }
        static void DeactivateGameObject(GameObject g)
        {
            foreach (var c in g.m_Components.ToArray())
            {
                DisableComponent(c);
                if (c is MonoBehaviour mb) StopCoroutines(mb, null);
            }
        }

        internal static void ActivateComponent(Component c)
        {
            if (c == null || c.m_Destroyed || !Live(c.m_GameObject)) return;
            var msgs = GetMsgs(c.GetType());
            if (!c.m_Awoken)
            {
                if (s_Suspend > 0) { AddPending(c); return; }
                c.m_Awoken = true;
                Call(c, msgs.Awake);
                // An object destroyed in its own Awake gets no OnEnable or Start.
                if (c.m_Destroyed || c.m_DestroyQueued || c.m_GameObject.m_DestroyQueued || !Live(c.m_GameObject)) return;
            }
            if (c.EnabledFlag && !c.m_EnabledCalled)
            {
                c.m_EnabledCalled = true;
                Call(c, msgs.OnEnable);
                if (!c.m_Started && !c.m_StartQueued && !c.m_Destroyed) { c.m_StartQueued = true; s_StartQueue.Add(c); }
            }
        }
        internal static void DisableComponent(Component c)
        {
            if (!c.m_EnabledCalled) return;
            c.m_EnabledCalled = false;
            Call(c, GetMsgs(c.GetType()).OnDisable);
        }

        static void AddPending(Component c)
        {
            if (c.m_PendingAwake) return;
            c.m_PendingAwake = true;
            s_Pending.Add(c);
        }
        // While suspended, new components wait for their Awake/OnEnable until the outermost EndSuspend, as in a scene load.
        public static void BeginSuspend() => s_Suspend++;
        public static void EndSuspend()
        {
            if (s_Suspend > 0) s_Suspend--;
            if (s_Suspend > 0) return;
            while (s_Pending.Count > 0)
            {
                var batch = s_Pending.ToArray();
                s_Pending.Clear();
                foreach (var c in batch) { c.m_PendingAwake = false; ActivateComponent(c); }
            }
        }

        // ---- scriptable objects ----
        internal static ScriptableObject NewScriptableObject(Type t)
        {
            var so = (ScriptableObject)NewInstance(t);
            s_ScriptableObjects.Add(so);
            return so;
        }
        internal static void AwakeScriptableObject(ScriptableObject so)
        {
            var m = GetMsgs(so.GetType());
            if (!so.m_Awoken) { so.m_Awoken = true; Call(so, m.Awake); }
            if (!so.m_EnabledCalled && !so.m_Destroyed) { so.m_EnabledCalled = true; Call(so, m.OnEnable); }
        }
        static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float t)
        {
            if (Object.IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (IsAssetObject(obj)) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            if (t <= 0f) { if (obj.m_DestroyQueued) return; obj.m_DestroyQueued = true; }
            s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(0f, t)));
        }
        static void ProcessDestroyQueue()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                var due = new List<Object>();
                for (int i = s_DestroyQueue.Count - 1; i >= 0; i--)
                    if (s_DestroyQueue[i].Value <= Time.s_Time + 1e-6) { due.Add(s_DestroyQueue[i].Key); s_DestroyQueue.RemoveAt(i); }
                if (due.Count == 0) return;
                due.Reverse();
                foreach (var o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsNull(o) || o.m_Dying) return;
            switch (o)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    so.m_Dying = true;
                    var m = GetMsgs(so.GetType());
                    if (so.m_EnabledCalled) { so.m_EnabledCalled = false; Call(so, m.OnDisable); }
                    if (so.m_Awoken) Call(so, m.OnDestroy);
                    so.m_Destroyed = true;
                    s_ScriptableObjects.Remove(so);
                    break;
                default: o.m_Destroyed = true; break;
            }
        }
        static void Collect(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (var ch in g.m_Transform.m_Children) Collect(ch.m_GameObject, list);
        }
        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all) { g.m_Dying = true; foreach (var c in g.m_Components) c.m_Dying = true; }
            foreach (var g in all) foreach (var c in g.m_Components.ToArray()) if (!c.m_Destroyed) DisableComponent(c);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (!c.m_Destroyed && c.m_Awoken) { c.m_Awoken = false; Call(c, GetMsgs(c.GetType()).OnDestroy); }
            foreach (var g in all)
            {
                foreach (var c in g.m_Components) KillComponent(c);
                g.m_Destroyed = true;
                g.m_AIH = false;
            }
            var t = go.m_Transform;
            if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
        }
        static void DestroyComponent(Component c)
        {
            c.m_Dying = true;
            DisableComponent(c);
            if (c.m_Awoken) { c.m_Awoken = false; Call(c, GetMsgs(c.GetType()).OnDestroy); }
            KillComponent(c);
            c.m_GameObject?.m_Components.Remove(c);
        }
        static void KillComponent(Component c)
        {
            if (c is MonoBehaviour mb) { StopCoroutines(mb, null); CancelInvoke(mb, null); }
            c.m_Destroyed = true;
            c.m_EnabledCalled = false;
        }

        // ---- coroutines ----
        internal const int WaitNone = 0, WaitFrame = 1, WaitSeconds = 2, WaitFixed = 3, WaitEnd = 4, WaitCoroutine = 5, WaitAsync = 6;
        const int PhaseUpdate = 0, PhaseFixed = 1, PhaseEnd = 2;

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (Object.IsNull(mb)) return null;
            if (!Live(mb.m_GameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = mb, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            (mb.m_Coroutines ??= new List<Coroutine>()).Add(co);
            s_Coroutines.Add(co);
            Resume(co);
            return co;
        }

        static void Resume(Coroutine co)
        {
            co.m_Wait = WaitNone;
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.m_Owner); Finish(co); return; }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                co.m_YieldFrame = Time.s_FrameCount;
                co.m_WaitObject = null;
                switch (y)
                {
                    case null: co.m_Wait = WaitFrame; return;
                    case WaitForSeconds w: co.m_Wait = WaitSeconds; co.m_WaitUntil = (Time.s_InFixed ? Time.s_FixedTime : Time.s_Time) + w.m_Seconds; return;
                    case WaitForFixedUpdate _: co.m_Wait = WaitFixed; return;
                    case WaitForEndOfFrame _: co.m_Wait = WaitEnd; return;
                    case Coroutine c:
                        if (c.m_Done || c == co) continue;
                        co.m_Wait = WaitCoroutine;
                        (c.m_Waiters ??= new List<Coroutine>()).Add(co);
                        return;
                    case AsyncOperation a: co.m_Wait = WaitAsync; co.m_WaitObject = a; return;
                    case IEnumerator e: co.m_Stack.Push(e); continue;
                    default: co.m_Wait = WaitFrame; return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            if (co.m_Done) return;
            co.m_Done = true;
            co.m_Owner?.m_Coroutines?.Remove(co);
            var waiters = co.m_Waiters;
            co.m_Waiters = null;
            if (waiters != null)
                foreach (var w in waiters)
                    if (!w.m_Done && w.m_Wait == WaitCoroutine) Resume(w);
        }

        internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> match)
        {
            if (mb.m_Coroutines == null) return;
            foreach (var co in mb.m_Coroutines.ToArray())
            {
                if (match != null && !match(co)) continue;
                co.m_Done = true;
                mb.m_Coroutines.Remove(co);
                if (co.m_Waiters != null)
                    foreach (var w in co.m_Waiters)
                        if (!w.m_Done && w.m_Wait == WaitCoroutine) { w.m_Wait = WaitFrame; w.m_YieldFrame = Time.s_FrameCount; }
                co.m_Waiters = null;
            }
        }

        static void RunCoroutines(int phase)
        {
            int n = s_Coroutines.Count, frame = Time.s_FrameCount;
            for (int i = 0; i < n; i++)
            {
                var co = s_Coroutines[i];
                if (co.m_Done) continue;
                if (Object.IsNull(co.m_Owner) || !Live(co.m_Owner.m_GameObject)) { co.m_Done = true; continue; }
                bool ready;
                switch (co.m_Wait)
                {
                    case WaitFrame: ready = phase == PhaseUpdate && frame > co.m_YieldFrame; break;
                    case WaitSeconds: ready = phase == PhaseUpdate && frame > co.m_YieldFrame && Time.s_Time >= co.m_WaitUntil - 1e-6; break;
                    case WaitAsync: ready = phase == PhaseUpdate && frame > co.m_YieldFrame && ((AsyncOperation)co.m_WaitObject).isDone; break;
                    case WaitFixed: ready = phase == PhaseFixed; break;
                    case WaitEnd: ready = phase == PhaseEnd; break;
                    default: ready = false; break;
                }
                if (ready) Resume(co);
            }
        }
        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (var e in s_Invokes) if (e.owner == (object)mb && (name == null || e.name == name)) e.dead = true;
        }
        static void RunInvokes()
        {
            int n = s_Invokes.Count;
            for (int i = 0; i < n; i++)
            {
                var e = s_Invokes[i];
                if (e.dead) continue;
                if (Object.IsNull(e.owner)) { e.dead = true; continue; }
                if (e.time > Time.s_Time + 1e-6) continue;
                if (e.rate > 0f) e.time += e.rate; else e.dead = true;
                Call(e.owner, e.method);
            }
        }

        // ---- frame loop ----
        static void RunStarts()
        {
            for (int pass = 0; pass < 32 && s_StartQueue.Count > 0; pass++)
            {
                var batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (var c in batch)
                {
                    c.m_StartQueued = false;
                    if (c.m_Destroyed || c.m_Started || !c.m_EnabledCalled) continue;
                    c.m_Started = true;
                    Call(c, GetMsgs(c.GetType()).Start);
                }
            }
        }
        static void RunLoop(int which)
        {
            int n = s_Loop.Count;
            for (int i = 0; i < n; i++)
            {
                var c = s_Loop[i];
                if (c.m_Destroyed || !c.m_Started || !c.m_EnabledCalled) continue;
                var m = GetMsgs(c.GetType());
                Call(c, which == 0 ? m.Update : which == 1 ? m.LateUpdate : m.FixedUpdate);
            }
        }
        public static void Step(float dt)
        {
            if (dt < 0f) dt = 0f;
            Time.s_FrameCount++;
            Time.s_UnscaledDelta = dt;
            Time.s_Delta = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.s_Time += Time.s_Delta;
            Time.s_UnscaledTime += dt;
            Time.s_Realtime += dt;
            Time.s_Smooth = Time.s_Smooth + (Time.s_Delta - Time.s_Smooth) * 0.2f;

            SceneManager.ProcessPendingLoads();
            RunStarts();

            float fdt = Time.fixedDeltaTime;
            // Fixed steps are capped at 64 per frame on top of the maximumDeltaTime clamp applied
            // to s_Delta above, while Unity relies on that clamp alone. Example: with
            // fixedDeltaTime 0.02 and a 0.1 s frame at timeScale 1, five passes run, and each pass
            // does pending Starts, FixedUpdate, the physics step and then WaitForFixedUpdate
            // coroutines.
            for (int guard = 0; guard < 64 && Time.s_FixedTime + fdt <= Time.s_Time + 1e-6; guard++)
            {
                Time.s_FixedTime += fdt;
                Time.s_FixedUnscaledTime += Time.fixedUnscaledDeltaTime;
                Time.s_InFixed = true;
                try
                {
                    RunStarts();
                    RunLoop(2);
                    Physics.EngineStep(fdt);
                    RunCoroutines(PhaseFixed);
                }
                finally { Time.s_InFixed = false; }
            }
            if (Time.s_FixedTime + fdt <= Time.s_Time) Time.s_FixedTime = Time.s_Time; // dropped steps after the guard

            RunStarts();
            RunLoop(0);
            RunCoroutines(PhaseUpdate);
            RunInvokes();
            RunStarts();
            RunLoop(1);
            // No rendering takes place here, so WaitForEndOfFrame coroutines resume right after
            // LateUpdate and before queued destroys are processed. Unity resumes them only after
            // cameras and GUI have rendered.
            RunCoroutines(PhaseEnd);
            ProcessDestroyQueue();
            Compact();
            Input.HostEndFrame();
            Rewired.ReInput.HostEndFrame();
        }

        static void Compact()
        {
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Loop.RemoveAll(c => c.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_Invokes.RemoveAll(e => e.dead);
        }

        // Destroys everything (DontDestroyOnLoad objects and assets too) and resets the clock and scenes, for tests.
        public static void Reset()
        {
            s_Suspend = 0;
            foreach (var c in s_Pending) c.m_PendingAwake = false;
            s_Pending.Clear();
            foreach (var g in s_GameObjects.ToArray())
                if (!g.m_Destroyed && g.m_Transform.m_Parent == null) DestroyNow(g);
            foreach (var so in s_ScriptableObjects.ToArray()) DestroyNow(so);
            s_GameObjects.Clear(); s_ScriptableObjects.Clear(); s_Loop.Clear(); s_StartQueue.Clear();
            s_Coroutines.Clear(); s_Invokes.Clear(); s_DestroyQueue.Clear();
            Time.Reset();
            SceneManager.ResetScenes();
            Quit = false;
        }

        // Loads a scene at once (for the host's boot); SceneManager.LoadScene waits for the next frame as in Unity.
        public static void LoadSceneNow(string name, LoadSceneMode mode = LoadSceneMode.Single) => SceneManager.LoadNow(name, mode);

        // Destroys prefab-like placeholder assets whose owner is gone (after a scene change).
        internal static void SweepOrphanAssets()
        {
            foreach (var g in s_GameObjects.ToArray())
                if (!g.m_Destroyed && g.m_Asset && g.m_Placeholder && g.m_Transform.m_Parent == null && g.m_AssetOwner is GameObject owner && owner.m_Destroyed)
                    DestroyNow(g);
        }
    }
}
