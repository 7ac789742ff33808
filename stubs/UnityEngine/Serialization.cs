// Stand-in for the Unity engine (headless, not Unity): Unity's field serialisation rules, used by
// Instantiate (copying a prefab's serialised fields) and JsonUtility (through System.Text.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    static class Serialization
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool IsSerializable(Type t)
        {
            // Fields of type object count as serialisable here, unlike Unity's serialiser, which
            // skips them.
            if (t == typeof(object) || t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        // public or [SerializeField] instance fields, from the type up to (not including) Component or Object
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && IsSerializable(f.FieldType))
                        yield return f;
        }

        // like Unity's serialiser: serialised lists, arrays and strings are never null
        internal static void FillDefaults(object target)
        {
            foreach (var f in SerializedFields(target.GetType()))
                if (f.GetValue(target) == null)
                {
                    // Null fields of serialisable classes stay null here, unlike Unity's
                    // serialiser, which creates an instance for them.
                    if (f.FieldType == typeof(string)) f.SetValue(target, "");
                    else if (f.FieldType.IsArray) f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(f.FieldType));
                }
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), map));
        }

        // a deep copy by value whose references into the copied hierarchy point at the copies
        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList list:
                    var copy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) copy.Add(Copy(item, map));
                    return copy;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || !IsSerializable(t)) return value;
            object clone = t.IsValueType ? RuntimeHelpers.GetObjectValue(value) : Activator.CreateInstance(t, true);
            CopyFields(value, clone, map);
            return clone;
        }

        // JsonUtility's rules: public and [SerializeField] fields under their own names, no properties
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } }
        };

        static void UnityFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            foreach (var f in SerializedFields(info.Type))
            {
                var field = f;
                var p = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                p.Get = field.GetValue;
                p.Set = field.SetValue;
                info.Properties.Add(p);
            }
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// References to engine objects are written as nested fields here, unlike Unity's
        /// JsonUtility, which writes an instance ID.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Serialization.Json);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Serialization.Json);
    }
}
