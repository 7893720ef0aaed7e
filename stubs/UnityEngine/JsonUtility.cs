// Stand-in for Unity's JsonUtility: public and [SerializeField] fields of serializable types,
// lists and arrays; object references are left out, as Unity leaves them out of plain classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)Read(JsonNode.Parse(json), typeof(T));

        /// <summary>
        /// A top-level array or list is written here as a JSON array, which Unity's JsonUtility
        /// does not support.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint = false) =>
            Write(obj, obj.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });

        /// <summary>
        /// Here readonly fields are included and a field's class needs no [Serializable], whereas
        /// Unity's JsonUtility skips readonly fields and fields whose class is not marked
        /// serializable.
        /// </summary>
        static IEnumerable<FieldInfo> Fields(Type type) =>
            type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Object).IsAssignableFrom(f.FieldType));

        static Type ElementType(Type type) => type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];

        static JsonNode Write(object value, Type type)
        {
            if (value == null)
                return type == typeof(string) ? JsonValue.Create(string.Empty) : null;
            if (type.IsEnum)
                return JsonValue.Create(Convert.ToInt32(value));
            if (type.IsPrimitive || value is string)
                return JsonSerializer.SerializeToNode(value, type);
            if (value is IList list)
                return new JsonArray(list.Cast<object>().Select(e => Write(e, ElementType(type))).ToArray());

            var node = new JsonObject();
            foreach (var field in Fields(type))
                node[field.Name] = Write(field.GetValue(value), field.FieldType);
            return node;
        }

        static object Read(JsonNode node, Type type)
        {
            if (node == null)
                return null;
            if (type.IsEnum)
                return Enum.ToObject(type, node.GetValue<int>());
            if (type.IsPrimitive || type == typeof(string))
                return node.Deserialize(type);
            if (typeof(IList).IsAssignableFrom(type))
            {
                var items = node.AsArray().Select(e => Read(e, ElementType(type))).ToList();
                var list = type.IsArray ? Array.CreateInstance(ElementType(type), items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray)
                        list[i] = items[i];
                    else
                        list.Add(items[i]);
                }
                return list;
            }

            var obj = Activator.CreateInstance(type, true);
            var fields = node.AsObject();
            foreach (var field in Fields(type))
                if (fields.TryGetPropertyValue(field.Name, out var value))
                    field.SetValue(obj, Read(value, field.FieldType));
            return obj;
        }
    }
}
