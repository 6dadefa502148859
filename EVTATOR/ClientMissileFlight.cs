/*
 * Client-side helpers for predicted missiles. ClientMissileTargetQuery is a physics distance
 * collector. Find resets its best-so-far and runs a point-distance query, and AddHit filters each
 * hit and keeps the best one by priority, then squared distance to Origin, then entity Index and
 * Version. ClientMissileVisualFlight moves a ClientProjectilePredictionState in one of two ways:
 * AdvanceInert slows it linearly to a stop, and Advance steers it through MissileFlightMath.
 * Manager, World, Rules, SourceOwner, SourceTeam and Origin must be set before Find is called.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    public struct ClientMissileTargetQuery : ICollector<DistanceHit>
    {
        /// <summary>
        /// Squared distances closer than this are treated as equal, so the tie-break decides
        /// between them.
        /// </summary>
        private const float DistanceTolerance = 1e-06f;

        public EntityManager Manager;
        public CollisionWorld World;
        public InteractionRulesConfig Rules;
        public Entity SourceOwner;
        public byte SourceTeam;
        public float2 Origin;
        public Entity Target;
        public float BestDistanceSquared;
        public int BestPriority;
        /// <summary>
        /// Doubles as the search radius: Find sets it to the radius, clamped at zero, and passes it
        /// as MaxDistance.
        /// </summary>
        public float MaxFraction { get; set; }
        public int NumHits { get; private set; }
        public bool EarlyOutOnFirstHit => false;

        public Entity Find(float2 point, float radius)
        {
            Target = Entity.Null;
            BestDistanceSquared = float.MaxValue;
            BestPriority = int.MaxValue;
            NumHits = 0;
            MaxFraction = math.max(0f, radius);
            World.CalculateDistance(new PointDistanceInput
            {
                Position = new float3(point, 0f),
                MaxDistance = MaxFraction,
                Filter = CollisionFilter.Default
            }, ref this);
            return Target;
        }

        public bool AddHit(DistanceHit hit)
        {
            var candidate = hit.Entity;
            // A hit is rejected if it is the firing owner, is gone, has no transform, health or
            // category, has zero health, or has GameplaySuppressed enabled.
            if (candidate == SourceOwner ||
                !Manager.Exists(candidate) ||
                !Manager.HasComponent<LocalTransform>(candidate) ||
                !Manager.HasComponent<Health>(candidate) ||
                Manager.GetComponentData<Health>(candidate).Current <= 0f ||
                !Manager.HasComponent<InteractionCategoryId>(candidate) ||
                (Manager.HasComponent<GameplaySuppressed>(candidate) && Manager.IsComponentEnabled<GameplaySuppressed>(candidate)))
            {
                return false;
            }

            var category = Manager.GetComponentData<InteractionCategoryId>(candidate).Value;
            // Other projectiles are never chosen as targets.
            if (category == InteractionCategory.Projectile)
                return false;

            // A candidate with no TeamId is treated as team 0.
            var targetTeam = Manager.HasComponent<TeamId>(candidate) ? Manager.GetComponentData<TeamId>(candidate).Value : (byte)0;
            var relation = TeamInteractionPolicy.ResolveRelation(SourceTeam, targetTeam);
            if (!TeamInteractionPolicy.CanDamage(Rules, InteractionCategory.Projectile, category, relation))
                return false;

            var target = Manager.GetComponentData<LocalTransform>(candidate);
            var distanceSquared = math.lengthsq(target.Position.xy - Origin);
            // Enemy ships get priority 0 and every other damageable candidate gets 1, so an enemy
            // ship wins over anything else whatever the distance.
            var priority = category == InteractionCategory.Ship && relation == TeamRelation.Enemy ? 0 : 1;
            var sameDistance = priority == BestPriority && math.abs(distanceSquared - BestDistanceSquared) < DistanceTolerance;
            // The lower Index, then the lower Version, wins a tie, so the result does not depend
            // on the order in which hits arrive.
            var earlierCandidate = Target == Entity.Null ||
                                   candidate.Index < Target.Index ||
                                   candidate.Index == Target.Index && candidate.Version < Target.Version;
            // Example: with the best at priority 1 and 25 units², a priority-1 hit at 24.5
            // replaces it, one within 1e-6 of 25 replaces it only if its entity sorts earlier, and
            // any priority-0 hit replaces it.
            if (priority < BestPriority || priority == BestPriority && (distanceSquared < BestDistanceSquared - DistanceTolerance || (sameDistance && earlierCandidate)))
            {
                Target = candidate;
                BestPriority = priority;
                BestDistanceSquared = distanceSquared;
            }
            // NumHits counts every accepted hit, not just the ones that became the new best.
            NumHits++;
            return true;
        }
    }

    public static class ClientMissileVisualFlight
    {
        /// <summary>
        /// Finishes inertial flight without firing the target-seeking track.
        /// </summary>
        public static void AdvanceInert(ref ClientProjectilePredictionState state, float deltaSeconds, float remainingSeconds)
        {
            // Velocity falls linearly to zero at the end of the remaining time, and position moves
            // by the average of the start and end velocity. Example: velocity 10, remaining 1,
            // delta 0.5 gives an end velocity of 5 and a move of (10+5)*0.25 = 3.75.
            var tail = math.max(0f, remainingSeconds);
            var step = math.min(math.max(0f, deltaSeconds), tail);
            // This also prevents dividing by zero when remaining time is zero or less.
            if (step <= 0f)
                return;

            var afterVelocity = state.Velocity * (1f - step / tail);
            state.Position += new float3((state.Velocity + afterVelocity) * (0.5f * step), 0f);
            state.Velocity = afterVelocity;
        }

        public static void Advance(
            ref ClientProjectilePredictionState state,
            float3 targetPosition,
            bool hasTarget,
            in MissileFlightConfig config,
            float speedMultiplier,
            float elapsedSeconds,
            float deltaSeconds)
        {
            var step = math.max(0f, deltaSeconds);
            // Heading is the rotation's local up axis in XY, with (0,1) used as the fallback when
            // that axis has zero length.
            var heading = math.normalizesafe(math.mul(state.Rotation, new float3(0f, 1f, 0f)).xy, new float2(0f, 1f));
            var position = state.Position;
            var velocity = state.Velocity;
            var angularVelocity = state.AngularVelocityRadians;
            MissileFlightMath.Advance(
                ref position,
                ref velocity,
                ref heading,
                ref angularVelocity,
                in config,
                speedMultiplier,
                elapsedSeconds,
                step,
                hasTarget,
                targetPosition.xy);
            state.Position = position;
            state.Velocity = velocity;
            state.AngularVelocityRadians = angularVelocity;
            // Rotation is rebuilt from the new heading; subtracting 90° makes local up point along
            // it, since atan2 measures from +X.
            state.Rotation = quaternion.RotateZ(math.atan2(heading.y, heading.x) - math.PI * 0.5f);

            state.RemainingLifetime -= step;
            // The confirmation countdown runs only while no authoritative entity is linked.
            if (state.AuthoritativeEntity == Entity.Null)
                state.ConfirmationRemaining -= step;
        }
    }
}
