// Stand-in for UnityEngine's Resources and TextAsset, written from the game's callers. Assets come from the
// Resources.Provider hook if set, else from files under Resources.Root matched by path without extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }

        public static TextAsset FromBytes(string name, byte[] bytes) => new TextAsset { m_Bytes = bytes ?? new byte[0], name = name };

        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }
        public override string ToString() => text;
    }

    public static class Resources
    {
        // Set by the game's data loader: (path, requested type) -> asset, or null to fall back to the files.
        public static Func<string, Type, Object> Provider;

        static string s_root;
        public static string Root
        {
            get
            {
                if (s_root == null)
                {
                    string env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                    s_root = string.IsNullOrEmpty(env) ? Path.Combine(AppContext.BaseDirectory, "Resources") : env;
                }
                return s_root;
            }
            set { s_root = value; s_cache.Clear(); }
        }

        // Loaded assets by path, so that loading a path again gives the same object.
        static readonly Dictionary<string, List<Object>> s_cache = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (systemTypeInstance == typeof(GameObject)) return (Load(path, typeof(Transform)) as Transform)?.gameObject; // a prefab's own object
            Type type = systemTypeInstance ?? typeof(Object);
            string key = Normalize(path);
            if (s_cache.TryGetValue(key, out List<Object> cached))
            {
                cached.RemoveAll(o => o == null);
                foreach (Object o in cached) if (type.IsInstanceOfType(o)) return o;
            }
            Object result = Provider?.Invoke(key, type);
            if (result != null && !type.IsInstanceOfType(result)) result = null;
            if (result == null) result = FromFile(key, type);
            if (result != null)
            {
                if (!s_cache.TryGetValue(key, out cached)) s_cache[key] = cached = new List<Object>();
                if (!cached.Contains(result)) cached.Add(result);
            }
            return result;
        }

        static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        static string FindFile(string key)
        {
            string root = Root;
            int slash = key.LastIndexOf('/');
            string dir = Path.Combine(root, slash >= 0 ? key.Substring(0, slash) : "");
            string name = slash >= 0 ? key.Substring(slash + 1) : key;
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            return files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
                ?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        // A file gives a TextAsset, a prefab for a component type (with the further components its "m_Components" lists), or a ScriptableObject of the requested type filled from its JSON. The JSON's
        // "m_Script" names the asset's own class where the requested type is a base; references to other assets are
        // their paths under Root.
        static Object FromFile(string key, Type type)
        {
            string file = FindFile(key);
            if (file == null) return null;
            string name = Path.GetFileNameWithoutExtension(file);
            if (type.IsAssignableFrom(typeof(TextAsset))) return TextAsset.FromBytes(name, File.ReadAllBytes(file));
            string json = File.ReadAllText(file);
            // Art (a material, a texture, a mesh...) is a blank asset of that name, with what its JSON sets.
            // A prefab whose root carries the requested component (and any others its JSON names), filled from the JSON like an asset.
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                GameObject prefab = Engine.CreatePrefab(name);
                Component component = prefab.AddComponent(type);
                if (!s_cache.TryGetValue(key, out List<Object> owners)) s_cache[key] = owners = new List<Object>();
                owners.Add(component);
                owners.Add(prefab.transform);
                // The root's further components ("m_Components", each named by its "m_Script"), added before any is
                // filled, so that a reference to this prefab's own path picks its component of the field's type.
                var parts = new List<KeyValuePair<Component, string>> { new KeyValuePair<Component, string>(component, json) };
                foreach (string part in ComponentsOf(json))
                {
                    Type partType = FindType(ScriptName(part), typeof(Component));
                    Component added = partType == null ? null : prefab.GetComponent(partType) ?? prefab.AddComponent(partType);
                    if (added == null) continue;
                    owners.Add(added);
                    parts.Add(new KeyValuePair<Component, string>(added, part));
                }
                bool reading = JsonUtility.s_ReadingAsset;
                JsonUtility.s_ReadingAsset = true;
                try
                {
                    foreach (var part in parts)
                        if (IsEngineType(part.Key.GetType())) FillEngineComponent(part.Key, part.Value);
                        else JsonUtility.FromJsonOverwrite(part.Value, part.Key);
                }
                finally { JsonUtility.s_ReadingAsset = reading; }
                foreach (var part in parts) Engine.FillSerializedDefaults(part.Key);
                return component;
            }
            if (!typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) || type.GetConstructor(Type.EmptyTypes) == null) return null;
                var art = (Object)Activator.CreateInstance(type);
                art.name = name;
                FillEngineComponent(art, json);
                return art;
            }
            type = FindType(ScriptName(json), type) ?? type;
            if (type.IsAbstract) return null;
            ScriptableObject so = ScriptableObject.CreateInstance(type);
            so.name = name;
            // Cached before it is filled, so that assets that refer to each other get this one.
            if (!s_cache.TryGetValue(key, out List<Object> cached)) s_cache[key] = cached = new List<Object>();
            cached.Add(so);
            bool outer = JsonUtility.s_ReadingAsset;
            JsonUtility.s_ReadingAsset = true;
            try { JsonUtility.FromJsonOverwrite(json, so); }
            finally { JsonUtility.s_ReadingAsset = outer; }
            Engine.FillSerializedDefaults(so);
            return so;
        }

        static Type FindType(string script, Type baseType) => script == null ? null :
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(script, false)).FirstOrDefault(t => t != null && baseType.IsAssignableFrom(t));

        static bool IsEngineType(Type t) => t.Assembly == typeof(Resources).Assembly && (t.Namespace ?? "").StartsWith("UnityEngine", StringComparison.Ordinal);

        // An engine component in a prefab (a collider's shape, a renderer), or engine art (a physic material's friction),
        // keeps the public fields its JSON sets, as the asset holds them; JsonUtility, like Unity's, fills none of an engine object's fields.
        static void FillEngineComponent(Object component, string json)
        {
            var options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            foreach (var property in doc.RootElement.EnumerateObject())
            {
                var field = component.GetType().GetField(property.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (field != null) field.SetValue(component, System.Text.Json.JsonSerializer.Deserialize(property.Value.GetRawText(), field.FieldType, options));
            }
        }

        static IEnumerable<string> ComponentsOf(string json)
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json, new System.Text.Json.JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = System.Text.Json.JsonCommentHandling.Skip });
            if (doc.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object || !doc.RootElement.TryGetProperty("m_Components", out var list)
                || list.ValueKind != System.Text.Json.JsonValueKind.Array) return new string[0];
            return list.EnumerateArray().Select(e => e.GetRawText()).ToArray();
        }

        static string ScriptName(string json)
        {
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(json, new System.Text.Json.JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = System.Text.Json.JsonCommentHandling.Skip });
                return doc.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object && doc.RootElement.TryGetProperty("m_Script", out var s)
                    && s.ValueKind == System.Text.Json.JsonValueKind.String ? s.GetString() : null;
            }
            catch (System.Text.Json.JsonException) { return null; }
        }
    }
}
