// Part of the Unity stand-in: Unity.Collections NativeList, NativeQueue and their sort over managed memory (see README, stubs/).
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>
    /// A growable list. Copies of the struct share one store, as copies of Unity's NativeList share
    /// one native allocation.
    /// </summary>
    public struct NativeList<T> : IDisposable where T : struct
    {
        internal sealed class Store
        {
            public T[] Items;
            public int Length;
        }

        private Store m_Store;

        public NativeList(AllocatorManager.AllocatorHandle allocator) : this(1, allocator)
        {
        }

        /// <summary>
        /// The allocator argument is never read: the items live in a managed array, whereas Unity's
        /// NativeList allocates native memory from the given allocator.
        /// </summary>
        public NativeList(int initialCapacity, AllocatorManager.AllocatorHandle allocator)
        {
            if (initialCapacity < 0)
                throw new ArgumentOutOfRangeException(nameof(initialCapacity), "Capacity must be >= 0");
            m_Store = new Store { Items = new T[initialCapacity] };
        }

        public bool IsCreated => m_Store != null;

        public int Length => Data.Length;

        public bool IsEmpty => Data.Length == 0;

        public int Capacity
        {
            get => Data.Items.Length;
            set
            {
                Store store = Data;
                if (value < store.Length)
                    throw new ArgumentOutOfRangeException(nameof(value), $"Capacity {value} must be >= Length {store.Length}.");
                Array.Resize(ref store.Items, value);
            }
        }

        public T this[int index]
        {
            get
            {
                Store store = Data;
                CheckIndex(store, index);
                return store.Items[index];
            }
            set
            {
                Store store = Data;
                CheckIndex(store, index);
                store.Items[index] = value;
            }
        }

        internal Store Data => m_Store ?? throw new ObjectDisposedException("NativeList", "The NativeList has been deallocated or was never allocated.");

        public void Add(in T value) => Append(Data, value);

        public void Clear()
        {
            Store store = Data;
            Array.Clear(store.Items, 0, store.Length);
            store.Length = 0;
        }

        /// <summary>A NativeArray over the list's items, valid until the list grows.</summary>
        public NativeArray<T> AsArray()
        {
            Store store = Data;
            return new NativeArray<T>(store.Items, store.Length);
        }

        public ParallelWriter AsParallelWriter() => new ParallelWriter(Data);

        public void Dispose()
        {
            _ = Data;
            // Only this copy drops the store, so other copies of the struct keep working on it. In
            // Unity with safety checks on, every copy throws after Dispose.
            m_Store = null;
        }

        internal static void Append(Store store, in T value)
        {
            if (store.Length == store.Items.Length)
                Array.Resize(ref store.Items, Math.Max(4, store.Items.Length * 2));
            store.Items[store.Length++] = value;
        }

        private static void CheckIndex(Store store, int index)
        {
            if ((uint)index >= (uint)store.Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{store.Length}' Length.");
        }

        /// <summary>Adds from jobs without growing: the list must already have the capacity.</summary>
        public struct ParallelWriter
        {
            private readonly Store m_Store;

            internal ParallelWriter(Store store)
            {
                m_Store = store;
            }

            public void AddNoResize(T value)
            {
                lock (m_Store)
                {
                    if (m_Store.Length >= m_Store.Items.Length)
                        throw new InvalidOperationException($"AddNoResize: length {m_Store.Length} would exceed capacity {m_Store.Items.Length}.");
                    m_Store.Items[m_Store.Length++] = value;
                }
            }
        }
    }

    public static class NativeSortExtension
    {
        /// <summary>Sorts the list's items in ascending order.</summary>
        public static void Sort<T>(this NativeList<T> list) where T : struct, IComparable<T>
        {
            NativeList<T>.Store store = list.Data;
            Array.Sort(store.Items, 0, store.Length);
        }
    }

    /// <summary>A first-in first-out queue. Copies of the struct share one store.</summary>
    public struct NativeQueue<T> : IDisposable where T : struct
    {
        private Queue<T> m_Queue;

        /// <summary>
        /// The allocator is ignored here too, and the items live in a managed Queue&lt;T&gt;.
        /// </summary>
        public NativeQueue(AllocatorManager.AllocatorHandle allocator)
        {
            m_Queue = new Queue<T>();
        }

        public bool IsCreated => m_Queue != null;

        public int Count => Data.Count;

        private Queue<T> Data => m_Queue ?? throw new ObjectDisposedException("NativeQueue", "The NativeQueue has been deallocated or was never allocated.");

        public bool IsEmpty() => Data.Count == 0;

        public void Enqueue(T value) => Data.Enqueue(value);

        public bool TryDequeue(out T item) => Data.TryDequeue(out item);

        public void Clear() => Data.Clear();

        public ParallelWriter AsParallelWriter() => new ParallelWriter(Data);

        public void Dispose()
        {
            _ = Data;
            m_Queue = null;
        }

        public struct ParallelWriter
        {
            private readonly Queue<T> m_Queue;

            internal ParallelWriter(Queue<T> queue)
            {
                m_Queue = queue;
            }

            public void Enqueue(T value)
            {
                lock (m_Queue)
                    m_Queue.Enqueue(value);
            }
        }
    }
}
