// Part of the Unity stand-in: Unity.Collections FixedList32/128/512/4096Bytes, items held inline (see README, stubs/).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    [InlineArray(510)] internal struct FixedBytes510 { private byte m_Element; }
    [InlineArray(4094)] internal struct FixedBytes4094 { private byte m_Element; }

    /// <summary>
    /// A list of unmanaged items stored inside the 32-byte struct: two length bytes and 30 bytes of
    /// items, so Capacity is 30 / sizeof(T). Copies are independent values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FixedList32Bytes<T> where T : unmanaged
    {
        private ushort m_Length;
        private FixedBytes30 m_Bytes;

        public readonly int Length => m_Length;

        /// <summary>How many items fit.</summary>
        public readonly int Capacity => 30 / Unsafe.SizeOf<T>();

        public T this[int index]
        {
            readonly get
            {
                CheckIndex(index);
                return MemoryMarshal.Cast<byte, T>((ReadOnlySpan<byte>)m_Bytes)[index];
            }
            set
            {
                CheckIndex(index);
                MemoryMarshal.Cast<byte, T>((Span<byte>)m_Bytes)[index] = value;
            }
        }

        /// <summary>Appends an item; throws IndexOutOfRangeException when the list is full.</summary>
        public void Add(in T item)
        {
            if (m_Length >= Capacity)
                throw new IndexOutOfRangeException($"Length {m_Length + 1} would exceed the capacity {Capacity} of FixedList32Bytes<{typeof(T).Name}>.");
            MemoryMarshal.Cast<byte, T>((Span<byte>)m_Bytes)[m_Length++] = item;
        }

        /// <summary>Empties the list (and zeroes its bytes, so equal lists stay equal byte for byte).</summary>
        public void Clear()
        {
            ((Span<byte>)m_Bytes).Clear();
            m_Length = 0;
        }

        private readonly void CheckIndex(int index)
        {
            if ((uint)index >= m_Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range in FixedList32Bytes of '{m_Length}' Length.");
        }
    }

    /// <summary>
    /// A list of unmanaged items stored inside the 128-byte struct: two length bytes and 126 bytes of
    /// items, so Capacity is 126 / sizeof(T). Copies are independent values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FixedList128Bytes<T> where T : unmanaged
    {
        private ushort m_Length;
        private FixedBytes126 m_Bytes;

        public readonly int Length => m_Length;

        /// <summary>How many items fit.</summary>
        public readonly int Capacity => 126 / Unsafe.SizeOf<T>();

        public T this[int index]
        {
            readonly get
            {
                CheckIndex(index);
                return MemoryMarshal.Cast<byte, T>((ReadOnlySpan<byte>)m_Bytes)[index];
            }
            set
            {
                CheckIndex(index);
                MemoryMarshal.Cast<byte, T>((Span<byte>)m_Bytes)[index] = value;
            }
        }

        /// <summary>Appends an item; throws IndexOutOfRangeException when the list is full.</summary>
        public void Add(in T item)
        {
            if (m_Length >= Capacity)
                throw new IndexOutOfRangeException($"Length {m_Length + 1} would exceed the capacity {Capacity} of FixedList128Bytes<{typeof(T).Name}>.");
            MemoryMarshal.Cast<byte, T>((Span<byte>)m_Bytes)[m_Length++] = item;
        }

        /// <summary>Empties the list (and zeroes its bytes, so equal lists stay equal byte for byte).</summary>
        public void Clear()
        {
            ((Span<byte>)m_Bytes).Clear();
            m_Length = 0;
        }

        private readonly void CheckIndex(int index)
        {
            if ((uint)index >= m_Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range in FixedList128Bytes of '{m_Length}' Length.");
        }
    }

    /// <summary>
    /// A list of unmanaged items stored inside the 512-byte struct: two length bytes and 510 bytes of
    /// items, so Capacity is 510 / sizeof(T). Copies are independent values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FixedList512Bytes<T> where T : unmanaged
    {
        private ushort m_Length;
        private FixedBytes510 m_Bytes;

        public readonly int Length => m_Length;

        /// <summary>How many items fit.</summary>
        public readonly int Capacity => 510 / Unsafe.SizeOf<T>();

        public T this[int index]
        {
            readonly get
            {
                CheckIndex(index);
                return MemoryMarshal.Cast<byte, T>((ReadOnlySpan<byte>)m_Bytes)[index];
            }
            set
            {
                CheckIndex(index);
                MemoryMarshal.Cast<byte, T>((Span<byte>)m_Bytes)[index] = value;
            }
        }

        /// <summary>Appends an item; throws IndexOutOfRangeException when the list is full.</summary>
        public void Add(in T item)
        {
            if (m_Length >= Capacity)
                throw new IndexOutOfRangeException($"Length {m_Length + 1} would exceed the capacity {Capacity} of FixedList512Bytes<{typeof(T).Name}>.");
            MemoryMarshal.Cast<byte, T>((Span<byte>)m_Bytes)[m_Length++] = item;
        }

        /// <summary>Empties the list (and zeroes its bytes, so equal lists stay equal byte for byte).</summary>
        public void Clear()
        {
            ((Span<byte>)m_Bytes).Clear();
            m_Length = 0;
        }

        private readonly void CheckIndex(int index)
        {
            if ((uint)index >= m_Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range in FixedList512Bytes of '{m_Length}' Length.");
        }
    }

    /// <summary>
    /// A list of unmanaged items stored inside the 4096-byte struct: two length bytes and 4094 bytes of
    /// items, so Capacity is 4094 / sizeof(T). Copies are independent values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FixedList4096Bytes<T> where T : unmanaged
    {
        private ushort m_Length;
        private FixedBytes4094 m_Bytes;

        public readonly int Length => m_Length;

        /// <summary>How many items fit.</summary>
        public readonly int Capacity => 4094 / Unsafe.SizeOf<T>();

        public T this[int index]
        {
            readonly get
            {
                CheckIndex(index);
                return MemoryMarshal.Cast<byte, T>((ReadOnlySpan<byte>)m_Bytes)[index];
            }
            set
            {
                CheckIndex(index);
                MemoryMarshal.Cast<byte, T>((Span<byte>)m_Bytes)[index] = value;
            }
        }

        /// <summary>Appends an item; throws IndexOutOfRangeException when the list is full.</summary>
        public void Add(in T item)
        {
            if (m_Length >= Capacity)
                throw new IndexOutOfRangeException($"Length {m_Length + 1} would exceed the capacity {Capacity} of FixedList4096Bytes<{typeof(T).Name}>.");
            MemoryMarshal.Cast<byte, T>((Span<byte>)m_Bytes)[m_Length++] = item;
        }

        /// <summary>Empties the list (and zeroes its bytes, so equal lists stay equal byte for byte).</summary>
        public void Clear()
        {
            ((Span<byte>)m_Bytes).Clear();
            m_Length = 0;
        }

        private readonly void CheckIndex(int index)
        {
            if ((uint)index >= m_Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range in FixedList4096Bytes of '{m_Length}' Length.");
        }
    }
}
