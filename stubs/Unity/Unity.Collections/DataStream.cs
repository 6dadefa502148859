// Part of the Unity stand-in: Unity.Collections DataStreamWriter/Reader, a bit stream over a byte buffer (see README, stubs/).
using System;
using System.Buffers.Binary;

namespace Unity.Collections
{
    /// <summary>
    /// The model Unity's packed writes compress with. The stand-in's packed form is a plain
    /// variable-length code that needs no model, so the struct carries nothing.
    /// </summary>
    public struct StreamCompressionModel
    {
    }

    /// <summary>
    /// Writes values into a byte buffer. Raw and packed values go bit by bit (lowest bit first);
    /// whole values (bytes, ints, floats, strings) start on the next byte boundary and are little
    /// endian. A write that does not fit fails, sets HasFailedWrites and writes nothing.
    /// </summary>
    public struct DataStreamWriter
    {
        private NativeArray<byte> m_Data;
        private int m_BitIndex;
        private bool m_Failed;

        public DataStreamWriter(int length, AllocatorManager.AllocatorHandle allocator)
        {
            m_Data = new NativeArray<byte>(length, allocator);
            m_BitIndex = 0;
            m_Failed = false;
        }

        /// <summary>A writer into an existing buffer, starting at its first byte.</summary>
        public DataStreamWriter(NativeArray<byte> data)
        {
            m_Data = data;
            m_BitIndex = 0;
            m_Failed = false;
        }

        public bool IsCreated => m_Data.IsCreated;

        public int Capacity => m_Data.Length;

        /// <summary>Bytes written so far, counting a partly filled last byte.</summary>
        public int Length => (m_BitIndex + 7) >> 3;

        public int LengthInBits => m_BitIndex;

        public bool HasFailedWrites => m_Failed;

        /// <summary>The written bytes (Length of them), sharing the writer's buffer.</summary>
        public NativeArray<byte> AsNativeArray() => new NativeArray<byte>(m_Data.m_Array, Length);

        /// <summary>Moves to the next byte boundary.</summary>
        public void Flush() => m_BitIndex = Length << 3;

        public bool WriteRawBits(uint value, int numbits)
        {
            if (numbits < 0 || numbits > 32)
                throw new ArgumentOutOfRangeException(nameof(numbits), "Can only write 0 to 32 bits at a time.");
            if (!HasRoomForBits(numbits))
                return Fail();
            Span<byte> bytes = m_Data.AsSpan();
            for (int bit = 0; bit < numbits; bit++, m_BitIndex++)
            {
                int mask = 1 << (m_BitIndex & 7);
                if ((value >> bit & 1) != 0)
                    bytes[m_BitIndex >> 3] |= (byte)mask;
                else
                    bytes[m_BitIndex >> 3] &= (byte)~mask;
            }
            return true;
        }

        public bool WriteByte(byte value) => WriteBytes(stackalloc byte[1] { value });

        public bool WriteInt(int value)
        {
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(bytes, value);
            return WriteBytes(bytes);
        }

        public bool WriteUInt(uint value)
        {
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
            return WriteBytes(bytes);
        }

        public bool WriteULong(ulong value)
        {
            Span<byte> bytes = stackalloc byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(bytes, value);
            return WriteBytes(bytes);
        }

        public bool WriteFloat(float value) => WriteUInt(BitConverter.SingleToUInt32Bits(value));

        public bool WriteFixedString64(FixedString64Bytes str) => WriteFixedString(str.Utf8);

        public bool WriteFixedString128(FixedString128Bytes str) => WriteFixedString(str.Utf8);

        /// <summary>Writes value - baseline as a zigzag variable-length code (small changes take one byte).</summary>
        public bool WritePackedUIntDelta(uint value, uint baseline, ref StreamCompressionModel model)
        {
            int diff = (int)(value - baseline);
            uint code = (uint)((diff << 1) ^ (diff >> 31));
            int groups = 1;
            for (uint rest = code >> 7; rest != 0; rest >>= 7)
                groups++;
            if (!HasRoomForBits(groups * 8))
                return Fail();
            while (code >= 0x80)
            {
                WriteRawBits((code & 0x7F) | 0x80, 8);
                code >>= 7;
            }
            return WriteRawBits(code, 8);
        }

        /// <summary>Writes one 0 bit if value equals baseline, else a 1 bit and the value's 32 bits.</summary>
        public bool WritePackedFloatDelta(float value, float baseline, ref StreamCompressionModel model)
        {
            uint bits = BitConverter.SingleToUInt32Bits(value);
            if (bits == BitConverter.SingleToUInt32Bits(baseline))
                return WriteRawBits(0, 1);
            if (!HasRoomForBits(33))
                return Fail();
            WriteRawBits(1, 1);
            return WriteRawBits(bits, 32);
        }

        private bool WriteFixedString(ReadOnlySpan<byte> utf8)
        {
            Span<byte> bytes = stackalloc byte[2 + utf8.Length];
            BinaryPrimitives.WriteUInt16LittleEndian(bytes, (ushort)utf8.Length);
            utf8.CopyTo(bytes.Slice(2));
            return WriteBytes(bytes);
        }

