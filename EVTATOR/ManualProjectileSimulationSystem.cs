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
    /// <summary>
    /// Advances active manual projectiles and validates all of their hits against the same physics world.
    /// The server writes gameplay effects while the predicting client mirrors the impulse.
    /// </summary>
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
    [UpdateAfter(typeof(PredictedFixedStepSimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    public partial class ManualProjectileSimulationSystem : SystemBase
    {
        /// <summary>
        /// One queued hit. SweepJob gets the queue's parallel writer, then ServerHitsJob or
        /// ClientHitsJob receives the queue in the same update. Impulse is planar, like the XY-only
        /// projectile motion.
        /// </summary>
        internal struct Hit
        {
            public Entity Projectile;
            public Entity Target;
            public float3 Position;
            public float2 Impulse;
            public float Damage;
            public byte ReceivesDamage;
        }

        /// <summary>
        /// Persistent so it lives across updates. It is allocated in OnCreate and disposed in
        /// OnDestroy once outstanding jobs complete.
        /// </summary>
        private NativeQueue<Hit> hits;
        /// <summary>
        /// Largest motion that MeasureMotionJob finds this update, which is then passed to
        /// SweepJob.
        /// </summary>
        private NativeReference<float> maximumMotion;

        [BurstCompile]
        [WithAll(typeof(PhysicsCollider), typeof(Simulate))]
        internal partial struct MeasureMotionJob : IJobEntity
        {
            public NativeReference<float> Maximum;
            private void Execute(
                in LocalTransform pose,
                in PhysicsBodyStartPosition start,
                in CollisionRadius radius)
            {
                // Angle between the current and start rotations. abs treats q and -q as the same
                // rotation, and saturate stops floating error above 1 from making acos return NaN.
                float rotationDistance =
                    2f * math.acos(math.saturate(math.abs(math.dot(pose.Rotation, start.Rotation))));
                // Adds the translation to the chord that a point at the collider radius sweeps
                // when rotated, 2r·sin(θ/2). For example, θ = π/3 and r = 1 give 1, plus a 0.5
                // move gives 1.5. A negative radius counts as 0. This running maximum over
                // entities is why the job is scheduled single-threaded.
                Maximum.Value = math.max(Maximum.Value,
                    math.distance(pose.Position, start.Value) +
                    2f * math.max(0f, radius.Value) * math.sin(rotationDistance * .5f));
            }
        }

        [BurstCompile]
        [WithAll(typeof(ProjectileTag), typeof(Simulate))]
        internal partial struct MoveJob : IJobEntity
        {
            public NetworkTick Tick;
            public float DeltaTime;
            private void Execute(
                ref LocalTransform pose,
                ref ProjectilePreviousPosition previous,
                ref ProjectileLifetime lifetime,
                in ProjectileVelocity velocity,
                in ManualProjectileState manual)
            {
                // Skips disabled or finished projectiles, and those whose shot tick is not older
                // than the server tick, so a projectile does not move on the tick it was fired.
                if (manual.Enabled == 0 || manual.Finished != 0 ||
                    !Tick.IsNewerThan(manual.ShotTick))
                    return;
                // Stored before moving, so the previous and current positions bound this tick's
                // travel.
                previous.Value = pose.Position;
                // Velocity is 2D and Z stays unchanged. For example, velocity (10, 0) at DeltaTime
                // 0.02 moves 0.2 along X.
                pose.Position += new float3(velocity.Value * DeltaTime, 0f);
                // Not clamped here, so it can drop below zero.
                lifetime.Remaining -= DeltaTime;
            }
        }

        protected override void OnCreate()
        {
            // These gate the update so the GetSingleton calls in OnUpdate find their singletons.
            RequireForUpdate<NetworkTime>();
            RequireForUpdate<PhysicsWorldSingleton>();
            RequireForUpdate<InteractionRulesConfig>();
            hits = new NativeQueue<Hit>(Allocator.Persistent);
            maximumMotion = new NativeReference<float>(Allocator.Persistent);
        }

        protected override void OnDestroy()
        {
            // Scheduled jobs may still reference the queue and the reference. Completing them
            // first keeps disposal from freeing memory in use.
            Dependency.Complete();
            hits.Dispose();
            maximumMotion.Dispose();
        }

        protected override void OnUpdate()
        {
            NetworkTime time = SystemAPI.GetSingleton<NetworkTime>();
            // Partial prediction ticks are skipped, so projectiles advance and hits are gathered
            // only on full ticks.
            if (time.IsPartialTick)
                return;
            // Each job chains on the previous Dependency, which fixes the order: clear, measure,
            // move, sweep, then apply hits.
            Dependency = new ClearJob { Hits = hits, Maximum = maximumMotion }
                .Schedule(Dependency);
            Dependency = new MeasureMotionJob { Maximum = maximumMotion }
                .Schedule(Dependency);
            // Parallel scheduling works here because each projectile writes only its own
            // components.
            Dependency = new MoveJob { Tick = time.ServerTick, DeltaTime = SystemAPI.Time.DeltaTime }
                .ScheduleParallel(Dependency);
            PhysicsWorld physics = SystemAPI.GetSingleton<PhysicsWorldSingleton>()
                .PhysicsWorld;
            GameplayWeaponQuery query = new()
            {
                World = physics.CollisionWorld,
                Transforms = SystemAPI.GetComponentLookup<LocalTransform>(true),
                Starts = SystemAPI.GetComponentLookup<PhysicsBodyStartPosition>(true),
                Healths = SystemAPI.GetComponentLookup<Health>(true),
                Blockers = SystemAPI.GetComponentLookup<ProjectileBlockerTag>(true),
                Suppressed = SystemAPI.GetComponentLookup<GameplaySuppressed>(true),
                Owners = SystemAPI.GetComponentLookup<ActorOwner>(true),
                Teams = SystemAPI.GetComponentLookup<TeamId>(true),
                Categories = SystemAPI.GetComponentLookup<InteractionCategoryId>(true),
                Rules = SystemAPI.GetSingleton<InteractionRulesConfig>(),
                IncludeTargetMotion = true
            };
            // Runs after MoveJob, so it sees the moved positions. Its lookups are read-only, so
            // parallel instances can share them.
            Dependency = new SweepJob
            {
                Query = query,
                Tick = time.ServerTick,
                Maximum = maximumMotion,
                SourceOwners = SystemAPI.GetComponentLookup<ProjectileSourceOwner>(true),
                Hits = hits.AsParallelWriter()
            }.ScheduleParallel(Dependency);
            // The server job gets the damage and hit event buffers, the debris state and a command
            // buffer. Returning keeps the client job from also draining the queue here.
            if (World.IsServer())
            {
                ServerHitsJob server = new()
                {
                    Hits = hits,
                    Accumulators = SystemAPI.GetComponentLookup<WeaponImpulseAccumulator>(),
                    DamageEvents = SystemAPI.GetSingletonBuffer<DamageEvent>(),
                    HitEvents = SystemAPI.GetSingletonBuffer<HitEvent>(),
                    DebrisHits = SystemAPI.GetComponentLookup<DebrisHitState>(),
                    ProjectileShots = SystemAPI.GetComponentLookup<ManualProjectileState>(true),
                    Definitions = SystemAPI.GetComponentLookup<GameplayDefinitionId>(true),
                    Teams = SystemAPI.GetComponentLookup<TeamId>(true)
                };
                var commandSystem = SystemAPI.GetSingleton<
                    EndSimulationEntityCommandBufferSystem.Singleton>();
                // Entity changes are recorded and played back by the end-of-simulation command
                // buffer system instead of being made inside the job.
                server.Commands = commandSystem.CreateCommandBuffer(World.Unmanaged);
                Dependency = server.Schedule(Dependency);
                return;
            }
            // On the predicting client, hits feed only the impulse accumulators, with Simulate
            // passed as a read-only lookup.
            Dependency = new ClientHitsJob
            {
                Hits = hits,
                Accumulators = SystemAPI.GetComponentLookup<WeaponImpulseAccumulator>(),
                Simulated = SystemAPI.GetComponentLookup<Simulate>(true)
            }.Schedule(Dependency);
        }
    }
}
