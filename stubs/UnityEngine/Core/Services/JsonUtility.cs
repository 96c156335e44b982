// Stand-in for UnityEngine's JsonUtility, written from the game's callers. Unity's rules, by reflection: public
// fields that are not [NonSerialized] and private/protected ones with [SerializeField]; no properties, no
// dictionaries; [Serializable] classes and structs (and the engine's value types), arrays and List<T> of those,
// enums as ints; UnityEngine.Object references written as {"instanceID":N} and left alone on read, except in a
// data file read by Resources, where a reference is the path of another asset, as the asset database keeps it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        // Set while Resources reads a data file: references are then asset paths, loaded with Resources.Load.
        [ThreadStatic] internal static bool s_ReadingAsset;

        sealed class FieldEntry { public FieldInfo Field; public string[] OldNames; }

        static readonly ConcurrentDictionary<Type, FieldEntry[]> s_fields = new ConcurrentDictionary<Type, FieldEntry[]>();
        static readonly ConcurrentDictionary<Type, bool> s_serializable = new ConcurrentDictionary<Type, bool>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (obj is Object uo && uo == null) return "";
            Type t = obj.GetType();
            if (!IsObjectType(t)) return "{}";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions
                   { Indented = prettyPrint, IndentSize = 4, NewLine = "\n", Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true }))
            {
                WriteObject(w, obj, t, 0);
            }
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrWhiteSpace(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (!IsObjectType(type) || type.IsAbstract || type.IsInterface) throw new ArgumentException("JSON must represent an object type.");
            object target = NewInstance(type);
            using (var doc = Parse(json))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadObject(doc.RootElement, target, type, 0);
            }
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            Type type = objectToOverwrite.GetType();
            using var doc = Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            ReadObject(doc.RootElement, objectToOverwrite, type, 0);
        }

        // ---- type rules ----

        // A type that can stand at the top: a MonoBehaviour/ScriptableObject, or a user class or struct
        // (which, unlike a nested one, needs no [Serializable]).
        static bool IsObjectType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || IsList(t) || t.IsPointer) return false;
            if (typeof(Object).IsAssignableFrom(t) || IsSerializableComposite(t)) return true;
            string ns = t.Namespace ?? "";
            return t.Assembly != typeof(object).Assembly && ns != "System" && !ns.StartsWith("System.", StringComparison.Ordinal)
                && !t.IsInterface && !t.ContainsGenericParameters && !typeof(Delegate).IsAssignableFrom(t);
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSimple(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

        static bool IsSerializableComposite(Type t) => s_serializable.GetOrAdd(t, x =>
        {
            if (x.IsPrimitive || x.IsEnum || x == typeof(string) || x.IsArray || x.IsPointer || x.IsByRef) return false;
            if (x.IsInterface || x.IsAbstract || x.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(x)) return false;
            if (typeof(Object).IsAssignableFrom(x)) return false;
            string ns = x.Namespace ?? "";
            if (x.Assembly == typeof(object).Assembly || ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal)) return false;
            if (x.IsDefined(typeof(SerializableAttribute), false)) return true;
            // The engine's own value types (Vector3, Color, ...) serialize like [Serializable] structs.
            return x.IsValueType && x.Assembly == typeof(JsonUtility).Assembly && (ns == "UnityEngine" || ns.StartsWith("UnityEngine.", StringComparison.Ordinal));
        });

        static bool IsFieldType(Type t)
        {
            if (IsSimple(t) || typeof(Object).IsAssignableFrom(t) || IsSerializableComposite(t)) return true;
            Type e = ElementType(t);
            return e != null && (IsSimple(e) || typeof(Object).IsAssignableFrom(e) || IsSerializableComposite(e));
        }

        static Type ElementType(Type t) => t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null) : IsList(t) ? t.GetGenericArguments()[0] : null;

        // Base class fields first, then the derived ones, in declaration order; the engine's own Object classes add none.
        static FieldEntry[] Fields(Type type) => s_fields.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
            {
                if (typeof(Object).IsAssignableFrom(c) && c.Assembly == typeof(JsonUtility).Assembly
                    && (c.Namespace ?? "").StartsWith("UnityEngine", StringComparison.Ordinal)) break;
                chain.Add(c);
            }
            chain.Reverse();
            var list = new List<FieldEntry>();
            foreach (Type c in chain)
            {
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    // A [SerializeReference] field is handled here like a [SerializeField] one, by
                    // its declared type, with no reference ids and no record of the object's own
                    // class. Unity instead writes such a field as a reference id and keeps the
                    // objects themselves, with their types, in a separate "references" block.
                    bool marked = f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false);
                    if (!f.IsPublic && !marked) continue;
                    if (f.Name.IndexOf('<') >= 0 && !marked) continue;
                    if (!IsFieldType(f.FieldType)) continue;
                    var old = f.GetCustomAttributes<FormerlySerializedAsAttribute>(false).Select(a => a.oldName).ToArray();
                    list.Add(new FieldEntry { Field = f, OldNames = old });
                }
            }
            return list.ToArray();
        });

        static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- writing ----

        static void WriteObject(Utf8JsonWriter w, object obj, Type t, int depth)
        {
            if (obj is ISerializationCallbackReceiver cb) cb.OnBeforeSerialize();
            w.WriteStartObject();
            if (depth <= MaxDepth)
            {
                foreach (FieldEntry fe in Fields(t))
                {
                    w.WritePropertyName(fe.Field.Name);
                    WriteValue(w, fe.Field.GetValue(obj), fe.Field.FieldType, depth);
                }
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t.IsEnum) { w.WriteRawValue(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture), true); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t == typeof(float)) { w.WriteRawValue(FormatFloat((float)v), true); return; }
            if (t == typeof(double)) { w.WriteRawValue(FormatDouble((double)v), true); return; }
            if (t == typeof(char)) { w.WriteNumberValue((int)(char)v); return; }
            if (t.IsPrimitive) { w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture), true); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                Object o = v as Object;
                w.WriteStartObject();
                w.WriteNumber("instanceID", o == null ? 0 : o.GetInstanceID());
                w.WriteEndObject();
                return;
            }
            Type e = ElementType(t);
            if (e != null)
            {
                w.WriteStartArray();
                if (v is IList list) foreach (object item in list) WriteValue(w, item, e, depth);
                w.WriteEndArray();
                return;
            }
            // A null class field is written as a fresh instance, as Unity's serializer does.
            if (v == null) v = depth < MaxDepth ? NewInstance(t) : null;
            if (v == null) { w.WriteStartObject(); w.WriteEndObject(); return; }
            WriteObject(w, v, t, depth + 1);
        }

        static string FormatFloat(float f)
        {
            if (float.IsNaN(f)) return "NaN";
            if (float.IsInfinity(f)) return f > 0 ? "Infinity" : "-Infinity";
            return Dotted(f.ToString("R", CultureInfo.InvariantCulture));
        }

        static string FormatDouble(double d)
        {
            if (double.IsNaN(d)) return "NaN";
            if (double.IsInfinity(d)) return d > 0 ? "Infinity" : "-Infinity";
            return Dotted(d.ToString("R", CultureInfo.InvariantCulture));
        }

        static string Dotted(string s) => s.IndexOf('.') >= 0 || s.IndexOf('E') >= 0 ? s : s + ".0";

        // ---- reading ----

        static JsonDocument Parse(string json)
        {
            var opts = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            try { return JsonDocument.Parse(json, opts); }
            catch (JsonException)
            {
                // Unity writes non-finite numbers bare (NaN, Infinity); quote them and try again.
                try { return JsonDocument.Parse(QuoteNonFinite(json), opts); }
                catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            }
        }

        static string QuoteNonFinite(string json)
        {
            var sb = new StringBuilder(json.Length + 16);
            bool inString = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (inString)
                {
                    sb.Append(c);
                    if (c == '\\' && i + 1 < json.Length) sb.Append(json[++i]);
                    else if (c == '"') inString = false;
                    continue;
                }
                if (c == '"') { inString = true; sb.Append(c); continue; }
                string word = null;
                foreach (string cand in new[] { "-Infinity", "Infinity", "NaN" })
                    if (string.CompareOrdinal(json, i, cand, 0, cand.Length) == 0) { word = cand; break; }
                if (word != null) { sb.Append('"').Append(word).Append('"'); i += word.Length - 1; }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        static void ReadObject(JsonElement el, object target, Type t, int depth)
        {
            if (depth <= MaxDepth)
            {
                var props = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
                foreach (JsonProperty p in el.EnumerateObject()) props[p.Name] = p.Value;
                foreach (FieldEntry fe in Fields(t))
                {
                    if (!props.TryGetValue(fe.Field.Name, out JsonElement v))
                    {
                        string old = fe.OldNames.FirstOrDefault(n => props.ContainsKey(n));
                        if (old == null) continue;
                        v = props[old];
                    }
                    object current = fe.Field.GetValue(target);
                    if (TryRead(v, fe.Field.FieldType, current, depth, out object value)) fe.Field.SetValue(target, value);
                }
            }
            if (target is ISerializationCallbackReceiver cb) cb.OnAfterDeserialize();
        }

        static bool TryRead(JsonElement el, Type t, object current, int depth, out object value)
        {
            value = null;
            try
            {
                if (t == typeof(string))
                {
                    switch (el.ValueKind)
                    {
                        case JsonValueKind.String: value = el.GetString(); return true;
                        case JsonValueKind.Number: value = el.GetRawText(); return true;
                        case JsonValueKind.True: case JsonValueKind.False: value = el.GetRawText(); return true;
                        default: return false;
                    }
                }
                if (t == typeof(bool))
                {
                    if (el.ValueKind == JsonValueKind.True || el.ValueKind == JsonValueKind.False) { value = el.GetBoolean(); return true; }
                    if (el.ValueKind == JsonValueKind.Number) { value = double.Parse(el.GetRawText(), CultureInfo.InvariantCulture) != 0; return true; }
                    if (el.ValueKind == JsonValueKind.String && bool.TryParse(el.GetString(), out bool b)) { value = b; return true; }
                    return false;
                }
                if (t.IsEnum)
                {
                    if (el.ValueKind == JsonValueKind.Number) { value = Enum.ToObject(t, ParseInteger(el.GetRawText(), Enum.GetUnderlyingType(t))); return true; }
                    if (el.ValueKind == JsonValueKind.String)
                    {
                        string s = el.GetString();
                        if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n)) { value = Enum.ToObject(t, n); return true; }
                        if (Enum.TryParse(t, s, true, out object ev)) { value = ev; return true; }
                    }
                    return false;
                }
                if (t.IsPrimitive)
                {
                    string raw;
                    if (el.ValueKind == JsonValueKind.Number) raw = el.GetRawText();
                    else if (el.ValueKind == JsonValueKind.String) raw = el.GetString().Trim();
                    else if (el.ValueKind == JsonValueKind.True) raw = "1";
                    else if (el.ValueKind == JsonValueKind.False) raw = "0";
                    else return false;
                    if (t == typeof(float)) { value = float.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture); return true; }
                    if (t == typeof(double)) { value = double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture); return true; }
                    if (t == typeof(char)) { value = (char)(ushort)ParseInteger(raw, typeof(ushort)); return true; }
                    value = Convert.ChangeType(ParseInteger(raw, t), t, CultureInfo.InvariantCulture);
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(t))
                {
                    if (!s_ReadingAsset || el.ValueKind != JsonValueKind.String) return false;
                    value = Resources.Load(el.GetString(), t);
                    return value != null;
                }
                Type e = ElementType(t);
                if (e != null)
                {
                    if (el.ValueKind != JsonValueKind.Array) return false;
                    var items = new List<object>();
                    foreach (JsonElement item in el.EnumerateArray())
                    {
                        if (TryRead(item, e, null, depth, out object iv)) items.Add(iv);
                        else items.Add(e.IsValueType ? Activator.CreateInstance(e) : (IsSerializableComposite(e) ? NewInstance(e) : null));
                    }
                    if (t.IsArray)
                    {
                        Array arr = Array.CreateInstance(e, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        value = arr;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(t);
                        foreach (object item in items) list.Add(item);
                        value = list;
                    }
                    return true;
                }
                if (el.ValueKind != JsonValueKind.Object) return false;
                object target = current ?? NewInstance(t);
                ReadObject(el, target, t, depth + 1);
                value = target;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
            {
                return false;
            }
        }

        // Integers accept a fractional or exponent form (truncated), as lenient readers do.
        static long ParseInteger(string raw, Type t)
        {
            if (t == typeof(ulong)) return unchecked((long)ulong.Parse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture));
            if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
            return (long)Math.Truncate(double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}
