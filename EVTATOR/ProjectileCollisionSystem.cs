/*
 * Server-only collision pass that sweeps each projectile along the segment it moved this tick,
 * records at most one hit per projectile, and turns those hits into damage events, hit events,
 * target impulses and debris-hit records. OnUpdate chains four jobs through state.Dependency.
 * ClearJob resets the shared queue and the displacement maximum, and MeasureMotionJob finds the
 * largest movement of any measured body since its start position. SweepJob then queries each
 * projectile in parallel, enqueuing hits and deferred destroys, and FinalizeProjectileHitsJob
 * drains the queue on one thread into singleton buffers. The queue and the maximum persist across
 * updates and belong to this system.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PredictedSimulationSystemGroup))]
    [UpdateAfter(typeof(ProjectileMovementSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct ProjectileCollisionSystem : ISystem
    {
        /// <summary>
        /// Written by SweepJob through a parallel writer, drained by FinalizeProjectileHitsJob, and
        /// emptied again by ClearJob at the start of every update.
        /// </summary>
        private NativeQueue<ProjectileHit> projectileHits;
        /// <summary>
        /// Largest displacement of any measured body this tick, translation plus a rotational term,
        /// handed to GameplayWeaponQuery.Execute for every projectile.
        /// </summary>
        private NativeReference<float> maximumDisplacement;

        public void OnCreate(ref SystemState state)
        {
            // OnUpdate fetches these with GetSingleton, so the system does not run until all of
            // them exist.
            state.RequireForUpdate<CombatEventStreamTag>();
            state.RequireForUpdate<PhysicsWorldSingleton>();
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();
            // Persistent because both containers live across updates; OnDestroy disposes them.
            projectileHits = new NativeQueue<ProjectileHit>(Allocator.Persistent);
            maximumDisplacement = new NativeReference<float>(Allocator.Persistent);
        }

        public void OnDestroy(ref SystemState state)
        {
            // Scheduled jobs may still hold the queue and the reference, so they must finish
            // before disposal.
            state.Dependency.Complete();
            projectileHits.Dispose();
            maximumDisplacement.Dispose();
        }

        public void OnUpdate(ref SystemState state)
        {
            // Clearing inside a job orders it after earlier work on the same containers without
            // blocking the main thread.
            state.Dependency = new ClearJob
            {
                Hits = projectileHits, Maximum = maximumDisplacement,
            }.Schedule(state.Dependency);
            // Scheduled single-threaded because every entity read-modify-writes the same
            // NativeReference, which parallel execution would race on.
            state.Dependency = new MeasureMotionJob { Maximum = maximumDisplacement }
                .Schedule(state.Dependency);
            // Template query with read-only lookups; SweepJob copies it and fills in the
            // per-projectile fields.
            var query = new GameplayWeaponQuery
            {
                World = SystemAPI.GetSingleton<PhysicsWorldSingleton>().CollisionWorld,
                Transforms = SystemAPI.GetComponentLookup<LocalTransform>(true),
                Starts = SystemAPI.GetComponentLookup<PhysicsBodyStartPosition>(true),
                Healths = SystemAPI.GetComponentLookup<Health>(true),
                Blockers = SystemAPI.GetComponentLookup<ProjectileBlockerTag>(true),
                Suppressed = SystemAPI.GetComponentLookup<GameplaySuppressed>(true),
                Owners = SystemAPI.GetComponentLookup<ActorOwner>(true),
                Teams = SystemAPI.GetComponentLookup<TeamId>(true),
                Categories = SystemAPI.GetComponentLookup<InteractionCategoryId>(true),
                Rules = SystemAPI.GetSingleton<InteractionRulesConfig>(),
                IncludeTargetMotion = true,
            };
            // Projectiles are independent, so this runs in parallel: hits go through the queue's
            // parallel writer and destroys through a sort-keyed command buffer.
            state.Dependency = new SweepJob
            {
                Query = query, Maximum = maximumDisplacement,
                SourceOwners = SystemAPI.GetComponentLookup<ProjectileSourceOwner>(true),
                ManualProjectiles = SystemAPI.GetComponentLookup<ManualProjectileState>(true),
                MissileConfigs = SystemAPI.GetComponentLookup<MissileFlightConfig>(true),
                Hits = projectileHits.AsParallelWriter(),
                Commands = SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>()
                    .CreateCommandBuffer(state.WorldUnmanaged).AsParallelWriter(),
            }.ScheduleParallel(state.Dependency);
            // Single-threaded because it appends to dynamic buffers and read-modify-writes
            // components on targets that several hits may share.
            state.Dependency = new FinalizeProjectileHitsJob
            {
                ProjectileHits = projectileHits,
                DamageEvents = SystemAPI.GetSingletonBuffer<DamageEvent>(),
                HitEvents = SystemAPI.GetSingletonBuffer<HitEvent>(),
                ImpulseAccumulators = SystemAPI.GetComponentLookup<WeaponImpulseAccumulator>(),
                DebrisHits = SystemAPI.GetComponentLookup<DebrisHitState>(),
                ProjectileShots = SystemAPI.GetComponentLookup<ManualProjectileState>(true),
                DefinitionIds = SystemAPI.GetComponentLookup<GameplayDefinitionId>(true),
                Teams = SystemAPI.GetComponentLookup<TeamId>(true),
            }.Schedule(state.Dependency);
        }

        [BurstCompile]
        internal partial struct ClearJob : IJob
        {
            public NativeQueue<ProjectileHit> Hits;
            public NativeReference<float> Maximum;

            /// <summary>
            /// Resetting to zero makes the maximum reflect this tick's motion only.
            /// </summary>
            public void Execute() { Hits.Clear(); Maximum.Value = 0f; }
        }

        [BurstCompile]
        internal partial struct MeasureMotionJob : IJobEntity
        {
            public NativeReference<float> Maximum;

            private void Execute(in LocalTransform transform, in PhysicsBodyStartPosition start, in CollisionRadius radius)
            {
                // Absolute value treats q and -q as the same rotation, and saturate keeps acos
                // inside its [0,1] domain despite rounding.
                float dot = math.saturate(math.abs(math.dot(transform.Rotation, start.Rotation)));
                float angle = 2f * math.acos(dot);
                // Chord length a point at the radius travels under that rotation; radius 1 and a
                // 90° turn give 2·1·sin(45°) ≈ 1.414.
                float rotation = 2f * math.max(0f, radius.Value) * math.sin(angle * 0.5f);
                // A body that also moved 3 units contributes 3 + 1.414 = 4.414; only the largest
                // value across entities is kept.
                Maximum.Value = math.max(Maximum.Value, math.distance(transform.Position, start.Value) + rotation);
            }
        }

        [BurstCompile]
        [WithAll(typeof(ProjectileTag))]
        internal partial struct SweepJob : IJobEntity
        {
            public GameplayWeaponQuery Query;
            [ReadOnly] public NativeReference<float> Maximum;
            [ReadOnly] public ComponentLookup<ProjectileSourceOwner> SourceOwners;
            [ReadOnly] public ComponentLookup<ManualProjectileState> ManualProjectiles;
            [ReadOnly] public ComponentLookup<MissileFlightConfig> MissileConfigs;
            public NativeQueue<ProjectileHit>.ParallelWriter Hits;
            public EntityCommandBuffer.ParallelWriter Commands;

            private void Execute(
                [EntityIndexInQuery] int index,
                Entity entity, in LocalTransform transform, in ProjectilePreviousPosition previous,
                in CollisionRadius radius, in Damage damage, in ProjectileLifetime lifetime,
                in InteractionCategoryId category, in ProjectileVelocity velocity,
                in ProjectileImpactImpulse impactImpulse)
            {
                // An expired projectile still sweeps the segment it moved along this tick.
                if (lifetime.Remaining <= 0 && math.all(previous.Value == transform.Position)) return;
                // Manually controlled projectiles with Enabled set are skipped entirely here: no
                // sweep, no hit, no destroy.
                if (ManualProjectiles.TryGetComponent(entity, out var manualState) && manualState.Enabled != 0) return;
                // Local copy of the query struct, so the fields set below never carry over between
                // projectiles.
                var q = Query;
                q.Start = previous.Value;
                q.End = transform.Position;
                q.Radius = math.max(0, radius.Value);
                // A projectile without a source owner or team sweeps with Entity.Null and team 0.
                q.SourceOwner = SourceOwners.TryGetComponent(entity, out var source) ? source.Value : Entity.Null;
                q.SourceTeam = q.Teams.TryGetComponent(entity, out var sourceTeam) ? sourceTeam.Value : (byte)0;
                q.SourceCategory = category.Value;
                q.Execute(Maximum.Value);
                // No target means the projectile simply continues and is not destroyed here.
                if (q.Target == Entity.Null) return;
                // Hit position is interpolated along the swept segment: previous (0,0,0), current
                // (10,0,0) and Fraction 0.3 give (3,0,0).
                Hits.Enqueue(new ProjectileHit
                {
                    Projectile = entity,
                    Target = q.Target,
                    Position = math.lerp(previous.Value, transform.Position, q.Fraction),
                    Damage = math.max(0f, damage.Value),
                    Impulse = WeaponImpulseMath.CalculateImpulse(velocity.Value, impactImpulse.Value),
                    ApplyDamage = q.ReceivesDamage,
                    UseExplosion = MissileConfigs.TryGetComponent(entity, out var missileConfig)
                        && missileConfig.ExplosionRadius > 0f ? (byte)1 : (byte)0,
                });
                // Destruction is deferred to the end-of-simulation buffer, so the projectile's
                // components can still be read when hits are finalized. The query index is the
                // sort key for playback. An expired projectile is already queued for destruction
                // by ProjectileMovementSystem.
                if (lifetime.Remaining > 0) Commands.DestroyEntity(index, entity);
            }
        }

        [BurstCompile]
        internal partial struct FinalizeProjectileHitsJob : IJob
        {
            public NativeQueue<ProjectileHit> ProjectileHits;
            public DynamicBuffer<DamageEvent> DamageEvents;
            public DynamicBuffer<HitEvent> HitEvents;
            public ComponentLookup<WeaponImpulseAccumulator> ImpulseAccumulators;
            public ComponentLookup<DebrisHitState> DebrisHits;
            [ReadOnly] public ComponentLookup<ManualProjectileState> ProjectileShots;
            [ReadOnly] public ComponentLookup<GameplayDefinitionId> DefinitionIds;
            [ReadOnly] public ComponentLookup<TeamId> Teams;

            public void Execute()
            {
                while (ProjectileHits.TryDequeue(out var hit))
                {
                    // Damage events are emitted only when the target takes damage and the
                    // projectile has no explosion; explosive hits add no direct damage event here.
                    if (hit.ApplyDamage != 0 && hit.UseExplosion == 0) DamageEvents.Add(new DamageEvent
                    {
                        Target = hit.Target, Source = hit.Projectile, Value = hit.Damage,
                    });
                    // A hit event is recorded for every hit, with damage reported as 0 when the
                    // target did not receive damage.
                    HitEvents.Add(new HitEvent
                    {
                        Projectile = hit.Projectile,
                        Target = hit.Target,
                        Position = hit.Position,
                        Damage = hit.ApplyDamage != 0 ? hit.Damage : 0f,
                    });
                    ApplyImpact(in hit);
                }
            }

            private void ApplyImpact(in ProjectileHit hit)
            {
                // Impulses add up, so several hits on one target in a tick combine; the copy must
                // be written back for the change to stick.
                if (ImpulseAccumulators.TryGetComponent(hit.Target, out var accumulator))
                {
                    accumulator.PendingImpulse += hit.Impulse;
                    ImpulseAccumulators[hit.Target] = accumulator;
                }
                // Targets without DebrisHitState take no further processing.
                if (!DebrisHits.TryGetComponent(hit.Target, out var debris)) return;
                // Sequence grows with every hit, so readers can detect each new one; when one
                // target is hit several times in a tick, the remaining fields describe the last
                // hit.
                debris.Sequence++;
                debris.Position = hit.Position;
                debris.WeaponDefinitionId = DefinitionIds.TryGetComponent(hit.Projectile, out var definition) ? definition.Value : default;
                debris.TeamId = Teams.TryGetComponent(hit.Projectile, out var team) ? team.Value : (byte)0;
                // The result is ignored on purpose: a projectile without ManualProjectileState
                // leaves shot at its default, so the three shot fields become zero.
                ProjectileShots.TryGetComponent(hit.Projectile, out var shot);
                debris.ShotNetworkId = shot.NetworkId;
                debris.ShotMountIndex = shot.MountIndex;
                debris.ShotSequence = shot.Sequence;
                DebrisHits[hit.Target] = debris;
            }
        }
    }
}
