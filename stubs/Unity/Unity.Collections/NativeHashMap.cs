// Part of the Unity stand-in: Unity.Collections hash maps and sets over managed dictionaries (see README, stubs/).
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>
    /// A key-value map. Copies of the struct share one store. Single-threaded adds grow the
    /// capacity; adds through the ParallelWriter need room already, as in Unity.
    /// </summary>
    public struct NativeParallelHashMap<TKey, TValue> : IDisposable where TKey : struct where TValue : struct
    {
        internal sealed class Store
        {
            public readonly Dictionary<TKey, TValue> Map = new Dictionary<TKey, TValue>();
            public int Capacity;
        }

        private Store m_Store;

        /// <summary>
        /// The allocator argument is ignored in this stub. The map lives in a managed Dictionary
        /// that the garbage collector reclaims, whereas Unity allocates native memory from the
        /// given allocator.
        /// </summary>
        public NativeParallelHashMap(int capacity, AllocatorManager.AllocatorHandle allocator)
        {
            if (capacity < 0)
                throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must be >= 0");
            m_Store = new Store { Capacity = capacity };
        }

        public bool IsCreated => m_Store != null;

        public int Capacity
        {
            get => Data.Capacity;
            set
            {
                Store store = Data;
                if (value < store.Map.Count)
                    throw new ArgumentOutOfRangeException(nameof(value), $"Capacity {value} must be >= Count {store.Map.Count}.");
                store.Capacity = value;
            }
        }

        private Store Data => m_Store ?? throw new ObjectDisposedException("NativeParallelHashMap", "The NativeParallelHashMap has been deallocated or was never allocated.");

        public int Count() => Data.Map.Count;

        /// <summary>The value of a key; the getter throws if the key is absent, the setter adds or replaces.</summary>
        public TValue this[TKey key]
        {
            get
            {
                if (Data.Map.TryGetValue(key, out TValue value))
                    return value;
                throw new ArgumentException($"Key: {key} is not present in the NativeParallelHashMap.");
            }
            set
            {
                Store store = Data;
                if (!store.Map.ContainsKey(key))
                    Grow(store);
                store.Map[key] = value;
            }
        }

        public bool TryGetValue(TKey key, out TValue item) => Data.Map.TryGetValue(key, out item);

        public bool ContainsKey(TKey key) => Data.Map.ContainsKey(key);

        public bool TryAdd(TKey key, TValue item)
        {
            Store store = Data;
            if (store.Map.ContainsKey(key))
                return false;
            Grow(store);
            store.Map.Add(key, item);
            return true;
        }

        public void Add(TKey key, TValue item)
        {
            if (!TryAdd(key, item))
                throw new ArgumentException($"An item with the same key has already been added: {key}");
        }

        public void Clear() => Data.Map.Clear();

        public ParallelWriter AsParallelWriter() => new ParallelWriter(Data);

        public void Dispose()
        {
            _ = Data;
            m_Store = null;
        }

        private static void Grow(Store store)
        {
            if (store.Map.Count >= store.Capacity)
                store.Capacity = Math.Max(store.Map.Count + 1, store.Capacity * 2);
        }

        /// <summary>Adds from jobs; the map must already have the capacity.</summary>
        public struct ParallelWriter
        {
            private readonly Store m_Store;

            internal ParallelWriter(Store store)
            {
                m_Store = store;
            }

            public bool TryAdd(TKey key, TValue item)
            {
                lock (m_Store)
                {
                    if (m_Store.Map.ContainsKey(key))
                        return false;
                    if (m_Store.Map.Count >= m_Store.Capacity)
                        throw new InvalidOperationException($"NativeParallelHashMap is full (capacity {m_Store.Capacity}).");
                    m_Store.Map.Add(key, item);
                    return true;
                }
            }
        }
    }

    /// <summary>A key-value map. Copies of the struct share one store.</summary>
    public struct NativeHashMap<TKey, TValue> : IDisposable where TKey : struct where TValue : struct
    {
        private Dictionary<TKey, TValue> m_Map;

        /// <summary>
        /// The allocator is ignored here too, and the store is a managed Dictionary rather than
        /// native memory taken from that allocator as in Unity.
        /// </summary>
        public NativeHashMap(int initialCapacity, AllocatorManager.AllocatorHandle allocator)
        {
            m_Map = new Dictionary<TKey, TValue>(Math.Max(0, initialCapacity));
        }

        public bool IsCreated => m_Map != null;

        private Dictionary<TKey, TValue> Data => m_Map ?? throw new ObjectDisposedException("NativeHashMap", "The NativeHashMap has been deallocated or was never allocated.");

        public bool TryAdd(TKey key, TValue item) => Data.TryAdd(key, item);

        public bool TryGetValue(TKey key, out TValue item) => Data.TryGetValue(key, out item);

        public bool ContainsKey(TKey key) => Data.ContainsKey(key);

        public void Dispose()
        {
            _ = Data;
            m_Map = null;
        }
    }

    /// <summary>A set of values. Copies of the struct share one store.</summary>
    public struct NativeHashSet<T> : IDisposable where T : struct
    {
        private HashSet<T> m_Set;

        /// <summary>
        /// The allocator is ignored and a managed HashSet is used, unlike Unity, which allocates
        /// from the given allocator.
        /// </summary>
        public NativeHashSet(int initialCapacity, AllocatorManager.AllocatorHandle allocator)
        {
            m_Set = new HashSet<T>(Math.Max(0, initialCapacity));
        }

        public bool IsCreated => m_Set != null;

        private HashSet<T> Data => m_Set ?? throw new ObjectDisposedException("NativeHashSet", "The NativeHashSet has been deallocated or was never allocated.");

        /// <summary>Adds a value; false if it was already present.</summary>
        public bool Add(T item) => Data.Add(item);

        public bool Contains(T item) => Data.Contains(item);

        public void Dispose()
        {
            _ = Data;
            m_Set = null;
        }
    }

    /// <summary>A set of values. Copies of the struct share one store.</summary>
    public struct NativeParallelHashSet<T> : IDisposable where T : struct
    {
        private HashSet<T> m_Set;

        /// <summary>
        /// The allocator is ignored and a managed HashSet is used, unlike Unity, which allocates
        /// from the given allocator.
        /// </summary>
        public NativeParallelHashSet(int capacity, AllocatorManager.AllocatorHandle allocator)
        {
            m_Set = new HashSet<T>(Math.Max(0, capacity));
        }

        public bool IsCreated => m_Set != null;

        private HashSet<T> Data => m_Set ?? throw new ObjectDisposedException("NativeParallelHashSet", "The NativeParallelHashSet has been deallocated or was never allocated.");

        /// <summary>Adds a value; false if it was already present.</summary>
        public bool Add(T item) => Data.Add(item);

        public bool Contains(T item) => Data.Contains(item);

        public void Dispose()
        {
            _ = Data;
            m_Set = null;
        }
    }
}
