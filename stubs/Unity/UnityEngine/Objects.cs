// Part of the Unity stand-in: UnityEngine objects, GameObjects, components and transforms (see README, stubs/).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Object
    {
        private bool destroyed;

        public string name { get; set; } = string.Empty;

        internal bool IsDestroyed => destroyed;

        /// <summary>Destroys the object; a GameObject takes its components and children with it.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }

            obj.destroyed = true;
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
        }

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => obj != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T match && component != null)
                {
                    return match;
                }
            }

            return default;
        }

        internal override void OnDestroyed()
        {
            foreach (Component component in components.ToArray())
            {
                Destroy(component);
            }

            foreach (Transform child in transform.Children.ToArray())
            {
                Destroy(child.gameObject);
            }
        }
    }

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
            set => SetParent(value);
        }

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform newParent)
        {
            parentTransform?.Children.Remove(this);
            parentTransform = newParent;
            parentTransform?.Children.Add(this);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Inverse(parentTransform.rotation) * value;
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 scaled = new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);
            return position + rotation * scaled;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Inverse(rotation) * (point - position);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        /// <summary>Rotates by Euler angles in degrees, about the local axes or the world axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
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

        private static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
    }

    public class Sprite : Object
    {
        public Vector2[] vertices { get; set; } = Array.Empty<Vector2>();
        public Bounds bounds { get; set; }
    }
}
