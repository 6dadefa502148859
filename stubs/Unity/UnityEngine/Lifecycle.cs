// Part of the Unity stand-in: MonoBehaviour messages, deferred destruction, Instantiate and the host's player-loop driver (see README, stubs/).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal enum Message
    {
        Awake,
        OnEnable,
        Start,
        Update,
        LateUpdate,
        OnDisable,
        OnDestroy
    }

    /// <summary>Finds the message methods by reflection (private ones too) and keeps the live behaviours in order.</summary>
    internal static class Lifecycle
    {
        private static readonly Dictionary<Type, MethodInfo[]> MessageCache = new Dictionary<Type, MethodInfo[]>();
        private static readonly Dictionary<Type, int> OrderCache = new Dictionary<Type, int>();
        private static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        private static readonly List<(Object target, double due)> PendingDestroys = new List<(Object, double)>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        internal static IReadOnlyList<Behaviour> Live => Behaviours;

        internal static void Register(Behaviour behaviour) => Behaviours.Add(behaviour);

        internal static void Unregister(Behaviour behaviour) => Behaviours.RemoveAll(b => ReferenceEquals(b, behaviour));

        internal static void ScheduleDestroy(Object target, float delay)
        {
            PendingDestroys.Add((target, Time.timeAsDouble + Math.Max(0f, delay)));
        }

        internal static bool Has(object target, Message message) => Find(target.GetType())[(int)message] != null;

        /// <summary>Calls the message if the object's class declares it; an exception is logged, as Unity does.</summary>
        internal static void Send(Object target, Message message)
        {
            MethodInfo method = Find(target.GetType())[(int)message];
            if (method == null)
            {
                return;
            }

            try
            {
                object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (message == Message.Start && result is IEnumerator routine && target is MonoBehaviour mono)
                {
                    mono.StartCoroutine(routine);
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception, target);
            }
        }

        private static MethodInfo[] Find(Type type)
        {
            if (MessageCache.TryGetValue(type, out MethodInfo[] methods))
            {
                return methods;
            }

            string[] names = Enum.GetNames(typeof(Message));
            methods = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                for (Type current = type; current != null && !IsBase(current); current = current.BaseType)
                {
                    MethodInfo method = current.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (method != null)
                    {
                        methods[i] = method;
                        break;
                    }
                }
            }

            MessageCache[type] = methods;
            return methods;
        }

        private static bool IsBase(Type type)
        {
            return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(ScriptableObject);
        }

        /// <summary>[DefaultExecutionOrder] of the class, 0 without it.</summary>
        internal static int OrderOf(Type type)
        {
            if (!OrderCache.TryGetValue(type, out int order))
            {
                order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                OrderCache[type] = order;
            }

            return order;
        }

        /// <summary>The live behaviours sorted by execution order, then by the order they woke.</summary>
        internal static List<Behaviour> Snapshot()
        {
            var snapshot = new List<Behaviour>(Behaviours);
            var index = new Dictionary<Behaviour, int>(snapshot.Count, ReferenceEqualityComparer.Instance);
            for (int i = 0; i < snapshot.Count; i++)
            {
                index[snapshot[i]] = i;
            }

            snapshot.Sort((a, b) =>
            {
                int byOrder = OrderOf(a.GetType()).CompareTo(OrderOf(b.GetType()));
                return byOrder != 0 ? byOrder : index[a].CompareTo(index[b]);
            });
            return snapshot;
        }

        internal static void RunStarts(List<Behaviour> snapshot)
        {
            foreach (Behaviour behaviour in snapshot)
            {
                if (!behaviour.Started && behaviour.isActiveAndEnabled)
                {
                    behaviour.Started = true;
                    Send(behaviour, Message.Start);
                }
            }
        }

        internal static void Run(List<Behaviour> snapshot, Message message)
        {
            foreach (Behaviour behaviour in snapshot)
            {
                if (behaviour.Started && behaviour.isActiveAndEnabled && Has(behaviour, message))
                {
                    Send(behaviour, message);
                }
            }
        }

        internal static void StepCoroutines()
        {
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (coroutine.Ready())
                {
                    coroutine.Step();
                }
            }
        }

        internal static void FlushDestroys()
        {
            for (int i = 0; i < PendingDestroys.Count; i++)
            {
                (Object target, double due) = PendingDestroys[i];
                if (due <= Time.timeAsDouble)
                {
                    PendingDestroys.RemoveAt(i--);
                    target.DestroyNow();
                }
            }
        }
    }

    /// <summary>Instantiate: clones a GameObject hierarchy (or a ScriptableObject or asset) with its serialized fields.</summary>
    internal static class Cloner
    {
        internal static T Clone<T>(T original, Transform parent, bool worldSpace, (Vector3 position, Quaternion rotation)? pose) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is GameObject || original is Component)
            {
                GameObject sourceRoot = original as GameObject ?? ((Component)(Object)original).gameObject;
                GameObject root = CloneStructure(sourceRoot, map);
                root.name = sourceRoot.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component && !(pair.Key is Transform) || pair.Key is RectTransform)
                    {
                        CopyFields(pair.Key, pair.Value, map);
                    }
                }

                Transform source = sourceRoot.transform;
                root.transform.AttachSilently(parent);
                if (pose.HasValue)
                {
                    root.transform.SetPositionAndRotation(pose.Value.position, pose.Value.rotation);
                }
                else if (parent == null || worldSpace)
                {
                    root.transform.SetPositionAndRotation(source.position, source.rotation);
                }

                root.RefreshHierarchy();
                return (T)map[original];
            }

            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject scriptable)
            {
                scriptable.Wake();
            }

            return (T)copy;
        }

        private static GameObject CloneStructure(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, source.transform.GetType());
            clone.SetActiveSilently(source.activeSelf);
            clone.tag = source.tag;
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            foreach (Component component in source.Components)
            {
                if (component is Transform || component.IsDestroyed)
                {
                    continue;
                }

                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.Attach(copy);
                map[component] = copy;
            }

            foreach (Transform child in source.transform.Children)
            {
                GameObject childClone = CloneStructure(child.gameObject, map);
                childClone.transform.AttachSilently(clone.transform);
            }

            return clone;
        }

        /// <summary>
        /// Copies what Unity would serialize: public and [SerializeField] fields of game classes, every field of the
        /// stand-in's own classes. References into the cloned hierarchy point at the clones.
        /// </summary>
        private static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            Assembly standIn = typeof(Object).Assembly;
            for (Type type = source.GetType(); type != null && type != typeof(Object) && type != typeof(Component) && type != typeof(Behaviour)
                && type != typeof(MonoBehaviour) && type != typeof(Transform) && type != typeof(ScriptableObject); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (type.Assembly == standIn ? field.IsInitOnly : !IsSerialized(field))
                    {
                        continue;
                    }

                    // A value is copied as it stands unless it is an Object or an array or List of
                    // Objects. So a nested class instance, an array of plain values or a List<int>
                    // ends up shared by the original and the clone, whereas Unity's Instantiate
                    // serializes such fields and gives the clone copies of its own.
                    field.SetValue(target, Remap(field.GetValue(source), map));
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
            {
                return false;
            }

            Type type = field.FieldType;
            // A field of any generic type other than List<T> is skipped here, whereas Unity also
            // serializes fields whose type is a [Serializable] generic class.
            if (type.IsGenericType && type.GetGenericTypeDefinition() != typeof(List<>))
            {
                return false;
            }

            // A public field passes whatever its type, so a field of a custom class lacking
            // [Serializable] is copied here, whereas Unity skips it.
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object reference:
                    return map.TryGetValue(reference, out Object mapped) ? mapped : reference;
                case Array array when typeof(Object).IsAssignableFrom(array.GetType().GetElementType()):
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        arrayCopy.SetValue(Remap(arrayCopy.GetValue(i), map), i);
                    }

                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(Remap(item, map));
                    }

                    return listCopy;
                default:
                    return value;
            }
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Stand-in only (no such type in Unity): the player loop that the host (stubs/UnityPlayer) drives once a frame.
    /// Order within a frame, as Unity's: <see cref="BeginFrame"/> (Time advances), <see cref="Update"/> (Start for
    /// newly enabled behaviours, then Update, then coroutines), <see cref="LateUpdate"/>, <see cref="EndFrame"/>
    /// (objects given to Destroy are destroyed, with OnDisable/OnDestroy). The host updates the Entities worlds
    /// between these calls where Unity would; <see cref="Tick"/> runs the four in a row.
    /// </summary>
    public static class PlayerLoop
    {
        public static void Tick(float deltaTime)
        {
            BeginFrame(deltaTime);
            Update();
            LateUpdate();
            EndFrame();
        }

        public static void BeginFrame(float deltaTime) => Time.AdvanceFrame(deltaTime);

        public static void Update()
        {
            List<Behaviour> snapshot = Lifecycle.Snapshot();
            Lifecycle.RunStarts(snapshot);
            Lifecycle.Run(snapshot, Message.Update);
            Lifecycle.StepCoroutines();
        }

        public static void LateUpdate() => Lifecycle.Run(Lifecycle.Snapshot(), Message.LateUpdate);

        public static void EndFrame() => Lifecycle.FlushDestroys();
    }

    /// <summary>
    /// Stand-in only (no such type in Unity): prefab assets for a host or a test to build. A prefab is not in a scene,
    /// so the behaviours under its root get no messages (no Awake, Update, ...); Object.Instantiate of it makes a live
    /// copy that does. Parent children under the root before adding their components.
    /// </summary>
    public static class Prefabs
    {
        public static GameObject Create(string name)
        {
            var root = new GameObject(name);
            root.IsPrefabAsset = true;
            return root;
        }
    }
}
