// Stand-in for UnityEngine's PlayerPrefs: kept in memory, read at first use from and saved to
// playerprefs.json in Application.persistentDataPath. Written from the game's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object s_lock = new object();
        static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        static string s_loadedFrom;
        static bool s_dirty, s_exitHooked;
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void DeleteAll() { lock (s_lock) { Ensure(); s_values.Clear(); s_dirty = true; } }

        public static void Save()
        {
            lock (s_lock)
            {
                Ensure();
                WriteFile(s_loadedFrom);
            }
        }

        internal static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (s_lock) { Ensure(); s_values[key] = value; s_dirty = true; }
        }

        // A key stored with another type answers the default, as in Unity.
        internal static T Get<T>(string key, T defaultValue)
        {
            lock (s_lock)
            {
                Ensure();
                return key != null && s_values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
            }
        }

        static string FilePath(string folder) => Path.Combine(folder, "playerprefs.json");

        // Reads the file at first use, and again if persistentDataPath now names another folder
        // (pending changes are first written to the old one).
        static void Ensure()
        {
            string folder = Application.persistentDataPath;
            if (s_loadedFrom == folder) return;
            if (s_loadedFrom != null && s_dirty) WriteFile(s_loadedFrom);
            s_values.Clear();
            s_loadedFrom = folder;
            s_dirty = false;
            if (!s_exitHooked) { s_exitHooked = true; AppDomain.CurrentDomain.ProcessExit += (_, __) => { lock (s_lock) if (s_dirty && s_loadedFrom != null) WriteFile(s_loadedFrom); }; }
            string path = FilePath(folder);
            if (!File.Exists(path)) return;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                Read(doc.RootElement, "ints", e => e.TryGetInt32(out int i) ? i : (object)null);
                Read(doc.RootElement, "floats", e => e.ValueKind == JsonValueKind.Number ? float.Parse(e.GetRawText(), CultureInfo.InvariantCulture) : (object)null);
                Read(doc.RootElement, "strings", e => e.ValueKind == JsonValueKind.String ? e.GetString() : null);
            }
            catch (Exception e) { Console.Out.WriteLine("Warning: PlayerPrefs: could not read " + path + ": " + e.Message); }
        }

        static void Read(JsonElement root, string section, Func<JsonElement, object> conv)
        {
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty(section, out JsonElement obj) || obj.ValueKind != JsonValueKind.Object) return;
            foreach (var p in obj.EnumerateObject()) { object v = conv(p.Value); if (v != null) s_values[p.Name] = v; }
        }

        static void WriteFile(string folder)
        {
            Directory.CreateDirectory(folder);
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                foreach (var section in new[] { "ints", "floats", "strings" })
                {
                    w.WriteStartObject(section);
                    foreach (var kv in s_values)
                    {
                        if (section == "ints" && kv.Value is int i) w.WriteNumber(kv.Key, i);
                        else if (section == "floats" && kv.Value is float f)
                        {
                            w.WritePropertyName(kv.Key);
                            if (float.IsFinite(f)) w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture)); else w.WriteNumberValue(0);
                        }
                        else if (section == "strings" && kv.Value is string s) w.WriteString(kv.Key, s);
                    }
                    w.WriteEndObject();
                }
                w.WriteEndObject();
            }
            string path = FilePath(folder);
            string tmp = path + ".tmp";
            File.WriteAllBytes(tmp, ms.ToArray());
            File.Move(tmp, path, true);
            s_dirty = false;
        }
    }
}
