// Part of the Unity stand-in: Unity.Entities queries (see README, stubs/).
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities
{
    [Flags]
    public enum EntityQueryOptions
    {
        Default = 0,
        IncludePrefab = 1,
        IncludeDisabledEntities = 2,
        /// <summary>
        /// Matches never reads this flag, so no write-group filtering happens in this stub. In
        /// Unity, the flag leaves out entities that hold a write-group component of a queried type
        /// the query does not name.
        /// </summary>
        FilterWriteGroup = 4,
        IgnoreComponentEnabledState = 8,
        IncludeSystems = 16,
    }

    public class EntityQueryDesc
    {
        public ComponentType[] All = Array.Empty<ComponentType>();
        public ComponentType[] Any = Array.Empty<ComponentType>();
        public ComponentType[] None = Array.Empty<ComponentType>();
        public ComponentType[] Disabled = Array.Empty<ComponentType>();
        public ComponentType[] Present = Array.Empty<ComponentType>();
        public EntityQueryOptions Options = EntityQueryOptions.Default;
    }

    /// <summary>The component lists and options a query matches by.</summary>
    internal sealed class QuerySpec
    {
        public readonly List<ComponentTypeInfo> All = new List<ComponentTypeInfo>();
        public readonly List<ComponentTypeInfo> Any = new List<ComponentTypeInfo>();
        public readonly List<ComponentTypeInfo> None = new List<ComponentTypeInfo>();
        public readonly List<ComponentTypeInfo> Disabled = new List<ComponentTypeInfo>();
        public readonly List<ComponentTypeInfo> Present = new List<ComponentTypeInfo>();
        public EntityQueryOptions Options;

        public QuerySpec Clone()
        {
            var c = new QuerySpec { Options = Options };
            c.All.AddRange(All); c.Any.AddRange(Any); c.None.AddRange(None);
            c.Disabled.AddRange(Disabled); c.Present.AddRange(Present);
            return c;
        }

        public void Clear()
        {
            All.Clear(); Any.Clear(); None.Clear(); Disabled.Clear(); Present.Clear();
            Options = EntityQueryOptions.Default;
        }

        static void AddUnique(List<ComponentTypeInfo> list, Type t)
        {
            var info = ComponentTypeInfo.Get(t);
            if (!list.Contains(info))
                list.Add(info);
        }

        public void AddAll(Type t) => AddUnique(All, t);
        public void AddAny(Type t) => AddUnique(Any, t);
        public void AddNone(Type t) => AddUnique(None, t);
        public void AddDisabled(Type t) => AddUnique(Disabled, t);
        public void AddPresent(Type t) => AddUnique(Present, t);

        /// <summary>Types given to CreateEntityQuery/GetEntityQuery: Exclude goes to None, the rest to All.</summary>
        public void AddTypes(ComponentType[] types)
        {
            if (types == null)
                return;
            foreach (var t in types)
            {
                if (t.AccessModeType == ComponentType.AccessMode.Exclude)
                    AddNone(t.m_Type);
                else
                    AddAll(t.m_Type);
            }
        }

        public void AddDesc(EntityQueryDesc desc)
        {
            foreach (var t in desc.All ?? Array.Empty<ComponentType>()) AddAll(t.m_Type);
            foreach (var t in desc.Any ?? Array.Empty<ComponentType>()) AddAny(t.m_Type);
            foreach (var t in desc.None ?? Array.Empty<ComponentType>()) AddNone(t.m_Type);
            foreach (var t in desc.Disabled ?? Array.Empty<ComponentType>()) AddDisabled(t.m_Type);
            foreach (var t in desc.Present ?? Array.Empty<ComponentType>()) AddPresent(t.m_Type);
            Options |= desc.Options;
        }

        bool Mentions(ComponentTypeInfo info) =>
            All.Contains(info) || Any.Contains(info) || Disabled.Contains(info) || Present.Contains(info);

        public bool IncludesPrefabs => (Options & EntityQueryOptions.IncludePrefab) != 0 || Mentions(TypeId<Prefab>.Info);
        public bool IncludesDisabled => (Options & EntityQueryOptions.IncludeDisabledEntities) != 0 || Mentions(TypeId<Disabled>.Info);
    }

    /// <summary>
    /// A query over one world's store. It holds no cached result: every call looks at the store as it is.
    /// </summary>
    public class EntityQuery : IDisposable
    {
        internal readonly EntityStore m_Store;
        internal readonly QuerySpec m_Spec;
        readonly List<(ComponentTypeInfo Info, object Value)> m_SharedFilters = new List<(ComponentTypeInfo, object)>();

        readonly bool m_IncludePrefabs, m_IncludeDisabled, m_IncludeSystems, m_IgnoreEnabled;

        internal EntityQuery(EntityStore store, QuerySpec spec)
        {
            m_Store = store;
            m_Spec = spec;
            m_IncludePrefabs = spec.IncludesPrefabs;
            m_IncludeDisabled = spec.IncludesDisabled;
            m_IncludeSystems = (spec.Options & EntityQueryOptions.IncludeSystems) != 0;
            m_IgnoreEnabled = (spec.Options & EntityQueryOptions.IgnoreComponentEnabledState) != 0;
        }

        internal bool Matches(int index, bool useFilter = true)
        {
            var s = m_Store;
            if (index <= 0 || index >= s.Capacity || !s.Alive[index])
                return false;
            var spec = m_Spec;
            if (s.IsSystem[index] && !m_IncludeSystems)
                return false;
            bool ignoreEnabled = m_IgnoreEnabled;
            if (!m_IncludePrefabs && Has(index, TypeId<Prefab>.Info))
                return false;
            if (!m_IncludeDisabled && Has(index, TypeId<Disabled>.Info))
                return false;
            foreach (var t in spec.All)
            {
                var c = s.GetColumn(t, false);
                if (c == null || !c.Contains(index) || (!ignoreEnabled && !c.IsEnabled(index)))
                    return false;
            }
            foreach (var t in spec.Present)
                if (!Has(index, t))
                    return false;
            foreach (var t in spec.Disabled)
            {
                var c = s.GetColumn(t, false);
                if (c == null || !c.Contains(index) || c.IsEnabled(index))
                    return false;
            }
            foreach (var t in spec.None)
            {
                // An excluded enableable component only excludes while enabled, and not at all when
                // enabled states are ignored.
                var c = s.GetColumn(t, false);
                if (c != null && c.Contains(index) && (!t.IsEnableable || (!ignoreEnabled && c.IsEnabled(index))))
                    return false;
            }
            if (spec.Any.Count > 0)
            {
                bool any = false;
                foreach (var t in spec.Any)
                {
                    var c = s.GetColumn(t, false);
                    if (c != null && c.Contains(index) && (ignoreEnabled || c.IsEnabled(index)))
                    {
                        any = true;
                        break;
                    }
                }
                if (!any)
                    return false;
            }
            if (useFilter)
            {
                foreach (var (info, value) in m_SharedFilters)
                {
                    var c = s.GetColumn(info, false);
                    if (c == null || !c.Contains(index) || !Equals(c.GetBoxed(index), value))
                        return false;
                }
            }
            return true;
        }

        bool Has(int index, ComponentTypeInfo info)
        {
            var c = m_Store.GetColumn(info, false);
            return c != null && c.Contains(index);
        }

        /// <summary>The column with the fewest entities among the required ones, to scan fewer slots.</summary>
        Column Driver()
        {
            Column best = null;
            Pick(m_Spec.All, ref best);
            Pick(m_Spec.Present, ref best);
            Pick(m_Spec.Disabled, ref best);
            return best;
        }

        void Pick(List<ComponentTypeInfo> list, ref Column best)
        {
            foreach (var t in list)
            {
                var c = m_Store.GetColumn(t, false);
                if (c != null && (best == null || c.Count < best.Count))
                    best = c;
            }
        }

        bool RequiredColumnMissing() => Missing(m_Spec.All) || Missing(m_Spec.Present) || Missing(m_Spec.Disabled);

        bool Missing(List<ComponentTypeInfo> list)
        {
            foreach (var t in list)
                if (m_Store.GetColumn(t, false) == null)
                    return true;
            return false;
        }

        /// <summary>Visits the matching entity slots (those of the rarest required component); stops when visit answers false.</summary>
        internal void ForEachIndex(Func<int, bool> visit, bool useFilter = true)
        {
            if (RequiredColumnMissing())
                return;
            var driver = Driver();
            if (driver != null)
            {
                var members = driver.Members;
                int count = driver.Count;
                for (int k = 0; k < count; k++)
                {
                    int i = members[k];
                    if (Matches(i, useFilter) && !visit(i))
                        return;
                }
                return;
            }
            int end = m_Store.Capacity;
            for (int i = 1; i < end; i++)
            {
                if (Matches(i, useFilter) && !visit(i))
                    return;
            }
        }

        internal List<Entity> Snapshot(bool useFilter = true)
        {
            var list = new List<Entity>();
            ForEachIndex(i => { list.Add(m_Store.EntityAt(i)); return true; }, useFilter);
            return list;
        }

        internal bool Matches(Entity e) => m_Store.Exists(e) && Matches(e.Index);

        public bool IsEmpty
        {
            get
            {
                bool found = false;
                ForEachIndex(i => { found = true; return false; });
                return !found;
            }
        }

        public bool IsEmptyIgnoreFilter
        {
            get
            {
                bool found = false;
                ForEachIndex(i => { found = true; return false; }, false);
                return !found;
            }
        }

        public int CalculateEntityCount()
        {
            int n = 0;
            ForEachIndex(i => { n++; return true; });
            return n;
        }

        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(Snapshot().ToArray(), allocator);

        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : struct
        {
            var entities = Snapshot();
            var column = m_Store.GetColumn<T>(false);
            var values = new T[entities.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = column.Data[entities[i].Index];
            return new NativeArray<T>(values, allocator);
        }

        int SingleIndex()
        {
            int found = 0, count = 0;
            ForEachIndex(i => { found = i; count++; return count < 2; });
            if (count != 1)
                throw new InvalidOperationException(
                    $"A singleton query must match exactly one entity, but {(count == 0 ? "none" : "more than one")} matched ({Describe()}).");
            return found;
        }

        bool TrySingleIndex(out int index)
        {
            int found = 0, count = 0;
            ForEachIndex(i => { found = i; count++; return count < 2; });
            index = found;
            return count == 1;
        }

        string Describe()
        {
            var names = new List<string>();
            foreach (var t in m_Spec.All) names.Add(t.Type.Name);
            foreach (var t in m_Spec.Present) names.Add(t.Type.Name);
            return "All: " + string.Join(", ", names);
        }

        public T GetSingleton<T>() => m_Store.GetColumn<T>(false) is var c && c != null
            ? c.Data[SingleIndex()]
            : throw new InvalidOperationException($"No entity has a {typeof(T).Name}.");

        public RefRW<T> GetSingletonRW<T>()
        {
            int index = SingleIndex();
            return new RefRW<T>(m_Store.GetColumn<T>(true), index);
        }

        public Entity GetSingletonEntity() => m_Store.EntityAt(SingleIndex());

        public bool TryGetSingleton<T>(out T value)
        {
            var column = m_Store.GetColumn<T>(false);
            if (column != null && TrySingleIndex(out int index))
            {
                value = column.Data[index];
                return true;
            }
            value = default;
            return false;
        }

        public bool TryGetSingletonEntity<T>(out Entity value)
        {
            if (TrySingleIndex(out int index))
            {
                value = m_Store.EntityAt(index);
                return true;
            }
            value = default;
            return false;
        }

        public bool HasSingleton<T>() => TrySingleIndex(out _);

        public void SetSingleton<T>(T value) => m_Store.GetColumn<T>(true).Data[SingleIndex()] = value;

        public DynamicBuffer<T> GetSingletonBuffer<T>(bool isReadOnly = false) where T : struct
        {
            int index = SingleIndex();
            return new DynamicBuffer<T>(m_Store.GetBufferColumn<T>(true).Data[index]);
        }

        public bool TryGetSingletonBuffer<T>(out DynamicBuffer<T> value, bool isReadOnly = false) where T : struct
        {
            var column = m_Store.GetBufferColumn<T>(false);
            if (column != null && TrySingleIndex(out int index))
            {
                value = new DynamicBuffer<T>(column.Data[index]);
                return true;
            }
            value = default;
            return false;
        }

        public void SetSharedComponentFilter<T>(T value) where T : struct, ISharedComponentData
        {
            m_SharedFilters.Clear();
            m_SharedFilters.Add((TypeId<T>.Info, value));
        }

        internal void AddSharedFilter(ComponentTypeInfo info, object value) => m_SharedFilters.Add((info, value));

        public void ResetFilter() => m_SharedFilters.Clear();

        /// <summary>
        /// The body is empty, so a disposed query keeps working and still answers from the store; a
        /// query disposed in Unity can no longer be used.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Builds a query description; copies of one builder share it, as Unity's do.</summary>
    public partial struct EntityQueryBuilder
    {
        internal QuerySpec m_Spec;

        /// <summary>
        /// The allocator is ignored and the description lives in a managed QuerySpec; in Unity the
        /// allocator backs the builder's own lists.
        /// </summary>
        public EntityQueryBuilder(Allocator allocator) { m_Spec = new QuerySpec(); }

        QuerySpec Spec => m_Spec ??= new QuerySpec();

        public EntityQueryBuilder Reset() { Spec.Clear(); return this; }

        public EntityQuery Build(ref SystemState state) => state.GetEntityQuery(this);
        public EntityQuery Build(EntityManager entityManager) => entityManager.CreateEntityQuery(this);
        public EntityQuery Build(SystemBase system) => system.CheckedStateRef.GetEntityQuery(this);

        /// <summary>
        /// The body is empty, so nothing is freed and the builder stays usable afterwards, unlike
        /// Unity, where Dispose releases the builder's memory.
        /// </summary>
        public void Dispose() { }
    }
}
