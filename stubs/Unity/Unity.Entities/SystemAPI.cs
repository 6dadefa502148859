// Part of the Unity stand-in: Unity.Entities SystemAPI, answering for the system that is creating or updating (see README, stubs/).
using System;
using Unity.Core;

namespace Unity.Entities
{
    public static partial class SystemAPI
    {
        static SystemState State => SystemState.Current;
        internal static EntityStore CurrentStore => SystemState.Current.m_World.m_Store;
        static EntityManager Manager => SystemState.Current.EntityManager;

        public static TimeData Time => State.m_World.Time;

        public static SystemAPIQueryBuilder QueryBuilder() => new SystemAPIQueryBuilder(new QuerySpec());

        // ---- singletons (system entities count, as the command-buffer singletons live there) ----

        static EntityQuery SingletonQuery<T>()
        {
            // Each call builds a new query over the current world's store and drops it after use,
            // whereas Unity's generated SystemAPI code creates such a query once per system and
            // reuses it.
            var spec = new QuerySpec { Options = EntityQueryOptions.IncludeSystems };
            spec.AddAll(typeof(T));
            return new EntityQuery(CurrentStore, spec);
        }

        public static T GetSingleton<T>() => SingletonQuery<T>().GetSingleton<T>();
        public static RefRW<T> GetSingletonRW<T>() => SingletonQuery<T>().GetSingletonRW<T>();
        public static Entity GetSingletonEntity<T>() => SingletonQuery<T>().GetSingletonEntity();
        public static bool TryGetSingleton<T>(out T value) => SingletonQuery<T>().TryGetSingleton(out value);
        public static bool TryGetSingletonEntity<T>(out Entity value) => SingletonQuery<T>().TryGetSingletonEntity<T>(out value);
        public static bool HasSingleton<T>() => SingletonQuery<T>().HasSingleton<T>();
        public static void SetSingleton<T>(T value) => SingletonQuery<T>().SetSingleton(value);
        public static DynamicBuffer<T> GetSingletonBuffer<T>(bool isReadOnly = false) where T : struct, IBufferElementData =>
            SingletonQuery<T>().GetSingletonBuffer<T>(isReadOnly);
        public static bool TryGetSingletonBuffer<T>(out DynamicBuffer<T> value, bool isReadOnly = false) where T : struct, IBufferElementData =>
            SingletonQuery<T>().TryGetSingletonBuffer(out value, isReadOnly);

        // ---- entity access ----

        public static bool Exists(Entity entity) => Manager.Exists(entity);
        public static T GetComponent<T>(Entity entity) where T : IComponentData => Manager.GetComponentData<T>(entity);
        public static RefRW<T> GetComponentRW<T>(Entity entity) where T : IComponentData => Manager.GetComponentDataRW<T>(entity);
        public static void SetComponent<T>(Entity entity, T component) where T : IComponentData => Manager.SetComponentData(entity, component);
        public static bool HasComponent<T>(Entity entity) => Manager.HasComponent<T>(entity);
        public static DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : struct, IBufferElementData =>
            Manager.GetBuffer<T>(entity, isReadOnly);
        public static bool HasBuffer<T>(Entity entity) where T : struct, IBufferElementData => Manager.HasBuffer<T>(entity);
        public static bool IsComponentEnabled<T>(Entity entity) where T : IEnableableComponent => Manager.IsComponentEnabled<T>(entity);
        public static void SetComponentEnabled<T>(Entity entity, bool value) where T : IEnableableComponent =>
            Manager.SetComponentEnabled<T>(entity, value);

        /// <summary>
        /// A new lookup is made on every call, whereas Unity's SystemAPI keeps one lookup per
        /// system and refreshes it before handing it out.
        /// </summary>
        public static ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) => State.GetComponentLookup<T>(isReadOnly);
        public static BufferLookup<T> GetBufferLookup<T>(bool isReadOnly = false) where T : struct, IBufferElementData =>
            State.GetBufferLookup<T>(isReadOnly);
    }

    /// <summary>SystemAPI.QueryBuilder(): builds a query of the current system's world.</summary>
    public partial struct SystemAPIQueryBuilder
    {
        internal QuerySpec m_Spec;

        internal SystemAPIQueryBuilder(QuerySpec spec) { m_Spec = spec; }

        QuerySpec Spec => m_Spec ??= new QuerySpec();

        public EntityQuery Build() => new EntityQuery(SystemAPI.CurrentStore, Spec.Clone());
    }
}
