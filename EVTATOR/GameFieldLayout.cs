/*
 * Places team bases, sizes spawn areas and target counts, and paces respawns for the game field,
 * all as pure functions of their arguments. GetConfiguredBasePosition sends four-base layouts to
 * edge-aligned corners and every other count to GetBasePosition, which works from baseDistance
 * and, for one base, a seeded random direction. The area helpers take a central circle and base
 * safe circles out of the field area. CalculateTargetCount turns an area and density into a count.
 * CalculateDynamicRespawnCooldown shortens the base cooldown while that count is unmet or more
 * ships are active.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    public static class GameFieldLayout
    {
        /// <summary>Четыре базы ставятся по углам у краёв поля, остальные количества — через GetBasePosition.</summary>
        public static float2 GetConfiguredBasePosition(
            int baseCount,
            int baseIndex,
            float2 fieldSize,
            float baseRadius,
            float edgePadding,
            float baseDistance,
            uint seed)
        {
            // For counts other than 4, field size, base radius and padding play no part; only
            // baseDistance and seed matter.
            if (baseCount != 4)
                return GetBasePosition(baseCount, baseIndex, baseDistance, seed);

            return GetEdgeAlignedBasePosition(
                baseCount,
                baseIndex,
                fieldSize,
                baseRadius,
                edgePadding);
        }

        /// <summary>
        /// Позиции двух, трёх или четырёх баз у краёв поля, с отступом
        /// на радиус базы и edgePadding.
        /// </summary>
        private static float2 GetEdgeAlignedBasePosition(
            int baseCount,
            int baseIndex,
            float2 fieldSize,
            float baseRadius,
            float edgePadding)
        {
            // Half the field minus base radius and padding on each axis, floored at zero so a
            // small field pulls bases toward the centre; for example, field 200×100, radius 10 and
            // padding 5 give (85, 35).
            float2 edgeExtent = math.max(
                math.max(float2.zero, fieldSize) * 0.5f
                - math.max(0f, baseRadius)
                - math.max(0f, edgePadding),
                float2.zero);
            // Counts outside 2–4 give the origin. Four bases start top-left and run clockwise, and
            // any index past the named ones takes the last position.
            return baseCount switch
            {
                2 => new float2(
                    baseIndex == 0 ? -edgeExtent.x : edgeExtent.x,
                    0f),
                3 => baseIndex switch
                {
                    0 => new float2(0f, edgeExtent.y),
                    1 => new float2(edgeExtent.x, -edgeExtent.y),
                    _ => new float2(-edgeExtent.x, -edgeExtent.y)
                },
                4 => baseIndex switch
                {
                    0 => new float2(-edgeExtent.x, edgeExtent.y),
                    1 => new float2(edgeExtent.x, edgeExtent.y),
                    2 => new float2(edgeExtent.x, -edgeExtent.y),
                    _ => new float2(-edgeExtent.x, -edgeExtent.y)
                },
                _ => float2.zero
            };
        }

        /// <summary>
        /// Одна база — в случайном по seed направлении; две — по оси X; три — правильный
        /// треугольник со стороной baseDistance; четыре — углы квадрата.
        /// </summary>
        public static float2 GetBasePosition(
            int baseCount,
            int baseIndex,
            float baseDistance,
            uint seed)
        {
            float distance = math.max(0f, baseDistance);
            switch (baseCount)
            {
                case 1:
                {
                    // Seed 0 is swapped for 1 because Unity's Random rejects a zero state, so each
                    // seed maps to one fixed angle.
                    Random random = new Random(NormalizeSeed(seed));
                    float angle = random.NextFloat(0f, math.PI * 2f);
                    // The single base sits at half of baseDistance from the centre in that
                    // direction.
                    return new float2(math.cos(angle), math.sin(angle))
                        * (distance * 0.5f);
                }
                case 2:
                    // Two bases sit at ±distance/2 on X, so the gap between them equals
                    // baseDistance.
                    return new float2(baseIndex == 0 ? -distance * 0.5f : distance * 0.5f, 0f);
                case 3:
                    // The first vertex is at 90°, so one base is straight up and the others follow
                    // counter-clockwise 120° apart, with sides equal to baseDistance.
                    return GetRegularPolygonPosition(
                        baseIndex,
                        3,
                        distance,
                        math.PI * 0.5f);
                case 4:
                {
                    // A square with side baseDistance, in the same clockwise order from top-left
                    // as the edge-aligned layout.
                    float corner = distance * 0.5f;
                    return baseIndex switch
                    {
                        0 => new float2(-corner, corner),
                        1 => new float2(corner, corner),
                        2 => new float2(corner, -corner),
                        _ => new float2(-corner, -corner)
                    };
                }
                default:
                    return float2.zero;
            }
        }

        public static float GetOuterUsableArea(
            float2 fieldSize,
            float centralRadius,
            int baseCount,
            float baseSafeRadius)
        {
            // Circle areas are subtracted as given and the result is floored at zero; these radii
            // are not clamped, but squaring makes their sign irrelevant.
            float fieldArea = math.max(0f, fieldSize.x) * math.max(0f, fieldSize.y);
            float centralArea = math.PI * centralRadius * centralRadius;
            float baseArea = math.max(0, baseCount)
                * math.PI * baseSafeRadius * baseSafeRadius;
            return math.max(0f, fieldArea - centralArea - baseArea);
        }

        public static float GetCircleArea(float radius)
        {
            float safeRadius = math.max(0f, radius);
            return math.PI * safeRadius * safeRadius;
        }

        public static int CalculateTargetCount(
            float area,
            float densityPerHundredSquareUnits)
        {
            // Density is per 100 square units, rounded to the nearest whole count; for example,
            // area 2500 at density 0.6 gives 15.
            return math.max(0, (int)math.round(
                math.max(0f, area) * math.max(0f, densityPerHundredSquareUnits) / 100f));
        }

        public static bool IsRespawnDue(double currentTime, double nextSpawnTime)
        {
            // Due at exactly nextSpawnTime, not only after it.
            return currentTime >= nextSpawnTime;
        }

        /// <summary>
        /// Интервал респауна: базовый cooldown сокращается детерминированно по доле
        /// нехватки до целевого количества и по числу активных кораблей сверх одного,
        /// но не ниже минимального.
        /// </summary>
        public static float CalculateDynamicRespawnCooldown(
            float baseCooldownSeconds,
            float minimumCooldownSeconds,
            int currentCount,
            int targetCount,
            float maximumDeficitMultiplier,
            int activeShipCount,
            float additionalMultiplierPerShip)
        {
            float safeBase = math.max(0f, baseCooldownSeconds);
            if (safeBase <= 0f)
                return 0f;

            // The minimum is clamped into [0, base] so the final clamp stays well-formed.
            float safeMinimum = math.clamp(minimumCooldownSeconds, 0f, safeBase);
            // Shortfall as a fraction of the target: 0 at or above the target, or when the target
            // is not positive, and 1 when nothing exists.
            float deficitFraction = targetCount > 0
                ? math.saturate(
                    (targetCount - math.max(0, currentCount)) / (float)targetCount)
                : 0f;
            // Goes from 1 with no shortfall to the maximum multiplier (at least 1) at full
            // shortfall.
            float deficitMultiplier = math.lerp(
                1f,
                math.max(1f, maximumDeficitMultiplier),
                deficitFraction);
            // Each active ship beyond the first adds the per-ship multiplier, so both factors are
            // at least 1 and the division below can only shorten the cooldown.
            float activeShipMultiplier = 1f
                + math.max(0, activeShipCount - 1)
                * math.max(0f, additionalMultiplierPerShip);
            float maximumAcceleration = deficitMultiplier * activeShipMultiplier;
            // Example: base 10, minimum 2, 5 of 20 present, max deficit 3, 3 ships at 0.25 each.
            // Deficit 0.75 gives multiplier 2.5, ships give 1.5, the product is 3.75, and the
            // cooldown is 10 / 3.75 ≈ 2.67.
            return math.clamp(
                safeBase / maximumAcceleration,
                safeMinimum,
                safeBase);
        }

        private static float2 GetRegularPolygonPosition(
            int index,
            int vertexCount,
            float sideLength,
            float firstAngle)
        {
            // Distance from the centre to a vertex of a regular polygon with this side length,
            // side / (2 sin(π/n)); for a triangle this is about 0.577 × side.
            float vertexDistance = sideLength
                / (2f * math.sin(math.PI / vertexCount));
            float angle = firstAngle + index * math.PI * 2f / vertexCount;
            return new float2(math.cos(angle), math.sin(angle))
                * vertexDistance;
        }

        private static uint NormalizeSeed(uint seed)
        {
            return seed == 0 ? 1u : seed;
        }
    }
}
