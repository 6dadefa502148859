using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using EVTATOR;

namespace EVTATOR
{
    // Pure presentation math for weapon mounts, aiming, laser origins, and muzzles.
    public static class WeaponPresentationMath
    {
        public struct InterpolatedRotationState
        {
            public bool Initialized;
            public float LastTargetDegrees;
            public float RenderedDegrees;
            public float SecondsSinceTargetChange;
            public float AngularSpeedDegrees;
            public float CorrectionSpeedDegrees;
            public bool Recovering;
        }

        private const float PresentationTurnSpeedMultiplier = 3f;
        private const float DirectionChangeEpsilonDegrees = 0.001f;
        private const float RecoverySnapEpsilonDegrees = 0.05f;
        private const float RotationResetDegrees = 45f;

        // Applies optional player-owner presentation offset; nonowner weapons keep their authoritative
        // transform. Scale stays part of the authoritative base transform in both cases.
        public static LocalTransform ResolveOwnerTransform(
            in LocalTransform authoritativeTransform,
            float3 presentationPosition,
            quaternion presentationRotation,
            bool hasPresentationRoot)
        {
            return hasPresentationRoot
                ? LocalTransform.FromPositionRotationScale(
                    presentationPosition,
                    presentationRotation,
                    authoritativeTransform.Scale)
                : authoritativeTransform;
        }

        // position_normalized = weapon.transform.position when no owner exists.
        // position_normalized = owner.transform.position + owner.rotation * mount_offset otherwise.
        public static float3 ResolvePosition(in LocalTransform weaponTransform, in LocalTransform ownerTransform, float2 mountOffset, bool hasOwner)
        {
            return hasOwner
                ? ownerTransform.Position + math.mul(ownerTransform.Rotation, new float3(mountOffset, 0f))
                : weaponTransform.Position;
        }

        // Local owners use local mouse/controller state; nonowners consume replicated server aim.
        public static float2 ResolveAimTarget(float2 localAimTarget, float2 replicatedAimTarget, bool isLocalOwner)
            => isLocalOwner ? localAimTarget : replicatedAimTarget;

        /// <summary>
        /// Weapon-level aim wins for remote weapons, and for the local owner only under automatic
        /// aim. Manual local aim falls back to the owner-level choice, which uses local input.
        /// </summary>
        public static float2 ResolveAimTarget(float2 localAimTarget, float2 weaponAimTarget, float2 ownerAimTarget, bool isLocalOwner, bool hasWeaponAim, bool usesAutomaticAim = true)
        {
            return hasWeaponAim && (!isLocalOwner || usesAutomaticAim)
                ? weaponAimTarget
                : ResolveAimTarget(localAimTarget, ownerAimTarget, isLocalOwner);
        }

        /// <summary>
        /// Following the owner takes priority over aim copying. Without an owner, both flags are
        /// ignored and the fallback rotation is used.
        /// </summary>
        public static quaternion ResolveRotation(
            quaternion currentVisualRotation,
            quaternion fallbackWeaponRotation, quaternion ownerRotation, float3 visualPosition, float2 aimTarget,
            float radiansPerSecond, float deltaTime,
            bool hasOwner, bool followsOwnerRotation, bool copiesOwnerAim)
        {
            if (hasOwner && followsOwnerRotation)
                return ownerRotation;
            if (hasOwner && copiesOwnerAim)
            {
                var direction = aimTarget - visualPosition.xy;
                return AimRotationMath.RotateToward(currentVisualRotation, direction, radiansPerSecond, deltaTime);
            }

            return fallbackWeaponRotation;
        }

        /// <summary>
        /// Points the beam from its start toward its end in the XY plane. When not firing or when
        /// the beam is degenerate, it keeps the fallback rotation.
        /// </summary>
        public static quaternion ResolveLaserRotation(
            quaternion fallbackRotation, float3 beamStart, float2 beamEnd, bool isFiring)
        {
            float2 direction = beamEnd - beamStart.xy;
            if (!isFiring || math.lengthsq(direction) <= math.EPSILON)
                return fallbackRotation;
            return quaternion.RotateZ(math.atan2(direction.y, direction.x) - math.PI * 0.5f);
        }

