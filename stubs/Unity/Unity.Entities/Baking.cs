// Part of the Unity stand-in: Unity.Entities bakers, and the stand-in's bake entry (see README, stubs/).
//
// Bake entry (stand-in only, no Unity counterpart):
//   Entity Unity.Entities.StandIn.BakingRunner.Bake(World world, GameObject root, bool asPrefab = false)
// bakes `root`, its children and every GameObject that a baker references through GetEntity into `world`,
// running the game's own bakers (all Baker<T> subclasses of the loaded assemblies; a component is baked by
// every baker whose T is its type or a base type of it). It returns the root's entity.
// - Every GameObject gets one entity, named after it, with Simulate; an inactive one also gets Disabled.
// - A GameObject referenced through GetEntity that lies outside the hierarchies baked so far is a prefab:
//   its whole hierarchy (from its top-level parent) is baked, every entity of it gets Prefab, and the root a
//   LinkedEntityGroup of the root and its children. With asPrefab the root itself is baked that way.
//   (A ghost prefab's GhostType comes from NetCode's own baker of GhostAuthoringComponent.)
// - Outside prefabs, a GameObject with LinkedEntityGroupAuthoring gets a LinkedEntityGroup of its subtree.
// - Transforms follow the union of the TransformUsageFlags asked for the GameObject: None adds nothing;
//   Dynamic adds LocalTransform and LocalToWorld, plus Parent when its parent GameObject is baked (a Dynamic
//   child makes its ancestors Dynamic); WorldSpace keeps it in world space without Parent (LocalToWorld only
//   unless Dynamic too). A non-uniform scale bakes as scale 1.
// - A world keeps what was baked into it: baking the same objects again returns the same entities; the same
//   objects baked into another world give that world its own entities.
// - An exception thrown by a baker (a duplicate AddComponent among them) is logged, and baking goes on.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Entities.Hybrid.Baking;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
    /// <summary>How a baked entity is moved: the transform components baking gives it.</summary>
    [Flags]
    public enum TransformUsageFlags
    {
        None = 0,
        Dynamic = 1 << 1,
        WorldSpace = 1 << 2,
    }

    /// <summary>A 128-bit hash (of a blob's contents).</summary>
    public struct Hash128
    {
        public uint4 Value;

        public Hash128(uint4 value) { Value = value; }
    }

    /// <summary>What a baker can do to the entities of the authoring GameObject it bakes.</summary>
    public abstract class IBaker
    {
        internal StandIn.BakeState m_State;
        internal GameObject m_GameObject;

        internal IBaker() { }

        internal abstract void BakeAuthoring(Component authoring);

        EntityManager Manager => m_State.World.EntityManager;

        /// <summary>The entity of the GameObject being baked, which needs the given transform components.</summary>
        public Entity GetEntity(TransformUsageFlags flags) => m_State.GetEntity(m_GameObject, flags);

        /// <summary>The entity of another GameObject (a prefab is baked on first reference).</summary>
        public Entity GetEntity(GameObject authoring, TransformUsageFlags flags) =>
            authoring == null ? Entity.Null : m_State.GetEntity(authoring, flags);

        public Entity GetEntity(Component authoring, TransformUsageFlags flags) =>
            authoring == null ? Entity.Null : m_State.GetEntity(authoring.gameObject, flags);

        public void AddComponent<T>(Entity entity) where T : struct, IComponentData
        {
            CheckNew<T>(entity);
            Manager.AddComponent<T>(entity);
        }

        public void AddComponent<T>(Entity entity, in T component) where T : struct, IComponentData
        {
            CheckNew<T>(entity);
            Manager.AddComponentData(entity, component);
        }

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            CheckNew<T>(entity);
            return Manager.AddBuffer<T>(entity);
        }

        public void AddSharedComponent<T>(Entity entity, T component) where T : struct, ISharedComponentData
        {
            CheckNew<T>(entity);
            Manager.AddSharedComponent(entity, component);
        }

        public void SetComponentEnabled<T>(Entity entity, bool enabled) where T : struct, IEnableableComponent =>
            Manager.SetComponentEnabled<T>(entity, enabled);

        /// <summary>The component of type T on the GameObject being baked.</summary>
        public T GetComponent<T>() where T : Component => m_GameObject.GetComponent<T>();

        /// <summary>The component of type T on the GameObject being baked or the nearest of its parents.</summary>
        public T GetComponentInParent<T>() where T : Component => m_GameObject.GetComponentInParent<T>(true);

        /// <summary>Unity re-bakes when a dependency changes; here baking runs once, so this records nothing.</summary>
        public void DependsOn<T>(T dependency) where T : UnityEngine.Object { }

        /// <summary>Registers a blob made by the baker; the hash is of its contents.</summary>
        public void AddBlobAsset<T>(ref BlobAssetReference<T> blobAssetReference, out Hash128 objectHash) where T : struct
        {
            objectHash = StandIn.BlobHash.Of(blobAssetReference.Value);
            m_State.Blobs.Add(blobAssetReference);
        }

        void CheckNew<T>(Entity entity)
        {
            if (Manager.HasComponent<T>(entity))
                throw new InvalidOperationException(
                    $"Baking error: attempt to add duplicate component {typeof(T).Name} to {Manager.GetName(entity)} ({GetType().Name}).");
        }
    }

    /// <summary>Turns an authoring component into components of entities; the game overrides Bake.</summary>
    public abstract class Baker<TAuthoring> : IBaker where TAuthoring : Component
    {
        public abstract void Bake(TAuthoring authoring);

        internal override void BakeAuthoring(Component authoring) => Bake((TAuthoring)authoring);
    }
}

