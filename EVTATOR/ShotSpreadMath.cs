/*
 * Turns a shot direction by an angle within plus or minus maximumRadians that depends only on the
 * seed, so the same seed always gives the same deflection.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    public static class ShotSpreadMath
    {
        public static float2 Apply(float2 direction, float maximumRadians, uint seed)
        {
            // A zero-length direction becomes (0,1).
            var normalized = math.normalizesafe(direction, new float2(0f, 1f));
            var maximum = math.max(0f, maximumRadians);
            if (maximum <= math.EPSILON)
            {
                return normalized;
            }

            // The low 24 bits of the hash, scaled to [0,1], pick the angle. A sample of 0.5 gives
            // no rotation.
            var sample = (math.hash(new uint2(seed, 0x9E3779B9u)) & 0x00FFFFFFu) / 16777215f;
            math.sincos(math.lerp(-maximum, maximum, sample), out var sine, out var cosine);
            return new float2(
                normalized.x * cosine - normalized.y * sine,
                normalized.x * sine + normalized.y * cosine);
        }
    }
}
