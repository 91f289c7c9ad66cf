// Stand-in for the Unity engine's Object: the base of engine objects, with names, ids, Destroy (at the end of the frame), Instantiate and "destroyed equals null".
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;

        private static readonly List<Object> destroyQueue = new List<Object>();

        private int instanceId = --lastInstanceId;

        private string objectName = "";

        internal bool isDestroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        // Negative: every object here is made at run time, as Unity numbers such objects.
        public int GetInstanceID()
        {
            return instanceId;
        }

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.isDestroyed || destroyQueue.Contains(obj))
            {
                return;
            }
            destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.isDestroyed)
            {
                return;
            }
            destroyQueue.Remove(obj);
            obj.DestroyObject();
        }

        // The frame loop calls this at the end of each frame: what Destroy was given is destroyed now.
        public static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (!obj.isDestroyed)
                {
                    obj.DestroyObject();
                }
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in GameObject.Live)
            {
                if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object))
                {
                    if (go.activeInHierarchy)
                    {
                        return go as T;
                    }
                    continue;
                }
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, t => t.SetParent(parent, false));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, t =>
            {
                if (parent != null)
                {
                    t.SetParent(parent, true);
                }
                t.position = position;
                t.rotation = rotation;
            });
        }

        // Destroys this object now; GameObject and Component take their part of the tree with them.
        internal virtual void DestroyObject()
        {
            isDestroyed = true;
        }

        public static implicit operator bool(Object exists)
        {
            return !(exists is null) && !exists.isDestroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.isDestroyed;
            bool yNull = y is null || y.isDestroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && isDestroyed;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return isDestroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        // The copy of a GameObject tree is filled in and placed by place before its scripts wake, as Unity's copies are.
        private static Object Clone(Object original, Action<Transform> place)
        {
            if (original is null || original.isDestroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                // MemberwiseClone shares reference-type fields, so a cloned Material keeps the
                // same property dictionaries as its source and a change to one shows in the other,
                // while Unity's copy is independent.
                Object copy = (Object)original.MemberwiseClone();
                copy.instanceId = --lastInstanceId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(sourceObject, null, map);
            root.name = sourceObject.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Value is Component c)
                {
                    CopyFields((Component)pair.Key, c, map);
                }
            }
            place?.Invoke(root.transform);
            root.SetActive(sourceObject.activeSelf);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            if (parent == null)
            {
                // Inactive until filled in, so that no script of the copy wakes before Clone is done.
                copy.SetActive(false);
            }
            map[source] = copy;
            if (source.transform.GetType() != typeof(Transform))
            {
                copy.AddComponent(source.transform.GetType());
            }
            map[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            copy.layer = source.layer;
            foreach (Component c in source.GetComponents<Component>())
            {
                if (!(c is Transform))
                {
                    map[c] = copy.AddComponent(c.GetType());
                }
            }
            foreach (Transform child in source.transform)
            {
                CloneTree(child.gameObject, copy.transform, map);
            }
            if (parent != null)
            {
                copy.SetActive(source.activeSelf);
            }
            return copy;
        }

        // Copies the fields a script declares (not the engine's own bookkeeping), pointing references into the original tree at their copies.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb)
            {
                ((Behaviour)to).enabled = fb.enabled;
            }
            for (Type type = from.GetType(); type != null && !IsEngineBase(type); type = type.BaseType)
            {
                // Every instance field is copied, including private and [NonSerialized] ones, and
                // lists or other reference values are shared with the original, while Unity copies
                // only serialized fields, as fresh copies, and leaves the rest at their initial
                // values.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out Object mapped))
                    {
                        value = mapped;
                    }
                    field.SetValue(to, value);
                }
            }
        }

        private static bool IsEngineBase(Type type)
        {
            return type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Transform)
                || type == typeof(Component) || type == typeof(Object);
        }
    }
}
