// Stand-in for Unity's object cloning behind Object.Instantiate (not a Unity API). As Unity does: the whole
// hierarchy is copied; every component is a new instance (field initializers run); user scripts get only
// their serialized fields (public or [SerializeField]; arrays, List<T> and [Serializable] classes deep);
// built-in components (types of this assembly) get all their fields, shallow; references to objects inside
// the copied hierarchy are pointed at their copies. Then Awake/OnEnable run on the active copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class EngineClone
    {
        private const BindingFlags InstanceFields =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Base types whose fields are the engine's own bookkeeping, never copied field by field.
        private static readonly Type[] Bookkeeping =
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform),
            typeof(ScriptableObject), typeof(object), typeof(ValueType)
        };

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position,
            Quaternion? rotation)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component component)
            {
                var rootClone = (GameObject)Clone(component.gameObject, parent, worldPositionStays, position, rotation);
                return rootClone.Components[component.gameObject.Components.IndexOf(component)];
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject source))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            GameObject root = CopyHierarchy(source, null, map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, pair.Value, map);
            }

            root.name = source.name + "(Clone)";
            Transform transform = root.transform;
            if (position.HasValue || parent == null || worldPositionStays)
            {
                transform.position = position ?? source.transform.position;
                transform.rotation = rotation ?? source.transform.rotation;
            }

            transform.SetParent(parent, position.HasValue || worldPositionStays);
            foreach (object copy in map.Values)
            {
                if (copy is GameObject go)
                    EngineLoop.Objects.Add(go);
            }

            if (root.activeInHierarchy)
                EngineLoop.ActiveInHierarchyChanged(root, true);
            return root;
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            Transform from = source.transform;
            var transform = (Transform)Activator.CreateInstance(from.GetType(), true);
            var clone = new GameObject(source.name, transform)
            {
                layer = source.layer, tag = source.tag, ActiveSelfValue = source.ActiveSelfValue
            };
            transform.LocalPositionValue = from.LocalPositionValue;
            transform.LocalRotationValue = from.LocalRotationValue;
            transform.LocalScaleValue = from.LocalScaleValue;
            map[source] = clone;
            map[from] = transform;
            CopyFields(from, transform, map);
            foreach (Component component in source.Components)
            {
                if (component is Transform)
                    continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.GameObjectRef = clone;
                clone.Components.Add(copy);
                if (component is Behaviour behaviour)
                    ((Behaviour)copy).EnabledValue = behaviour.EnabledValue;
                map[component] = copy;
            }

            if (parent != null)
            {
                transform.ParentRef = parent;
                parent.Children.Add(transform);
            }

            foreach (Transform child in from.Children)
                CopyHierarchy(child.gameObject, transform, map);
            return clone;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type type = source.GetType(); Array.IndexOf(Bookkeeping, type) < 0; type = type.BaseType)
            {
                bool engine = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in type.GetFields(InstanceFields))
                {
                    if (engine)
                    {
                        if (!field.IsInitOnly && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                            field.SetValue(target, Remap(field.GetValue(source), map));
                    }
                    else if (IsSerialized(field))
                    {
                        field.SetValue(target, CopyValue(field.GetValue(source), map));
                    }
                }
            }
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            return value is Object && map.TryGetValue(value, out object copy) ? copy : value;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            return !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(field.FieldType, true)
                   && (field.IsPublic || field.IsDefined(typeof(SerializeField), true));
        }

        private static bool IsSerializable(Type type, bool allowCollection)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return true;
            if (type.IsArray)
                return allowCollection && type.GetArrayRank() == 1 && IsSerializable(type.GetElementType(), false);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return allowCollection && IsSerializable(type.GetGenericArguments()[0], false);
            string space = type.Namespace ?? "";
            return !type.IsAbstract && !type.IsInterface && !type.IsGenericType && !space.StartsWith("System")
                   && !typeof(Delegate).IsAssignableFrom(type)
                   && (type.IsDefined(typeof(SerializableAttribute), false)
                       || type.Assembly == typeof(Object).Assembly && space.StartsWith("UnityEngine"));
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null value stays null in the copy here; Unity's serializer gives a null array,
            // list or [Serializable] class field of a script an empty or new instance instead.
            if (value == null || value is string)
                return value;
            Type type = value.GetType();
            if (value is Object || type.IsPrimitive || type.IsEnum || type.IsValueType && type.Assembly == typeof(Object).Assembly)
                return Remap(value, map);
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }

            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                    copy.Add(CopyValue(item, map));
                return copy;
            }

            // Nested [Serializable] values are copied to any depth here, while Unity stops
            // serializing at ten levels of nesting.
            object result = type.IsValueType || type.GetConstructor(InstanceFields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(type)
                : Activator.CreateInstance(type, true);
            CopyFields(value, result, map);
            return result;
        }
    }
}