namespace Unity.Entities.StandIn
{
    /// <summary>The stand-in's bake entry: authoring GameObjects into entities of a world.</summary>
    public static class BakingRunner
    {
        static readonly ConditionalWeakTable<World, BakeState> s_States = new ConditionalWeakTable<World, BakeState>();

        /// <summary>
        /// Bakes <paramref name="root"/>, its children and the prefabs its bakers reference into
        /// <paramref name="world"/>, and returns the root's entity (see the top of Baking.cs).
        /// </summary>
        public static Entity Bake(World world, GameObject root, bool asPrefab = false)
        {
            if (world == null || !world.IsCreated)
                throw new ArgumentException("Baking needs a created world.", nameof(world));
            if (root == null)
                throw new ArgumentNullException(nameof(root));
            var state = s_States.GetValue(world, w => new BakeState(w));
            state.Depth++;
            try
            {
                if (!state.Entities.ContainsKey(root))
                    state.BakeHierarchy(root, asPrefab);
            }
            finally
            {
                state.Depth--;
            }
            if (state.Depth == 0)
                state.Finish();
            return state.Entities[root];
        }
    }

    /// <summary>The bakers of the loaded assemblies, by the authoring type they take.</summary>
    internal static class BakerTypes
    {
        static readonly Dictionary<Type, List<Type>> s_ByComponent = new Dictionary<Type, List<Type>>();
        static readonly List<(Type authoring, Type baker)> s_All = new List<(Type, Type)>();
        static readonly HashSet<Assembly> s_Scanned = new HashSet<Assembly>();

        public static List<Type> For(Type componentType)
        {
            lock (s_All)
            {
                if (Scan())
                    s_ByComponent.Clear();
                if (s_ByComponent.TryGetValue(componentType, out var found))
                    return found;
                var matches = s_All.FindAll(b => b.authoring.IsAssignableFrom(componentType));
                matches.Sort((a, b) =>
                {
                    int depth = Depth(a.authoring).CompareTo(Depth(b.authoring));
                    return depth != 0 ? depth : string.CompareOrdinal(a.baker.FullName, b.baker.FullName);
                });
                found = matches.ConvertAll(m => m.baker);
                s_ByComponent[componentType] = found;
                return found;
            }
        }

        static int Depth(Type type)
        {
            int depth = 0;
            for (; type != null; type = type.BaseType)
                depth++;
            return depth;
        }

