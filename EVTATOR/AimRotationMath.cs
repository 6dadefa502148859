/*
 * Turns a 2D object about Z toward a target direction at a limited rate, and measures what
 * fraction of that limit a rotation step used. Forward is local +Y projected onto the XY plane,
 * and angles are measured from +X. Passing RotateToward's input and output rotations, with the
 * same rate and delta time, to CalculateAppliedAngularRateRatio yields a signed value from -1 to
 * 1.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    public static class AimRotationMath
    {
        /// <summary>
        /// The result is rebuilt as a pure Z rotation, so any tilt in currentRotation is dropped
        /// even when the rate or delta time is zero; a zero target returns the current rotation
        /// unchanged.
        /// </summary>
        public static quaternion RotateToward(
            quaternion currentRotation,
            float2 targetDirection,
            float radiansPerSecond,
            float deltaTime)
        {
            var normalizedTarget = math.normalizesafe(targetDirection, float2.zero);
            if (math.lengthsq(normalizedTarget) <= math.EPSILON)
            {
                return currentRotation;
            }

            var forward3 = math.mul(currentRotation, new float3(0f, 1f, 0f));
            var currentForward = math.normalizesafe(forward3.xy, new float2(0f, 1f));
            var currentAngle = math.atan2(currentForward.y, currentForward.x);
            var targetAngle = math.atan2(normalizedTarget.y, normalizedTarget.x);
            // atan2 of sine and cosine wraps the difference into -PI..PI so the turn takes the
            // short way; for example, from 170 degrees to -170 degrees it turns +20 degrees rather
            // than -340.
            var angleDelta = math.atan2(math.sin(targetAngle - currentAngle),
                                        math.cos(targetAngle - currentAngle));
            // Example: PI rad/s at a delta time of 0.02 allows about 0.063 rad per call.
            var maximumAngleStep = math.max(0f, radiansPerSecond) * math.max(0f, deltaTime);
            var nextAngle = currentAngle + math.clamp(angleDelta, -maximumAngleStep, maximumAngleStep);

            // Forward is local +Y while the angle is measured from +X, so PI/2 is subtracted.
            return quaternion.RotateZ(nextAngle - math.PI * 0.5f);
        }

        /// <summary>
        /// Signed fraction of the maximum step actually turned: +1 is full rate counter-clockwise
        /// and -1 is full rate clockwise. It returns 0 when no turn is allowed.
        /// </summary>
        public static float CalculateAppliedAngularRateRatio(
            quaternion currentRotation,
            quaternion nextRotation,
            float radiansPerSecond,
            float deltaTime)
        {
            var maximumAngleStep = math.max(0f, radiansPerSecond) * math.max(0f, deltaTime);
            if (maximumAngleStep <= math.EPSILON)
            {
                return 0f;
            }

            var currentForward3 = math.mul(currentRotation, new float3(0f, 1f, 0f));
            var nextForward3 = math.mul(nextRotation, new float3(0f, 1f, 0f));
            var currentForward = math.normalizesafe(currentForward3.xy, new float2(0f, 1f));
            // A degenerate next forward falls back to the current forward, giving a ratio of 0.
            var nextForward = math.normalizesafe(nextForward3.xy, currentForward);
            var currentAngle = math.atan2(currentForward.y, currentForward.x);
            var nextAngle = math.atan2(nextForward.y, nextForward.x);
            var appliedAngle = math.atan2(math.sin(nextAngle - currentAngle),
                                          math.cos(nextAngle - currentAngle));
            return math.clamp(appliedAngle / maximumAngleStep, -1f, 1f);
        }
    }
}
