using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Pure helpers for client-side projectile prediction: creating, advancing,
    /// releasing, confirming and matching predicted projectiles against the
    /// authoritative ones the server replicates.
    /// </summary>
    public static class ClientProjectilePrediction
    {
        /// <summary>
        /// This is a cosine: headings up to about 0.451 rad (roughly 25.8 degrees) apart pass the
        /// alignment tests in TryCalculateMatchScore and CanMatchAngularError.
        /// </summary>
        const float DirectionAlignmentThreshold = 0.9f;
        /// <summary>
        /// A squared lateral miss is weighted 100 times an along-track one, so a 0.1 m sideways
        /// error costs as much as a 1 m error along the flight path.
        /// </summary>
        const float LateralDistanceWeight = 100f;

        /// <summary>
        /// Position tolerance, in metres, added to the distance a predicted
        /// projectile may travel before its confirmation timeout runs out.
        /// </summary>
        const float MatchDistanceTolerance = 0.5f;

        /// <summary>
        /// Construct a predicted-projectile state. Negative lifetime,
        /// confirmation timeout and collision radius are clamped to zero. The
        /// maximum match distance is the distance covered at
        /// <paramref name="velocity"/> during the confirmation timeout plus
        /// <see cref="MatchDistanceTolerance"/>.
        /// </summary>
        public static ClientProjectilePredictionState Create(
            float3 position,
            quaternion rotation,
            float2 velocity,
            float lifetime,
            float confirmationTimeout,
            float collisionRadius = 0f,
            Entity sourceWeapon = default,
            FixedString64Bytes definitionId = default)
        {
            // The clamped timeout feeds both the countdown and the match radius. For example,
            // speed 20 with timeout 0.25 gives 20 * 0.25 + 0.5 = 5.5 m.
            var safeConfirmationTimeout = math.max(0, confirmationTimeout);
            return new ClientProjectilePredictionState
            {
                Position = position,
                Rotation = rotation,
                Velocity = velocity,
                CollisionRadius = math.max(0, collisionRadius),
                RemainingLifetime = math.max(0, lifetime),
                ConfirmationRemaining = safeConfirmationTimeout,
                MaximumMatchDistance = math.length(velocity)
                                        * safeConfirmationTimeout
                                        + MatchDistanceTolerance,
                SourceWeapon = sourceWeapon,
                DefinitionId = definitionId,
                AuthoritativeEntity = Entity.Null,
            };
        }

        /// <summary>
        /// Advance a predicted state by <paramref name="deltaTime"/> seconds
        /// &#8212; integrates the straight-line position and decays the
        /// lifetime; the confirmation counter only decays while no
        /// authoritative entity has been matched. Negative
        /// <paramref name="deltaTime"/> values are clamped to zero.
        /// </summary>
        public static void Advance(ref ClientProjectilePredictionState state, float deltaTime)
        {
            var clampedDelta = math.max(0, deltaTime);
            // Motion is confined to the XY plane, and Z is never changed here.
            state.Position += new float3(state.Velocity * clampedDelta, 0f);
            state.RemainingLifetime -= clampedDelta;
            // Once the state is confirmed, the confirmation counter freezes. ShouldRelease then
            // ignores it and the lifetime, and waits for the authoritative entity instead.
            if (state.AuthoritativeEntity == Entity.Null)
            {
                state.ConfirmationRemaining -= clampedDelta;
            }
        }

        /// <summary>
        /// Returns <see langword="true"/> when the predicted projectile should
        /// be released &#8212; either it has been confirmed and its
        /// authoritative entity no longer exists, or it is unconfirmed and its
        /// lifetime or confirmation timeout has run out.
        /// </summary>
        public static bool ShouldRelease(in ClientProjectilePredictionState state, bool authoritativeEntityExists)
        {
            if (state.AuthoritativeEntity == Entity.Null)
            {
                return state.RemainingLifetime <= 0
                    || state.ConfirmationRemaining <= 0;
            }

            // A confirmed projectile outlives its predicted lifetime and is released only when its
            // authoritative twin disappears.
            return !authoritativeEntityExists;
        }

        /// <summary>
        /// Called after the matching procedure has selected an authoritative
        /// twin. Stores the link and adopts the authoritative rotation; the
        /// velocity is rebuilt by re-projecting the predicted travel speed
        /// along the authoritative forward axis.
        /// </summary>
        public static void Confirm(
            ref ClientProjectilePredictionState state,
            Entity authoritativeEntity,
            quaternion authoritativeRotation)
        {
            // The predicted speed is kept, and only the heading comes from the server's +Y axis.
            // If that axis projects to zero in XY, the heading falls back to (0,1).
            var predictedSpeed = math.length(state.Velocity);
            var authoritativeDirection = math.normalizesafe(
                math.mul(authoritativeRotation, new float3(0f, 1f, 0f)).xy,
                new float2(0f, 1f));
            state.AuthoritativeEntity = authoritativeEntity;
            state.Rotation = authoritativeRotation;
            state.Velocity = authoritativeDirection * predictedSpeed;
        }

        /// <summary>
        /// Segment-vs-target impact test for one predicted step of a projectile:
        /// a sphere of the projectile's collision radius is swept from its
        /// current position to <paramref name="nextPosition"/> against the
        /// target collider placed at <paramref name="targetTransform"/>.
        /// </summary>
        public static bool TryCalculateImpact(
            in ClientProjectilePredictionState state,
            float3 nextPosition,
            in PhysicsCollider targetCollider,
            in LocalTransform targetTransform,
            out float fraction)
        {
            // A missing collider counts as no hit, with fraction 0.
            if (!targetCollider.Value.IsCreated)
            {
                fraction = 0f;
                return false;
            }

            var targetBody = new RigidBody
            {
                Collider = targetCollider.Value,
                WorldFromBody = new RigidTransform(
                    targetTransform.Rotation,
                    targetTransform.Position),
                Scale = targetTransform.Scale,
            };

            return GameplayPhysicsQueries.TrySweepSphere(
                in targetBody,
                float3.zero,
                state.Position,
                nextPosition,
                state.CollisionRadius,
                out fraction);
        }

        /// <summary>
        /// Broadphase query for bodies whose bounds overlap the box swept by
        /// one predicted step, padded by the collision radius.
        /// </summary>
        public static void CollectBroadphaseCandidates(
            in CollisionWorld collisionWorld,
            in ClientProjectilePredictionState state,
            float3 nextPosition,
            ref NativeList<int> candidates)
        {
            // Clearing first leaves only this step's results in the reused list.
            candidates.Clear();
            // The 0.01 padding keeps the box non-degenerate for a zero radius with no movement.
            var margin = math.max(0f, state.CollisionRadius) + 0.01f;
            var input = new OverlapAabbInput
            {
                Aabb = new Aabb
                {
                    Min = math.min(state.Position, nextPosition) - margin,
                    Max = math.max(state.Position, nextPosition) + margin,
                },
                Filter = CollisionFilter.Default,
            };
            collisionWorld.OverlapAabb(input, ref candidates);
        }

        /// <summary>
        /// Damageable bodies delegate to
        /// <see cref="TeamInteractionPolicy.CanDamage"/>; non-damageable
        /// blockers use their projectile-blocking flag.
        /// </summary>
        public static bool CanImpactTarget(
            in InteractionRulesConfig rules,
            InteractionCategory targetCategory,
            byte projectileTeam,
            byte targetTeam,
            bool targetReceivesDamage,
            bool targetBlocksProjectiles)
        {
            // Non-damageable bodies bypass team rules entirely and stop shots only through their
            // blocking flag.
            if (!targetReceivesDamage)
                return targetBlocksProjectiles;

            var relation = TeamInteractionPolicy.ResolveRelation(projectileTeam, targetTeam);
            return TeamInteractionPolicy.CanDamage(
                rules,
                InteractionCategory.Projectile,
                targetCategory,
                relation);
        }

        /// <summary>
        /// Smaller scores mean a closer, better-aligned candidate. A state that is already
        /// confirmed never matches, and neither does one from another weapon or definition; on any
        /// rejection the score stays float.MaxValue.
        /// </summary>
        public static bool TryCalculateMatchScore(
            in ClientProjectilePredictionState state,
            float3 authoritativePosition,
            quaternion authoritativeRotation,
            Entity authoritativeSourceWeapon,
            FixedString64Bytes authoritativeDefinitionId,
            out float score)
        {
            score = float.MaxValue;
            if (state.AuthoritativeEntity != Entity.Null
                || state.SourceWeapon != authoritativeSourceWeapon
                || !state.DefinitionId.Equals(authoritativeDefinitionId))
            {
                return false;
            }

            // A zero velocity falls back to the state's own forward axis, so a stationary
            // prediction still has a heading.
            var predictedDirection = math.normalizesafe(
                state.Velocity,
                math.mul(state.Rotation, new float3(0f, 1f, 0f)).xy);
            var authoritativeDirection = math.normalizesafe(
                math.mul(authoritativeRotation, new float3(0f, 1f, 0f)).xy,
                new float2(0f, 1f));
            if (math.dot(predictedDirection, authoritativeDirection) < DirectionAlignmentThreshold)
                return false;

            var offset = authoritativePosition.xy - state.Position.xy;
            // Squared values avoid a square root, and only the XY offset is measured.
            if (math.lengthsq(offset) > state.MaximumMatchDistance * state.MaximumMatchDistance)
                return false;

            // This is the part of the offset perpendicular to the predicted heading. With heading
            // (0,1) and offset (0.2,3), lateral is (0.2,0), so the score is 9.04 + 0.04 * 100 =
            // 13.04.
            var lateral = offset - predictedDirection * math.dot(offset, predictedDirection);
            score = math.lengthsq(offset)
                    + math.lengthsq(lateral) * LateralDistanceWeight;
            return true;
        }

        /// <summary>
        /// Returns whether client prediction can still match a shot whose
        /// heading differs from the authoritative projectile by at most
        /// <paramref name="maximumErrorRadians"/>.
        /// </summary>
        public static bool CanMatchAngularError(float maximumErrorRadians)
        {
            // The absolute value and clamp to [0, π] keep cosine monotonic, so larger errors
            // always give smaller cosines.
            var coneCosine = math.cos(math.clamp(
                math.abs(maximumErrorRadians),
                0f,
                math.PI));
            return coneCosine >= DirectionAlignmentThreshold;
        }
    }
}
