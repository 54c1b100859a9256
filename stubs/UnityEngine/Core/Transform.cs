// Stand-in for Unity's Transform and RectTransform: a parent/children hierarchy with local position, rotation
// (3D quaternions) and scale, world values worked out through the parents. RectTransform keeps plain values
// (no layout); its anchoredPosition is the local position's x and y, as in Unity with centred anchors.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// World position, rotation and scale are recomputed on each read by walking up ParentRef, and
    /// their setters convert back into the parent's space. SetParent keeps Children and ParentRef
    /// in step and tells EngineLoop when the move changes whether the object is active in the
    /// hierarchy.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Vector3 LocalPositionValue;
        internal Quaternion LocalRotationValue = Quaternion.identity;
        internal Vector3 LocalScaleValue = Vector3.one;
        internal Transform ParentRef;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return LocalPositionValue; }
            set { LocalPositionValue = value; }
        }

        public Quaternion localRotation
        {
            get { return LocalRotationValue; }
            set { LocalRotationValue = value; }
        }

        public Vector3 localScale
        {
            get { return LocalScaleValue; }
            set { LocalScaleValue = value; }
        }

        public Vector3 position
        {
            get { return ParentRef == null ? LocalPositionValue : ParentRef.TransformPoint(LocalPositionValue); }
            set { LocalPositionValue = ParentRef == null ? value : ParentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ParentRef == null ? LocalRotationValue : ParentRef.rotation * LocalRotationValue; }
            set { LocalRotationValue = ParentRef == null ? value : Quaternion.Inverse(ParentRef.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            // Multiplies x, y and z separately up the chain, ignoring rotation; Unity derives
            // lossyScale from the world matrix, so under a rotated parent with non-uniform scale
            // the two can differ.
            get { return ParentRef == null ? LocalScaleValue : Vector3.Scale(ParentRef.lossyScale, LocalScaleValue); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Transform parent
        {
            get { return ParentRef; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return ParentRef == null ? this : ParentRef.root; }
        }

        public int childCount
        {
            get { return Children.Count; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = LocalPositionValue + LocalRotationValue * Vector3.Scale(LocalScaleValue, point);
            return ParentRef == null ? local : ParentRef.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = ParentRef == null ? point : ParentRef.InverseTransformPoint(point);
            p = Quaternion.Inverse(LocalRotationValue) * (p - LocalPositionValue);
            return new Vector3(Divide(p.x, LocalScaleValue.x), Divide(p.y, LocalScaleValue.y), Divide(p.z, LocalScaleValue.z));
        }

        private static float Divide(float value, float by)
        {
            return by == 0f ? 0f : value / by;
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, ParentRef))
                return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (ParentRef != null)
                ParentRef.Children.Remove(this);
            ParentRef = parent;
            if (parent != null)
                parent.Children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                LocalScaleValue = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y),
                    Divide(worldScale.z, parentScale.z));
            }

            // Only the change in activity is reported; Unity also sends OnTransformParentChanged
            // to the moved object's scripts, which this stub never does.
            if (wasActive != gameObject.activeInHierarchy)
                EngineLoop.ActiveInHierarchyChanged(gameObject, !wasActive);
        }

        public Transform GetChild(int index)
        {
            return Children[index];
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.Children.Find(child => child.name == part);
                if (current == null)
                    return null;
            }

            return current;
        }

        /// <summary>
        /// Enumerates a copy taken at the start, so children reparented inside the loop are all
        /// still visited; Unity's enumerator reads the live child list by index, where such changes
        /// can skip children.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return Children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta;

        public Vector2 anchoredPosition
        {
            get { return new Vector2(LocalPositionValue.x, LocalPositionValue.y); }
            set { LocalPositionValue = new Vector3(value.x, value.y, LocalPositionValue.z); }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (ParentRef is RectTransform parentRect)
                    size += Vector2.Scale(parentRect.rect.size, anchorMax - anchorMin);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }
    }
}
