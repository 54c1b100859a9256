// Stand-in for Unity's GameObject: a named object with a Transform and a list of components, its own active
// flag, layer and tag. Creating it registers it with EngineLoop; AddComponent runs Awake/OnEnable at once
// when the object is active in the hierarchy, and SetActive runs OnEnable/OnDisable down the hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool ActiveSelfValue = true;
        private Transform _transform;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            SetTransform(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            EngineLoop.Objects.Add(this);
            foreach (Type type in components)
            {
                if (type != typeof(Transform) && type != typeof(RectTransform))
                    AddComponent(type);
            }
        }

        // A clone's object: not registered, no lifecycle calls (EngineClone does both when the copy is complete).
        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            SetTransform(transform);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        /// <summary>
        /// Any int is stored here, while Unity only takes layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return ActiveSelfValue; }
        }

        public bool activeInHierarchy
        {
            get { return ActiveSelfValue && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        internal void SetTransform(Transform transform)
        {
            Transform old = _transform;
            transform.GameObjectRef = this;
            _transform = transform;
            if (old == null)
            {
                Components.Insert(0, transform);
                return;
            }

            // AddComponent<RectTransform>: the Transform is replaced in place, keeping its place in the hierarchy.
            Components[Components.IndexOf(old)] = transform;
            transform.LocalPositionValue = old.LocalPositionValue;
            transform.LocalRotationValue = old.LocalRotationValue;
            transform.LocalScaleValue = old.LocalScaleValue;
            transform.ParentRef = old.ParentRef;
            if (old.ParentRef != null)
                old.ParentRef.Children[old.ParentRef.Children.IndexOf(old)] = transform;
            transform.Children.AddRange(old.Children);
            foreach (Transform child in old.Children)
                child.ParentRef = transform;
            old.Destroyed = true;
        }

        public void SetActive(bool value)
        {
            if (ActiveSelfValue == value)
                return;
            bool wasActive = activeInHierarchy;
            ActiveSelfValue = value;
            if (wasActive != activeInHierarchy)
                EngineLoop.ActiveInHierarchyChanged(this, !wasActive);
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform))
                    SetTransform(new RectTransform());
                return _transform;
            }

            // DisallowMultipleComponent is not checked here, so a second instance of such a type
            // is added; Unity refuses it and returns null.
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                        AddComponent(required);
                }
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.GameObjectRef = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.Awoken = true;
                EngineLoop.SendMessage(behaviour, "Awake");
                EngineLoop.EnabledChanged(behaviour);
            }

            return component;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in Components)
            {
                if (type.IsInstanceOfType(component) && !component.Destroyed)
                    return component;
            }

            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            Collect(this, result, false, true, false);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, result, true, includeInactive, true);
            return result.Count > 0 ? result[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, result, true, includeInactive, false);
            return result.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }

            return default;
        }

        private static bool Collect<T>(GameObject go, List<T> result, bool children, bool includeInactive, bool firstOnly)
        {
            if (includeInactive || go.activeInHierarchy)
            {
                foreach (Component component in go.Components)
                {
                    if (component is T found && !component.Destroyed)
                    {
                        result.Add(found);
                        if (firstOnly)
                            return true;
                    }
                }
            }

            if (children)
            {
                foreach (Transform child in go._transform.Children)
                {
                    if (Collect(child.gameObject, result, true, includeInactive, firstOnly))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The name is matched as a whole, so a name containing '/' finds only an object literally
        /// named that way; Unity reads such a name as a hierarchy path.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.Objects)
            {
                if (!go.Destroyed && go.name == name && go.activeInHierarchy)
                    return go;
            }

            return null;
        }
    }
}
