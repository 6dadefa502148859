// Part of the Unity stand-in: Unity.Collections FixedString32/64/128Bytes, UTF-8 held inline (see README, stubs/).
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Unity.Collections
{
    [InlineArray(30)] internal struct FixedBytes30 { private byte m_Element; }
    [InlineArray(62)] internal struct FixedBytes62 { private byte m_Element; }
    [InlineArray(126)] internal struct FixedBytes126 { private byte m_Element; }

    /// <summary>What the fixed strings share: UTF-8 copying, equality and hashing of their bytes.</summary>
    internal static class FixedStringBytes
    {
        /// <summary>Encodes a string into the buffer and returns its byte length; throws if it needs more than capacity bytes.</summary>
        public static ushort FromString(string source, Span<byte> buffer, int capacity, string typeName)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            int count = Encoding.UTF8.GetByteCount(source);
            if (count > capacity)
                throw new ArgumentException($"String '{source}' is {count} UTF-8 bytes; {typeName} holds at most {capacity}.");
            Encoding.UTF8.GetBytes(source, buffer);
            return (ushort)count;
        }

        /// <summary>Copies UTF-8 bytes into the buffer; false if they need more than capacity bytes.</summary>
        public static bool TryCopy(ReadOnlySpan<byte> utf8, Span<byte> buffer, int capacity, out ushort length)
        {
            length = 0;
            if (utf8.Length > capacity)
                return false;
            utf8.CopyTo(buffer);
            length = (ushort)utf8.Length;
            return true;
        }

        public static int Hash(ReadOnlySpan<byte> utf8)
        {
            var hash = new HashCode();
            hash.AddBytes(utf8);
            return hash.ToHashCode();
        }
    }

    /// <summary>
    /// A UTF-8 string of at most 29 bytes, stored inside the 32-byte struct (two length bytes, the
    /// characters, and room for a closing zero byte). Copies are independent values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FixedString32Bytes : IEquatable<FixedString32Bytes>
    {
        private ushort m_Length;
        private FixedBytes30 m_Bytes;

        /// <summary>The most UTF-8 bytes the string can hold.</summary>
        public static int UTF8MaxLengthInBytes => 29;

        /// <summary>Copies a string; throws ArgumentException if its UTF-8 form is longer than UTF8MaxLengthInBytes.</summary>
        public FixedString32Bytes(string source)
        {
            this = default;
            m_Length = FixedStringBytes.FromString(source, m_Bytes, 29, nameof(FixedString32Bytes));
        }

        public readonly int Length => m_Length;

        public readonly bool IsEmpty => m_Length == 0;

        /// <summary>The UTF-8 byte at an index.</summary>
        public readonly byte this[int index]
        {
            get
            {
                if ((uint)index >= m_Length)
                    throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                return Utf8[index];
            }
        }

        [UnscopedRef]
        internal readonly ReadOnlySpan<byte> Utf8 => ((ReadOnlySpan<byte>)m_Bytes).Slice(0, m_Length);

        /// <summary>Makes a string from UTF-8 bytes; false if they do not fit.</summary>
        internal static bool TryFromUtf8(ReadOnlySpan<byte> utf8, out FixedString32Bytes value)
        {
            value = default;
            if (!FixedStringBytes.TryCopy(utf8, value.m_Bytes, 29, out ushort length))
                return false;
            value.m_Length = length;
            return true;
        }

        public static implicit operator FixedString32Bytes(string source) => new FixedString32Bytes(source);

        public static bool operator ==(in FixedString32Bytes a, in FixedString32Bytes b) => a.Equals(b);

        public static bool operator !=(in FixedString32Bytes a, in FixedString32Bytes b) => !a.Equals(b);

        public readonly bool Equals(FixedString32Bytes other) => Utf8.SequenceEqual(other.Utf8);

        public override readonly bool Equals(object obj) => obj is FixedString32Bytes other && Equals(other);

        public override readonly int GetHashCode() => FixedStringBytes.Hash(Utf8);

        public override readonly string ToString() => Encoding.UTF8.GetString(Utf8);
    }

    /// <summary>
    /// A UTF-8 string of at most 61 bytes, stored inside the 64-byte struct (two length bytes, the
    /// characters, and room for a closing zero byte). Copies are independent values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        private ushort m_Length;
        private FixedBytes62 m_Bytes;

        /// <summary>The most UTF-8 bytes the string can hold.</summary>
        public static int UTF8MaxLengthInBytes => 61;

        /// <summary>Copies a string; throws ArgumentException if its UTF-8 form is longer than UTF8MaxLengthInBytes.</summary>
        public FixedString64Bytes(string source)
        {
            this = default;
            m_Length = FixedStringBytes.FromString(source, m_Bytes, 61, nameof(FixedString64Bytes));
        }

        /// <summary>Copies a FixedString32Bytes (which always fits).</summary>
        public FixedString64Bytes(in FixedString32Bytes other)
        {
            this = default;
            other.Utf8.CopyTo(m_Bytes);
            m_Length = (ushort)other.Length;
        }

        public readonly int Length => m_Length;

        public readonly bool IsEmpty => m_Length == 0;

        /// <summary>The UTF-8 byte at an index.</summary>
        public readonly byte this[int index]
        {
            get
            {
                if ((uint)index >= m_Length)
                    throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                return Utf8[index];
            }
        }

        [UnscopedRef]
        internal readonly ReadOnlySpan<byte> Utf8 => ((ReadOnlySpan<byte>)m_Bytes).Slice(0, m_Length);

        /// <summary>Makes a string from UTF-8 bytes; false if they do not fit.</summary>
        internal static bool TryFromUtf8(ReadOnlySpan<byte> utf8, out FixedString64Bytes value)
        {
            value = default;
            if (!FixedStringBytes.TryCopy(utf8, value.m_Bytes, 61, out ushort length))
                return false;
            value.m_Length = length;
            return true;
        }

        public static implicit operator FixedString64Bytes(string source) => new FixedString64Bytes(source);

        public static bool operator ==(in FixedString64Bytes a, in FixedString64Bytes b) => a.Equals(b);

        public static bool operator !=(in FixedString64Bytes a, in FixedString64Bytes b) => !a.Equals(b);

        public readonly bool Equals(FixedString64Bytes other) => Utf8.SequenceEqual(other.Utf8);

        public override readonly bool Equals(object obj) => obj is FixedString64Bytes other && Equals(other);

        public override readonly int GetHashCode() => FixedStringBytes.Hash(Utf8);

        public override readonly string ToString() => Encoding.UTF8.GetString(Utf8);
    }

    /// <summary>
    /// A UTF-8 string of at most 125 bytes, stored inside the 128-byte struct (two length bytes, the
    /// characters, and room for a closing zero byte). Copies are independent values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FixedString128Bytes : IEquatable<FixedString128Bytes>
    {
        private ushort m_Length;
        private FixedBytes126 m_Bytes;

        /// <summary>The most UTF-8 bytes the string can hold.</summary>
        public static int UTF8MaxLengthInBytes => 125;

        /// <summary>Copies a string; throws ArgumentException if its UTF-8 form is longer than UTF8MaxLengthInBytes.</summary>
        public FixedString128Bytes(string source)
        {
            this = default;
            m_Length = FixedStringBytes.FromString(source, m_Bytes, 125, nameof(FixedString128Bytes));
        }

        public readonly int Length => m_Length;

        public readonly bool IsEmpty => m_Length == 0;

        /// <summary>The UTF-8 byte at an index.</summary>
        public readonly byte this[int index]
        {
            get
            {
                if ((uint)index >= m_Length)
                    throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                return Utf8[index];
            }
        }

        [UnscopedRef]
        internal readonly ReadOnlySpan<byte> Utf8 => ((ReadOnlySpan<byte>)m_Bytes).Slice(0, m_Length);

        /// <summary>Makes a string from UTF-8 bytes; false if they do not fit.</summary>
        internal static bool TryFromUtf8(ReadOnlySpan<byte> utf8, out FixedString128Bytes value)
        {
            value = default;
            if (!FixedStringBytes.TryCopy(utf8, value.m_Bytes, 125, out ushort length))
                return false;
            value.m_Length = length;
            return true;
        }

        public static implicit operator FixedString128Bytes(string source) => new FixedString128Bytes(source);

        public static bool operator ==(in FixedString128Bytes a, in FixedString128Bytes b) => a.Equals(b);

        public static bool operator !=(in FixedString128Bytes a, in FixedString128Bytes b) => !a.Equals(b);

        public readonly bool Equals(FixedString128Bytes other) => Utf8.SequenceEqual(other.Utf8);

        public override readonly bool Equals(object obj) => obj is FixedString128Bytes other && Equals(other);

        public override readonly int GetHashCode() => FixedStringBytes.Hash(Utf8);

        public override readonly string ToString() => Encoding.UTF8.GetString(Utf8);
    }
}