        /// <summary>
        /// Server aim data is material to combat results. The render pose never feeds back into
        /// simulation, hit detection, or damage. Missing or zero-length input falls back to the supplied rotation.
        /// </summary>
        public static quaternion ResolveAuthoritativeRotation(
            quaternion fallbackRotation, float2 authoritativeDirection, bool hasAuthoritativeDirection)
        {
            if (!hasAuthoritativeDirection || math.lengthsq(authoritativeDirection) <= math.EPSILON)
                return fallbackRotation;
            return quaternion.RotateZ(math.atan2(authoritativeDirection.y, authoritativeDirection.x) - math.PI * 0.5f);
        }

        /// <summary>
        /// Turns gradually toward the server direction instead of snapping. It uses the same
        /// zero-length and missing-data fallback as the overload above.
        /// </summary>
        public static quaternion ResolveAuthoritativeRotation(
            quaternion currentVisualRotation,
            quaternion fallbackRotation,
            float2 authoritativeDirection,
            bool hasAuthoritativeDirection,
            float radiansPerSecond,
            float deltaTime)
        {
            return !hasAuthoritativeDirection || math.lengthsq(authoritativeDirection) <= math.EPSILON
                ? fallbackRotation
                : AimRotationMath.RotateToward(currentVisualRotation, authoritativeDirection, radiansPerSecond, deltaTime);
        }

        // The temporary three-times display multiplier is intentionally confined to cosmetic
        // turret motion. Server aim, weapon data, networking, and combat remain unchanged.
        public static float ResolvePresentationTurnSpeed(float simulationRadiansPerSecond)
        {
            // Negative speeds clamp to zero before scaling, so the turret never turns backward.
            // For example, 2 rad/s displays as 6 rad/s.
            return math.max(0f, simulationRadiansPerSecond) * PresentationTurnSpeedMultiplier;
        }

        // Client prediction uses the same weapon-relative rotation helper as the presentation
        // system, avoiding a second quaternion turn implementation with different wraparound.
        public static quaternion ResolvePredictedManualRotation(
            quaternion ownerRotation,
            quaternion weaponRelativeRotation,
            float3 visualPosition,
            float2 aimTarget,
            float turnSpeedRadians,
            float fractionalSeconds)
        {
            // Moves the aim vector into owner space so the weapon turn runs relative to the hull
            // and then returns to world space. Without this, hull rotation would count toward the
            // turn limit.
            float2 targetInOwnerSpace = math.mul(math.inverse(ownerRotation), new float3(aimTarget - visualPosition.xy, 0f)).xy;
            quaternion turned = AimRotationMath.RotateToward(
                weaponRelativeRotation, targetInOwnerSpace, turnSpeedRadians, fractionalSeconds);
            return math.mul(ownerRotation, turned);
        }

