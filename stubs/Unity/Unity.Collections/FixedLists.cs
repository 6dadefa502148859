// Part of the Unity stand-in: Unity.Collections FixedList32/128/512/4096Bytes, items held inline (see README, stubs/).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    [InlineArray(510)] internal struct FixedBytes510 { private byte m_Element; }
    [InlineArray(4094)] internal struct FixedBytes4094 { private byte m_Element; }

    /// <summary>What the fixed lists share: item access, appending and clearing over their inline bytes.</summary>
    internal static class FixedListItems<T> where T : unmanaged
    {
        public static int Capacity(int bytes) => bytes / Unsafe.SizeOf<T>();

        public static T Get(ReadOnlySpan<byte> bytes, int length, int index)
        {
            CheckIndex(length, index);
            return MemoryMarshal.Cast<byte, T>(bytes)[index];
        }

        public static void Set(Span<byte> bytes, int length, int index, in T value)
        {
            CheckIndex(length, index);
            MemoryMarshal.Cast<byte, T>(bytes)[index] = value;
        }

        /// <summary>Appends an item; throws IndexOutOfRangeException when the list is full.</summary>
        public static void Add(Span<byte> bytes, ref ushort length, in T item, string typeName)
        {
            int capacity = Capacity(bytes.Length);
            if (length >= capacity)
                throw new IndexOutOfRangeException($"Length {length + 1} would exceed the capacity {capacity} of {typeName}<{typeof(T).Name}>.");
            MemoryMarshal.Cast<byte, T>(bytes)[length++] = item;
        }

        /// <summary>Empties the list (and zeroes its bytes, so equal lists stay equal byte for byte).</summary>
        public static void Clear(Span<byte> bytes, ref ushort length)
        {
            bytes.Clear();
            length = 0;
        }

        private static void CheckIndex(int length, int index)
        {
            if ((uint)index >= length)
                throw new IndexOutOfRangeException($"Index {index} is out of range in a fixed list of '{length}' Length.");
        }
    }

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
        public readonly int Capacity => FixedListItems<T>.Capacity(30);

        public T this[int index]
        {
            readonly get => FixedListItems<T>.Get(m_Bytes, m_Length, index);
            set => FixedListItems<T>.Set(m_Bytes, m_Length, index, value);
        }

        /// <summary>Appends an item; throws IndexOutOfRangeException when the list is full.</summary>
        public void Add(in T item) => FixedListItems<T>.Add(m_Bytes, ref m_Length, item, nameof(FixedList32Bytes<T>));

        public void Clear() => FixedListItems<T>.Clear(m_Bytes, ref m_Length);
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
        public readonly int Capacity => FixedListItems<T>.Capacity(126);

        public T this[int index]
        {
            readonly get => FixedListItems<T>.Get(m_Bytes, m_Length, index);
            set => FixedListItems<T>.Set(m_Bytes, m_Length, index, value);
        }

        /// <summary>Appends an item; throws IndexOutOfRangeException when the list is full.</summary>
        public void Add(in T item) => FixedListItems<T>.Add(m_Bytes, ref m_Length, item, nameof(FixedList128Bytes<T>));

        public void Clear() => FixedListItems<T>.Clear(m_Bytes, ref m_Length);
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
        public readonly int Capacity => FixedListItems<T>.Capacity(510);

        public T this[int index]
        {
            readonly get => FixedListItems<T>.Get(m_Bytes, m_Length, index);
            set => FixedListItems<T>.Set(m_Bytes, m_Length, index, value);
        }

        /// <summary>Appends an item; throws IndexOutOfRangeException when the list is full.</summary>
        public void Add(in T item) => FixedListItems<T>.Add(m_Bytes, ref m_Length, item, nameof(FixedList512Bytes<T>));

        public void Clear() => FixedListItems<T>.Clear(m_Bytes, ref m_Length);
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
        public readonly int Capacity => FixedListItems<T>.Capacity(4094);

        public T this[int index]
        {
            readonly get => FixedListItems<T>.Get(m_Bytes, m_Length, index);
            set => FixedListItems<T>.Set(m_Bytes, m_Length, index, value);
        }

        /// <summary>Appends an item; throws IndexOutOfRangeException when the list is full.</summary>
        public void Add(in T item) => FixedListItems<T>.Add(m_Bytes, ref m_Length, item, nameof(FixedList4096Bytes<T>));

        public void Clear() => FixedListItems<T>.Clear(m_Bytes, ref m_Length);
    }
}
