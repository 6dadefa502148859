/*
 * Lead targeting: finds the earliest time t at which a shot from the source at interceptorSpeed
 * meets a target moving at constant relative velocity, by solving (|v|² − s²)t² + 2(r·v)t + |r|² =
 * 0. The intercept point is then placed on the target's own world-space path.
 * ApplyPredictionFactor blends between the target's current position and that point.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    public static class InterceptMath
    {
        /// <summary>
        /// Outputs are first set to the target position and zero time, and every early false return
        /// leaves them that way.
        /// </summary>
        public static bool TryCalculatePoint(
            float2 sourcePosition,
            float2 sourceVelocity,
            float2 targetPosition,
            float2 targetVelocity,
            float interceptorSpeed,
            out float2 interceptPoint,
            out float interceptTime)
        {
            var relativePosition = targetPosition - sourcePosition;
            var relativeVelocity = targetVelocity - sourceVelocity;

            var sanitizedSpeed = math.max(0f, interceptorSpeed);
            var quadraticCoefficient = math.lengthsq(relativeVelocity) - sanitizedSpeed * sanitizedSpeed;
            var linearCoefficient = 2f * math.dot(relativePosition, relativeVelocity);
            var constantCoefficient = math.lengthsq(relativePosition);

            interceptPoint = targetPosition;
            interceptTime = 0f;
            // With no speed, an intercept is only possible if the source is already at the target.
            if (sanitizedSpeed <= math.EPSILON)
            {
                return constantCoefficient <= math.EPSILON;
            }

            // Source and target already coincide, so the intercept is immediate at time zero.
            if (constantCoefficient <= math.EPSILON)
            {
                return true;
            }

            float time;
            // With equal speeds the equation is linear, t = −c/b, which is positive only while the
            // target is closing.
            if (math.abs(quadraticCoefficient) <= math.EPSILON)
            {
                if (math.abs(linearCoefficient) <= math.EPSILON)
                {
                    return false;
                }

                time = -constantCoefficient / linearCoefficient;
            }
            else
            {
                // Example: a stationary target at (10,0) with speed 5 gives a = −25, b = 0, c =
                // 100 and discriminant 10000; the roots are 2 and −2, so t = 2.
                var discriminant = linearCoefficient * linearCoefficient
                                   - 4f * quadraticCoefficient * constantCoefficient;
                if (discriminant < 0f)
                {
                    return false;
                }

                var root = math.sqrt(discriminant);
                var firstTime = (-linearCoefficient - root) / (2f * quadraticCoefficient);
                var secondTime = (-linearCoefficient + root) / (2f * quadraticCoefficient);
                time = SelectEarliestPositive(firstTime, secondTime);
            }

            // Rejects zero, negative and non-finite times, including the −1 returned when no root
            // is positive.
            if (time <= math.EPSILON || !math.isfinite(time))
            {
                return false;
            }

            interceptTime = time;
            interceptPoint = targetPosition + targetVelocity * time;
            return math.all(math.isfinite(interceptPoint));
        }

        /// <summary>
        /// A factor of 0 aims at the current position and 1 at the full intercept; values outside
        /// 0..1 are clamped.
        /// </summary>
        public static float2 ApplyPredictionFactor(
            float2 targetPosition,
            float2 interceptPoint,
            float predictionFactor)
        {
            return math.lerp(targetPosition, interceptPoint, math.saturate(predictionFactor));
        }

        /// <summary>
        /// Returns the smaller root above epsilon, or −1 when neither root qualifies.
        /// </summary>
        private static float SelectEarliestPositive(float first, float second)
        {
            var firstPositive = first > math.EPSILON;
            var secondPositive = second > math.EPSILON;
            if (firstPositive && secondPositive)
            {
                return math.min(first, second);
            }

            if (firstPositive)
            {
                return first;
            }

            return secondPositive ? second : -1f;
        }
    }
}
