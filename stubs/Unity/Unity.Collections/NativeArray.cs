// Part of the Unity stand-in: Unity.Collections NativeArray and NativeReference over managed memory (see README, stubs/).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>
    /// A fixed-length array. Copies of the struct share one managed buffer, as copies of Unity's
    /// NativeArray share one native allocation; Dispose releases the buffer for this copy.
    /// </summary>
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal T[] m_Array;
        internal int m_Length;

        public NativeArray(int length, AllocatorManager.AllocatorHandle allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            m_Array = new T[length];
            m_Length = length;
        }

        /// <summary>A new array holding a copy of a managed array's items.</summary>
        public NativeArray(T[] array, AllocatorManager.AllocatorHandle allocator)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            m_Array = (T[])array.Clone();
            m_Length = array.Length;
        }

        /// <summary>A view of the first <paramref name="length"/> items of a managed array, without copying (for containers and ECS buffers of the stand-in).</summary>
        internal NativeArray(T[] array, int length)
        {
            m_Array = array;
            m_Length = length;
        }

        public bool IsCreated => m_Array != null;

        public int Length => m_Length;

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return m_Array[index];
            }
            set
            {
                CheckIndex(index);
                m_Array[index] = value;
            }
        }

        internal Span<T> AsSpan()
        {
            CheckCreated();
            return new Span<T>(m_Array, 0, m_Length);
        }

        public T[] ToArray() => AsSpan().ToArray();

        public void Dispose()
        {
            CheckCreated();
            m_Array = null;
            m_Length = 0;
        }

        public Enumerator GetEnumerator()
        {
            CheckCreated();
            return new Enumerator(m_Array, m_Length);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void CheckCreated()
        {
            if (m_Array == null)
                throw new ObjectDisposedException("NativeArray", "The NativeArray has been deallocated or was never allocated.");
        }

        private void CheckIndex(int index)
        {
            CheckCreated();
            if ((uint)index >= (uint)m_Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
        }

        public struct Enumerator : IEnumerator<T>
        {
            private readonly T[] m_Items;
            private readonly int m_Count;
            private int m_Index;

            internal Enumerator(T[] items, int count)
            {
                m_Items = items;
                m_Count = count;
                m_Index = -1;
            }

            public T Current => m_Items[m_Index];

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++m_Index < m_Count;

            public void Reset() => m_Index = -1;

            public void Dispose()
            {
            }
        }
    }

    /// <summary>One value that copies of the struct (a system and its jobs) share.</summary>
    public struct NativeReference<T> : IDisposable where T : struct
    {
        private sealed class Box
        {
            public T Value;
        }

        private Box m_Box;

        public NativeReference(AllocatorManager.AllocatorHandle allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            m_Box = new Box();
        }

        public bool IsCreated => m_Box != null;

        public T Value
        {
            get => Data.Value;
            set => Data.Value = value;
        }

        private Box Data => m_Box ?? throw new ObjectDisposedException("NativeReference", "The NativeReference has been deallocated or was never allocated.");

        public void Dispose()
        {
            _ = Data;
            m_Box = null;
        }
    }
}