        /// <summary>
        /// Smooths replicated aim between server snapshots; the caller owns the state and passes it
        /// back unchanged each frame. A fresh or stale state, a long gap, or a target jump of 45
        /// degrees or more snaps straight to the target.
        /// </summary>
        public static quaternion ResolveInterpolatedRotation(
            float2 direction,
            ref InterpolatedRotationState state,
            float maximumAngularSpeedRadians,
            float snapshotIntervalSeconds,
            float deltaSeconds)
        {
            // A zero-length direction keeps the last rendered angle instead of resetting, or
            // identity before the first valid direction.
            if (math.lengthsq(direction) <= math.EPSILON)
                return state.Initialized ? quaternion.RotateZ(math.radians(state.RenderedDegrees) - math.PI * 0.5f) : quaternion.identity;

            float targetDegrees = math.degrees(math.atan2(direction.y, direction.x));
            float delta = math.max(0f, deltaSeconds);
            float interval = math.max(math.EPSILON, snapshotIntervalSeconds);
            // The stale threshold is at least 0.1 s and otherwise four snapshot intervals, e.g. a
            // 0.05 s interval gives 0.2 s before a hitch resets the state.
            if (!state.Initialized || delta > math.max(0.1f, interval * 4f) ||
                math.abs(Mathf.DeltaAngle(state.LastTargetDegrees, targetDegrees)) >= RotationResetDegrees)
            {
                // Clearing to default also zeroes the angular speed, the correction velocity and
                // the recovery flag, so no motion from before the reset carries over.
                state = default;
                state.Initialized = true;
                state.LastTargetDegrees = targetDegrees;
                state.RenderedDegrees = targetDegrees;
                return quaternion.RotateZ(math.radians(targetDegrees) - math.PI * 0.5f);
            }

            // DeltaAngle wraps to the shortest signed step, so 170 to -170 degrees is +20, not
            // -340.
            float change = Mathf.DeltaAngle(state.LastTargetDegrees, targetDegrees);
            float maximumDegreesPerSecond = math.degrees(math.max(0f, maximumAngularSpeedRadians));
            if (math.abs(change) > DirectionChangeEpsilonDegrees)
            {
                // When a new snapshot arrives mid-recovery, first integrate the previously estimated
                // angular velocity for the part of the interval that actually elapsed.
                if (state.Recovering && state.SecondsSinceTargetChange < interval)
                    state.RenderedDegrees += state.AngularSpeedDegrees *
                        math.min(delta, interval - state.SecondsSinceTargetChange);
                // The estimated speed spreads the change over the time since the previous target,
                // e.g. 10 degrees after 0.1 s gives 100 degrees per second before the cap. The
                // epsilon floor avoids dividing by zero when two targets arrive in the same frame.
                float elapsed = math.max(math.EPSILON, state.SecondsSinceTargetChange + delta);
                // The magnitude cap bounds overshoot, including its undershoot side while reversing.
                state.AngularSpeedDegrees = math.clamp(change / elapsed, -maximumDegreesPerSecond, maximumDegreesPerSecond);
                state.LastTargetDegrees = targetDegrees;
                state.SecondsSinceTargetChange = 0f;
                if (!state.Recovering)
                {
                    // Uninterrupted tracking snaps directly to the new target without adding a
                    // duplicate interpolation layer.
                    state.RenderedDegrees = targetDegrees;
                }
            }
            else
            {
                // Between snapshots the last estimated speed extrapolates the angle for at most
                // one interval; past that, extrapolation stops.
                state.SecondsSinceTargetChange += delta;
                if (state.SecondsSinceTargetChange <= interval && math.abs(state.AngularSpeedDegrees) > DirectionChangeEpsilonDegrees)
                {
                    state.RenderedDegrees += state.AngularSpeedDegrees * delta;
                    state.Recovering = true;
                }
            }

            // Once the newest snapshot target is older than the one-interval prediction window, the
            // spring owns the remaining move and may rely only on its explicit per-frame speed cap.
            if (state.Recovering && state.SecondsSinceTargetChange > interval)
                state.AngularSpeedDegrees = 0f;
            // Remaining is measured after the step updates so the snap test sees the current gap.
            float remaining = Mathf.DeltaAngle(state.RenderedDegrees, targetDegrees);
            // The early snap applies only on a frame with a new target, so extrapolation within
            // the window is not cut short.
            if (state.Recovering && math.abs(remaining) < RecoverySnapEpsilonDegrees &&
                math.abs(change) > DirectionChangeEpsilonDegrees)
            {
                state.RenderedDegrees = targetDegrees;
                state.CorrectionSpeedDegrees = 0f;
                state.Recovering = false;
            }

            // While recovering, the spring closes the remaining gap once the target changes or the
            // prediction window has expired.
            if (state.Recovering &&
                (math.abs(change) > DirectionChangeEpsilonDegrees || state.SecondsSinceTargetChange > interval))
            {
                // The smooth time equals the snapshot interval, so the gap closes over about one
                // server update, limited to the weapon's maximum degrees per second.
                state.RenderedDegrees = Mathf.SmoothDampAngle(
                    state.RenderedDegrees, targetDegrees, ref state.CorrectionSpeedDegrees,
                    interval, maximumDegreesPerSecond, delta);
                if (math.abs(Mathf.DeltaAngle(state.RenderedDegrees, targetDegrees)) < RecoverySnapEpsilonDegrees)
                {
                    state.RenderedDegrees = targetDegrees;
                    state.CorrectionSpeedDegrees = 0f;
                    state.Recovering = false;
                }
            }
            // Angles are measured from +X, while the sprite faces +Y, hence the quarter-turn
            // subtraction here and in the other RotateZ calls.
            return quaternion.RotateZ(math.radians(state.RenderedDegrees) - math.PI * 0.5f);
        }

