/*
 * Simulates a missile's planar flight one frame at a time. Advance updates position, velocity,
 * heading and turn rate. Distance and speed come from closed-form curves evaluated at the start
 * and end of each interval, so the distance covered does not depend on frame length. Steering runs
 * in substeps of at most 1/60 s, capped at 16 substeps. A speed multiplier scales speeds up and
 * durations down by the same factor. Callers must pass the time since launch as elapsedSeconds and
 * carry heading, velocity and angularVelocity from one call to the next.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Shared missile kinematics.  Speed follows a smooth launch and
    /// acceleration curve integrated in closed form, and the travel direction
    /// turns toward the heading within a lateral acceleration limit.
    /// </summary>
    public static class MissileFlightMath
    {
        private const float MaximumStepSeconds = 1f / 60f;

        public static float SpeedMultiplier(float weaponSpeed, float baseSpeed)
        {
            // The divisor and the result are both floored at 0.0001, so zero or negative inputs
            // never divide by zero. Example: weapon 30 over base 20 gives 1.5.
            return math.max(0.0001f, weaponSpeed / math.max(0.0001f, baseSpeed));
        }

        public static float EffectiveLifetime(in MissileFlightConfig config, float speedMultiplier)
        {
            // Advance also divides durations and multiplies speeds by this factor, so the missile
            // covers the same distance over its lifetime, only sooner. Example: 6 s at multiplier
            // 1.5 becomes 4 s.
            return config.LifetimeSeconds / math.max(0.0001f, speedMultiplier);
        }

        public static void Advance(
            ref float3 position,
            ref float2 velocity,
            ref float2 heading,
            ref float angularVelocity,
            in MissileFlightConfig config,
            float speedMultiplier,
            float elapsedSeconds,
            float deltaSeconds,
            bool hasTarget,
            float2 targetPosition)
        {
            var delta = math.max(0f, deltaSeconds);
            // A zero or negative frame time leaves all state unchanged.
            if (delta <= 0f) return;

            var speedScale = math.max(0.0001f, speedMultiplier);
            var launch = config.UnguidedDurationSeconds / speedScale;
            var acceleration = config.AccelerationDurationSeconds / speedScale;
            var launchSpeed = config.InitialSpeed * speedScale;
            var maximumSpeed = config.MaximumSpeed * speedScale;
            var turnAcceleration = math.max(0f, config.TurnAccelerationRadiansPerSecondSquared);
            // A zero heading falls back to +y, and a zero velocity takes the heading as its
            // direction.
            heading = math.normalizesafe(heading, new float2(0f, 1f));
            var previous = math.normalizesafe(velocity, heading);

            // With no turn in progress the closed-form distance covers the
            // whole move in one step.
            if (math.abs(angularVelocity) <= 0.00001f &&
                math.dot(previous, heading) >= 0.9999f &&
                (!hasTarget || elapsedSeconds + delta <= launch))
            {
                // Distance is the cumulative curve at the end of the frame minus its value at the
                // start, so two half frames add up to the same total as one whole frame.
                var start = math.max(0f, elapsedSeconds);
                var distance = PlanarDistanceAtTime(launchSpeed, maximumSpeed, launch, acceleration,
                        start + delta, config.LaunchMode) -
                    PlanarDistanceAtTime(launchSpeed, maximumSpeed, launch, acceleration,
                        start, config.LaunchMode);
                position += new float3(previous * distance, 0f);
                velocity = distance > 0f
                    ? previous * SpeedAtTime(launchSpeed, maximumSpeed,
                        SpeedHoldDuration(config.LaunchMode, launch), acceleration, start + delta)
                    : float2.zero;
                return;
            }

            // Example: a 0.05 s frame gives 3 substeps of 1/60 s. A 0.5 s frame would need 30, so
            // it is clamped to 16 substeps of 0.03125 s each.
            var steps = math.clamp((int)math.ceil(delta / MaximumStepSeconds), 1, 16);
            var stepSeconds = delta / steps;
            for (var i = 0; i < steps; i++)
            {
                var start = math.max(0f, elapsedSeconds + i * stepSeconds);
                // thrust is the part of this substep that lies past the launch duration. Example:
                // launch 0.4, start 0.39, step 1/60 gives about 0.0067 s. Before launch ends it is
                // 0, so the heading does not rotate.
                var thrust = math.clamp(start + stepSeconds - launch, 0f, stepSeconds);
                var desiredTurn = 0f;
                var turnError = 0f;
                if (hasTarget && thrust > 0f)
                {
                    var toTarget = math.normalizesafe(targetPosition - position.xy, heading);
                    // atan2 of the cross and dot products gives the signed angle from the heading
                    // to the target, positive counterclockwise, within (-π, π].
                    turnError = math.atan2(heading.x * toTarget.y - heading.y * toTarget.x,
                        math.dot(heading, toTarget));
                    // The desired turn rate follows a braking envelope so the
                    // heading settles on the target without overshooting.
                    var brakingEnvelope = math.sqrt(2f * turnAcceleration * math.abs(turnError));
                    // Example: a turn acceleration of 8 rad/s² and an error of 0.25 rad give
                    // sqrt(4) = 2 rad/s, which is then capped at TurnRadiansPerSecond.
                    desiredTurn = math.clamp(math.sign(turnError) * brakingEnvelope,
                        -config.TurnRadiansPerSecond, config.TurnRadiansPerSecond);
                }
                // The turn rate changes by at most turnAcceleration × stepSeconds per substep.
                // With no target it eases back toward zero.
                angularVelocity = MoveTowards(angularVelocity, desiredTurn,
                    turnAcceleration * stepSeconds);

                var requestedTurn = angularVelocity * thrust;
                // If this substep's rotation would carry past the target bearing, the heading
                // lands exactly on the bearing and the turn rate is cleared.
                if (hasTarget && math.abs(requestedTurn) > math.abs(turnError) &&
                    math.sign(requestedTurn) == math.sign(turnError))
                {
                    requestedTurn = turnError;
                    angularVelocity = 0f;
                }
                heading = Rotate(heading, requestedTurn);

                // Forward distance comes from the closed-form profile; the travel
                // direction turns toward the heading within the lateral limit.
                var alongDistance = PlanarDistanceAtTime(launchSpeed, maximumSpeed, launch, acceleration,
                        start + stepSeconds, config.LaunchMode) -
                    PlanarDistanceAtTime(launchSpeed, maximumSpeed, launch, acceleration, start,
                        config.LaunchMode);
                // During a vertical launch's hold, all movement is climb, so the planar distance
                // is zero. Velocity is then zeroed and the direction update is skipped.
                if (alongDistance <= 0f)
                {
                    velocity = float2.zero;
                    continue;
                }

                var scalarSpeed = SpeedAtTime(launchSpeed, maximumSpeed,
                    SpeedHoldDuration(config.LaunchMode, launch), acceleration, start + stepSeconds);
                var direction = math.normalizesafe(velocity, heading);
                // The turn budget is a/v × dt radians, with speed floored at 0.1. Example: 40 / 20
                // × 1/60 ≈ 0.033 rad.
                var lateralBudget = config.LateralAcceleration / math.max(0.1f, scalarSpeed) * stepSeconds;
                direction = TurnTowards(direction, heading, lateralBudget);
                position += new float3(direction * alongDistance, 0f);
                velocity = direction * scalarSpeed;
            }
        }

        static float MoveTowards(float current, float target, float maximumDelta)
        {
            return current + math.clamp(target - current, -maximumDelta, maximumDelta);
        }

        static float2 Rotate(float2 direction, float angle)
        {
            math.sincos(angle, out var sin, out var cos);
            return new float2(direction.x * cos - direction.y * sin,
                direction.x * sin + direction.y * cos);
        }

        /// <summary>Scalar speed: the launch speed is held for the launch duration,
        /// then eased to the maximum speed with a smoothstep curve.</summary>
        public static float SpeedAtTime(float launchSpeed, float maximumSpeed, float launchDuration,
            float accelerationDuration, float elapsedSeconds)
        {
            if (elapsedSeconds <= launchDuration) return launchSpeed;
            var t = math.saturate((elapsedSeconds - launchDuration) /
                math.max(0.0001f, accelerationDuration));
            // Smoothstep gives 0 at t=0, 0.5 at t=0.5 and 1 at t=1, with zero slope at both ends.
            var ease = t * t * (3f - 2f * t);
            return math.lerp(launchSpeed, maximumSpeed, ease);
        }

        public static float DistanceAtTime(float launchSpeed, float maximumSpeed,
            float launchDuration, float accelerationDuration, float elapsedSeconds)
        {
            var t = math.max(0f, elapsedSeconds);
            var launch = math.min(t, launchDuration);
            var accelerationTime = math.min(math.max(0f, t - launchDuration), accelerationDuration);
            var u = accelerationDuration > 0f ? accelerationTime / accelerationDuration : 0f;
            // exact integral of u^2(3-2u)
            var normalized = accelerationDuration * (u * u * u - 0.5f * u * u * u * u);
            var maximum = math.max(0f, t - launchDuration - accelerationDuration);
            return launchSpeed * (launch + accelerationTime) +
                (maximumSpeed - launchSpeed) * normalized +
                maximumSpeed * maximum;
        }

        /// <summary>The authored unguided ascent moves world-up at the launch speed and
        /// uses only the remaining elapsed time to add directional drift.</summary>
        public static float PlanarDistanceAtTime(float launchSpeed, float maximumSpeed,
            float launchDuration, float accelerationDuration, float elapsedSeconds,
            MissileLaunchMode launchMode)
        {
            var axial = DistanceAtTime(launchSpeed, maximumSpeed,
                SpeedHoldDuration(launchMode, launchDuration), accelerationDuration, elapsedSeconds);
            if (launchMode != MissileLaunchMode.Vertical) return axial;
            // Subtracting the climb at launch speed makes planar distance zero throughout the
            // vertical hold, since the hold lasts exactly launchDuration.
            return axial - launchSpeed * math.min(math.max(0f, elapsedSeconds), launchDuration);
        }

        public static bool CanTurn(float elapsedSeconds, float launchDuration)
        {
            return elapsedSeconds >= launchDuration;
        }

        /// <summary>Only vertical launches hold the launch speed through the
        /// unguided phase.</summary>
        public static float SpeedHoldDuration(MissileLaunchMode mode, float unguidedDuration)
        {
            // For non-vertical modes the speed ramp starts at launch, and the unguided duration
            // only delays steering.
            return mode == MissileLaunchMode.Vertical ? unguidedDuration : 0f;
        }

        public static float2 TurnTowards(float2 forward, float2 toTarget, float maximumRadians)
        {
            var from = math.normalizesafe(forward, new float2(0f, 1f));
            var desired = math.normalizesafe(toTarget, from);
            var angle = math.atan2(from.x * desired.y - from.y * desired.x, math.dot(from, desired));
            // A negative limit counts as zero, so the direction stays unchanged.
            var limited = math.clamp(angle, -math.max(0f, maximumRadians),
                math.max(0f, maximumRadians));
            math.sincos(limited, out var sin, out var cos);
            return new float2(from.x * cos - from.y * sin, from.x * sin + from.y * cos);
        }

        public static bool InForwardCone(float2 forward, float2 toCandidate, float halfAngleRadians)
        {
            // A candidate at almost the same point counts as inside. The half angle is clamped to
            // [0, π], so π accepts every direction.
            if (math.lengthsq(toCandidate) <= 0.000001f) return true;
            var dot = math.dot(math.normalizesafe(forward, new float2(0f, 1f)),
                math.normalize(toCandidate));
            return dot >= math.cos(math.clamp(halfAngleRadians, 0f, math.PI));
        }
    }
}
