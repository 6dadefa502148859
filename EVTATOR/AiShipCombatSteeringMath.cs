using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Velocity controller that holds an AI ship at a distance from its target while circling it.
    /// </summary>
    public static class AiShipCombatSteeringMath
    {
        /// <summary>
        /// The desired velocity relative to the target has a radial part (gain times the distance
        /// error, at most the maximum speed) and an orbit part (the orbit fraction of the maximum
        /// speed, scaled by the agent's orbital bias). The input is the velocity error divided by
        /// the error that asks for full thrust, so it can exceed unit length; callers clamp it.
        /// </summary>
        public static float2 CalculateInput(
            float2 position,
            float2 velocity,
            float2 targetPosition,
            float2 targetVelocity,
            float holdDistance,
            float maxSpeed,
            float radialSpeedGain,
            float orbitSpeedFraction,
            float fullThrustVelocityErrorFraction,
            float orbitDirection,
            float orbitalBias)
        {
            float2 toTarget = targetPosition - position;
            float distance = math.length(toTarget);
            float2 direction = math.normalizesafe(toTarget, new float2(0f, 1f));
            float distanceError = distance - math.max(0f, holdDistance);
            // Without a speed limit there is no velocity to plan, so the ship only closes or opens
            // the distance.
            if (maxSpeed <= 0f)
            {
                return direction * math.sign(distanceError);
            }

            float2 tangent = new float2(-direction.y, direction.x) * (orbitDirection < 0f ? -1f : 1f);
            float radialSpeed = math.clamp(distanceError * math.max(0f, radialSpeedGain), -maxSpeed, maxSpeed);
            float orbitSpeed = maxSpeed * math.saturate(orbitSpeedFraction) * math.max(0f, orbitalBias);
            float2 desiredRelative = direction * radialSpeed + tangent * orbitSpeed;
            float2 relative = velocity - targetVelocity;
            float fullThrustError = maxSpeed * math.max(0.01f, fullThrustVelocityErrorFraction);
            return (desiredRelative - relative) / fullThrustError;
        }
    }
}
