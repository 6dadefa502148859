/*
 * Turns accumulated resources into a level using per-level transition costs. Each cost grows
 * geometrically, is rounded up to a step, and exceeds the previous cost by at least one step.
 * LevelProgressionConfig holds the parameters and forwards to LevelProgressionMath. Threshold and
 * level both sum costs from level 1 on each call, with running totals capped at int.MaxValue.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public struct LevelProgressionConfig : IComponentData
    {
        public int MaximumLevel;
        public int FirstLevelCost;
        public float GrowthFactor;
        public int RoundingStep;

        public int CalculateLevel(int resources)
        {
            return LevelProgressionMath.CalculateLevel(
                resources,
                MaximumLevel,
                FirstLevelCost,
                GrowthFactor,
                RoundingStep);
        }
    }

    public static class LevelProgressionMath
    {
        public static int CalculateTransitionCost(
            int level,
            int firstLevelCost,
            float growthFactor,
            int roundingStep,
            int previousCost)
        {
            if (level <= 0)
                return 0;

            int first = math.max(1, firstLevelCost);
            int step = math.max(1, roundingStep);
            // Growth is forced just above 1, and first cost and step to at least 1, so every cost
            // is positive.
            double growth = math.max(1.000001d, growthFactor);
            // The geometric cost is rounded up to a multiple of step; for example, first 100,
            // growth 1.5 and step 10 give level 3 a cost of ceil(225 / 10) × 10 = 230.
            long geometric = (long)math.ceil(
                first * math.pow(growth, level - 1) / step) * step;
            // Previous cost plus one step is a floor that keeps costs rising when rounding would
            // flatten the curve; for example, growth near 1 with step 10 gives 100, 110, 120.
            long additiveFloor = level == 1
                ? step
                : (long)math.max(0, previousCost) + step;
            // Clamped before the cast so a huge geometric term cannot wrap to a negative int.
            return (int)math.min(int.MaxValue, math.max(geometric, additiveFloor));
        }

        public static int CalculateThreshold(
            int level,
            int maximumLevel,
            int firstLevelCost,
            float growthFactor,
            int roundingStep)
        {
            // Total cost to reach the given level, clamped to [0, maximumLevel]; level 0 costs
            // nothing.
            int boundedLevel = math.clamp(level, 0, math.max(0, maximumLevel));
            long total = 0L;
            int previousCost = 0;
            for (int current = 1; current <= boundedLevel; current++)
            {
                int cost = CalculateTransitionCost(
                    current,
                    firstLevelCost,
                    growthFactor,
                    roundingStep,
                    previousCost);
                // The sum saturates at int.MaxValue instead of wrapping.
                total = math.min(int.MaxValue, total + cost);
                previousCost = cost;
            }

            return (int)total;
        }

        public static int CalculateLevel(
            int resources,
            int maximumLevel,
            int firstLevelCost,
            float growthFactor,
            int roundingStep)
        {
            int bounded = math.max(0, resources);
            int max = math.max(0, maximumLevel);
            long total = 0L;
            int previousCost = 0;
            for (int current = 1; current <= max; current++)
            {
                int cost = CalculateTransitionCost(
                    current,
                    firstLevelCost,
                    growthFactor,
                    roundingStep,
                    previousCost);
                total = math.min(int.MaxValue, total + cost);
                // Returns the last level whose cumulative cost fits, and maximumLevel once every
                // threshold is met. For example, costs 100 and 110 with 150 resources give level
                // 1, since 210 > 150.
                if (bounded < total)
                    return current - 1;

                previousCost = cost;
            }

            return max;
        }
    }
}
