// Stand-in for the Unity engine: JsonUtility with Unity's serialisation rules, reading and writing through Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Unity stops filling in null class fields this deep, so that a class holding its own type cannot recurse for ever.
        const int MaxDepth = 10;

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                if (IsValue(obj.GetType()) || IsCollection(obj.GetType())) return "{}";
                WriteObject(writer, obj, obj.GetType(), 0);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            JToken token;
            try { token = JToken.Parse(json); }
            catch (JsonReaderException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (!(token is JObject o)) throw new ArgumentException("JSON must represent an object type.");
            // This stub creates any type asked for, including types derived from Object; Unity's
            // FromJson refuses those with an ArgumentException.
            object target = Create(typeof(T));
            Populate(o, target, 0);
            return (T)target;
        }

        static readonly Dictionary<Type, KeyValuePair<string, FieldInfo>[]> fields = new Dictionary<Type, KeyValuePair<string, FieldInfo>[]>();

        // Public instance fields (not readonly, not [NonSerialized]) of types Unity serialises, base class fields first, by their JSON names.
        // The engine's own values (Vector3, Color, Quaternion, Rect...) are written as all their fields: x, y, z / r, g, b, a / x, y, width, height.
        static KeyValuePair<string, FieldInfo>[] Fields(Type type)
        {
            lock (fields)
            {
                if (fields.TryGetValue(type, out var known)) return known;
                var found = new List<KeyValuePair<string, FieldInfo>>();
                if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
                {
                    foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).OrderBy(f => f.MetadataToken))
                    {
                        string name = f.Name.StartsWith("m_") ? char.ToLowerInvariant(f.Name[2]) + f.Name.Substring(3) : f.Name;
                        found.Add(new KeyValuePair<string, FieldInfo>(name == "xMin" ? "x" : name == "yMin" ? "y" : name, f));
                    }
                    return fields[type] = found.ToArray();
                }
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                // Only public fields are taken in this stub; Unity also writes and reads private
                // fields marked [SerializeField].
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken))
                        if (!f.IsInitOnly && !f.IsNotSerialized && Serialised(f.FieldType, false)) found.Add(new KeyValuePair<string, FieldInfo>(f.Name, f));
                return fields[type] = found.ToArray();
            }
        }

        static bool IsValue(Type t) { return t.IsPrimitive || t == typeof(string) || t.IsEnum; }

        static bool IsCollection(Type t) { return t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static Type Element(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

        static bool Serialised(Type t, bool inCollection)
        {
            if (IsValue(t)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (IsCollection(t)) return !inCollection && (!t.IsArray || t.GetArrayRank() == 1) && Serialised(Element(t), true);
            // Fields holding engine objects are left out here, whereas Unity's JsonUtility records
            // such a reference by the referenced object's instance ID.
            if (typeof(Object).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.Assembly == typeof(Object).Assembly) return t.IsValueType;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static object Create(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        static void WriteObject(JsonWriter writer, object value, Type type, int depth)
        {
            if (value == null && depth < MaxDepth) value = Create(type);
            writer.WriteStartObject();
            if (value != null)
                foreach (var pair in Fields(type))
                {
                    writer.WritePropertyName(pair.Key);
                    Write(writer, pair.Value.GetValue(value), pair.Value.FieldType, depth + 1);
                }
            writer.WriteEndObject();
        }

        static void Write(JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string)) writer.WriteValue((string)value ?? "");
            else if (type.IsEnum) writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (type.IsPrimitive) writer.WriteValue(value);
            else if (IsCollection(type))
            {
                writer.WriteStartArray();
                if (value != null) foreach (var item in (IEnumerable)value) Write(writer, item, Element(type), depth);
                writer.WriteEndArray();
            }
            else WriteObject(writer, value, type, depth);
        }

        static void Populate(JObject json, object target, int depth)
        {
            foreach (var pair in Fields(target.GetType()))
            {
                var f = pair.Value;
                var current = f.GetValue(target);
                if (json.TryGetValue(pair.Key, out var token)) f.SetValue(target, Read(token, f.FieldType, current, depth + 1));
                else if (current == null && !f.FieldType.IsValueType && f.FieldType != typeof(string) && depth < MaxDepth) f.SetValue(target, Empty(f.FieldType, depth + 1));
            }
        }

        // What Unity gives for a class field or a collection that the JSON leaves out or sets to null: an instance, never null.
        static object Empty(Type t, int depth)
        {
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsCollection(t)) return Activator.CreateInstance(t);
            var made = Create(t);
            Populate(new JObject(), made, depth);
            return made;
        }

        static object Read(JToken token, Type type, object current, int depth)
        {
            if (token.Type == JTokenType.Null)
                return type == typeof(string) || type.IsValueType ? current : depth < MaxDepth ? Empty(type, depth) : null;
            if (type == typeof(string)) return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            if (type.IsEnum)
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token) : Enum.ToObject(type, Convert.ToInt64(((JValue)token).Value, CultureInfo.InvariantCulture));
            if (type.IsPrimitive)
            {
                if (!(token is JValue v)) return current;
                if (type == typeof(bool) && v.Type != JTokenType.Boolean) return Convert.ToDouble(v.Value, CultureInfo.InvariantCulture) != 0;
                return Convert.ChangeType(v.Value, type, CultureInfo.InvariantCulture);
            }
            if (IsCollection(type))
            {
                var element = Element(type);
                var items = token is JArray array ? array.Select(item => Read(item, element, element.IsValueType ? Create(element) : null, depth)).ToList() : new List<object>();
                if (type.IsArray)
                {
                    var made = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) made.SetValue(items[i], i);
                    return made;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var target = current ?? Create(type);
            if (token is JObject o) Populate(o, target, depth);
            return target;
        }
    }
}
