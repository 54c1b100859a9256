// Stands in for UnityEngine.JsonUtility: reads JSON into the fields Unity serializes (public or [SerializeField],
// not static, readonly or [NonSerialized]); numbers, bools, strings, enums (as numbers), nested
// classes and structs, arrays and List<T>. Properties, dictionaries, delegates and Object references are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }
            var obj = Activator.CreateInstance(typeof(T), true);
            using (var document = JsonDocument.Parse(json))
            {
                ReadFields(document.RootElement, obj);
            }
            return (T)obj;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var fields = new List<FieldInfo>();
            for (; type != null && type != typeof(object); type = type.BaseType)
            {
                fields.InsertRange(0, type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(field => !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) &&
                                    (field.IsPublic || field.IsDefined(typeof(SerializeField), true)) &&
                                    IsSerializable(field.FieldType)));
            }
            return fields;
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return true;
            }
            // Jagged arrays and lists of lists pass this check, where Unity serializes no
            // collection nested in another.
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            // This check does not look for the [Serializable] attribute, where Unity serializes a
            // field of a custom class or struct only when its type is marked with it.
            return !type.IsAbstract && !type.IsInterface && !type.IsGenericType && !type.IsPointer &&
                   !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type) &&
                   type != typeof(decimal);
        }

        private static object ReadValue(JsonElement element, Type type)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
            }
            if (type == typeof(char))
            {
                return element.GetString()[0];
            }
            if (type == typeof(bool))
            {
                return element.GetBoolean();
            }
            if (type == typeof(float) || type == typeof(double))
            {
                return Convert.ChangeType(element.GetDouble(), type);
            }
            if (type == typeof(ulong))
            {
                return element.GetUInt64();
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, element.GetInt64());
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(element.GetInt64(), type);
            }
            if (type.IsArray || type.IsGenericType)
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = element.EnumerateArray().Select(item => ReadValue(item, elementType)).ToList();
                var list = type.IsArray
                    ? (IList)Array.CreateInstance(elementType, items.Count)
                    : (IList)Activator.CreateInstance(type);
                for (var i = 0; i < items.Count; i++)
                {
                    if (type.IsArray)
                    {
                        list[i] = items[i];
                    }
                    else
                    {
                        list.Add(items[i]);
                    }
                }
                return list;
            }
            var obj = Activator.CreateInstance(type, true);
            ReadFields(element, obj);
            return obj;
        }

        private static void ReadFields(JsonElement element, object obj)
        {
            foreach (var field in SerializedFields(obj.GetType()))
            {
                if (element.TryGetProperty(field.Name, out var value))
                {
                    field.SetValue(obj, ReadValue(value, field.FieldType));
                }
            }
        }
    }
}