        private bool WriteBytes(ReadOnlySpan<byte> bytes)
        {
            int start = Length;
            if (m_Failed || !m_Data.IsCreated || start + bytes.Length > m_Data.Length)
                return Fail();
            bytes.CopyTo(m_Data.AsSpan().Slice(start));
            m_BitIndex = (start + bytes.Length) << 3;
            return true;
        }

        private bool HasRoomForBits(int numbits) => !m_Failed && m_Data.IsCreated && m_BitIndex + numbits <= m_Data.Length << 3;

        private bool Fail()
        {
            m_Failed = true;
            return false;
        }
    }

    /// <summary>
    /// Reads back what a DataStreamWriter wrote, in the same order. A read past the end fails,
    /// sets HasFailedReads and returns zero (or an empty string).
    /// </summary>
    public struct DataStreamReader
    {
        private NativeArray<byte> m_Data;
        private int m_BitIndex;
        private bool m_Failed;

        public DataStreamReader(NativeArray<byte> array)
        {
            m_Data = array;
            m_BitIndex = 0;
            m_Failed = false;
        }

        public bool IsCreated => m_Data.IsCreated;

        public int Length => m_Data.Length;

        public bool HasFailedReads => m_Failed;

        /// <summary>Bytes read so far, counting a partly read last byte.</summary>
        public int GetBytesRead() => (m_BitIndex + 7) >> 3;

        public int GetBitsRead() => m_BitIndex;

        public uint ReadRawBits(int numbits)
        {
            if (numbits < 0 || numbits > 32)
                throw new ArgumentOutOfRangeException(nameof(numbits), "Can only read 0 to 32 bits at a time.");
            if (m_Failed || m_BitIndex + numbits > m_Data.Length << 3)
            {
                m_Failed = true;
                return 0;
            }
            ReadOnlySpan<byte> bytes = m_Data.AsSpan();
            uint value = 0;
            for (int bit = 0; bit < numbits; bit++, m_BitIndex++)
            {
                if ((bytes[m_BitIndex >> 3] >> (m_BitIndex & 7) & 1) != 0)
                    value |= 1u << bit;
            }
            return value;
        }

        public byte ReadByte() => TryReadBytes(1, out ReadOnlySpan<byte> bytes) ? bytes[0] : (byte)0;

        public int ReadInt() => TryReadBytes(4, out ReadOnlySpan<byte> bytes) ? BinaryPrimitives.ReadInt32LittleEndian(bytes) : 0;

        public uint ReadUInt() => TryReadBytes(4, out ReadOnlySpan<byte> bytes) ? BinaryPrimitives.ReadUInt32LittleEndian(bytes) : 0;

        public ulong ReadULong() => TryReadBytes(8, out ReadOnlySpan<byte> bytes) ? BinaryPrimitives.ReadUInt64LittleEndian(bytes) : 0;

        public float ReadFloat() => BitConverter.UInt32BitsToSingle(ReadUInt());

        public FixedString64Bytes ReadFixedString64()
        {
            return ReadFixedStringBytes(out ReadOnlySpan<byte> utf8) && FixedString64Bytes.TryFromUtf8(utf8, out FixedString64Bytes value)
                ? value
                : FailString<FixedString64Bytes>();
        }

        public FixedString128Bytes ReadFixedString128()
        {
            return ReadFixedStringBytes(out ReadOnlySpan<byte> utf8) && FixedString128Bytes.TryFromUtf8(utf8, out FixedString128Bytes value)
                ? value
                : FailString<FixedString128Bytes>();
        }

        /// <summary>Reads what WritePackedUIntDelta wrote against the same baseline.</summary>
        public uint ReadPackedUIntDelta(uint baseline, ref StreamCompressionModel model)
        {
            uint code = 0;
            for (int shift = 0; shift < 35; shift += 7)
            {
                uint group = ReadRawBits(8);
                if (m_Failed)
                    return 0;
                code |= (group & 0x7F) << shift;
                if ((group & 0x80) == 0)
                {
                    int diff = (int)(code >> 1) ^ -(int)(code & 1);
                    return baseline + (uint)diff;
                }
            }
            m_Failed = true;
            return 0;
        }

        /// <summary>Reads what WritePackedFloatDelta wrote against the same baseline.</summary>
        public float ReadPackedFloatDelta(float baseline, ref StreamCompressionModel model)
        {
            if (ReadRawBits(1) == 0)
                return m_Failed ? 0f : baseline;
            return BitConverter.UInt32BitsToSingle(ReadRawBits(32));
        }

        private bool ReadFixedStringBytes(out ReadOnlySpan<byte> utf8)
        {
            utf8 = default;
            return TryReadBytes(2, out ReadOnlySpan<byte> header)
                && TryReadBytes(BinaryPrimitives.ReadUInt16LittleEndian(header), out utf8);
        }

        private T FailString<T>() where T : struct
        {
            m_Failed = true;
            return default;
        }

        private bool TryReadBytes(int count, out ReadOnlySpan<byte> bytes)
        {
            int start = GetBytesRead();
            if (m_Failed || !m_Data.IsCreated || start + count > m_Data.Length)
            {
                m_Failed = true;
                bytes = default;
                return false;
            }
            bytes = m_Data.AsSpan().Slice(start, count);
            m_BitIndex = (start + count) << 3;
            return true;
        }
    }
}
