/*
 * Filters a ship's rendered position so that sudden jumps in the authoritative pose are shown as
 * smooth catch-up movement instead of snaps. Each Filter call extrapolates the last presented
 * position along the last stable velocity and compares the raw pose against that guess. Small
 * disagreements pass straight through, and jumps larger than a radius-scaled limit are accepted at
 * once as a new anchor. Jumps in between can be held on the extrapolated path for a few frames and
 * then closed at a capped speed. The struct carries this state between frames, so one instance
 * must be reused per ship and cleared with Reset.
 */
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Hides ownership-change position snaps in render time by smoothing to the stabilized pose.
    /// </summary>
    public struct LocalShipPresentationStabilizer
    {
        /// <summary>
        /// Thresholds scale with collision radius but have floors; for radius 1 the outlier
        /// threshold is 0.04, the fallback threshold 0.08 and the snap limit 2.
        /// </summary>
        private const float PositionErrorRadiusFraction = 0.04f;
        private const float MinimumPositionError = 0.04f;
        private const float FallbackPositionErrorRadiusFraction = 0.08f;
        private const float MinimumFallbackPositionError = 0.08f;
        private const float MinimumVelocityError = 1f;
        private const float MaximumSmoothableCorrectionRadiusMultiplier = 2f;
        private const float MinimumMaximumSmoothableCorrection = 1f;
        private const float CatchUpVelocityFraction = 0.5f;
        private const float MinimumCatchUpSpeed = 0.5f;
        /// <summary>
        /// Caps how many consecutive frames an outlier may be hidden by pure extrapolation before
        /// correction begins.
        /// </summary>
        private const int MaximumHeldOutlierFrames = 3;

        /// <summary>
        /// Last position returned to the renderer, used as the base for the next frame's
        /// extrapolation.
        /// </summary>
        private float3 presentedPosition;
        private float3 stableVelocity;
        /// <summary>
        /// Counts consecutive held frames; cleared only on pass-through, convergence or snap.
        /// </summary>
        private int heldOutlierFrames;
        private bool initialized;
        /// <summary>
        /// True while the presented position still differs from the raw pose, which keeps smoothing
        /// active on later frames even without a new outlier.
        /// </summary>
        private bool recovering;

        public LocalTransform Filter(
            in LocalTransform rawPose,
            float3 rawVelocity,
            float deltaTime,
            float collisionRadius,
            bool stabilizationActive)
        {
            // Uses the one flag for both holding outliers and smoothing corrections.
            return Filter(
                in rawPose,
                rawVelocity,
                deltaTime,
                collisionRadius,
                stabilizationActive,
                stabilizationActive);
        }

        public LocalTransform Filter(
            in LocalTransform rawPose,
            float3 rawVelocity,
            float deltaTime,
            float collisionRadius,
            bool outlierHoldActive,
            bool correctionSmoothingAllowed)
        {
            // Floors the radius so that a zero or negative collision radius still yields positive
            // thresholds.
            float safeRadius = math.max(0.01f, collisionRadius);
            float positionErrorThreshold = math.max(
                MinimumPositionError, safeRadius * PositionErrorRadiusFraction);
            // The first call after construction or Reset has no history, so it adopts the raw pose
            // unchanged.
            if (!initialized)
            {
                TrackRaw(rawPose.Position, rawVelocity);
                return rawPose;
            }

            // A negative delta is treated as zero, which makes the catch-up step zero and freezes
            // the presented position on that frame.
            float clampedDelta = math.max(0f, deltaTime);
            float3 previousStableVelocity = stableVelocity;
            float3 extrapolated = presentedPosition + (stableVelocity * clampedDelta);
            float positionError = math.distance(rawPose.Position, extrapolated);
            float velocityError = math.distance(rawVelocity, stableVelocity);
            float maximumSmoothableCorrection = math.max(
                MinimumMaximumSmoothableCorrection,
                safeRadius * MaximumSmoothableCorrectionRadiusMultiplier);
            if (positionError > maximumSmoothableCorrection)
            {
                // Treat teleports as fresh authority instead of smoothing every frame toward
                // a target that is now unrelated to the ship's near-field route.
                TrackRaw(rawPose.Position, rawVelocity);
                return rawPose;
            }

            // An outlier needs both a position jump and a velocity change of at least 1, so steady
            // drift alone is never treated as one.
            bool hasRawOutlier = positionError >= positionErrorThreshold
                && velocityError >= MinimumVelocityError;
            // The fallback thresholds are double the outlier ones, so fallback forces smoothing
            // even when the caller disallows it.
            bool fallbackActive = ShouldUseFallback(positionError, velocityError, safeRadius);
            if (hasRawOutlier && outlierHoldActive
                && heldOutlierFrames < MaximumHeldOutlierFrames)
            {
                heldOutlierFrames++;
                recovering = true;
                presentedPosition = extrapolated;
                return WithPosition(in rawPose, extrapolated);
            }

            // Once recovery has started, a further outlier extrapolates with the new raw velocity
            // instead of the stale one.
            if (recovering && hasRawOutlier)
            {
                // Passing through a contact/rejection boundary should not integrate the old
                // thruster velocity through the correction. Re-anchor branch-local presentation
                // velocity to the authoritative branch while still smoothing the position.
                previousStableVelocity = rawVelocity;
                extrapolated = presentedPosition + (rawVelocity * clampedDelta);
            }
            bool allowCorrectionSmoothing = recovering || (hasRawOutlier && correctionSmoothingAllowed);
            // With no outlier or recovery in progress, the raw pose is presented and all recovery
            // state is cleared.
            if (!(allowCorrectionSmoothing || fallbackActive))
            {
                presentedPosition = rawPose.Position;
                stableVelocity = rawVelocity;
                heldOutlierFrames = 0;
                recovering = false;
                return rawPose;
            }

            recovering = true;
            stableVelocity = rawVelocity;
            float3 desiredCorrection = rawPose.Position - extrapolated;
            float correctionDistance = math.length(desiredCorrection);
            // Example: previous speed 10 and delta 0.02 give max(0.5, 5) × 0.02 = 0.1, capped to
            // the 0.04 threshold, so a 0.3 gap closes over about eight frames.
            float maximumPositionStep = math.min(
                positionErrorThreshold,
                math.max(MinimumCatchUpSpeed, math.length(previousStableVelocity)
                    * CatchUpVelocityFraction) * clampedDelta);
            // The division is reached only when the distance exceeds the step, so it never divides
            // by zero.
            presentedPosition = correctionDistance <= maximumPositionStep
                ? rawPose.Position
                : extrapolated + (desiredCorrection * (maximumPositionStep / correctionDistance));
            // Recovery ends on the frame the presented position reaches the raw pose.
            if (correctionDistance <= maximumPositionStep)
            {
                recovering = false;
                heldOutlierFrames = 0;
            }
            return WithPosition(in rawPose, presentedPosition);
        }

        /// <summary>
        /// Returns the filter to its uninitialized state so that the next Filter call adopts the
        /// raw pose directly.
        /// </summary>
        public void Reset()
        {
            presentedPosition = default;
            stableVelocity = default;
            heldOutlierFrames = 0;
            initialized = false;
            recovering = false;
        }

        private static bool ShouldUseFallback(
            float positionError, float velocityError, float collisionRadius)
        {
            float fallbackThreshold = math.max(
                MinimumFallbackPositionError,
                math.max(0.01f, collisionRadius) * FallbackPositionErrorRadiusFraction);
            return positionError >= fallbackThreshold
                && velocityError >= MinimumVelocityError;
        }

        /// <summary>
        /// Re-anchors presentation to the authoritative pose and clears hold and recovery state.
        /// </summary>
        private void TrackRaw(float3 position, float3 velocity)
        {
            presentedPosition = position;
            stableVelocity = velocity;
            heldOutlierFrames = 0;
            initialized = true;
            recovering = false;
        }

        /// <summary>
        /// Copies the raw transform so that rotation and scale pass through and only the position
        /// is replaced.
        /// </summary>
        private static LocalTransform WithPosition(in LocalTransform rawPose, float3 position)
        {
            LocalTransform result = rawPose;
            result.Position = position;
            return result;
        }
    }
}