        /// <summary>Adds the bakers of newly loaded assemblies; true when any were added.</summary>
        static bool Scan()
        {
            bool added = false;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!s_Scanned.Add(assembly) || assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (var type in types)
                {
                    if (type == null || type.IsAbstract || type.IsGenericTypeDefinition)
                        continue;
                    for (var t = type.BaseType; t != null; t = t.BaseType)
                    {
                        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Baker<>))
                        {
                            s_All.Add((t.GetGenericArguments()[0], type));
                            added = true;
                            break;
                        }
                    }
                }
            }
            return added;
        }
    }

    /// <summary>What has been baked into one world: an entity per authoring GameObject and its transform usage.</summary>
    internal sealed class BakeState
    {
        sealed class Hierarchy
        {
            public GameObject Root;
            public List<GameObject> Objects;
            public bool IsPrefab;
        }

        public readonly World World;
        public readonly Dictionary<GameObject, Entity> Entities = new Dictionary<GameObject, Entity>();
        public readonly List<object> Blobs = new List<object>();
        public int Depth;
        readonly Dictionary<GameObject, TransformUsageFlags> m_Usage = new Dictionary<GameObject, TransformUsageFlags>();
        readonly Dictionary<GameObject, TransformUsageFlags> m_Applied = new Dictionary<GameObject, TransformUsageFlags>();
        readonly List<GameObject> m_Order = new List<GameObject>();
        readonly List<Hierarchy> m_Pending = new List<Hierarchy>();

        public BakeState(World world) { World = world; }

        EntityManager Manager => World.EntityManager;

        public Entity GetEntity(GameObject gameObject, TransformUsageFlags flags)
        {
            if (!Entities.ContainsKey(gameObject))
                BakeHierarchy(gameObject.transform.root.gameObject, true);
            m_Usage[gameObject] |= flags;
            return Entities[gameObject];
        }

        /// <summary>Creates the entities of a hierarchy, then runs the bakers of its components.</summary>
        public void BakeHierarchy(GameObject root, bool isPrefab)
        {
            var objects = new List<GameObject>();
            Collect(root.transform, objects);
            foreach (var gameObject in objects)
            {
                var entity = Manager.CreateEntity();
                Manager.SetName(entity, gameObject.name);
                Entities[gameObject] = entity;
                m_Usage[gameObject] = TransformUsageFlags.None;
                m_Order.Add(gameObject);
            }
            m_Pending.Add(new Hierarchy { Root = root, Objects = objects, IsPrefab = isPrefab });

            foreach (var gameObject in objects)
            {
                foreach (var component in new List<Component>(gameObject.Components))
                {
                    if (component == null)
                        continue;
                    foreach (var bakerType in BakerTypes.For(component.GetType()))
                    {
                        var baker = (IBaker)Activator.CreateInstance(bakerType, true);
                        baker.m_State = this;
                        baker.m_GameObject = gameObject;
                        try
                        {
                            baker.BakeAuthoring(component);
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogException(e, component);
                        }
                    }
                }
            }
        }

        void Collect(Transform transform, List<GameObject> objects)
        {
            if (!Entities.ContainsKey(transform.gameObject))
                objects.Add(transform.gameObject);
            for (int i = 0; i < transform.childCount; i++)
                Collect(transform.GetChild(i), objects);
        }

        /// <summary>After the outermost bake: transforms, Simulate/Disabled, Prefab and linked groups.</summary>
        public void Finish()
        {
            var manager = Manager;
            foreach (var gameObject in m_Order)
            {
                if ((m_Usage[gameObject] & TransformUsageFlags.Dynamic) == 0 || (m_Usage[gameObject] & TransformUsageFlags.WorldSpace) != 0)
                    continue;
                for (var parent = gameObject.transform.parent; parent != null && Entities.ContainsKey(parent.gameObject); parent = parent.parent)
                    m_Usage[parent.gameObject] |= TransformUsageFlags.Dynamic;
            }
            foreach (var gameObject in m_Order)
            {
                m_Applied.TryGetValue(gameObject, out var applied);
                if (m_Usage[gameObject] != applied)
                    ApplyTransform(gameObject);
            }

            var hierarchies = m_Pending.ToArray();
            m_Pending.Clear();
            foreach (var hierarchy in hierarchies)
            {
                foreach (var gameObject in hierarchy.Objects)
                {
                    var entity = Entities[gameObject];
                    manager.AddComponent<Simulate>(entity);
                    if (!gameObject.activeInHierarchy)
                        manager.AddComponent<Disabled>(entity);
                    if (hierarchy.IsPrefab)
                        manager.AddComponent<Prefab>(entity);
                    else if (gameObject.GetComponent<LinkedEntityGroupAuthoring>() != null)
                        AddLinkedGroup(entity, gameObject);
                }
                if (!hierarchy.IsPrefab)
                    continue;
                var root = Entities[hierarchy.Root];
                var group = manager.HasBuffer<LinkedEntityGroup>(root) ? manager.GetBuffer<LinkedEntityGroup>(root) : manager.AddBuffer<LinkedEntityGroup>(root);
                group.Clear();
                group.Add(root);
                foreach (var gameObject in hierarchy.Objects)
                    if (gameObject != hierarchy.Root)
                        group.Add(Entities[gameObject]);
            }
        }

        void AddLinkedGroup(Entity entity, GameObject gameObject)
        {
            var members = new List<GameObject>();
            Gather(gameObject.transform, members);
            var manager = Manager;
            var group = manager.HasBuffer<LinkedEntityGroup>(entity) ? manager.GetBuffer<LinkedEntityGroup>(entity) : manager.AddBuffer<LinkedEntityGroup>(entity);
            group.Clear();
            foreach (var member in members)
                if (Entities.TryGetValue(member, out var e))
                    group.Add(e);
        }

        static void Gather(Transform transform, List<GameObject> objects)
        {
            objects.Add(transform.gameObject);
            for (int i = 0; i < transform.childCount; i++)
                Gather(transform.GetChild(i), objects);
        }

        void ApplyTransform(GameObject gameObject)
        {
            var flags = m_Usage[gameObject];
            m_Applied[gameObject] = flags;
            if (flags == TransformUsageFlags.None)
                return;
            var manager = Manager;
            var entity = Entities[gameObject];
            var transform = gameObject.transform;

            var parentEntity = Entity.Null;
            if ((flags & TransformUsageFlags.WorldSpace) == 0 && (flags & TransformUsageFlags.Dynamic) != 0 && transform.parent != null &&
                Entities.TryGetValue(transform.parent.gameObject, out var parent) &&
                (m_Usage[transform.parent.gameObject] & TransformUsageFlags.Dynamic) != 0)
                parentEntity = parent;

            var worldRotation = transform.rotation;
            var world = new LocalToWorld
            {
                m_Position = ToFloat3(transform.position),
                m_Rotation = new quaternion(worldRotation.x, worldRotation.y, worldRotation.z, worldRotation.w),
                m_Scale = UniformScale(transform.lossyScale),
            };
            manager.AddComponentData(entity, world);

            if ((flags & TransformUsageFlags.Dynamic) == 0)
                return;
            LocalTransform local;
            if (parentEntity != Entity.Null)
            {
                var rotation = transform.localRotation;
                local = LocalTransform.FromPositionRotationScale(
                    ToFloat3(transform.localPosition),
                    new quaternion(rotation.x, rotation.y, rotation.z, rotation.w),
                    UniformScale(transform.localScale));
                manager.AddComponentData(entity, new Parent { Value = parentEntity });
            }
            else
            {
                local = LocalTransform.FromPositionRotationScale(world.m_Position, world.m_Rotation, world.m_Scale);
            }
            manager.AddComponentData(entity, local);
        }

        static float3 ToFloat3(Vector3 v) => new float3(v.x, v.y, v.z);

        static float UniformScale(Vector3 scale) =>
            Math.Abs(scale.x - scale.y) < 1e-5f && Math.Abs(scale.x - scale.z) < 1e-5f ? scale.x : 1f;
    }

    /// <summary>A 128-bit FNV-1a hash of a blob's contents (its fields, nested structs and arrays).</summary>
    internal static class BlobHash
    {
        const ulong Prime = 1099511628211UL;

        public static Hash128 Of<T>(T root) where T : struct
        {
            ulong a = 14695981039346656037UL, b = 0x9E3779B97F4A7C15UL;
            Add(root, ref a, ref b, 0);
            return new Hash128(new uint4((uint)a, (uint)(a >> 32), (uint)b, (uint)(b >> 32)));
        }

        static void Mix(ulong value, ref ulong a, ref ulong b)
        {
            for (int i = 0; i < 8; i++)
            {
                byte octet = (byte)(value >> (i * 8));
                a = (a ^ octet) * Prime;
                b = (b ^ (byte)(octet + 0x5b)) * Prime;
            }
        }

        static void Add(object value, ref ulong a, ref ulong b, int depth)
        {
            if (value == null || depth > 32)
            {
                Mix(0, ref a, ref b);
                return;
            }
            switch (value)
            {
                case bool v: Mix(v ? 1UL : 0UL, ref a, ref b); return;
                case float v: Mix((ulong)BitConverter.SingleToInt32Bits(v), ref a, ref b); return;
                case double v: Mix((ulong)BitConverter.DoubleToInt64Bits(v), ref a, ref b); return;
                case ulong v: Mix(v, ref a, ref b); return;
                case Enum v: Add(Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType())), ref a, ref b, depth); return;
                case IConvertible v when value.GetType().IsPrimitive: Mix(unchecked((ulong)v.ToInt64(null)), ref a, ref b); return;
                case string v:
                    foreach (char c in v)
                        Mix(c, ref a, ref b);
                    return;
                case Array array:
                    Mix((ulong)array.Length, ref a, ref b);
                    foreach (var item in array)
                        Add(item, ref a, ref b, depth + 1);
                    return;
            }
            var type = value.GetType();
            if (!type.IsValueType)
            {
                Mix((ulong)RuntimeHelpers.GetHashCode(value), ref a, ref b);
                return;
            }
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                Add(field.GetValue(value), ref a, ref b, depth + 1);
        }
    }
}
