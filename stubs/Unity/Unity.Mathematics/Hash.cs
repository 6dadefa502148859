// Part of the Unity stand-in: Unity.Mathematics hashing and noise (see README, stubs/).
namespace Unity.Mathematics
{
    public static partial class math
    {
        // Deterministic 32-bit hashes of the components' bits: each word is mixed into the
        // running value, then the result is avalanched so that nearby inputs spread apart.
        public static uint hash(uint2 v) => Finish(Mix(Mix(0x811C9DC5u, v.x), v.y));
        public static uint hash(uint3 v) => Finish(Mix(Mix(Mix(0x811C9DC5u, v.x), v.y), v.z));
        public static uint hash(uint4 v) => Finish(Mix(Mix(Mix(Mix(0x811C9DC5u, v.x), v.y), v.z), v.w));
        public static uint hash(float2 v) => hash(new uint2(asuint(v.x), asuint(v.y)));
        public static uint hash(float3 v) => hash(new uint3(asuint(v.x), asuint(v.y), asuint(v.z)));

        private static uint Mix(uint h, uint word)
        {
            word *= 0xCC9E2D51u;
            word = (word << 15) | (word >> 17);
            word *= 0x1B873593u;
            h ^= word;
            h = (h << 13) | (h >> 19);
            return h * 5u + 0xE6546B64u;
        }

        private static uint Finish(uint h)
        {
            h ^= h >> 16;
            h *= 0x85EBCA6Bu;
            h ^= h >> 13;
            h *= 0xC2B2AE35u;
            h ^= h >> 16;
            return h;
        }
    }

    /// <summary>Gradient noise.</summary>
    public static class noise
    {
        /// <summary>
        /// Classic (Perlin) gradient noise in about [-1, 1]: each lattice corner gets a
        /// pseudo-random unit gradient, blended with a quintic fade across the cell.
        /// </summary>
        public static float cnoise(float2 p)
        {
            float2 cell = math.floor(p);
            float2 f = p - cell;
            int ix = (int)cell.x, iy = (int)cell.y;
            float n00 = Corner(ix, iy, f.x, f.y);
            float n10 = Corner(ix + 1, iy, f.x - 1f, f.y);
            float n01 = Corner(ix, iy + 1, f.x, f.y - 1f);
            float n11 = Corner(ix + 1, iy + 1, f.x - 1f, f.y - 1f);
            float u = Fade(f.x), v = Fade(f.y);
            float nx0 = math.lerp(n00, n10, u);
            float nx1 = math.lerp(n01, n11, u);
            // Unit gradients give at most sqrt(0.5) in 2D; scale toward [-1, 1].
            return math.lerp(nx0, nx1, v) * 1.41421356f;
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        private static float Corner(int x, int y, float dx, float dy)
        {
            uint h = math.hash(new uint2((uint)x, (uint)y));
            float angle = (h & 0xFFFFu) * (math.PI2 / 65536f);
            math.sincos(angle, out float s, out float c);
            return c * dx + s * dy;
        }
    }
}
