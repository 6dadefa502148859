// Part of the Unity stand-in: Unity.Mathematics Random (see README, stubs/).
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// A small deterministic generator: a 32-bit xorshift whose whole state is <see cref="state"/>,
    /// so copying the struct or storing and restoring the state replays the same sequence.
    /// </summary>
    [Serializable]
    public struct Random
    {
        public uint state;

        /// <summary>The seed must be non-zero (xorshift never leaves the zero state).</summary>
        public Random(uint seed)
        {
            if (seed == 0)
                throw new ArgumentException("Seed must be non-zero", nameof(seed));
            state = seed;
            NextState();
        }

        private uint NextState()
        {
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        public bool NextBool() => (NextState() & 1u) != 0;

        /// <summary>Uniform in [0, uint.MaxValue - 1].</summary>
        public uint NextUInt() => NextState() - 1u;

        /// <summary>Uniform in [0, max).</summary>
        public int NextInt(int max) => (int)((NextState() * (ulong)max) >> 32);

        /// <summary>Uniform in [min, max).</summary>
        public int NextInt(int min, int max)
        {
            uint range = (uint)(max - min);
            return (int)(NextState() * (ulong)range >> 32) + min;
        }

        /// <summary>Uniform in [0, 1).</summary>
        public float NextFloat() => math.asfloat(0x3F800000u | (NextState() >> 9)) - 1f;

        /// <summary>Uniform in [min, max).</summary>
        public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;

        /// <summary>Each component uniform in [min, max).</summary>
        public float2 NextFloat2(float2 min, float2 max)
        {
            float x = NextFloat();
            float y = NextFloat();
            return new float2(x, y) * (max - min) + min;
        }
    }
}
