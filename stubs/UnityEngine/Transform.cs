// Stand-in for the Unity engine's Transform: a node's place in the tree (parent, ordered children) and its position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        private Transform parentTransform;

        private Vector3 localPositionValue = Vector3.zero;

        private Quaternion localRotationValue = Quaternion.identity;

        private Vector3 localScaleValue = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public int childCount => children.Count;

        public Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set => localRotationValue = value;
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        public Vector3 position
        {
            get
            {
                if (parentTransform == null)
                {
                    return localPositionValue;
                }
                return parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPositionValue);
            }
            set
            {
                if (parentTransform == null)
                {
                    localPositionValue = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                localPositionValue = Divide(local, parentTransform.lossyScale);
            }
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue;
            set => localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        // World scale as a product of local scales (exact while rotations do not skew it).
        internal Vector3 lossyScale => parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentTransform))
            {
                return;
            }
            for (Transform t = newParent; t != null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("SetParent: a transform cannot become a child of itself or of its children");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScaleValue = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale);
            }
            if (wasActive != gameObject.activeInHierarchy)
            {
                gameObject.RefreshBehaviours();
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // A direct child by name, or a path of names separated by '/'.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its order here, while Unity reorders root objects among the
            // scene's roots.
            if (parentTransform == null)
            {
                return;
            }
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            // In the transform's own axes, as Unity's default Space.Self.
            Vector3 a = axis.normalized;
            localRotationValue = localRotationValue * Quaternion.AngleAxis(angle, a.x, a.y, a.z);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion delta = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotationValue = localRotationValue * delta;
            }
            else
            {
                rotation = delta * rotation;
            }
        }

        public IEnumerator GetEnumerator()
        {
            // A copy, so that callers may reparent or destroy children while walking them.
            return Children().GetEnumerator();
        }

        internal List<Transform> Children()
        {
            return new List<Transform>(children);
        }

        // Leaves the parent's list of children (the object is being destroyed).
        internal void Detach()
        {
            parentTransform?.children.Remove(this);
            parentTransform = null;
        }

        // This transform replaces the object's old one (e.g. a RectTransform added later) in the same place of the tree.
        internal void TakeOver(Transform old)
        {
            parentTransform = old.parentTransform;
            if (parentTransform != null)
            {
                parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            }
            children.AddRange(old.children);
            foreach (Transform child in children)
            {
                child.parentTransform = this;
            }
            old.children.Clear();
            old.parentTransform = null;
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
        }

        internal override void DestroyObject()
        {
            if (gameObject != null && !gameObject.isDestroyed)
            {
                Debug.LogError("Destroying the Transform of " + gameObject.name + " is not allowed; destroy the GameObject instead");
                return;
            }
            base.DestroyObject();
        }

        private static Vector3 Divide(Vector3 v, Vector3 by)
        {
            return new Vector3(by.x != 0f ? v.x / by.x : 0f, by.y != 0f ? v.y / by.y : 0f, by.z != 0f ? v.z / by.z : 0f);
        }
    }
}
