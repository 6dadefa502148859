// Part of the Unity stand-in: Unity.Entities references into the store, buffers, lookups and query iteration (see README, stubs/).
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>A writable reference to one entity's component, read through its column on every access.</summary>
    public readonly struct RefRW<T> : IQueryTypeParameter
    {
        internal readonly Column<T> m_Column;
        internal readonly int m_Index;

        internal RefRW(Column<T> column, int index)
        {
            m_Column = column;
            m_Index = index;
        }

        public ref T ValueRW => ref m_Column.Data[m_Index];
        public ref readonly T ValueRO => ref m_Column.Data[m_Index];
    }

    /// <summary>A read-only reference to one entity's component.</summary>
    public readonly struct RefRO<T> : IQueryTypeParameter
    {
        internal readonly Column<T> m_Column;
        internal readonly int m_Index;

        internal RefRO(Column<T> column, int index)
        {
            m_Column = column;
            m_Index = index;
        }

        public ref readonly T ValueRO => ref m_Column.Data[m_Index];
    }

    /// <summary>The enabled bit of one entity's enableable component.</summary>
    public readonly struct EnabledRefRW<T> : IQueryTypeParameter
    {
        internal readonly Column m_Column;
        internal readonly int m_Index;

        internal EnabledRefRW(Column column, int index)
        {
            m_Column = column;
            m_Index = index;
        }

        public bool ValueRO => m_Column.IsEnabled(m_Index);

        public bool ValueRW
        {
            get => m_Column.IsEnabled(m_Index);
            set => m_Column.Off[m_Index] = !value;
        }
    }

    public readonly struct EnabledRefRO<T> : IQueryTypeParameter
    {
        internal readonly Column m_Column;
        internal readonly int m_Index;

        internal EnabledRefRO(Column column, int index)
        {
            m_Column = column;
            m_Index = index;
        }

        public bool ValueRO => m_Column.IsEnabled(m_Index);
    }

    /// <summary>One entity's buffer. Copies share the elements.</summary>
    public struct DynamicBuffer<T> : IQueryTypeParameter where T : struct
    {
        internal BufferData<T> m_Data;

        internal DynamicBuffer(BufferData<T> data) { m_Data = data; }

        public bool IsCreated => m_Data != null;
        public bool IsEmpty => m_Data.Length == 0;

        public int Length => m_Data.Length;

        public int Capacity
        {
            get => m_Data.Items.Length;
            set => m_Data.EnsureCapacity(value);
        }

        public T this[int index]
        {
            get { Check(index); return m_Data.Items[index]; }
            set { Check(index); m_Data.Items[index] = value; }
        }

        void Check(int index)
        {
            if ((uint)index >= (uint)m_Data.Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range in DynamicBuffer of '{m_Data.Length}' Length.");
        }

        public ref T ElementAt(int index)
        {
            Check(index);
            return ref m_Data.Items[index];
        }

        public int Add(T item)
        {
            m_Data.EnsureCapacity(m_Data.Length + 1);
            m_Data.Items[m_Data.Length] = item;
            return m_Data.Length++;
        }

        public void AddRange(NativeArray<T> items)
        {
            for (int i = 0; i < items.Length; i++)
                Add(items[i]);
        }

        public void Insert(int index, T item)
        {
            if ((uint)index > (uint)m_Data.Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range in DynamicBuffer of '{m_Data.Length}' Length.");
            m_Data.EnsureCapacity(m_Data.Length + 1);
            Array.Copy(m_Data.Items, index, m_Data.Items, index + 1, m_Data.Length - index);
            m_Data.Items[index] = item;
            m_Data.Length++;
        }

        public void RemoveAt(int index)
        {
            Check(index);
            Array.Copy(m_Data.Items, index + 1, m_Data.Items, index, m_Data.Length - index - 1);
            m_Data.Length--;
            m_Data.Items[m_Data.Length] = default;
        }

        public void RemoveAtSwapBack(int index)
        {
            Check(index);
            int last = m_Data.Length - 1;
            m_Data.Items[index] = m_Data.Items[last];
            m_Data.Items[last] = default;
            m_Data.Length--;
        }

        public void Clear()
        {
            Array.Clear(m_Data.Items, 0, m_Data.Length);
            m_Data.Length = 0;
        }

        public void EnsureCapacity(int length) => m_Data.EnsureCapacity(length);

        public void CopyFrom(NativeArray<T> source)
        {
            Clear();
            m_Data.EnsureCapacity(source.Length);
            for (int i = 0; i < source.Length; i++)
                m_Data.Items[i] = source[i];
            m_Data.Length = source.Length;
        }

        /// <summary>The elements as a NativeArray (a copy: writes to it do not reach the buffer).</summary>
        public NativeArray<T> AsNativeArray() => ToNativeArray(Allocator.None);

        public NativeArray<T> ToNativeArray(Allocator allocator)
        {
            var copy = new T[m_Data.Length];
            Array.Copy(m_Data.Items, copy, copy.Length);
            return new NativeArray<T>(copy, allocator);
        }
    }

    /// <summary>Random access to one component type of a world's entities.</summary>
    public struct ComponentLookup<T>
    {
        internal EntityStore m_Store;
        internal bool m_ReadOnly;

        internal ComponentLookup(EntityStore store, bool readOnly)
        {
            m_Store = store;
            m_ReadOnly = readOnly;
        }

        Column<T> Column(bool create) => m_Store.GetColumn<T>(create);

        public T this[Entity entity]
        {
            get
            {
                var c = Column(false);
                if (!m_Store.Exists(entity) || c == null || !c.Contains(entity.Index))
                    throw new ArgumentException($"{entity} does not have a {typeof(T).Name}.");
                return c.Data[entity.Index];
            }
            // The setter never reads m_ReadOnly, so a lookup made read-only still writes here.
            // Unity with safety checks on throws on a write through a read-only lookup.
            set
            {
                var c = Column(false);
                if (!m_Store.Exists(entity) || c == null || !c.Contains(entity.Index))
                    throw new ArgumentException($"{entity} does not have a {typeof(T).Name}.");
                c.Data[entity.Index] = value;
            }
        }

        public bool HasComponent(Entity entity) => m_Store.Has(entity, TypeId<T>.Info);

        public bool EntityExists(Entity entity) => m_Store.Exists(entity);

        public bool TryGetComponent(Entity entity, out T component)
        {
            var c = Column(false);
            if (m_Store.Exists(entity) && c != null && c.Contains(entity.Index))
            {
                component = c.Data[entity.Index];
                return true;
            }
            component = default;
            return false;
        }

        public RefRW<T> GetRefRW(Entity entity)
        {
            var c = Column(false);
            if (!m_Store.Exists(entity) || c == null || !c.Contains(entity.Index))
                throw new ArgumentException($"{entity} does not have a {typeof(T).Name}.");
            return new RefRW<T>(c, entity.Index);
        }

        public RefRO<T> GetRefRO(Entity entity)
        {
            var rw = GetRefRW(entity);
            return new RefRO<T>(rw.m_Column, rw.m_Index);
        }

        public bool TryGetRefRW(Entity entity, out RefRW<T> value)
        {
            var c = Column(false);
            if (m_Store.Exists(entity) && c != null && c.Contains(entity.Index))
            {
                value = new RefRW<T>(c, entity.Index);
                return true;
            }
            value = default;
            return false;
        }


        public bool IsComponentEnabled(Entity entity)
        {
            var c = Column(false);
            if (!m_Store.Exists(entity) || c == null || !c.Contains(entity.Index))
                throw new ArgumentException($"{entity} does not have a {typeof(T).Name}.");
            return c.IsEnabled(entity.Index);
        }

        /// <summary>
        /// As with the indexer setter, m_ReadOnly is not checked. Unity rejects this call on a
        /// read-only lookup when safety checks are on.
        /// </summary>
        public void SetComponentEnabled(Entity entity, bool value)
        {
            var c = Column(false);
            if (!m_Store.Exists(entity) || c == null || !c.Contains(entity.Index))
                throw new ArgumentException($"{entity} does not have a {typeof(T).Name}.");
            c.Off[entity.Index] = !value;
        }

        public void Update(ref SystemState state) => m_Store = state.m_World.m_Store;
    }

    /// <summary>Random access to one buffer type of a world's entities.</summary>
    public struct BufferLookup<T> where T : struct
    {
        internal EntityStore m_Store;
        internal bool m_ReadOnly;

        internal BufferLookup(EntityStore store, bool readOnly)
        {
            m_Store = store;
            m_ReadOnly = readOnly;
        }

        BufferColumn<T> Column() => m_Store.GetBufferColumn<T>(false);

        public DynamicBuffer<T> this[Entity entity]
        {
            get
            {
                if (!TryGetBuffer(entity, out var buffer))
                    throw new ArgumentException($"{entity} does not have a buffer of {typeof(T).Name}.");
                return buffer;
            }
        }

        public bool HasBuffer(Entity entity) => m_Store.Has(entity, TypeId<T>.Info);

        public bool TryGetBuffer(Entity entity, out DynamicBuffer<T> buffer)
        {
            var c = Column();
            if (m_Store.Exists(entity) && c != null && c.Contains(entity.Index))
            {
                // m_ReadOnly is ignored, so the buffer handed out is writable even from a
                // read-only lookup. With Unity's safety checks, a write to it would throw.
                buffer = new DynamicBuffer<T>(c.Data[entity.Index]);
                return true;
            }
            buffer = default;
            return false;
        }

        public void Update(ref SystemState state) => m_Store = state.m_World.m_Store;
    }

    /// <summary>Chunk access to a buffer type (used with ArchetypeChunk).</summary>
    public struct BufferTypeHandle<T> where T : struct
    {
        internal EntityStore m_Store;
        internal bool m_ReadOnly;

        internal BufferTypeHandle(EntityStore store, bool readOnly)
        {
            m_Store = store;
            m_ReadOnly = readOnly;
        }

        public void Update(ref SystemState state) => m_Store = state.m_World.m_Store;
    }

    /// <summary>
    /// A batch of entities handed to an IJobChunk. Here one chunk holds all entities of a query that
    /// match at the time the job runs (the stand-ins read Entities and Store directly).
    /// </summary>
    public struct ArchetypeChunk
    {
        internal Entity[] m_Entities;
        internal EntityStore m_Store;

        internal ArchetypeChunk(EntityStore store, Entity[] entities)
        {
            m_Store = store;
            m_Entities = entities;
        }

        /// <summary>The entities of this chunk.</summary>
        internal Entity[] Entities => m_Entities;
        /// <summary>The EntityManager of the world the chunk belongs to.</summary>
        internal EntityManager EntityManager => new EntityManager(m_Store);

        /// <summary>
        /// The handle is never read, so its read-only flag has no effect. Each buffer comes through
        /// the chunk's entities and a new EntityManager, not from chunk memory as in Unity.
        /// </summary>
        public BufferAccessor<T> GetBufferAccessor<T>(ref BufferTypeHandle<T> handle) where T : struct, IBufferElementData
            => new BufferAccessor<T>(this);
    }

    /// <summary>The buffers of one type on the entities of a chunk, in chunk order.</summary>
    public struct BufferAccessor<T> where T : struct, IBufferElementData
    {
        private readonly ArchetypeChunk m_Chunk;

        internal BufferAccessor(ArchetypeChunk chunk) => m_Chunk = chunk;

        public int Length => m_Chunk.Entities.Length;

        public DynamicBuffer<T> this[int index] => m_Chunk.EntityManager.GetBuffer<T>(m_Chunk.Entities[index]);
    }

    /// <summary>How one SystemAPI.Query element type is read from the store.</summary>
    internal static class QueryElement<T>
    {
        static readonly Type s_Component;
        static readonly bool s_PresentOnly;
        public static readonly Func<EntityStore, int, T> Get;

        static QueryElement()
        {
            var t = typeof(T);
            string method;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RefRW<>)) method = nameof(QueryAccess.MakeRefRW);
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RefRO<>)) method = nameof(QueryAccess.MakeRefRO);
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EnabledRefRW<>)) { method = nameof(QueryAccess.MakeEnabledRW); s_PresentOnly = true; }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EnabledRefRO<>)) { method = nameof(QueryAccess.MakeEnabledRO); s_PresentOnly = true; }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(DynamicBuffer<>)) method = nameof(QueryAccess.MakeBuffer);
            else method = null;
            if (method == null)
            {
                s_Component = t;
                Get = (s, i) => s.GetColumn<T>(false).Data[i];
            }
            else
            {
                s_Component = t.GetGenericArguments()[0];
                var mi = typeof(QueryAccess).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                    .MakeGenericMethod(s_Component);
                Get = (Func<EntityStore, int, T>)mi.CreateDelegate(typeof(Func<EntityStore, int, T>));
            }
        }

        public static void Register(QuerySpec spec)
        {
            if (s_PresentOnly)
                spec.AddPresent(s_Component);
            else
                spec.AddAll(s_Component);
        }

        internal static Type Component => s_Component;
    }

    internal static class QueryAccess
    {
        internal static RefRW<C> MakeRefRW<C>(EntityStore s, int i) => new RefRW<C>(s.GetColumn<C>(true), i);
        internal static RefRO<C> MakeRefRO<C>(EntityStore s, int i) => new RefRO<C>(s.GetColumn<C>(true), i);
        internal static EnabledRefRW<C> MakeEnabledRW<C>(EntityStore s, int i) => new EnabledRefRW<C>(s.GetColumn(TypeId<C>.Info, true), i);
        internal static EnabledRefRO<C> MakeEnabledRO<C>(EntityStore s, int i) => new EnabledRefRO<C>(s.GetColumn(TypeId<C>.Info, true), i);
        internal static DynamicBuffer<C> MakeBuffer<C>(EntityStore s, int i) where C : struct => new DynamicBuffer<C>(s.GetBufferColumn<C>(true).Data[i]);
    }

    /// <summary>
    /// One SystemAPI.Query iteration: a snapshot of the matching entities taken when enumeration
    /// starts; an entity that stops matching before its turn (destroyed, component removed) is skipped.
    /// </summary>
    internal sealed class QueryIteration
    {
        public readonly EntityStore Store;
        public readonly QuerySpec Spec = new QuerySpec();
        public readonly List<(ComponentTypeInfo Info, object Value)> SharedFilters = new List<(ComponentTypeInfo, object)>();

        public QueryIteration(EntityStore store) { Store = store; }

        public IEnumerable<int> Indices()
        {
            var query = new EntityQuery(Store, Spec);
            foreach (var (info, value) in SharedFilters)
                query.AddSharedFilter(info, value);
            var snapshot = query.Snapshot();
            foreach (var e in snapshot)
                if (Store.Exists(e) && query.Matches(e.Index))
                    yield return e.Index;
        }
    }
}
