/*
 * Boundary math for a rectangular field centred on the origin. CalculateVelocity damps a ship's
 * outward motion and adds an inward pull once it is past the edge, both scaled by how far it has
 * gone into a return band. GetNearestBoundary gives the closest edge point, its outward normal and
 * a 0..1 influence, both outside and inside the field. The two methods share no state.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    public static class GameFieldBoundaryMath
    {
        /// <summary>
        /// За границей поля гасит внешнюю составляющую скорости и тянет корабль
        /// обратно. Сила растёт степенно по ширине полосы возврата.
        /// </summary>
        public static float2 CalculateVelocity(
            float2 position,
            float2 velocity,
            float2 fieldSize,
            float returnBandWidth,
            float dampingExponent,
            float returnAcceleration,
            float deltaTime)
        {
            float2 halfSize = math.max(float2.zero, fieldSize * 0.5f);
            // Distance past the half-size on each axis, zero on axes still inside, so a point
            // beyond a corner gets a diagonal overflow.
            float2 overflow = math.max(
                float2.zero,
                math.abs(position) - halfSize);
            float distance = math.length(overflow);
            // Внутри поля скорость не меняется.
            if (distance <= 0f)
                return velocity;

            // Multiplying by the sign puts back the side of the field, so outward points away from
            // the centre on each overflowing axis.
            float2 outward = math.normalizesafe(
                math.sign(position) * overflow,
                float2.zero);
            float bandWidth = math.max(0.0001f, returnBandWidth);
            // Strength rises from 0 at the edge to 1 at the band width, shaped by the exponent;
            // for example, band 10, overflow 5 and exponent 2 give 0.25. The lower bounds on band
            // and exponent keep the division and pow defined.
            float strength = math.pow(
                math.saturate(distance / bandWidth),
                math.max(0.01f, dampingExponent));

            // Ограничивается только внешняя составляющая скорости.
            float outwardSpeed = math.max(0f, math.dot(velocity, outward));
            // Removes strength times the outward speed; inward motion is untouched because
            // outwardSpeed is clamped at zero.
            float2 bounded = velocity - outward * outwardSpeed * strength;
            float boundedReturnAcceleration = math.max(0f, returnAcceleration);
            float safeDeltaTime = math.max(0f, deltaTime);
            // Then adds an inward change of acceleration × strength × deltaTime, so the pull is
            // full only beyond the band.
            return bounded - outward * boundedReturnAcceleration
                * strength * safeDeltaTime;
        }

        /// <summary>
        /// Ближайшая точка границы и внешняя нормаль. Снаружи позиция проецируется на
        /// прямоугольник поля; внутри influence растёт к краю в пределах activationDistance.
        /// </summary>
        public static void GetNearestBoundary(
            float2 position,
            float2 fieldSize,
            float activationDistance,
            out float2 boundaryPoint,
            out float2 outwardNormal,
            out float influence)
        {
            float2 halfSize = math.max(float2.zero, fieldSize * 0.5f);
            // Outside on any axis: clamp onto the rectangle, point the normal from that point
            // toward the position, and give full influence.
            if (math.any(math.max(float2.zero, math.abs(position) - halfSize) > 0f))
            {
                boundaryPoint = math.clamp(position, -halfSize, halfSize);
                outwardNormal = math.normalizesafe(
                    position - boundaryPoint,
                    new float2(1f, 0f));
                influence = 1f;
                return;
            }

            // Inside, the axis with the smaller distance to its edge wins, with ties going to X,
            // and position 0 counts as the positive side. Influence rises linearly from 0 at
            // activationDistance deep to 1 on the edge; for example, depth 2 with distance 8 gives
            // 0.75.
            float2 depth = halfSize - math.abs(position);
            if (depth.x <= depth.y)
            {
                float side = position.x >= 0f ? 1f : -1f;
                boundaryPoint = new float2(halfSize.x * side, position.y);
                outwardNormal = new float2(side, 0f);
                influence = 1f - math.saturate(depth.x
                    / math.max(0.0001f, activationDistance));
            }
            else
            {
                float side = position.y >= 0f ? 1f : -1f;
                boundaryPoint = new float2(position.x, halfSize.y * side);
                outwardNormal = new float2(0f, side);
                influence = 1f - math.saturate(depth.y
                    / math.max(0.0001f, activationDistance));
            }
        }
    }
}
