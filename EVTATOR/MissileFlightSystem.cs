/*
 * Steers server-side missiles: each missile with lifetime left gets its heading from its rotation,
 * has its speed multiplier captured on the first step, keeps or drops its target, and may acquire
 * one through MissileTargetQuery. The position, velocity, heading and angular velocity then go to
 * MissileFlightMath.Advance. Only the velocity, the rotation and the flight state are written
 * back; ProjectileMovementSystem runs later and moves the missile. MissileTargetQuery collects
 * physics distance hits around the missile and keeps the best valid one inside the forward cone.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using Unity.NetCode;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(WeaponFireSystem))]
    [UpdateBefore(typeof(ProjectileMovementSystem))]
    public partial struct MissileFlightSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Together these requirements make the system skip updates until a physics world,
            // interaction rules and at least one missile exist.
            state.RequireForUpdate<PhysicsWorldSingleton>();
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<MissileTag>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            float deltaTime = SystemAPI.Time.DeltaTime;
            // One query value serves every missile this update: its source owner and team are
            // reset per missile, and Find resets the search state before each search.
            var query = new MissileTargetQuery
            {
                World = SystemAPI.GetSingleton<PhysicsWorldSingleton>().CollisionWorld,
                Rules = SystemAPI.GetSingleton<InteractionRulesConfig>(),
                Transforms = SystemAPI.GetComponentLookup<LocalTransform>(true),
                Healths = SystemAPI.GetComponentLookup<Health>(true),
                Teams = SystemAPI.GetComponentLookup<TeamId>(true),
                Categories = SystemAPI.GetComponentLookup<InteractionCategoryId>(true),
                Suppressed = SystemAPI.GetComponentLookup<GameplaySuppressed>(true),
            };
            var sourceOwnerLookup = SystemAPI.GetComponentLookup<ProjectileSourceOwner>(true);

            // Flight only steers: the velocity and heading are planned with the shared missile
            // kinematics, while ProjectileMovementSystem moves the missile and spends its
            // lifetime.
            foreach (var (transformRW, velocityRW, lifetime, flightRW, config, entity)
                in SystemAPI.Query<
                    RefRW<LocalTransform>,
                    RefRW<ProjectileVelocity>,
                    RefRO<ProjectileLifetime>,
                    RefRW<MissileFlightState>,
                    RefRO<MissileFlightConfig>>()
                    .WithAll<MissileTag>()
                    .WithEntityAccess())
            {
                // An expired missile is no longer steered; its velocity and rotation keep their
                // last values.
                if (lifetime.ValueRO.Remaining <= 0f)
                    continue;

                var flight = flightRW.ValueRO;
                float3 position = transformRW.ValueRO.Position;
                // The heading is the rotation's local +Y axis projected onto the plane. When that
                // projection has zero length, it falls back to (0,1).
                float2 heading = math.normalizesafe(
                    math.mul(transformRW.ValueRO.Rotation, new float3(0f, 1f, 0f)).xy, new float2(0f, 1f));
                // The weapon's launch speed relative to the authored initial speed scales the
                // whole flight profile; it is captured once, on the first flight step, when the
                // heading also starts along the launch velocity.
                if (flight.SpeedMultiplier <= 0f)
                {
                    flight.SpeedMultiplier = MissileFlightMath.SpeedMultiplier(
                        math.length(velocityRW.ValueRO.Value), config.ValueRO.InitialSpeed);
                    heading = math.normalizesafe(velocityRW.ValueRO.Value, heading);
                }
                // For example, an effective lifetime of 4 s with 3.5 s remaining gives 0.5 s of
                // flight. The max keeps elapsed at zero if the remaining lifetime is larger.
                float elapsed = math.max(0f,
                    MissileFlightMath.EffectiveLifetime(config.ValueRO, flight.SpeedMultiplier) - lifetime.ValueRO.Remaining);

                // A missile without an owner component has no excluded owner, and one without a
                // team counts as team 0.
                query.SourceOwner = sourceOwnerLookup.TryGetComponent(entity, out var owner) ? owner.Value : Entity.Null;
                query.SourceTeam = query.Teams.TryGetComponent(entity, out var team) ? team.Value : (byte)0;

                // A missile locks once. A locked target that is gone or no longer damageable is
                // dropped and the missile flies on unguided.
                if (flight.Target != Entity.Null && !query.IsValid(flight.Target))
                    flight.Target = Entity.Null;
                // HasLocked stays 1 after the first lock, so a target dropped above is never
                // replaced. An AcquisitionRadius of zero or less turns acquisition off.
                if (flight.HasLocked == 0 && config.ValueRO.AcquisitionRadius > 0f)
                {
                    flight.Target = query.Find(position.xy, heading,
                        config.ValueRO.AcquisitionRadius, config.ValueRO.AcquisitionHalfAngleRadians);
                    if (flight.Target != Entity.Null)
                        flight.HasLocked = 1;
                }

                bool hasTarget = false;
                float2 targetPosition = float2.zero;
                // A target without a LocalTransform leaves hasTarget false, so this step flies
                // unguided while the target is kept.
                if (flight.Target != Entity.Null &&
                    query.Transforms.TryGetComponent(flight.Target, out var targetTransform))
                {
                    hasTarget = true;
                    targetPosition = targetTransform.Position.xy;
                }
                float2 velocity = velocityRW.ValueRO.Value;
                float angularVelocity = flight.AngularVelocityRadians;
                MissileFlightMath.Advance(
                    ref position,
                    ref velocity,
                    ref heading,
                    ref angularVelocity,
                    config.ValueRO,
                    flight.SpeedMultiplier,
                    elapsed,
                    deltaTime,
                    hasTarget,
                    targetPosition);

                velocityRW.ValueRW.Value = velocity;
                // atan2 measures from +X, but the missile's forward axis is +Y, hence the
                // quarter-turn offset. For example, heading (1,0) gives an angle of 0 and a
                // rotation of −90°, which turns +Y onto +X.
                transformRW.ValueRW.Rotation = quaternion.RotateZ(math.atan2(heading.y, heading.x) - math.PI * 0.5f);
                flight.AngularVelocityRadians = angularVelocity;
                // flight is a local copy, so the update only lasts once it is written back here.
                flightRW.ValueRW = flight;
            }
        }
    }

    /// <summary>
    /// Finds the target a missile locks on: a living, unsuppressed body it may damage, inside its
    /// forward cone. Enemy ships come first, then the nearest; equal distances go to the lower
    /// entity.
    /// </summary>
    public struct MissileTargetQuery : ICollector<DistanceHit>
    {
        /// <summary>
        /// Squared distances closer than this count as equal, so tiny float differences do not
        /// decide between candidates.
        /// </summary>
        private const float DistanceTolerance = 1e-06f;

        [ReadOnly] public CollisionWorld World;
        public InteractionRulesConfig Rules;
        [ReadOnly] public ComponentLookup<LocalTransform> Transforms;
        [ReadOnly] public ComponentLookup<Health> Healths;
        [ReadOnly] public ComponentLookup<TeamId> Teams;
        [ReadOnly] public ComponentLookup<InteractionCategoryId> Categories;
        [ReadOnly] public ComponentLookup<GameplaySuppressed> Suppressed;
        public Entity SourceOwner;
        public byte SourceTeam;
        public float2 Origin;
        public float2 Forward;
        public float HalfAngleRadians;
        public Entity Target;
        public float BestDistanceSquared;
        public int BestPriority;

        /// <summary>
        /// For a distance query this is the search distance; Find sets it to the acquisition
        /// radius, clamping negatives to zero.
        /// </summary>
        public float MaxFraction { get; set; }
        public int NumHits { get; private set; }
        /// <summary>
        /// Every body within the radius reaches AddHit, so the best candidate is chosen from all of
        /// them rather than the first.
        /// </summary>
        public bool EarlyOutOnFirstHit => false;

        /// <summary>
        /// BestPriority and BestDistanceSquared start at their maximum values, so the first
        /// accepted candidate always becomes the target.
        /// </summary>
        public Entity Find(float2 origin, float2 forward, float radius, float halfAngleRadians)
        {
            Origin = origin;
            Forward = forward;
            HalfAngleRadians = halfAngleRadians;
            Target = Entity.Null;
            BestDistanceSquared = float.MaxValue;
            BestPriority = int.MaxValue;
            NumHits = 0;
            MaxFraction = math.max(0f, radius);
            // The query runs from the missile's position at depth zero with the default collision
            // filter. It calls AddHit once per body found.
            World.CalculateDistance(new PointDistanceInput
            {
                Position = new float3(origin, 0f),
                MaxDistance = MaxFraction,
                Filter = CollisionFilter.Default
            }, ref this);
            return Target;
        }

        public bool IsValid(Entity candidate)
        {
            // This rejects a null entity, the missile's owner, a body without a transform, health
            // or category, one whose health is zero or less, and one whose GameplaySuppressed
            // component is enabled.
            if (candidate == Entity.Null || candidate == SourceOwner ||
                !Transforms.HasComponent(candidate) ||
                !Healths.TryGetComponent(candidate, out Health health) || health.Current <= 0f ||
                !Categories.TryGetComponent(candidate, out InteractionCategoryId category) ||
                (Suppressed.HasComponent(candidate) && Suppressed.IsComponentEnabled(candidate)))
                return false;
            // Missiles do not chase projectiles, other missiles included.
            if (category.Value == InteractionCategory.Projectile)
                return false;
            // A candidate without a team component counts as team 0, the same default used for the
            // source.
            byte targetTeam = Teams.TryGetComponent(candidate, out TeamId team) ? team.Value : (byte)0;
            return TeamInteractionPolicy.CanDamage(Rules, InteractionCategory.Projectile, category.Value,
                TeamInteractionPolicy.ResolveRelation(SourceTeam, targetTeam));
        }

        public bool AddHit(DistanceHit hit)
        {
            var candidate = hit.Entity;
            // Rejected hits return false and are not counted. NumHits counts each accepted
            // candidate, not just the ones that became the target.
            if (!IsValid(candidate))
                return false;
            float2 toCandidate = Transforms[candidate].Position.xy - Origin;
            if (!MissileFlightMath.InForwardCone(Forward, toCandidate, HalfAngleRadians))
                return false;

            byte targetTeam = Teams.TryGetComponent(candidate, out TeamId team) ? team.Value : (byte)0;
            var relation = TeamInteractionPolicy.ResolveRelation(SourceTeam, targetTeam);
            var category = Categories[candidate].Value;
            float distanceSquared = math.lengthsq(toCandidate);
            // Enemy ships rank 0 and every other accepted body ranks 1, so any enemy ship beats a
            // closer asteroid or neutral body.
            int priority = category == InteractionCategory.Ship && relation == TeamRelation.Enemy ? 0 : 1;
            // For example, with a best of 4.0 at the same priority, a candidate at 4.0000005
            // counts as the same distance and is settled by entity order. A candidate at 3.9 wins
            // outright.
            bool sameDistance = priority == BestPriority && math.abs(distanceSquared - BestDistanceSquared) < DistanceTolerance;
            // Earlier means a lower entity index, or the same index with a lower version. Any
            // candidate counts as earlier when no target is held yet.
            bool earlierCandidate = Target == Entity.Null ||
                                    candidate.Index < Target.Index ||
                                    candidate.Index == Target.Index && candidate.Version < Target.Version;
            if (priority < BestPriority || priority == BestPriority &&
                (distanceSquared < BestDistanceSquared - DistanceTolerance || (sameDistance && earlierCandidate)))
            {
                Target = candidate;
                BestPriority = priority;
                BestDistanceSquared = distanceSquared;
            }
            NumHits++;
            return true;
        }
    }
}
