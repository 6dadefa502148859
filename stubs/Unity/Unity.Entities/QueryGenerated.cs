// Part of the Unity stand-in: Unity.Entities query builders' With* methods and SystemAPI.Query enumerables (see README, stubs/).
using System.Collections;
using System.Collections.Generic;

namespace Unity.Entities
{
    public partial struct EntityQueryBuilder
    {
        public EntityQueryBuilder WithAll<U1>() { Spec.AddAll(typeof(U1)); return this; }
        public EntityQueryBuilder WithAll<U1, U2>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); return this; }
        public EntityQueryBuilder WithAll<U1, U2, U3>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); return this; }
        public EntityQueryBuilder WithAll<U1, U2, U3, U4>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); return this; }
        public EntityQueryBuilder WithAll<U1, U2, U3, U4, U5>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); return this; }
        public EntityQueryBuilder WithAll<U1, U2, U3, U4, U5, U6>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); Spec.AddAll(typeof(U6)); return this; }
        public EntityQueryBuilder WithAll<U1, U2, U3, U4, U5, U6, U7>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); Spec.AddAll(typeof(U6)); Spec.AddAll(typeof(U7)); return this; }
        public EntityQueryBuilder WithAll<U1, U2, U3, U4, U5, U6, U7, U8>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); Spec.AddAll(typeof(U6)); Spec.AddAll(typeof(U7)); Spec.AddAll(typeof(U8)); return this; }
        /// <summary>
        /// In Unity, WithAllRW asks for write access, which feeds job dependency tracking. This
        /// stub keeps no access mode, so it adds the types exactly as WithAll does.
        /// </summary>
        public EntityQueryBuilder WithAllRW<U1>() { Spec.AddAll(typeof(U1)); return this; }
        public EntityQueryBuilder WithAllRW<U1, U2>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); return this; }
        public EntityQueryBuilder WithAny<U1>() { Spec.AddAny(typeof(U1)); return this; }
        public EntityQueryBuilder WithAny<U1, U2>() { Spec.AddAny(typeof(U1)); Spec.AddAny(typeof(U2)); return this; }
        public EntityQueryBuilder WithAny<U1, U2, U3>() { Spec.AddAny(typeof(U1)); Spec.AddAny(typeof(U2)); Spec.AddAny(typeof(U3)); return this; }
        public EntityQueryBuilder WithNone<U1>() { Spec.AddNone(typeof(U1)); return this; }
        public EntityQueryBuilder WithNone<U1, U2>() { Spec.AddNone(typeof(U1)); Spec.AddNone(typeof(U2)); return this; }
        public EntityQueryBuilder WithNone<U1, U2, U3>() { Spec.AddNone(typeof(U1)); Spec.AddNone(typeof(U2)); Spec.AddNone(typeof(U3)); return this; }
        public EntityQueryBuilder WithDisabled<U1>() { Spec.AddDisabled(typeof(U1)); return this; }
        public EntityQueryBuilder WithPresent<U1>() { Spec.AddPresent(typeof(U1)); return this; }
        public EntityQueryBuilder WithOptions(EntityQueryOptions options) { Spec.Options |= options; return this; }
    }

    public partial struct SystemAPIQueryBuilder
    {
        public SystemAPIQueryBuilder WithAll<U1>() { Spec.AddAll(typeof(U1)); return this; }
        public SystemAPIQueryBuilder WithAll<U1, U2>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); return this; }
        public SystemAPIQueryBuilder WithAll<U1, U2, U3>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); return this; }
        public SystemAPIQueryBuilder WithAll<U1, U2, U3, U4>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); return this; }
        public SystemAPIQueryBuilder WithAll<U1, U2, U3, U4, U5>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); return this; }
        public SystemAPIQueryBuilder WithAll<U1, U2, U3, U4, U5, U6>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); Spec.AddAll(typeof(U6)); return this; }
        public SystemAPIQueryBuilder WithAll<U1, U2, U3, U4, U5, U6, U7>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); Spec.AddAll(typeof(U6)); Spec.AddAll(typeof(U7)); return this; }
        public SystemAPIQueryBuilder WithAll<U1, U2, U3, U4, U5, U6, U7, U8>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); Spec.AddAll(typeof(U6)); Spec.AddAll(typeof(U7)); Spec.AddAll(typeof(U8)); return this; }
        /// <summary>
        /// As on EntityQueryBuilder, read-write access is not recorded here, and the types join the
        /// All set just as with WithAll.
        /// </summary>
        public SystemAPIQueryBuilder WithAllRW<U1>() { Spec.AddAll(typeof(U1)); return this; }
        public SystemAPIQueryBuilder WithAllRW<U1, U2>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); return this; }
        public SystemAPIQueryBuilder WithAny<U1>() { Spec.AddAny(typeof(U1)); return this; }
        public SystemAPIQueryBuilder WithAny<U1, U2>() { Spec.AddAny(typeof(U1)); Spec.AddAny(typeof(U2)); return this; }
        public SystemAPIQueryBuilder WithAny<U1, U2, U3>() { Spec.AddAny(typeof(U1)); Spec.AddAny(typeof(U2)); Spec.AddAny(typeof(U3)); return this; }
        public SystemAPIQueryBuilder WithNone<U1>() { Spec.AddNone(typeof(U1)); return this; }
        public SystemAPIQueryBuilder WithNone<U1, U2>() { Spec.AddNone(typeof(U1)); Spec.AddNone(typeof(U2)); return this; }
        public SystemAPIQueryBuilder WithNone<U1, U2, U3>() { Spec.AddNone(typeof(U1)); Spec.AddNone(typeof(U2)); Spec.AddNone(typeof(U3)); return this; }
        public SystemAPIQueryBuilder WithDisabled<U1>() { Spec.AddDisabled(typeof(U1)); return this; }
        public SystemAPIQueryBuilder WithPresent<U1>() { Spec.AddPresent(typeof(U1)); return this; }
        public SystemAPIQueryBuilder WithOptions(EntityQueryOptions options) { Spec.Options |= options; return this; }
    }

    /// <summary>The With* methods shared by the SystemAPI.Query enumerables.</summary>
    public abstract class QueryEnumerableBase<TSelf> where TSelf : QueryEnumerableBase<TSelf>
    {
        internal QueryIteration m_Iteration;
        internal QuerySpec Spec => m_Iteration.Spec;
        public TSelf WithAll<U1>() { Spec.AddAll(typeof(U1)); return (TSelf)this; }
        public TSelf WithAll<U1, U2>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); return (TSelf)this; }
        public TSelf WithAll<U1, U2, U3>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); return (TSelf)this; }
        public TSelf WithAll<U1, U2, U3, U4>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); return (TSelf)this; }
        public TSelf WithAll<U1, U2, U3, U4, U5>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); return (TSelf)this; }
        public TSelf WithAll<U1, U2, U3, U4, U5, U6>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); Spec.AddAll(typeof(U6)); return (TSelf)this; }
        public TSelf WithAll<U1, U2, U3, U4, U5, U6, U7>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); Spec.AddAll(typeof(U6)); Spec.AddAll(typeof(U7)); return (TSelf)this; }
        public TSelf WithAll<U1, U2, U3, U4, U5, U6, U7, U8>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); Spec.AddAll(typeof(U3)); Spec.AddAll(typeof(U4)); Spec.AddAll(typeof(U5)); Spec.AddAll(typeof(U6)); Spec.AddAll(typeof(U7)); Spec.AddAll(typeof(U8)); return (TSelf)this; }
        /// <summary>
        /// Here too, WithAllRW only adds the types to the All set, with no read or write access
        /// noted.
        /// </summary>
        public TSelf WithAllRW<U1>() { Spec.AddAll(typeof(U1)); return (TSelf)this; }
        public TSelf WithAllRW<U1, U2>() { Spec.AddAll(typeof(U1)); Spec.AddAll(typeof(U2)); return (TSelf)this; }
        public TSelf WithAny<U1>() { Spec.AddAny(typeof(U1)); return (TSelf)this; }
        public TSelf WithAny<U1, U2>() { Spec.AddAny(typeof(U1)); Spec.AddAny(typeof(U2)); return (TSelf)this; }
        public TSelf WithAny<U1, U2, U3>() { Spec.AddAny(typeof(U1)); Spec.AddAny(typeof(U2)); Spec.AddAny(typeof(U3)); return (TSelf)this; }
        public TSelf WithNone<U1>() { Spec.AddNone(typeof(U1)); return (TSelf)this; }
        public TSelf WithNone<U1, U2>() { Spec.AddNone(typeof(U1)); Spec.AddNone(typeof(U2)); return (TSelf)this; }
        public TSelf WithNone<U1, U2, U3>() { Spec.AddNone(typeof(U1)); Spec.AddNone(typeof(U2)); Spec.AddNone(typeof(U3)); return (TSelf)this; }
        public TSelf WithDisabled<U1>() { Spec.AddDisabled(typeof(U1)); return (TSelf)this; }
        public TSelf WithPresent<U1>() { Spec.AddPresent(typeof(U1)); return (TSelf)this; }
        public TSelf WithOptions(EntityQueryOptions options) { Spec.Options |= options; return (TSelf)this; }
    }

    public sealed class QueryEnumerable<T1> : QueryEnumerableBase<QueryEnumerable<T1>>, IEnumerable<T1>
    {
        internal QueryEnumerable(EntityStore store) { m_Iteration = new QueryIteration(store); QueryElement<T1>.Register(m_Iteration.Spec); }

        public QueryEnumerableWithEntity<T1> WithEntityAccess() => new QueryEnumerableWithEntity<T1>(m_Iteration);

        public IEnumerator<T1> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return QueryElement<T1>.Get(s, i);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerableWithEntity<T1> : QueryEnumerableBase<QueryEnumerableWithEntity<T1>>, IEnumerable<(T1, Entity)>
    {
        internal QueryEnumerableWithEntity(QueryIteration iteration) { m_Iteration = iteration; }

        public IEnumerator<(T1, Entity)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), s.EntityAt(i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerable<T1, T2> : QueryEnumerableBase<QueryEnumerable<T1, T2>>, IEnumerable<(T1, T2)>
    {
        internal QueryEnumerable(EntityStore store) { m_Iteration = new QueryIteration(store); QueryElement<T1>.Register(m_Iteration.Spec); QueryElement<T2>.Register(m_Iteration.Spec); }

        public QueryEnumerableWithEntity<T1, T2> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2>(m_Iteration);

        public IEnumerator<(T1, T2)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerableWithEntity<T1, T2> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2>>, IEnumerable<(T1, T2, Entity)>
    {
        internal QueryEnumerableWithEntity(QueryIteration iteration) { m_Iteration = iteration; }

        public IEnumerator<(T1, T2, Entity)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), s.EntityAt(i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerable<T1, T2, T3> : QueryEnumerableBase<QueryEnumerable<T1, T2, T3>>, IEnumerable<(T1, T2, T3)>
    {
        internal QueryEnumerable(EntityStore store) { m_Iteration = new QueryIteration(store); QueryElement<T1>.Register(m_Iteration.Spec); QueryElement<T2>.Register(m_Iteration.Spec); QueryElement<T3>.Register(m_Iteration.Spec); }

        public QueryEnumerableWithEntity<T1, T2, T3> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2, T3>(m_Iteration);

        public IEnumerator<(T1, T2, T3)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), QueryElement<T3>.Get(s, i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerableWithEntity<T1, T2, T3> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2, T3>>, IEnumerable<(T1, T2, T3, Entity)>
    {
        internal QueryEnumerableWithEntity(QueryIteration iteration) { m_Iteration = iteration; }

        public IEnumerator<(T1, T2, T3, Entity)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), QueryElement<T3>.Get(s, i), s.EntityAt(i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerable<T1, T2, T3, T4> : QueryEnumerableBase<QueryEnumerable<T1, T2, T3, T4>>, IEnumerable<(T1, T2, T3, T4)>
    {
        internal QueryEnumerable(EntityStore store) { m_Iteration = new QueryIteration(store); QueryElement<T1>.Register(m_Iteration.Spec); QueryElement<T2>.Register(m_Iteration.Spec); QueryElement<T3>.Register(m_Iteration.Spec); QueryElement<T4>.Register(m_Iteration.Spec); }

        public QueryEnumerableWithEntity<T1, T2, T3, T4> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2, T3, T4>(m_Iteration);

        public IEnumerator<(T1, T2, T3, T4)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), QueryElement<T3>.Get(s, i), QueryElement<T4>.Get(s, i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerableWithEntity<T1, T2, T3, T4> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2, T3, T4>>, IEnumerable<(T1, T2, T3, T4, Entity)>
    {
        internal QueryEnumerableWithEntity(QueryIteration iteration) { m_Iteration = iteration; }

        public IEnumerator<(T1, T2, T3, T4, Entity)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), QueryElement<T3>.Get(s, i), QueryElement<T4>.Get(s, i), s.EntityAt(i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerable<T1, T2, T3, T4, T5> : QueryEnumerableBase<QueryEnumerable<T1, T2, T3, T4, T5>>, IEnumerable<(T1, T2, T3, T4, T5)>
    {
        internal QueryEnumerable(EntityStore store) { m_Iteration = new QueryIteration(store); QueryElement<T1>.Register(m_Iteration.Spec); QueryElement<T2>.Register(m_Iteration.Spec); QueryElement<T3>.Register(m_Iteration.Spec); QueryElement<T4>.Register(m_Iteration.Spec); QueryElement<T5>.Register(m_Iteration.Spec); }

        public QueryEnumerableWithEntity<T1, T2, T3, T4, T5> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2, T3, T4, T5>(m_Iteration);

        public IEnumerator<(T1, T2, T3, T4, T5)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), QueryElement<T3>.Get(s, i), QueryElement<T4>.Get(s, i), QueryElement<T5>.Get(s, i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerableWithEntity<T1, T2, T3, T4, T5> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2, T3, T4, T5>>, IEnumerable<(T1, T2, T3, T4, T5, Entity)>
    {
        internal QueryEnumerableWithEntity(QueryIteration iteration) { m_Iteration = iteration; }

        public IEnumerator<(T1, T2, T3, T4, T5, Entity)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), QueryElement<T3>.Get(s, i), QueryElement<T4>.Get(s, i), QueryElement<T5>.Get(s, i), s.EntityAt(i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerable<T1, T2, T3, T4, T5, T6> : QueryEnumerableBase<QueryEnumerable<T1, T2, T3, T4, T5, T6>>, IEnumerable<(T1, T2, T3, T4, T5, T6)>
    {
        internal QueryEnumerable(EntityStore store) { m_Iteration = new QueryIteration(store); QueryElement<T1>.Register(m_Iteration.Spec); QueryElement<T2>.Register(m_Iteration.Spec); QueryElement<T3>.Register(m_Iteration.Spec); QueryElement<T4>.Register(m_Iteration.Spec); QueryElement<T5>.Register(m_Iteration.Spec); QueryElement<T6>.Register(m_Iteration.Spec); }

        public QueryEnumerableWithEntity<T1, T2, T3, T4, T5, T6> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2, T3, T4, T5, T6>(m_Iteration);

        public IEnumerator<(T1, T2, T3, T4, T5, T6)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), QueryElement<T3>.Get(s, i), QueryElement<T4>.Get(s, i), QueryElement<T5>.Get(s, i), QueryElement<T6>.Get(s, i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerableWithEntity<T1, T2, T3, T4, T5, T6> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2, T3, T4, T5, T6>>, IEnumerable<(T1, T2, T3, T4, T5, T6, Entity)>
    {
        internal QueryEnumerableWithEntity(QueryIteration iteration) { m_Iteration = iteration; }

        public IEnumerator<(T1, T2, T3, T4, T5, T6, Entity)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), QueryElement<T3>.Get(s, i), QueryElement<T4>.Get(s, i), QueryElement<T5>.Get(s, i), QueryElement<T6>.Get(s, i), s.EntityAt(i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerable<T1, T2, T3, T4, T5, T6, T7> : QueryEnumerableBase<QueryEnumerable<T1, T2, T3, T4, T5, T6, T7>>, IEnumerable<(T1, T2, T3, T4, T5, T6, T7)>
    {
        internal QueryEnumerable(EntityStore store) { m_Iteration = new QueryIteration(store); QueryElement<T1>.Register(m_Iteration.Spec); QueryElement<T2>.Register(m_Iteration.Spec); QueryElement<T3>.Register(m_Iteration.Spec); QueryElement<T4>.Register(m_Iteration.Spec); QueryElement<T5>.Register(m_Iteration.Spec); QueryElement<T6>.Register(m_Iteration.Spec); QueryElement<T7>.Register(m_Iteration.Spec); }

        public QueryEnumerableWithEntity<T1, T2, T3, T4, T5, T6, T7> WithEntityAccess() => new QueryEnumerableWithEntity<T1, T2, T3, T4, T5, T6, T7>(m_Iteration);

        public IEnumerator<(T1, T2, T3, T4, T5, T6, T7)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), QueryElement<T3>.Get(s, i), QueryElement<T4>.Get(s, i), QueryElement<T5>.Get(s, i), QueryElement<T6>.Get(s, i), QueryElement<T7>.Get(s, i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class QueryEnumerableWithEntity<T1, T2, T3, T4, T5, T6, T7> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2, T3, T4, T5, T6, T7>>, IEnumerable<(T1, T2, T3, T4, T5, T6, T7, Entity)>
    {
        internal QueryEnumerableWithEntity(QueryIteration iteration) { m_Iteration = iteration; }

        public IEnumerator<(T1, T2, T3, T4, T5, T6, T7, Entity)> GetEnumerator()
        {
            var s = m_Iteration.Store;
            foreach (int i in m_Iteration.Indices())
                yield return (QueryElement<T1>.Get(s, i), QueryElement<T2>.Get(s, i), QueryElement<T3>.Get(s, i), QueryElement<T4>.Get(s, i), QueryElement<T5>.Get(s, i), QueryElement<T6>.Get(s, i), QueryElement<T7>.Get(s, i), s.EntityAt(i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static partial class SystemAPI
    {
        /// <summary>
        /// Unity turns SystemAPI.Query into generated code inside a system's update. This stub is
        /// an ordinary method that builds the enumerable from SystemAPI.CurrentStore at the moment
        /// it is called.
        /// </summary>
        public static QueryEnumerable<T1> Query<T1>() => new QueryEnumerable<T1>(CurrentStore);
        public static QueryEnumerable<T1, T2> Query<T1, T2>() => new QueryEnumerable<T1, T2>(CurrentStore);
        public static QueryEnumerable<T1, T2, T3> Query<T1, T2, T3>() => new QueryEnumerable<T1, T2, T3>(CurrentStore);
        public static QueryEnumerable<T1, T2, T3, T4> Query<T1, T2, T3, T4>() => new QueryEnumerable<T1, T2, T3, T4>(CurrentStore);
        public static QueryEnumerable<T1, T2, T3, T4, T5> Query<T1, T2, T3, T4, T5>() => new QueryEnumerable<T1, T2, T3, T4, T5>(CurrentStore);
        public static QueryEnumerable<T1, T2, T3, T4, T5, T6> Query<T1, T2, T3, T4, T5, T6>() => new QueryEnumerable<T1, T2, T3, T4, T5, T6>(CurrentStore);
        public static QueryEnumerable<T1, T2, T3, T4, T5, T6, T7> Query<T1, T2, T3, T4, T5, T6, T7>() => new QueryEnumerable<T1, T2, T3, T4, T5, T6, T7>(CurrentStore);
    }
}
