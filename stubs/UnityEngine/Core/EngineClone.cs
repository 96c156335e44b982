// Stand-in for Unity's serialization as Instantiate and scene loading use it: copying serialized fields, remapping references, and placeholders for unset references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Engine
    {
        static readonly Assembly s_StubAssembly = typeof(Engine).Assembly;
        // How many levels of placeholder children an object may get (its own are level 1).
        public static int MaxPlaceholderDepth = 3;
        // Optional veto for the host: (owner, field name, field type) => false leaves that field unset.
        public static Func<object, string, Type, bool> PlaceholderFilter;
        // Optional for the host: adds to a new placeholder what its prefab would carry beside the field's component.
        public static Action<Object> PlaceholderMade;

        sealed class CopyCtx
        {
            public Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            public Dictionary<object, object> plain = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        }
        sealed class FieldPlan { public FieldInfo f; public bool stub; }
        static readonly Dictionary<Type, FieldPlan[]> s_Plans = new Dictionary<Type, FieldPlan[]>();
        static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();

        static bool IsFramework(Assembly a)
        {
            var n = a.GetName().Name;
            return n.StartsWith("System") || n == "mscorlib" || n == "netstandard" || n.StartsWith("Microsoft");
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsUnityEvent(Type t)
        {
            for (var x = t; x != null; x = x.BaseType) if (x.Name.StartsWith("UnityEvent")) return true;
            return false;
        }

        // The fields Unity would serialize for a type: for the game's types, public (not [NonSerialized], not readonly) or
        // [SerializeField] fields of serializable types; for the stand-ins' own types, every field (they hold what the engine would).
        static FieldPlan[] GetPlan(Type type)
        {
            if (s_Plans.TryGetValue(type, out var plan)) return plan;
            var list = new List<FieldPlan>();
            for (var t = type; t != null && !IsCoreBase(t); t = t.BaseType)
            {
                bool stub = t.Assembly == s_StubAssembly;
                foreach (var f in t.GetFields(kDeclared))
                {
                    if (f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (stub) { list.Add(new FieldPlan { f = f, stub = true }); continue; }
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    // Fields marked [SerializeReference] still go through IsSerializableType here,
                    // so interface or abstract ones are left out. Unity serializes those. A null
                    // one is later given a fresh instance by DefaultSerialized, whereas Unity
                    // keeps a [SerializeReference] field null.
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !f.IsDefined(typeof(SerializeReference), false)) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(new FieldPlan { f = f, stub = false });
                }
            }
            return s_Plans[type] = list.ToArray();
        }

        static bool IsSerializableType(Type t)
        {
            if (s_Serializable.TryGetValue(t, out bool r)) return r;
            s_Serializable[t] = false; // guards recursion
            // In this stub decimal counts as serializable and is copied on Instantiate. Unity's
            // serializer skips decimal fields, so in Unity a clone keeps that field's initializer
            // value.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) r = true;
            else if (t.IsArray) r = t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            else if (IsList(t)) r = IsSerializableElement(t.GetGenericArguments()[0]);
            else if (t.IsInterface || t.IsPointer || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.ContainsGenericParameters) r = false;
            else if (t.Assembly == s_StubAssembly)
                r = t.IsValueType || t.IsSerializable || IsUnityEvent(t) || t.Name == "AnimationCurve" || t.Name == "Gradient" || t.Name == "RectOffset" || t.Name == "GUIStyle";
            else if (IsFramework(t.Assembly)) r = false;
            else r = t.IsSerializable;
            return s_Serializable[t] = r;
        }
        static bool IsSerializableElement(Type e) => !e.IsArray && !IsList(e) && IsSerializableType(e);
        static bool IsPlainClass(Type t) => t.IsClass && t != typeof(string) && !t.IsArray && !IsList(t) && !typeof(Object).IsAssignableFrom(t);

        static void CopyFields(object src, object dst, CopyCtx ctx, int depth)
        {
            foreach (var p in GetPlan(src.GetType()))
            {
                object v;
                try { v = p.f.GetValue(src); } catch { continue; }
                if (TryCopy(v, p.f.FieldType, p.stub, ctx, depth, out var nv))
                    try { p.f.SetValue(dst, nv); } catch { }
            }
        }

        static readonly Dictionary<Type, bool> s_PlainStruct = new Dictionary<Type, bool>();
        static bool IsPlainStruct(Type t)
        {
            if (s_PlainStruct.TryGetValue(t, out bool r)) return r;
            r = true;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || ft.IsPointer || ft == typeof(decimal)) continue;
                if (ft.IsValueType && ft != t && IsPlainStruct(ft)) continue;
                r = false; break;
            }
            return s_PlainStruct[t] = r;
        }

        // Copies one value as serialization would. Returns false when the field should keep its initializer.
        static bool TryCopy(object v, Type declared, bool stub, CopyCtx ctx, int depth, out object result)
        {
            result = null;
            if (v == null)
            {
                if (stub) return true;
                result = DefaultSerialized(declared, depth);
                return true;
            }
            if (v is Object o) { result = ctx.map.TryGetValue(o, out var m) ? m : o; return true; }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) { result = v; return true; }
            if (v is Delegate || t.IsPointer) return false;
            if (t.IsValueType)
            {
                if (IsPlainStruct(t)) { result = v; return true; }
                var copy = RuntimeHelpers.GetUninitializedObject(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (TryCopy(f.GetValue(v), f.FieldType, true, ctx, depth + 1, out var fv)) f.SetValue(copy, fv);
                result = copy;
                return true;
            }
            // Plain objects already copied in this call are reused. So two fields sharing one
            // instance, or a cycle, stay shared in the clone. Unity's default serialization,
            // without [SerializeReference], gives each field its own copy.
            if (ctx.plain.TryGetValue(v, out var done)) { result = done; return true; }
            if (depth > 12) return false;
            if (v is Array a)
            {
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                ctx.plain[v] = na;
                if (a.Rank == 1 && !typeof(Delegate).IsAssignableFrom(et))
                    for (int i = 0; i < a.Length; i++)
                        if (TryCopy(a.GetValue(i), et, stub, ctx, depth + 1, out var e)) na.SetValue(e, i);
                result = na;
                return true;
            }
            if (IsList(t))
            {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                ctx.plain[v] = nl;
                if (!typeof(Delegate).IsAssignableFrom(et))
                    foreach (var item in (IList)v)
                        nl.Add(TryCopy(item, et, stub, ctx, depth + 1, out var e) ? e : (et.IsValueType ? Activator.CreateInstance(et) : null));
                result = nl;
                return true;
            }
            if (stub && t.IsGenericType && v is IDictionary dict)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                ctx.plain[v] = nd;
                var vt = t.GetGenericArguments().Length == 2 ? t.GetGenericArguments()[1] : typeof(object);
                foreach (DictionaryEntry de in dict)
                    if (TryCopy(de.Value, vt, true, ctx, depth + 1, out var e)) nd[de.Key] = e;
                result = nd;
                return true;
            }
            bool copyable = t.Assembly == s_StubAssembly ? !typeof(Delegate).IsAssignableFrom(t) : !IsFramework(t.Assembly) && t.IsSerializable;
            if (!copyable) return false;
            // The copy takes the value's runtime type, so a derived instance in a base-typed field
            // stays derived. Unity serializes by the field's declared type and drops the derived
            // part unless the field is [SerializeReference].
            var n = NewInstance(t);
            ctx.plain[v] = n;
            CopyFields(v, n, ctx, depth + 1);
            result = n;
            return true;
        }

        // What Unity's serializer leaves in a field that holds null: "" for strings, empty arrays and lists, fresh serializable classes.
        static object DefaultSerialized(Type declared, int depth)
        {
            if (declared == typeof(string)) return "";
            if (declared.IsArray) return Array.CreateInstance(declared.GetElementType(), 0);
            if (IsList(declared)) return Activator.CreateInstance(declared);
            if (depth < 4 && IsPlainClass(declared) && IsSerializableType(declared))
            {
                var n = NewInstance(declared);
                FillNulls(n, depth + 1);
                return n;
            }
            return null;
        }
        // As Unity's serializer leaves a loaded asset: no null string, array, list or serializable class field.
        internal static void FillSerializedDefaults(object target) => FillNulls(target, 0);
        static void FillNulls(object target, int depth)
        {
            foreach (var p in GetPlan(target.GetType()))
            {
                if (p.stub) continue;
                var ft = p.f.FieldType;
                if (typeof(Object).IsAssignableFrom(ft)) continue;
                var v = p.f.GetValue(target);
                if (v == null) { var d = DefaultSerialized(ft, depth); if (d != null) p.f.SetValue(target, d); }
            }
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool hasParent, bool worldStays, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if ((object)parent != null && parent.m_Destroyed) parent = null;
            if (original is GameObject g) return CloneGameObject(g, parent, hasParent, worldStays, hasPose, pos, rot, out _);
            if (original is Component c)
            {
                CloneGameObject(c.m_GameObject, parent, hasParent, worldStays, hasPose, pos, rot, out var map);
                return map[c];
            }
            if (original is ScriptableObject so)
            {
                var dst = NewScriptableObject(so.GetType());
                var ctx = new CopyCtx();
                ctx.map[so] = dst;
                CopyFields(so, dst, ctx, 0);
                dst.m_Name = so.m_Name + "(Clone)";
                AwakeScriptableObject(dst);
                return dst;
            }
            // For other Objects, the arrays, lists and generic dictionaries in the copy get new
            // containers, but they hold the original's elements. Unity's Instantiate gives the
            // copy its own serialized data.
            var copy = original.ShallowCloneInternal();
            copy.m_InstanceID = Object.NewInstanceId();
            copy.m_Destroyed = copy.m_DestroyQueued = copy.m_Dying = false;
            copy.m_Name = original.name + "(Clone)";
            for (var t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(kDeclared))
                {
                    if (f.IsLiteral || f.IsStatic) continue;
                    var v = f.GetValue(copy);
                    if (v is Array a) f.SetValue(copy, a.Clone());
                    else if (v != null && (IsList(v.GetType()) || (v is IDictionary && v.GetType().IsGenericType)))
                        f.SetValue(copy, Activator.CreateInstance(v.GetType(), v));
                }
            return copy;
        }

        static GameObject CloneGameObject(GameObject src, Transform parent, bool hasParent, bool worldStays, bool hasPose,
            Vector3 pos, Quaternion rot, out Dictionary<Object, Object> map)
        {
            BeginSuspend();
            try
            {
                var ctx = new CopyCtx();
                map = ctx.map;
                var pairs = new List<KeyValuePair<Component, Component>>();
                var srcT = src.m_Transform;
                Vector3 wp = hasPose ? pos : srcT.position;
                Quaternion wr = hasPose ? rot : srcT.rotation;
                Vector3 lossy = srcT.lossyScale;
                var root = CloneTree(src, null, ctx.map, pairs);
                foreach (var kv in pairs) CopyFields(kv.Key, kv.Value, ctx, 0);
                root.m_Name = src.m_Name + "(Clone)";
                var rt = root.m_Transform;
                if (hasParent && parent != null)
                {
                    rt.m_Parent = parent;
                    parent.m_Children.Add(rt);
                    SetSceneRecursive(root, parent.m_GameObject.m_SceneHandle);
                    if (hasPose || worldStays) { rt.rotation = wr; rt.position = wp; }
                    if (worldStays && !hasPose)
                    {
                        var pl = parent.lossyScale;
                        rt.m_LocalScale = new Vector3(Div(lossy.x, pl.x), Div(lossy.y, pl.y), Div(lossy.z, pl.z));
                    }
                }
                else
                {
                    root.m_Asset = false;
                    rt.rotation = wr;
                    rt.position = wp;
                }
                UpdateHierarchy(root);
                return root;
            }
            finally { EndSuspend(); }
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.m_Name, src.m_Transform.GetType(), false, parent);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.m_Layer = src.m_Layer;
            dst.m_Tag = src.m_Tag;
            dst.hideFlags = src.hideFlags;
            dst.isStatic = src.isStatic;
            dst.m_Transform.CopyLayoutFrom(src.m_Transform);
            map[src] = dst;
            map[src.m_Transform] = dst.m_Transform;
            foreach (var c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = CreateComponentRaw(dst, c.GetType());
                if (nc == null) continue;
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (var ch in src.m_Transform.m_Children.ToArray())
                if (!ch.m_GameObject.m_Destroyed) CloneTree(ch.m_GameObject, dst.m_Transform, map, pairs);
            return dst;
        }

        // ---- scene objects and placeholders ----

        // Makes an object as a scene would hold it: components added, unset serialized references filled with placeholders,
        // then Awake/OnEnable (deferred to the end of a scene load when one is under way).
        public static GameObject CreateSceneObject(string name, Transform parent, params Type[] components)
        {
            BeginSuspend();
            try
            {
                var go = new GameObject(name, typeof(Transform), parent != null && parent.m_GameObject.m_Asset, parent);
                if (components != null) foreach (var t in components) go.AddComponent(t);
                PrepareHierarchy(go, 0);
                return go;
            }
            finally { EndSuspend(); }
        }
        public static T CreateSceneObject<T>(string name, Transform parent = null) where T : Component
            => CreateSceneObject(name, parent, typeof(T)).GetComponent<T>();

        // Makes a prefab-like asset: outside every scene, never awake, for Instantiate to copy.
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            BeginSuspend();
            try
            {
                var go = new GameObject(name, typeof(Transform), true, null);
                if (components != null) foreach (var t in components) go.AddComponent(t);
                PrepareHierarchy(go, 0);
                return go;
            }
            finally { EndSuspend(); }
        }

        // Fills placeholders for every component in go's hierarchy. Call it while go is inactive (or inside
        // BeginSuspend/EndSuspend) so that they are in place before Awake.
        public static void PrepareSceneObject(GameObject go)
        {
            if (Object.IsNull(go)) return;
            BeginSuspend();
            try { PrepareHierarchy(go, 0); } finally { EndSuspend(); }
        }
        public static void Prepare(Component c)
        {
            if (Object.IsNull(c)) return;
            BeginSuspend();
            try { PrepareFields(c, c.m_GameObject, c.m_GameObject.m_Asset, 0, new HashSet<object>(ReferenceEqualityComparer.Instance), 0); }
            finally { EndSuspend(); }
        }
        // Fills a data asset's unset references (prefab-like assets for GameObject/Component fields, fresh ScriptableObjects).
        public static void PrepareAsset(ScriptableObject so)
        {
            if (Object.IsNull(so)) return;
            BeginSuspend();
            try { PrepareFields(so, null, true, 0, new HashSet<object>(ReferenceEqualityComparer.Instance), 0); }
            finally { EndSuspend(); }
        }

        static void PrepareHierarchy(GameObject go, int depth)
        {
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var c in go.m_Components.ToArray())
                if (!c.m_Destroyed && !(c is Transform)) PrepareFields(c, go, go.m_Asset, depth, seen, 0);
            foreach (var ch in go.m_Transform.m_Children.ToArray())
                if (!ch.m_GameObject.m_Placeholder) PrepareHierarchy(ch.m_GameObject, depth);
        }

        static void PrepareFields(object target, GameObject host, bool asset, int depth, HashSet<object> seen, int nesting)
        {
            if (!seen.Add(target) || nesting > 4) return;
            foreach (var p in GetPlan(target.GetType()))
            {
                if (p.stub) continue;
                var ft = p.f.FieldType;
                object v = p.f.GetValue(target);
                if (typeof(Object).IsAssignableFrom(ft))
                {
                    if (v != null) continue;
                    var ph = MakePlaceholder(ft, p.f.Name, host, asset, depth, target);
                    if (ph != null) p.f.SetValue(target, ph);
                    continue;
                }
                if (v == null)
                {
                    v = DefaultSerialized(ft, nesting);
                    if (v == null) continue;
                    p.f.SetValue(target, v);
                }
                if (IsPlainClass(ft)) PrepareFields(v, host, asset, depth, seen, nesting + 1);
                else if (v is IList list)
                    foreach (var item in list)
                        if (item != null && IsPlainClass(item.GetType()) && seen.Add(item)) FillNulls(item, nesting + 1);
            }
        }

        static readonly Dictionary<Type, bool> s_Singleton = new Dictionary<Type, bool>();
        static bool IsSingletonType(Type t)
        {
            if (s_Singleton.TryGetValue(t, out bool r)) return r;
            const BindingFlags f = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var x in t.GetFields(f)) if (x.FieldType == t) r = true;
            foreach (var x in t.GetProperties(f)) if (x.PropertyType == t) r = true;
            return s_Singleton[t] = r;
        }

        static Object MakePlaceholder(Type ft, string fieldName, GameObject host, bool asset, int depth, object owner)
        {
            // Unity creates nothing for an unset object reference and leaves the field null. In
            // this stub, within MaxPlaceholderDepth and PlaceholderFilter, such a field is given a
            // new GameObject, component or ScriptableObject named after the field.
            if (depth >= MaxPlaceholderDepth || ft.IsAbstract || ft.IsInterface) return null;
            if (PlaceholderFilter != null && !PlaceholderFilter(owner, fieldName, ft)) return null;
            if (owner != null && ft.IsInstanceOfType(owner)) return null; // a reference to its own kind would recurse
            bool prefab = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (!prefab && IsSingletonType(ft)) return null; // refers to the one instance (GameScene.Instance, EventSystem.current, ...)
            if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
            {
                if (ft == typeof(MonoBehaviour) || ft == typeof(Behaviour) || ft == typeof(Component)) return null;
                bool isAsset = asset || host == null || host.m_Asset || prefab;
                Transform parent = host != null && (host.m_Asset || !prefab) ? host.m_Transform : null;
                var trType = parent is RectTransform ? typeof(RectTransform) : typeof(Transform);
                var go = new GameObject(fieldName, trType, isAsset, parent) { m_Placeholder = true };
                if (parent == null) go.m_AssetOwner = host ?? owner;
                Object result = go;
                if (ft == typeof(RectTransform)) result = ConvertToRect(go);
                else if (ft == typeof(Transform)) result = go.m_Transform;
                else if (ft != typeof(GameObject)) result = go.AddComponent(ft);
                if (Object.IsNull(result)) { DestroyNow(go); return null; }
                PlaceholderMade?.Invoke(result);
                PrepareHierarchy(go, depth + 1);
                return result;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(ft) && ft != typeof(ScriptableObject))
            {
                var so = NewScriptableObject(ft);
                so.m_Name = fieldName;
                PrepareFields(so, null, true, depth + 1, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
                AwakeScriptableObject(so);
                return so;
            }
            return null;
        }
    }
}
