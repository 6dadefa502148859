/*
 * Computes a 2D ship's velocity for one frame from world-space input, the ship's rotation and two
 * movement configs, and the matching thrust for exhaust visuals. Input is clamped to unit length
 * and rotated into the ship's local frame, where its direction sets a thrust efficiency between 0
 * and 1. CalculateStep uses that thrust to scale both the speed cap and the acceleration, braking
 * toward zero when there is no input. CalculateVisualLocalThrust repeats the same thrust
 * calculation so that exhaust strength follows how close the ship is to that cap.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    using static math;

    public static class ShipMovementMath
    {
        public static ShipMovementStep CalculateStep(
            float2 currentVelocity,
            float2 worldInput,
            quaternion shipRotation,
            in ShipMovementConfig shipConfig,
            in ShipMovementGlobalConfig globalConfig,
            float deltaTime)
        {
            // A negative deltaTime is treated as zero, which returns the velocity unchanged but
            // still reports the thrust for this input.
            float elapsed = max(0f, deltaTime);
            float2 normalizedInput = ClampInput(worldInput);
            float inputMagnitude = length(normalizedInput);
            float2 inputDirection = inputMagnitude > 1.192093E-07f
                ? normalizedInput / inputMagnitude
                : float2.zero;
            // Thrust efficiency depends on the input's direction relative to the ship's heading,
            // not on its world direction.
            float2 localInput = WorldToLocal(normalizedInput, shipRotation);
            float2 localThrust = CalculateLocalThrust(localInput, globalConfig);
            // This value is at most 1, because the clamped input has length at most 1 and every
            // efficiency is saturated.
            float maximumThrust = length(localThrust);

            if (elapsed <= 0f)
                return new ShipMovementStep { Velocity = currentVelocity, LocalThrust = localThrust };

            float brakingDelta = max(0f, shipConfig.Braking) * elapsed;
            // With no input the velocity slides in a straight line toward zero by Braking *
            // elapsed and never overshoots, because MoveTowards snaps to zero.
            if (inputMagnitude <= 1.192093E-07f)
            {
                return new ShipMovementStep
                {
                    Velocity = MoveTowards(currentVelocity, float2.zero, brakingDelta),
                    LocalThrust = float2.zero
                };
            }

            // Split velocity into progress along the input direction and the lateral remainder,
            // which is damped toward zero by the ship's velocity responsiveness.
            float oldProgress = dot(currentVelocity, inputDirection);
            float2 lateralVelocity = currentVelocity - inputDirection * oldProgress;
            float lateralDelta = max(0f, shipConfig.VelocityResponsiveness) * elapsed;
            lateralVelocity = MoveTowards(lateralVelocity, float2.zero, lateralDelta);

            // Example: MaxSpeed 10 with thrust 0.5 gives a limit of 5; progress 8 with braking 4
            // and elapsed 0.5 becomes max(5, 6) = 6, so braking never undershoots the limit.
            float movingSpeedLimit = max(0f, shipConfig.MaxSpeed) * maximumThrust;
            // Negative progress, meaning motion against the input, takes the acceleration branch
            // and climbs toward the limit.
            if (oldProgress > movingSpeedLimit)
            {
                oldProgress = max(movingSpeedLimit, oldProgress - brakingDelta);
            }
            else
            {
                float accelerationDelta = max(0f, shipConfig.Acceleration) * maximumThrust * elapsed;
                oldProgress = min(movingSpeedLimit, oldProgress + accelerationDelta);
            }

            return new ShipMovementStep
            {
                Velocity = inputDirection * oldProgress + lateralVelocity,
                LocalThrust = localThrust
            };
        }

        public static float2 CalculateLocalThrust(
            float2 localInput,
            in ShipMovementGlobalConfig globalConfig)
        {
            float2 normalized = ClampInput(localInput);
            float magnitude = length(normalized);
            if (magnitude <= 1.192093E-07f)
                return float2.zero;

            float2 direction = normalized / magnitude;
            float strafe = saturate(globalConfig.StrafeEfficiency);
            // Local +y is treated as forward: forward and pure sideways inputs blend strafe
            // efficiency toward 1, and backward ones blend it toward ReverseEfficiency. Example:
            // direction (0, -1) with ReverseEfficiency 0.5 yields 0.5, and (1, 0) yields
            // StrafeEfficiency.
            float reverse = direction.y >= 0f ? 1f : saturate(globalConfig.ReverseEfficiency);
            float reverseWeight = abs(direction.y);
            float directionalEfficiency = lerp(strafe, reverse, reverseWeight);
            return direction * (saturate(directionalEfficiency) * magnitude);
        }

        /// <summary>
        /// Local-space thrust for visuals. Its strength rises from the configured initial exhaust
        /// power to full as the speed along the input direction approaches the movement cap.
        /// </summary>
        public static float2 CalculateVisualLocalThrust(
            float2 worldInput,
            quaternion shipRotation,
            float2 actualVelocity,
            in ShipMovementConfig shipConfig,
            in ShipMovementGlobalConfig globalConfig)
        {
            float2 normalizedInput = ClampInput(worldInput);
            float inputMagnitude = length(normalizedInput);
            if (inputMagnitude <= 1.192093E-07f)
                return float2.zero;

            float2 inputDirection = normalizedInput / inputMagnitude;
            float2 localInput = WorldToLocal(normalizedInput, shipRotation);
            // Dividing by the input length leaves the efficiency alone, so this cap ignores
            // partial input, unlike the limit in CalculateStep.
            float simulatedThrust = length(CalculateLocalThrust(localInput, globalConfig)) / inputMagnitude;
            float movementCap = max(0f, shipConfig.MaxSpeed) * simulatedThrust;
            // abs counts speed against the input direction as charge as well.
            float actualProgress = abs(dot(actualVelocity, inputDirection));
            float chargeRatio = movementCap > 1.192093E-07f
                ? saturate(actualProgress / movementCap)
                : 0f;
            float initialPower = saturate(globalConfig.ExhaustInitialPower);
            // Example: ExhaustInitialPower 0.3 with a charge ratio of 0.5 gives 0.65 times the
            // input length.
            float startingThrust = inputMagnitude * lerp(initialPower, 1f, chargeRatio);
            // The direction is the raw local input, so strafe and reverse efficiency do not bend
            // the visual thrust.
            return localInput / inputMagnitude * startingThrust;
        }

        private static float2 ClampInput(float2 input)
        {
            float squaredMagnitude = lengthsq(input);
            // Only inputs longer than 1 are rescaled, so partial analog input keeps its smaller
            // length.
            return squaredMagnitude > 1f ? input * rsqrt(squaredMagnitude) : input;
        }

        private static float2 WorldToLocal(float2 worldDirection, quaternion shipRotation)
        {
            // Rotating by the inverse turns a world vector into ship space, and only the xy part
            // of the result is kept.
            return mul(inverse(shipRotation), new float3(worldDirection, 0f)).xy;
        }

        private static float2 MoveTowards(float2 current, float2 target, float maximumDelta)
        {
            float2 delta = target - current;
            float squaredDistance = lengthsq(delta);
            float maximumDistance = max(0f, maximumDelta);
            // The second test snaps to the target when it is almost reached, which keeps rsqrt
            // away from a zero distance.
            if (squaredDistance <= maximumDistance * maximumDistance
                || squaredDistance <= 1.192093E-07f)
            {
                return target;
            }

            // Moves exactly maximumDistance along the unit direction toward the target.
            return current + delta * (maximumDistance * rsqrt(squaredDistance));
        }
    }
}
