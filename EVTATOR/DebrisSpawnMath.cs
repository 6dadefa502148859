/*
 * Places debris pieces evenly around a ring wide enough that neighbouring pieces do not overlap.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    public static class DebrisSpawnMath
    {
        private const float CircularPackingEpsilon = 0.01f;

        /// <summary>
        /// Adjacent points on a ring are 2r·sin(PI/n) apart, so this radius spaces them 2·clearance
        /// apart. Example: 6 pieces of radius 1 give clearance 1.01 and sin(PI/6) = 0.5, so the
        /// ring radius is 2.02. Zero or one piece sits at the centre.
        /// </summary>
        public static float CalculateRingRadius(int count, float maximumDebrisRadius)
        {
            if (count <= 1)
            {
                return 0f;
            }

            var clearance = math.max(0f, maximumDebrisRadius) + CircularPackingEpsilon;
            return clearance / math.sin(math.PI / count);
        }

        /// <summary>
        /// The phase rotates the whole ring, and a count of zero or less is treated as 1.
        /// </summary>
        public static float2 CalculateDirection(int index, int count, float phase)
        {
            var angle = phase + math.PI * 2f * index / math.max(1, count);
            return new float2(math.cos(angle), math.sin(angle));
        }
    }
}
