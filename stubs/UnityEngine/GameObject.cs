// Stand-in for the Unity engine's GameObject: a named node of the scene tree holding components, active or not (its scripts hear of it: Awake, OnEnable, OnDisable).
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every GameObject not yet destroyed, in the order made (for Find and FindObjectOfType).
        internal static readonly List<GameObject> Live = new List<GameObject>();

        [ThreadStatic]
        private static GameObject constructing;

        private readonly List<Component> components = new List<Component>();

        private bool active = true;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Create(typeof(Transform));
            components.Add(transform);
            Live.Add(this);
        }

        public GameObject(string name, params Type[] components)
            : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        // The GameObject whose component is being constructed, for Component's constructor.
        internal static GameObject Constructing => constructing;

        public Transform transform { get; private set; }

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy)
            {
                RefreshBehaviours();
            }
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            bool fromRoot = name.StartsWith("/", StringComparison.Ordinal);
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in Live)
            {
                if (go.name != parts[0] || !go.activeInHierarchy || (fromRoot && go.transform.parent != null))
                {
                    continue;
                }
                if (parts.Length == 1)
                {
                    return go;
                }
                Transform found = go.transform.Find(parts[1]);
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        // No meshes or colliders are drawn here, so a primitive is a bare named object.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            return new GameObject(type.ToString());
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component type that can be added");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return ReplaceTransform(componentType);
            }
            // RequireComponent and DisallowMultipleComponent on the type are not consulted here,
            // so no required component is added and duplicates are allowed, unlike Unity, which
            // honours both.
            Component component = Create(componentType);
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Live.Add(behaviour);
                behaviour.Refresh();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in transform)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    result.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return result.ToArray();
        }

        internal void RemoveComponent(Component component)
        {
            components.Remove(component);
        }

        // The object's place in the active hierarchy changed: its scripts and those below it wake, are enabled or are disabled.
        internal void RefreshBehaviours()
        {
            foreach (Component c in components.ToArray())
            {
                (c as MonoBehaviour)?.Refresh();
            }
            foreach (Transform child in transform)
            {
                child.gameObject.RefreshBehaviours();
            }
        }

        internal override void DestroyObject()
        {
            foreach (Transform child in transform.Children())
            {
                if (!child.gameObject.isDestroyed)
                {
                    child.gameObject.DestroyObject();
                }
            }
            foreach (Component c in components.ToArray())
            {
                (c as MonoBehaviour)?.SendDestroyMessages();
            }
            // Flag the object first so that its components see they go with it.
            base.DestroyObject();
            for (int i = components.Count - 1; i >= 0; i--)
            {
                components[i].DestroyObject();
            }
            transform.Detach();
            components.Clear();
            Live.Remove(this);
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            result.AddRange(GetComponents<T>());
            foreach (Transform child in transform)
            {
                child.gameObject.CollectInChildren(result, includeInactive);
            }
        }

        private Component ReplaceTransform(Type transformType)
        {
            if (transformType.IsInstanceOfType(transform))
            {
                return transform;
            }
            Transform old = transform;
            Transform fresh = (Transform)Create(transformType);
            fresh.TakeOver(old);
            components[components.IndexOf(old)] = fresh;
            transform = fresh;
            old.isDestroyed = true;
            return fresh;
        }

        private Component Create(Type type)
        {
            GameObject outer = constructing;
            constructing = this;
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                constructing = outer;
            }
        }
    }
}
