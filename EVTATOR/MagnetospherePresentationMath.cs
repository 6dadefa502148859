/*
 * Geometry helpers for a rectangular contour around the game field, pushed outward by an offset.
 * GetContourReaction finds the nearest point on that enlarged contour and turns the distance into
 * an influence that runs from 1 on the contour to 0 at activationDistance. GetRectanglePoint walks
 * the same rectangle by a normalized perimeter parameter. CalculateDistortedPoint pushes a contour
 * point along its normal by a sine wave, weighted by that influence and by a smooth falloff around
 * a reaction center.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    public static class MagnetospherePresentationMath
    {
        public static void GetContourReaction(
            float2 position,
            float2 fieldSize,
            float offset,
            float activationDistance,
            out float2 boundaryPoint,
            out float2 outwardNormal,
            out float influence)
        {
            // Negative offsets count as zero. The size grows by the offset on each side, e.g. a
            // 10x6 field with offset 1 gives a 12x8 contour.
            var clampedOffset = math.max(0f, offset);
            var contourSize = fieldSize + clampedOffset * 2f;
            GameFieldBoundaryMath.GetNearestBoundary(
                position,
                contourSize,
                activationDistance,
                out boundaryPoint,
                out outwardNormal,
                out _);

            var distance = math.distance(position, boundaryPoint);
            // Example: with activationDistance 2 and distance 0.5, the influence is 1 - 0.25 =
            // 0.75; at 2 or beyond it is 0. The 0.0001 floor avoids dividing by zero.
            influence = 1f - math.saturate(distance / math.max(0.0001f, activationDistance));
        }

        public static void GetRectanglePoint(
            float2 fieldSize,
            float offset,
            float normalizedPerimeter,
            out float2 point,
            out float2 outwardNormal)
        {
            var half = math.max(float2.zero, fieldSize * 0.5f + math.max(0f, offset));
            var horizontalLength = half.x * 2f;
            var verticalLength = half.y * 2f;
            var perimeter = math.max(0.0001f, (horizontalLength + verticalLength) * 2f);
            // The walk starts at the bottom-left corner and runs clockwise: up the left edge,
            // right along the top, down the right, left along the bottom. frac wraps values above
            // 1, and negative values clamp to 0. Example: for a 4x2 rectangle the perimeter is 12,
            // so 0.25 gives value 3; that is past the left edge of length 2, leaving 1 on the top
            // edge, which gives point (-1, 1).
            var value = math.frac(math.max(0f, normalizedPerimeter)) * perimeter;

            if (value < verticalLength)
            {
                point = new float2(-half.x, -half.y + value);
                outwardNormal = new float2(-1f, 0f);
                return;
            }

            value -= verticalLength;
            if (value < horizontalLength)
            {
                point = new float2(-half.x + value, half.y);
                outwardNormal = new float2(0f, 1f);
                return;
            }

            value -= horizontalLength;
            if (value < verticalLength)
            {
                point = new float2(half.x, half.y - value);
                outwardNormal = new float2(1f, 0f);
                return;
            }

            value -= verticalLength;
            point = new float2(half.x - value, -half.y);
            outwardNormal = new float2(0f, -1f);
        }

        public static float2 CalculateDistortedPoint(
            float2 basePoint,
            float2 baseNormal,
            float2 reactionCenter,
            float2 tangent,
            float influence,
            float effectRadius,
            float amplitude,
            float phase)
        {
            var safeRadius = math.max(0.0001f, effectRadius);
            var distance = math.distance(basePoint, reactionCenter);
            var localInfluence = math.saturate(1f - distance / safeRadius);
            // Smoothstep of the linear falloff (3t² - 2t³), so the displacement eases to zero at
            // effectRadius instead of stopping with a kink.
            localInfluence = localInfluence * localInfluence * (3f - 2f * localInfluence);

            var tangentOffset = math.dot(basePoint - reactionCenter, tangent);
            // The sine uses the signed distance along the tangent, so ripples lie along the
            // contour and shift as phase changes. 1.8 is the number of radians per unit of that
            // distance.
            var wave = math.sin(phase + tangentOffset * 1.8f)
                       * math.max(0f, amplitude)
                       * math.saturate(influence)
                       * localInfluence;
            // A zero normal yields zero, which leaves the point where it is.
            var normal = math.normalizesafe(baseNormal, float2.zero);
            return basePoint + normal * wave;
        }
    }
}