        /// <summary>
        /// Visual-only laser rotation follows an exponential curve capped at a turn-speed-derived
        /// angular rate. The caller owns velocity so pool recycling can reset it. Firing logic uses
        /// the server's direction directly and does not read this result.
        /// </summary>
        public static quaternion SmoothLaserRotation(
            quaternion currentRotation,
            float2 authoritativeDirection,
            ref float angularVelocityRadians,
            float maxRadiansPerSecond,
            float smoothingSeconds,
            float deltaSeconds)
        {
            // An unusable speed or direction also clears the stored velocity, so momentum does not
            // carry over once valid input resumes.
            if (maxRadiansPerSecond <= 0f || math.lengthsq(authoritativeDirection) <= math.EPSILON)
            {
                angularVelocityRadians = 0f;
                return currentRotation;
            }

            // A zero or negative frame time keeps both the pose and the velocity as they are.
            if (deltaSeconds <= 0f)
                return currentRotation;

            // Recovers the current heading from the rotated +Y axis, since the visual faces +Y.
            float2 currentDirection = math.mul(currentRotation, new float3(0f, 1f, 0f)).xy;
            float currentDegrees = math.degrees(math.atan2(currentDirection.y, currentDirection.x));
            float targetDegrees = math.degrees(math.atan2(authoritativeDirection.y, authoritativeDirection.x));
            // SmoothDampAngle works in degrees, so the velocity is converted on the way in and
            // back to radians afterward.
            float velocityDegrees = math.degrees(angularVelocityRadians);

            // SmoothDampAngle chooses the shorter aim path and its max speed is bounded, so the beam
            // never turns faster than the weapon's turn speed, including catch-up after a hitch.
            float smoothed = Mathf.SmoothDampAngle(
                currentDegrees,
                targetDegrees,
                ref velocityDegrees,
                smoothingSeconds,
                math.degrees(maxRadiansPerSecond),
                deltaSeconds);
            angularVelocityRadians = math.radians(velocityDegrees);
            return quaternion.RotateZ(math.radians(smoothed) - math.PI * 0.5f);
        }

        public static quaternion ResolveContinuousLaserRotation(
            quaternion resolvedWeaponRotation,
            quaternion currentVisualRotation,
            float2 authoritativeDirection,
            bool hasAuthoritativeDirection,
            ref float angularVelocityRadians,
            float maxRadiansPerSecond,
            float smoothingSeconds,
            float deltaSeconds)
        {
            // Missing server data or a zero turn speed resets the velocity and shows the weapon's
            // own rotation.
            if (!hasAuthoritativeDirection || maxRadiansPerSecond <= 0f)
            {
                angularVelocityRadians = 0f;
                return resolvedWeaponRotation;
            }

            return SmoothLaserRotation(
                currentVisualRotation, authoritativeDirection, ref angularVelocityRadians,
                maxRadiansPerSecond, smoothingSeconds, deltaSeconds);
        }

        // Lasers ignore the weapon-visual override by rule: their visual is a beam from authored
        // muzzle. Aim continuity: the visual rotates toward the authoritative beam-end direction at
        // the weapon's turn speed rather than snapping to fire start. Firing behavior is unaffected;
        // it consumes the authoritative beam endpoint directly.
        public static quaternion ResolveLaserRotation(
            quaternion currentVisualRotation,
            quaternion fallbackRotation, float3 beamStart, float2 beamEnd, bool isFiring,
            float radiansPerSecond, float deltaTime)
        {
            float2 direction = beamEnd - beamStart.xy;
            if (!isFiring || math.lengthsq(direction) <= math.EPSILON)
                return fallbackRotation;
            return AimRotationMath.RotateToward(currentVisualRotation, direction, radiansPerSecond, deltaTime);
        }

