// Part of the Unity stand-in: Unity.Entities EntityManager, structural changes and component access (see README, stubs/).
using System;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>The entity manager of one world: a handle on its store (copies share it).</summary>
    public struct EntityManager
    {
        internal readonly EntityStore m_Store;

        internal EntityManager(EntityStore store) { m_Store = store; }

        public World World => m_Store.World;
        public WorldUnmanaged WorldUnmanaged => m_Store.World.Unmanaged;

        // ---- entities ----

        public Entity CreateEntity() => m_Store.Create();

        public Entity CreateEntity(params ComponentType[] types)
        {
            var e = m_Store.Create();
            foreach (var t in types)
                m_Store.Add(e, ComponentTypeInfo.Get(t.m_Type));
            return e;
        }

        /// <summary>
        /// No check is made for an entity that already has T, so a second call creates a second
        /// holder of T; Unity's CreateSingleton throws when a singleton of T already exists.
        /// </summary>
        public Entity CreateSingleton<T>(T data, string name = null) where T : IComponentData
        {
            var e = m_Store.Create();
            m_Store.GetColumn<T>(true).Set(e.Index, data);
            if (name != null)
                m_Store.Names[e.Index] = name;
            return e;
        }

        public bool Exists(Entity entity) => m_Store.Exists(entity);

        public Entity Instantiate(Entity srcEntity) => m_Store.Instantiate(srcEntity);

        public void Instantiate(Entity srcEntity, NativeArray<Entity> outputEntities)
        {
            for (int i = 0; i < outputEntities.Length; i++)
                outputEntities[i] = m_Store.Instantiate(srcEntity);
        }

        public NativeArray<Entity> Instantiate(Entity srcEntity, int instanceCount, Allocator allocator)
        {
            var result = new NativeArray<Entity>(instanceCount, allocator);
            Instantiate(srcEntity, result);
            return result;
        }

        public void DestroyEntity(Entity entity) => m_Store.Destroy(entity);

        public void DestroyEntity(NativeArray<Entity> entities)
        {
            for (int i = 0; i < entities.Length; i++)
                m_Store.Destroy(entities[i]);
        }

        public void DestroyEntity(EntityQuery query)
        {
            foreach (var e in query.Snapshot())
                m_Store.Destroy(e);
        }

        public NativeArray<Entity> GetAllEntities(Allocator allocator = Allocator.Temp)
        {
            var list = new System.Collections.Generic.List<Entity>();
            for (int i = 1; i < m_Store.Capacity; i++)
                if (m_Store.Alive[i] && !m_Store.IsSystem[i])
                    list.Add(m_Store.EntityAt(i));
            return new NativeArray<Entity>(list.ToArray(), allocator);
        }

        public void SetName(Entity entity, string name)
        {
            m_Store.CheckExists(entity);
            m_Store.Names[entity.Index] = name;
        }

        public void SetName(Entity entity, FixedString64Bytes name) => SetName(entity, name.ToString());

        public string GetName(Entity entity) =>
            m_Store.Exists(entity) && m_Store.Names.TryGetValue(entity.Index, out var name) ? name : string.Empty;

        // ---- structural changes ----

        public bool AddComponent<T>(Entity entity)
        {
            bool had = m_Store.Has(entity, TypeId<T>.Info);
            m_Store.Add(entity, TypeId<T>.Info);
            return !had;
        }

        public bool AddComponent(Entity entity, ComponentType componentType)
        {
            var info = ComponentTypeInfo.Get(componentType.m_Type);
            bool had = m_Store.Has(entity, info);
            m_Store.Add(entity, info);
            return !had;
        }

        public bool AddComponentData<T>(Entity entity, T componentData) where T : IComponentData
        {
            m_Store.CheckExists(entity);
            bool had = m_Store.Has(entity, TypeId<T>.Info);
            m_Store.GetColumn<T>(true).Set(entity.Index, componentData);
            m_Store.StructuralVersion++;
            return !had;
        }

        public void AddComponentObject(Entity entity, object componentData)
        {
            m_Store.CheckExists(entity);
            var column = m_Store.GetColumn(componentData.GetType(), true);
            column.SetBoxed(entity.Index, componentData);
            m_Store.StructuralVersion++;
        }

        public T GetComponentObject<T>(Entity entity)
        {
            var column = m_Store.GetColumn<T>(false);
            if (!m_Store.Exists(entity) || column == null || !column.Contains(entity.Index))
                throw new ArgumentException($"{entity} does not have a {typeof(T).Name}.");
            return column.Data[entity.Index];
        }

        public bool RemoveComponent<T>(Entity entity)
        {
            bool had = m_Store.Has(entity, TypeId<T>.Info);
            m_Store.Remove(entity, TypeId<T>.Info);
            return had;
        }

        public bool RemoveComponent(Entity entity, ComponentType componentType)
        {
            var info = ComponentTypeInfo.Get(componentType.m_Type);
            bool had = m_Store.Has(entity, info);
            m_Store.Remove(entity, info);
            return had;
        }

        // ---- component data ----

        public bool HasComponent<T>(Entity entity) => m_Store.Has(entity, TypeId<T>.Info);
        public bool HasComponent(Entity entity, ComponentType type) => m_Store.Has(entity, ComponentTypeInfo.Get(type.m_Type));
        public bool HasBuffer<T>(Entity entity) where T : struct, IBufferElementData => m_Store.Has(entity, TypeId<T>.Info);

        Column<T> ColumnOf<T>(Entity entity)
        {
            var column = m_Store.GetColumn<T>(false);
            if (!m_Store.Exists(entity))
                throw new ArgumentException($"{entity} does not exist in world '{m_Store.World?.Name}'.");
            if (column == null || !column.Contains(entity.Index))
                throw new ArgumentException($"{entity} does not have a {typeof(T).Name}.");
            return column;
        }

        public T GetComponentData<T>(Entity entity) => ColumnOf<T>(entity).Data[entity.Index];

        public void SetComponentData<T>(Entity entity, T componentData) => ColumnOf<T>(entity).Data[entity.Index] = componentData;

        public RefRW<T> GetComponentDataRW<T>(Entity entity) => new RefRW<T>(ColumnOf<T>(entity), entity.Index);

        public bool IsComponentEnabled<T>(Entity entity) => ColumnOf(entity, TypeId<T>.Info).IsEnabled(entity.Index);

        public void SetComponentEnabled<T>(Entity entity, bool value) => ColumnOf(entity, TypeId<T>.Info).Off[entity.Index] = !value;

        Column ColumnOf(Entity entity, ComponentTypeInfo info)
        {
            m_Store.CheckExists(entity);
            var column = m_Store.GetColumn(info, false);
            if (column == null || !column.Contains(entity.Index))
                throw new ArgumentException($"{entity} does not have a {info.Type.Name}.");
            return column;
        }

        // ---- buffers ----

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            m_Store.CheckExists(entity);
            var column = m_Store.GetBufferColumn<T>(true);
            column.Set(entity.Index, new BufferData<T>(BufferData<T>.InternalCapacity()));
            m_Store.StructuralVersion++;
            return new DynamicBuffer<T>(column.Data[entity.Index]);
        }

        /// <summary>
        /// isReadOnly is ignored, so the returned buffer can be written either way; in Unity, with
        /// safety checks on, writing through a buffer fetched as read-only throws.
        /// </summary>
        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : struct, IBufferElementData
        {
            m_Store.CheckExists(entity);
            var column = m_Store.GetBufferColumn<T>(false);
            if (column == null || !column.Contains(entity.Index))
                throw new ArgumentException($"{entity} does not have a buffer of {typeof(T).Name}.");
            return new DynamicBuffer<T>(column.Data[entity.Index]);
        }

        // ---- shared components (kept as plain values; queries filter by equality) ----

        public void AddSharedComponent<T>(Entity entity, T value) where T : struct, ISharedComponentData
        {
            m_Store.CheckExists(entity);
            m_Store.GetColumn<T>(true).Set(entity.Index, value);
            m_Store.StructuralVersion++;
        }

        /// <summary>
        /// A component the entity lacks is added here instead of refused; Unity's
        /// SetSharedComponent expects the entity to have the component already and throws
        /// otherwise.
        /// </summary>
        public void SetSharedComponent<T>(Entity entity, T value) where T : struct, ISharedComponentData
        {
            m_Store.CheckExists(entity);
            m_Store.GetColumn<T>(true).Set(entity.Index, value);
            m_Store.StructuralVersion++;
        }

        public void SetSharedComponent<T>(NativeArray<Entity> entities, T value) where T : struct, ISharedComponentData
        {
            for (int i = 0; i < entities.Length; i++)
                SetSharedComponent(entities[i], value);
        }

        public T GetSharedComponent<T>(Entity entity) where T : struct, ISharedComponentData => ColumnOf<T>(entity).Data[entity.Index];

        // ---- queries ----

        public EntityQuery CreateEntityQuery(params ComponentType[] requiredComponents)
        {
            var spec = new QuerySpec();
            spec.AddTypes(requiredComponents);
            return new EntityQuery(m_Store, spec);
        }

        public EntityQuery CreateEntityQuery(params EntityQueryDesc[] queryDesc)
        {
            var spec = new QuerySpec();
            foreach (var d in queryDesc)
                spec.AddDesc(d);
            return new EntityQuery(m_Store, spec);
        }

        public EntityQuery CreateEntityQuery(EntityQueryBuilder builder) =>
            new EntityQuery(m_Store, (builder.m_Spec ?? new QuerySpec()).Clone());

        // ---- jobs run at once, so there is nothing to wait for ----

        public void CompleteDependencyBeforeRO<T>() { }
        public void CompleteDependencyBeforeRW<T>() { }
        public void CompleteAllTrackedJobs() { }
    }


}
