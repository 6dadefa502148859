// Part of the Unity stand-in: UnityEngine objects, GameObjects, components, behaviours and ScriptableObjects (see README, stubs/).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    /// <summary>An object's identity in this run (Unity 6's replacement of the instance id).</summary>
    public readonly struct EntityId : IEquatable<EntityId>
    {
        private readonly int value;

        internal EntityId(int value) { this.value = value; }

        public bool Equals(EntityId other) => value == other.value;
        public override bool Equals(object obj) => obj is EntityId other && Equals(other);
        public override int GetHashCode() => value;
        public override string ToString() => value.ToString();
    }

    public class Object
    {
        private static int nextId;
        private readonly int id = System.Threading.Interlocked.Increment(ref nextId);
        private string objectName = string.Empty;
        private bool destroyed;

        /// <summary>A component answers with its GameObject's name, as in Unity.</summary>
        public string name
        {
            get => this is Component component && component.gameObject is GameObject owner ? owner.name : objectName;
            set
            {
                if (this is Component component && component.gameObject is GameObject owner)
                {
                    owner.name = value;
                }
                else
                {
                    objectName = value ?? string.Empty;
                }
            }
        }

        public HideFlags hideFlags { get; set; }

        internal bool IsDestroyed => destroyed;

        public EntityId GetEntityId() => new EntityId(id);

        /// <summary>Destroys the object at the end of the frame (after <paramref name="t"/> seconds if given).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }

            Lifecycle.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }

            obj.DestroyNow();
        }

        /// <summary>Keeps the object across scene loads. Scenes only load additively here and are never unloaded, so every object already lives on.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, null);
        }

        internal void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }

            OnDestroying();
            destroyed = true;
        }

        /// <summary>Sends the disable/destroy messages and detaches; called once, before the object reads as null.</summary>
        internal virtual void OnDestroying()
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
        public override int GetHashCode() => id;
        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().Name})";
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        internal override void OnDestroying()
        {
            if (this is Transform)
            {
                return;
            }

            if (this is Behaviour behaviour)
            {
                behaviour.SendDestroyMessages();
            }

            gameObject?.RemoveComponent(this);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        internal bool Awoken;
        internal bool Started;
        internal bool EnabledSent;
        private bool destroySent;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }

                enabledFlag = value;
                Refresh();
            }
        }

        public bool isActiveAndEnabled => enabledFlag && Live && !IsDestroyed;

        /// <summary>Active in a scene: not under an inactive object and not part of a prefab asset.</summary>
        internal bool Live => gameObject != null && gameObject.activeInHierarchy && !gameObject.InPrefabAsset;

        /// <summary>Sends Awake, OnEnable or OnDisable so the behaviour matches its GameObject's state.</summary>
        internal void Refresh()
        {
            if (IsDestroyed || !Live)
            {
                if (EnabledSent)
                {
                    EnabledSent = false;
                    Lifecycle.Send(this, Message.OnDisable);
                }

                // Deactivating the GameObject stops its coroutines (disabling the behaviour alone does not).
                if (this is MonoBehaviour mono && !Live)
                {
                    mono.StopAllCoroutines();
                }

                return;
            }

            if (!Awoken)
            {
                Awoken = true;
                Lifecycle.Register(this);
                Lifecycle.Send(this, Message.Awake);
                if (IsDestroyed || !Live)
                {
                    return;
                }
            }

            if (enabledFlag && !EnabledSent)
            {
                EnabledSent = true;
                Lifecycle.Send(this, Message.OnEnable);
            }
            else if (!enabledFlag && EnabledSent)
            {
                EnabledSent = false;
                Lifecycle.Send(this, Message.OnDisable);
            }
        }

        internal void SendDestroyMessages()
        {
            if (destroySent)
            {
                return;
            }

            destroySent = true;
            if (EnabledSent)
            {
                EnabledSent = false;
                Lifecycle.Send(this, Message.OnDisable);
            }

            if (this is MonoBehaviour mono)
            {
                mono.StopAllCoroutines();
            }

            if (Awoken)
            {
                Lifecycle.Send(this, Message.OnDestroy);
                Lifecycle.Unregister(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();

        /// <summary>Runs the routine up to its first yield now, then once a frame after Update.</summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }

            if (IsDestroyed || !Live)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!", this);
                return null;
            }

            var coroutine = new Coroutine(this, routine);
            Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.Owner == this)
            {
                routine.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                coroutine.Stop();
            }
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>Creates the object with its code defaults and sends Awake and OnEnable, as Unity does.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.name = string.Empty;
            instance.Wake();
            return instance;
        }

        internal bool EnabledSent;

        internal void Wake()
        {
            Lifecycle.Send(this, Message.Awake);
            EnabledSent = true;
            Lifecycle.Send(this, Message.OnEnable);
        }

        internal override void OnDestroying()
        {
            if (EnabledSent)
            {
                EnabledSent = false;
                Lifecycle.Send(this, Message.OnDisable);
            }

            Lifecycle.Send(this, Message.OnDestroy);
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool activeFlag = true;

        /// <summary>Creates the object with the given components; a Transform subtype among them replaces the Transform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = Array.Find(components ?? Array.Empty<Type>(), t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Activator.CreateInstance(transformType, true);
            transform.gameObject = this;
            this.components.Add(transform);
            foreach (Type type in components ?? Array.Empty<Type>())
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get; private set; }

        /// <summary>Swaps the Transform for a subtype (a RectTransform), keeping its values, parent and children.</summary>
        private void ReplaceTransform(Type transformType)
        {
            var replacement = (Transform)Activator.CreateInstance(transformType, true);
            replacement.gameObject = this;
            replacement.TakeOver(transform);
            components[components.IndexOf(transform)] = replacement;
            transform = replacement;
        }

        /// <summary>The tag Camera.main looks for ("MainCamera"); the host tags the camera it creates.</summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => activeFlag;

        /// <summary>Set on a prefab asset's root (StandIn.Prefabs): its behaviours get no messages, its clones do.</summary>
        internal bool IsPrefabAsset;

        internal bool InPrefabAsset => transform.root.gameObject.IsPrefabAsset;

        public bool activeInHierarchy => activeFlag && !IsDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeFlag == value)
            {
                return;
            }

            activeFlag = value;
            RefreshHierarchy();
        }

        internal void SetActiveSilently(bool value) => activeFlag = value;

        /// <summary>Brings every behaviour below this object in line with its active state (Awake/OnEnable/OnDisable).</summary>
        internal void RefreshHierarchy()
        {
            foreach (Component component in components.ToArray())
            {
                if (component is Behaviour behaviour && !behaviour.IsDestroyed)
                {
                    behaviour.Refresh();
                }
            }

            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.RefreshHierarchy();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type componentType)
        {
            // Only m_Type0 is read, so a second or third type named in a [RequireComponent] is not
            // added here, though Unity adds every type the attribute names.
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (required.m_Type0 == null || GetComponent(required.m_Type0) != null)
                {
                    continue;
                }

                if (typeof(Transform).IsAssignableFrom(required.m_Type0))
                {
                    ReplaceTransform(required.m_Type0);
                }
                else
                {
                    AddComponent(required.m_Type0);
                }
            }

            // No [DisallowMultipleComponent] check is made, so a second component of such a type
            // is added here, whereas Unity refuses it with an error.
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is Behaviour behaviour)
            {
                behaviour.Refresh();
            }

            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal void RemoveComponent(Component component) => components.Remove(component);

        internal IReadOnlyList<Component> Components => components;

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T match && !component.IsDestroyed)
                {
                    return match;
                }
            }

            return default;
        }

        private Component GetComponent(Type type) => components.Find(c => type.IsInstanceOfType(c) && !c.IsDestroyed);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            Collect(found, false, true);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, true, includeInactive);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, true, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                if (includeInactive || current.gameObject.activeInHierarchy)
                {
                    T match = current.gameObject.GetComponent<T>();
                    if (match != null)
                    {
                        return match;
                    }
                }
            }

            return default;
        }

        private void Collect<T>(List<T> found, bool children, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }

            foreach (Component component in components)
            {
                if (component is T match && !component.IsDestroyed)
                {
                    found.Add(match);
                }
            }

            if (children)
            {
                foreach (Transform child in transform.Children)
                {
                    child.gameObject.Collect(found, true, includeInactive);
                }
            }
        }

        internal override void OnDestroying()
        {
            bool wasActive = activeInHierarchy;
            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.DestroyNow();
            }

            foreach (Component component in components.ToArray())
            {
                if (component is Behaviour behaviour)
                {
                    if (!wasActive)
                    {
                        behaviour.EnabledSent = false;
                    }

                    behaviour.SendDestroyMessages();
                }
            }

            foreach (Component component in components.ToArray())
            {
                component.DestroyNow();
            }

            transform.DetachFromParent();
        }
    }
}
