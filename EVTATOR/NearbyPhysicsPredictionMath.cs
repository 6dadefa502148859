using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Decides which nearby physics ghosts (debris) the client predicts instead of interpolating:
    /// those inside the local ship's view window, or about to enter it, measured from the ship.
    /// </summary>
    public static class NearbyPhysicsPredictionMath
    {
        /// <summary>A ghost starts being predicted inside this many view sizes.</summary>
        public const float ActivationViewMultiplier = 1f;

        /// <summary>
        /// A predicted ghost stays predicted until it is beyond this many view sizes, so one at
        /// the boundary does not switch back and forth.
        /// </summary>
        public const float DeactivationViewMultiplier = 1.25f;

        /// <summary>Closest approach within this time counts as near.</summary>
        public const float RelativeMotionLookaheadSeconds = 0.5f;

        public static bool ShouldPredict(
            float3 relativePosition,
            float3 relativeVelocity,
            float viewSize,
            float radius,
            bool wasPredicted)
        {
            float multiplier = wasPredicted ? DeactivationViewMultiplier : ActivationViewMultiplier;
            float window = math.max(0f, viewSize) * multiplier + math.max(0f, radius);
            // The closest approach within the lookahead is used, so a ghost moving fast towards
            // the ship is predicted before it arrives; one moving away uses its current position.
            float2 position = relativePosition.xy;
            float2 velocity = relativeVelocity.xy;
            float speedSquared = math.lengthsq(velocity);
            float closestTime = speedSquared > 0f
                ? math.clamp(-math.dot(position, velocity) / speedSquared, 0f, RelativeMotionLookaheadSeconds)
                : 0f;
            return math.lengthsq(position + velocity * closestTime) <= window * window;
        }
    }
}
