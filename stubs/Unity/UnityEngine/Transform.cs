// Part of the Unity stand-in: UnityEngine.Transform hierarchy and RectTransform (see README, stubs/).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    /// <summary>Position, rotation and scale relative to the parent; world values are computed through the parents.</summary>
    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        /// <summary>
        /// Internal in this stub, while Unity's Transform.root is public; it follows parents up to
        /// the transform that has none.
        /// </summary>
        internal Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => Children.Count;

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, while Unity
        /// throws its own UnityException for a child index out of bounds.
        /// </summary>
        public Transform GetChild(int index) => Children[index];

        /// <summary>Re-parents; with <paramref name="worldPositionStays"/> the world position, rotation and scale are kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform))
            {
                return;
            }

            for (Transform ancestor = parent; ancestor != null; ancestor = ancestor.parentTransform)
            {
                if (ReferenceEquals(ancestor, this))
                {
                    Debug.LogError("A transform cannot become a child of its own descendant.");
                    return;
                }
            }

            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;

            parentTransform?.Children.Remove(this);
            parentTransform = parent;
            parentTransform?.Children.Add(this);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }

            if (wasActive != gameObject.activeInHierarchy)
            {
                gameObject.RefreshHierarchy();
            }
        }

        /// <summary>Links under a parent keeping the local values and sending no messages (Instantiate builds this way).</summary>
        internal void AttachSilently(Transform parent)
        {
            parentTransform?.Children.Remove(this);
            parentTransform = parent;
            parentTransform?.Children.Add(this);
        }

        internal void TakeOver(Transform old)
        {
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            parentTransform = old.parentTransform;
            if (parentTransform != null)
            {
                parentTransform.Children[parentTransform.Children.IndexOf(old)] = this;
            }

            foreach (Transform child in old.Children)
            {
                child.parentTransform = this;
                Children.Add(child);
            }

            old.Children.Clear();
            old.parentTransform = null;
        }

        internal void DetachFromParent()
        {
            parentTransform?.Children.Remove(this);
            parentTransform = null;
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        /// <summary>The world scale, taken as the product of the local scales (as Unity's approximation without skew).</summary>
        public Vector3 lossyScale
        {
            get
            {
                Vector3 scale = localScale;
                return parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale);
            }
        }

        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);

        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        /// <summary>Rotates by Euler angles in degrees, about the local axes or the world axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Quaternion delta = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * delta;
            }
            else
            {
                rotation = delta * rotation;
            }
        }

        private static float Divide(float a, float b) => b == 0f ? 0f : a / b;
    }

    /// <summary>A transform with anchors and offsets; the values are kept, no layout is computed.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        /// <summary>
        /// The stub keeps no pivot, so the setter grows or shrinks both offsets evenly about their
        /// centre, e.g. offsets (-50, -20) and (50, 20) set to (200, 40) become (-100, -20) and
        /// (100, 20). Unity's setter keeps the pivot fixed instead, which matches only for a
        /// centred pivot.
        /// </summary>
        public Vector2 sizeDelta
        {
            get => offsetMax - offsetMin;
            set
            {
                Vector2 center = (offsetMin + offsetMax) * 0.5f;
                offsetMin = center - value * 0.5f;
                offsetMax = center + value * 0.5f;
            }
        }

        /// <summary>The rectangle in local space (centred pivot) from the anchors within the parent's rect and the offsets; a root spans the screen.</summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = parent is RectTransform parentRect ? new Vector2(parentRect.rect.width, parentRect.rect.height) : new Vector2(Screen.width, Screen.height);
                float width = (anchorMax.x - anchorMin.x) * parentSize.x + offsetMax.x - offsetMin.x;
                float height = (anchorMax.y - anchorMin.y) * parentSize.y + offsetMax.y - offsetMin.y;
                return new Rect(-width * 0.5f, -height * 0.5f, width, height);
            }
        }
    }
}
