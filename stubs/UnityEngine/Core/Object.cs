// Stand-in for Unity's UnityEngine.Object and ScriptableObject: names, ids, Instantiate (see EngineClone),
// Destroy (deferred to the end of the frame), Find* over the live objects, and "destroyed == null".
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Ids come from one static counter shared by every Object and double as hash codes. The
    /// Destroyed flag, set once the deferred destroy runs, drives ==, the bool conversion and
    /// FindObjectsOfType. That search walks only the GameObjects held by EngineLoop and their
    /// components, so created ScriptableObjects are not among its results.
    /// </summary>
    public class Object
    {
        private static int _nextId;
        private readonly int _instanceId = ++_nextId;
        private string _name = "";
        internal bool Destroyed;

        public string name
        {
            // The name stays readable after Destroy here, whereas Unity throws
            // MissingReferenceException when a destroyed object's name is read.
            get { return this is Component component ? component.gameObject.name : _name; }
            set
            {
                if (this is Component component)
                    component.gameObject.name = value;
                else
                    _name = value;
            }
        }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && this == null;
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null);
            bool bNull = ReferenceEquals(b, null);
            if (aNull || bNull)
                return aNull ? bNull || b.Destroyed : a.Destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.Destroyed;
        }

        public static Object Instantiate(Object original)
        {
            return EngineClone.Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return EngineClone.Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return EngineClone.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return EngineClone.Clone(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return EngineClone.Clone(original, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)EngineClone.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)EngineClone.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)EngineClone.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)EngineClone.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)EngineClone.Clone(original, parent, true, position, rotation);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
                EngineLoop.ScheduleDestroy(obj, t);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in EngineLoop.Objects)
            {
                if (go.Destroyed || !go.activeInHierarchy)
                    continue;
                if (go is T t)
                    result.Add(t);
                foreach (Component component in go.Components)
                {
                    if (component is T c)
                        result.Add(c);
                }
            }

            return result.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.SendMessage(instance, "Awake");
            EngineLoop.SendMessage(instance, "OnEnable");
            return instance;
        }
    }
}