        /// <summary>
        /// The muzzle pose comes from the weapon visual when one exists, and otherwise from the
        /// projectile.
        /// </summary>
        public static void ResolveMuzzlePose(
            float3 projectilePosition, quaternion projectileRotation,
            float3 weaponPosition, quaternion weaponRotation, bool hasWeaponVisual,
            out float3 position, out quaternion rotation)
        {
            position = hasWeaponVisual ? weaponPosition : projectilePosition;
            rotation = hasWeaponVisual ? weaponRotation : projectileRotation;
        }

        /// <summary>
        /// Spacing is the maximum range split into count-1 gaps. For example, a range of 10 with 11
        /// points gives 1 unit per gap. The range floor of 0.01 and the gap floor of 1 avoid a zero
        /// or negative divisor.
        /// </summary>
        private static float ResolveLaserSampleSpacing(float maximumRange, int maximumRangePointCount)
            => math.max(0.01f, maximumRange) / math.max(1, maximumRangePointCount - 1);

        public static int ResolveLaserPointCount(float beamLength, float maximumRange, int maximumRangePointCount)
        {
            float spacing = ResolveLaserSampleSpacing(maximumRange, maximumRangePointCount);
            // Uses the ceiling so the last sample reaches the beam end, plus one for the start
            // point, and never returns fewer than two points. For example, length 2.5 with spacing
            // 1 gives 4 points.
            return math.max(2, (int)math.ceil(math.max(0f, beamLength) / spacing) + 1);
        }

        // A two-point laser is enough only while the visual amplitude is zero. Any meaningful
        // amplitude needs samples spaced evenly along the beam; a beam that has not yet grown to
        // one spacing still has two points.
        public static int ResolveLaserPointCount(
            float beamLength,
            float maximumRange,
            int maximumRangePointCount,
            float visualAmplitude)
        {
            return visualAmplitude <= math.EPSILON
                ? 2
                : ResolveLaserPointCount(beamLength, maximumRange, maximumRangePointCount);
        }

        public static float ResolveLaserSampleDistance(
            int pointIndex, float beamLength, float maximumRange, int maximumRangePointCount)
        {
            float spacing = ResolveLaserSampleSpacing(maximumRange, maximumRangePointCount);
            // The distance is clamped to the beam length, so the last point, which may be less
            // than one spacing past the previous one, sits exactly at the end.
            return math.min(math.max(0f, beamLength), math.max(0, pointIndex) * spacing);
        }

        public static float ResolveLaserSampleDistance(
            int pointIndex,
            int pointCount,
            float beamLength,
            float maximumRange,
            int maximumRangePointCount)
        {
            // With two points, the samples are just the two ends of the beam, matching the
            // zero-amplitude point count.
            if (pointCount <= 2)
                return pointIndex <= 0 ? 0f : math.max(0f, beamLength);
            return ResolveLaserSampleDistance(pointIndex, beamLength, maximumRange, maximumRangePointCount);
        }

        // The wavelength is derived from the full range, so the wave pattern does not stretch
        // as the beam grows or shrinks.
        public static float ResolveLaserWavePhase(
            float distanceFromStart, float maximumRange, float fullRangeCycles, float scrollPhase)
        {
            // Cycles per unit come from the full range. For example, 4 cycles over a range of 20
            // gives one wave every 5 units, whatever the current beam length.
            float wavelengths = math.max(0f, fullRangeCycles) / math.max(0.01f, maximumRange);
            return math.max(0f, distanceFromStart) * wavelengths * math.PI * 2f + scrollPhase;
        }

        /// <summary>
        /// Returns the horizontal tiling across the beam length, a fixed vertical tiling of one,
        /// and the wrapped scroll offset.
        /// </summary>
        public static float4 ResolveLaserTextureTransform(
            float beamLength, float tilesPerUnit, float elapsedTime, float scrollSpeed, float initialOffset)
        {
            // The wrapped offset stays in [0, 1), which keeps precision as elapsed time grows.
            return new float4(
                math.max(0f, beamLength) * math.max(0f, tilesPerUnit),
                1f,
                math.frac(elapsedTime * scrollSpeed + initialOffset), 0f);
        }
    }
}
