/*
 * Lets server-side automatic weapons that list projectiles among their target categories briefly
 * switch to an enemy missile they can still hit, then give back the target they had before. Each
 * update first adds priority state to weapons that lack it. It then fills one MissileThreatQuery
 * per weapon with the owner's team and position and the weapon's aim, turn rate and shot speed,
 * and runs a point-distance search around the weapon. The collector keeps the missile that arrives
 * soonest at whatever it is closing on. It runs after AiWeaponDecisionSystem and before
 * AiWeaponAimSystem, so an interception overrides the decided target before aiming reads it.
 * CarrierClickTargetQuery is a separate collector that picks the nearest living ship or asteroid
 * around a point.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(AiWeaponDecisionSystem))]
    [UpdateBefore(typeof(AiWeaponAimSystem))]
    public partial struct AiMissilePrioritySystem : ISystem
    {
        /// <summary>
        /// Used only as a cheap check that lets every weapon skip the physics search while no
        /// MissileTag entity exists.
        /// </summary>
        private EntityQuery missileQuery;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // OnUpdate calls GetSingleton on both of these, so the system must not run until they
            // exist.
            state.RequireForUpdate<PhysicsWorldSingleton>();
            state.RequireForUpdate<Unity.NetCode.NetworkTime>();
            missileQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<MissileTag>());
        }

        public void OnUpdate(ref SystemState state)
        {
            // Automatic weapons get their transient priority state the first time they are seen.
            var untracked = SystemAPI.QueryBuilder().WithAll<AiRuntimeState>().WithNone<AiMissilePriorityState>().Build();
            // Adding components is a structural change, so it happens before any lookup is taken;
            // lookups fetched earlier would be invalidated. New weapons are then handled in this
            // same update, with Intercepting at its default of 0.
            if (!untracked.IsEmpty)
            {
                var entities = untracked.ToEntityArray(Allocator.Temp);
                for (int i = 0; i < entities.Length; i++)
                {
                    state.EntityManager.AddComponent<AiMissilePriorityState>(entities[i]);
                }
                entities.Dispose();
            }

            // Stamped into TargetAcquiredTick whenever SetTarget assigns a non-null target.
            var currentTick = SystemAPI.GetSingleton<Unity.NetCode.NetworkTime>().ServerTick;
            bool anyMissile = !missileQuery.IsEmpty;
            var transforms = SystemAPI.GetComponentLookup<LocalTransform>(true);
            var teams = SystemAPI.GetComponentLookup<TeamId>(true);
            var rotationSpeeds = SystemAPI.GetComponentLookup<RotationSpeed>(true);
            var aimDirections = SystemAPI.GetComponentLookup<AimDirection>(true);
            var launchSpeeds = SystemAPI.GetComponentLookup<ProjectileLaunchSpeed>(true);
            var lifetimeConfigs = SystemAPI.GetComponentLookup<ProjectileLifetimeConfig>(true);
            var laserConfigs = SystemAPI.GetComponentLookup<ContinuousLaserConfig>(true);
            var threats = new MissileThreatQuery
            {
                World = SystemAPI.GetSingleton<PhysicsWorldSingleton>().CollisionWorld,
                Missiles = SystemAPI.GetComponentLookup<MissileTag>(true),
                Healths = SystemAPI.GetComponentLookup<Health>(true),
                Teams = teams,
                Transforms = transforms,
                Velocities = SystemAPI.GetComponentLookup<ProjectileVelocity>(true),
                Lifetimes = SystemAPI.GetComponentLookup<ProjectileLifetime>(true),
                Flights = SystemAPI.GetComponentLookup<MissileFlightState>(true)
            };

            foreach (var (runtime, priority, targeting, owner, transform, entity) in SystemAPI
                         .Query<RefRW<AiRuntimeState>, RefRW<AiMissilePriorityState>, RefRO<AiTargetingConfig>, RefRO<WeaponOwner>,
                             RefRO<LocalTransform>>()
                         .WithAll<AutomaticWeaponControl>()
                         .WithEntityAccess())
            {
                // Only weapons that list projectiles among their targets may shoot missiles down.
                Entity threat = Entity.Null;
                // If the owner has no LocalTransform, no search runs and threat stays null. A
                // weapon that was intercepting then returns to its previous target.
                if (anyMissile && ListsProjectiles(targeting.ValueRO.CategoryPriorities) &&
                    transforms.TryGetComponent(owner.ValueRO.Value, out LocalTransform ownerTransform))
                {
                    bool hasRange = WeaponEffectiveRange.TryResolve(entity, launchSpeeds, lifetimeConfigs, laserConfigs, out float range);
                    // An owner without TeamId gives team 0, and AddHit rejects every missile when
                    // DefenderTeam is 0, so such a weapon never intercepts.
                    threats.DefenderTeam = teams.TryGetComponent(owner.ValueRO.Value, out TeamId team) ? team.Value : (byte)0;
                    threats.DefenderPosition = ownerTransform.Position.xy;
                    threats.WeaponPosition = transform.ValueRO.Position.xy;
                    // Without an AimDirection, the forward direction is the weapon's local +Y axis
                    // rotated and projected onto XY.
                    threats.WeaponForward = aimDirections.TryGetComponent(entity, out AimDirection direction)
                        ? direction.Value
                        : math.mul(transform.ValueRO.Rotation, new float3(0f, 1f, 0f)).xy;
                    // A turn rate of 0 makes AddHit count turning time as zero rather than as
                    // never.
                    threats.WeaponTurnRadiansPerSecond = rotationSpeeds.TryGetComponent(entity, out RotationSpeed turn) ? turn.RadiansPerSecond : 0f;
                    threats.ShotSpeed = launchSpeeds.TryGetComponent(entity, out ProjectileLaunchSpeed speed) ? speed.Value : 0f;
                    // The same query struct is reused for each weapon; Find resets its result
                    // fields, and every input field is overwritten just above.
                    threat = threats.Find(WeaponEffectiveRange.ResolveFiringRadius(targeting.ValueRO, hasRange, range));
                }

                if (threat != Entity.Null)
                {
                    // The first interception remembers what the weapon was doing, to return to it.
                    if (priority.ValueRO.Intercepting == 0)
                    {
                        priority.ValueRW.PreviousTarget = runtime.ValueRO.Target;
                        priority.ValueRW.Intercepting = 1;
                    }

                    // Reassigning only on change keeps TargetAcquiredTick at the tick this missile
                    // was first chosen.
                    if (runtime.ValueRO.Target != threat)
                    {
                        SetTarget(ref runtime.ValueRW, threat, currentTick);
                    }
                }
                else if (priority.ValueRO.Intercepting != 0)
                {
                    // The previous target is taken back as it was; AiWeaponAimSystem drops it if it
                    // has died meanwhile.
                    SetTarget(ref runtime.ValueRW, priority.ValueRO.PreviousTarget, currentTick);
                    priority.ValueRW.PreviousTarget = Entity.Null;
                    priority.ValueRW.Intercepting = 0;
                }
            }
        }

        /// <summary>
        /// Linear scan of the fixed list; an empty list returns false, so that weapon never looks
        /// for missiles.
        /// </summary>
        private static bool ListsProjectiles(FixedList32Bytes<InteractionCategory> priorities)
        {
            for (int i = 0; i < priorities.Length; i++)
            {
                if (priorities[i] == InteractionCategory.Projectile) return true;
            }

            return false;
        }

        /// <summary>
        /// TargetAcquiredTick is Invalid for a null target, and TargetLostTick is always cleared.
        /// TargetWasUsable is 1 exactly when a target is set.
        /// </summary>
        private static void SetTarget(ref AiRuntimeState runtime, Entity target, Unity.NetCode.NetworkTick currentTick)
        {
            runtime.Target = target;
            runtime.TargetAcquiredTick = target != Entity.Null ? currentTick : Unity.NetCode.NetworkTick.Invalid;
            runtime.TargetLostTick = Unity.NetCode.NetworkTick.Invalid;
            runtime.TargetWasUsable = target != Entity.Null ? (byte)1 : (byte)0;
        }
    }

    /// <summary>
    /// Physics distance collector that filters hits down to hostile, live, approaching missiles the
    /// weapon can reach before impact or expiry. It keeps the one with the earliest arrival.
    /// </summary>
    public struct MissileThreatQuery
        : ICollector<DistanceHit>
    {
        [ReadOnly] public CollisionWorld World;
        [ReadOnly] public ComponentLookup<MissileTag> Missiles;
        [ReadOnly] public ComponentLookup<Health> Healths;
        [ReadOnly] public ComponentLookup<TeamId> Teams;
        [ReadOnly] public ComponentLookup<LocalTransform> Transforms;
        [ReadOnly] public ComponentLookup<ProjectileVelocity> Velocities;
        [ReadOnly] public ComponentLookup<ProjectileLifetime> Lifetimes;
        [ReadOnly] public ComponentLookup<MissileFlightState> Flights;
        public byte DefenderTeam;
        public float2 DefenderPosition;
        public float2 WeaponPosition;
        public float2 WeaponForward;
        public float WeaponTurnRadiansPerSecond;
        public float ShotSpeed;
        /// <summary>
        /// Seconds until the current best missile reaches what it is closing on; float.MaxValue
        /// means none has been accepted yet.
        /// </summary>
        public float BestArrivalSeconds;
        public Entity Target;

        public float MaxFraction { get; set; }
        public int NumHits { get; private set; }
        public bool EarlyOutOnFirstHit => false;

        public Entity Find(float radius)
        {
            Target = Entity.Null;
            BestArrivalSeconds = float.MaxValue;
            NumHits = 0;
            // A negative radius is clamped to 0. The radius also serves as MaxFraction, the
            // distance limit the collector exposes to the query.
            MaxFraction = math.max(0f, radius);
            // The search is in the XY plane at z = 0, with the default filter, so every collider
            // within the radius is offered to AddHit.
            World.CalculateDistance(
                new PointDistanceInput
                {
                    Position = new float3(WeaponPosition, 0f),
                    MaxDistance = MaxFraction,
                    Filter = CollisionFilter.Default
                }, ref this);
            return Target;
        }

        public bool AddHit(DistanceHit hit)
        {
            Entity missile = hit.Entity;
            // Rejects non-missiles, dead missiles, missiles without a team, friendly missiles and
            // team 0 on either side. Also rejects missiles lacking a transform, velocity or
            // lifetime, which the timing below needs.
            if (!Missiles.HasComponent(missile) ||
                !Healths.TryGetComponent(missile, out Health health) ||
                health.Current <= 0f ||
                !Teams.TryGetComponent(missile, out TeamId team) ||
                team.Value == DefenderTeam || team.Value == 0 ||
                DefenderTeam == 0 ||
                !Transforms.TryGetComponent(missile, out LocalTransform transform) ||
                !Velocities.TryGetComponent(missile, out ProjectileVelocity velocity) ||
                !Lifetimes.TryGetComponent(missile, out ProjectileLifetime remaining))
            {
                return false;
            }
            float speed = math.length(velocity.Value);
            // A nearly stationary missile is ignored, which also keeps the later division by speed
            // well defined.
            if (speed <= 0.001f) return false;
            float2 threatDefenderPosition = DefenderPosition;
            // A locked missile is judged against its locked target rather than the owner. It is
            // skipped unless that target is on the defender's team and has a transform.
            if (Flights.TryGetComponent(
                    missile, out MissileFlightState flight) &&
                flight.HasLocked != 0 && flight.Target != Entity.Null)
            {
                if (!Teams.TryGetComponent(
                        flight.Target, out TeamId targetTeam) ||
                    targetTeam.Value != DefenderTeam ||
                    !Transforms.TryGetComponent(
                        flight.Target, out LocalTransform targetTransform))
                {
                    return false;
                }
                threatDefenderPosition = targetTransform.Position.xy;
            }
            float2 toDefender = threatDefenderPosition -
                transform.Position.xy;
            float range = math.length(toDefender);
            // Cosine between the missile's heading and the direction to its target. Within 0.1
            // units the direction is taken as zero, and the closing test below is skipped.
            float closingDot = math.dot(
                velocity.Value / speed,
                range <= 0.1f ? float2.zero : toDefender / range);
            // The missile must head within about 78 degrees of its target (cosine at least 0.2) to
            // count as approaching.
            if (range > 0.1f && closingDot < 0.2f) return false;
            float2 toWeapon = transform.Position.xy - WeaponPosition;
            float weaponRange = math.length(toWeapon);
            // If the missile sits on the weapon, the direction falls back to WeaponForward, so the
            // turn angle comes out as 0.
            float2 weaponToward = math.normalizesafe(toWeapon, WeaponForward);
            // Clamping keeps rounding from pushing the dot product outside acos's domain.
            float weaponAngle = math.acos(math.clamp(
                math.dot(math.normalizesafe(
                    WeaponForward, new float2(0f, 1f)), weaponToward),
                -1f, 1f));
            // Example: a 1.571 rad turn at 3.14 rad/s takes 0.5 s, and 20 units at shot speed 40
            // take 0.5 s, so 1.0 s in total. A missile 30 units out at speed 25 arrives in 1.2 s,
            // and 1.0 ≤ 1.35 passes. If its lifetime left is 0.8 s, it is still rejected.
            float weaponSeconds = WeaponTurnRadiansPerSecond > 0.001f
                ? weaponAngle / WeaponTurnRadiansPerSecond : 0f;
            float shotSeconds = ShotSpeed > 0.001f
                ? weaponRange / ShotSpeed : 0f;
            float arrivalSeconds = range / speed;
            // Allows 0.15 s of slack past arrival. Shot time uses the missile's current position,
            // with no lead.
            if (weaponSeconds + shotSeconds > arrivalSeconds + 0.15f ||
                weaponSeconds + shotSeconds > remaining.Remaining)
            {
                return false;
            }
            // Arrival times within 0.0001 s count as equal, and the lower Index, then the lower
            // Version, wins. This makes the choice independent of hit order.
            bool tieBreak = math.abs(arrivalSeconds - BestArrivalSeconds) <
                0.0001f &&
                (Target == Entity.Null ||
                 missile.Index < Target.Index ||
                 (missile.Index == Target.Index &&
                  missile.Version < Target.Version));
            if (arrivalSeconds < BestArrivalSeconds -
                0.0001f || tieBreak)
            {
                Target = missile;
                BestArrivalSeconds = arrivalSeconds;
            }
            // Counts only accepted missiles, not every collider the search offered.
            NumHits++;
            return true;
        }
    }

    /// <summary>
    /// Click-selection collector that reads components through EntityManager. It keeps the closest
    /// living, unsuppressed ship or asteroid that is neither owned by Owner nor, for ships, on
    /// Team.
    /// </summary>
    public struct CarrierClickTargetQuery
        : ICollector<DistanceHit>
    {
        public EntityManager Manager;
        public CollisionWorld World;
        public Entity Owner;
        public byte Team;
        public Entity Target;
        public float BestDistance;

        public float MaxFraction { get; set; }
        public int NumHits { get; private set; }
        public bool EarlyOutOnFirstHit => false;

        public Entity Find(float2 point, float clickRadius)
        {
            Target = Entity.Null;
            BestDistance = float.MaxValue;
            NumHits = 0;
            // Unlike MissileThreatQuery.Find, the radius is not clamped here.
            MaxFraction = clickRadius;
            World.CalculateDistance(
                new PointDistanceInput
                {
                    Position = new float3(point, 0f),
                    MaxDistance = clickRadius,
                    Filter = CollisionFilter.Default
                }, ref this);
            return Target;
        }

        public bool AddHit(DistanceHit hit)
        {
            Entity entity = hit.Entity;
            // Each HasComponent check comes before the matching GetComponentData, so reads only
            // happen on components known to exist.
            if (!Manager.Exists(entity) ||
                !Manager.HasComponent<Health>(entity) ||
                Manager.GetComponentData<Health>(entity).Current <= 0f ||
                !Manager.HasComponent<InteractionCategoryId>(entity) ||
                !Manager.HasComponent<LocalTransform>(entity))
            {
                return false;
            }
            InteractionCategory category = Manager
                .GetComponentData<InteractionCategoryId>(entity).Value;
            if (category != InteractionCategory.Ship &&
                category != InteractionCategory.Asteroid)
            {
                return false;
            }
            if (Manager.HasComponent<ActorOwner>(entity) &&
                Manager.GetComponentData<ActorOwner>(entity).Value == Owner)
            {
                return false;
            }
            // The team check applies to ships only, so an asteroid with a matching TeamId is still
            // selectable.
            if (category == InteractionCategory.Ship &&
                Manager.HasComponent<TeamId>(entity) &&
                Manager.GetComponentData<TeamId>(entity).Value == Team)
            {
                return false;
            }
            // GameplaySuppressed excludes an entity only while that component is enabled.
            if (Manager.HasComponent<GameplaySuppressed>(entity) &&
                Manager.IsComponentEnabled<GameplaySuppressed>(entity))
            {
                return false;
            }
            // Distances within 1e-5 count as equal and the lower Index wins; Version is not
            // compared here.
            if (hit.Distance < BestDistance ||
                (math.abs(hit.Distance - BestDistance) <= 1e-5f &&
                 (Target == Entity.Null || entity.Index < Target.Index)))
            {
                Target = entity;
                BestDistance = hit.Distance;
            }
            NumHits++;
            return true;
        }
    }
}
