/*
 * Helpers for resource pickups: scattering dropped items around a point, choosing the nearest
 * collector with a fixed tie-break, and adding amounts without overflow.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public static class ResourcePickupMath
    {
        private const float GoldenAngle = 2.39996322972865332f;

        public static float2 GetScatterOffset(int index, int count, float radius, uint seed)
        {
            if (count <= 1 || radius <= 0f)
                return float2.zero;

            int boundedIndex = math.clamp(index, 0, count - 1);
            // The square root of the index fraction spreads points evenly over the disc area
            // instead of bunching them at the centre.
            float radiusFraction = math.sqrt((boundedIndex + 0.5f) / count);
            // A base angle from the seed hash, scaled into [0, 2π), rotates the whole pattern, and
            // each index then steps by GoldenAngle.
            float angle = math.hash(new uint2(seed, 0x9e3779b9u)) / 4294967296f
                * math.PI * 2f;
            angle += boundedIndex * GoldenAngle;
            math.sincos(angle, out float sin, out float cos);
            return new float2(cos, sin) * math.max(0f, radius) * radiusFraction;
        }

        public static bool IsBetterCandidate(
            float distanceSquared,
            uint sessionId,
            float bestDistanceSquared,
            uint bestSessionId)
        {
            // Equal distances go to the lower session id, so the choice does not depend on
            // iteration order.
            return distanceSquared < bestDistanceSquared
                || (distanceSquared == bestDistanceSquared && sessionId < bestSessionId);
        }

        public static int AddSaturated(int current, int value)
        {
            if (value <= 0)
                return current;
            // Saturates at int.MaxValue instead of wrapping; non-positive values leave current
            // unchanged.
            if (current > int.MaxValue - value)
                return int.MaxValue;
            return current + value;
        }
    }
}
