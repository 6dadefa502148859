/*
 * Each server tick, before fixed-step physics, this system decides which asteroids take part in
 * physics. It first records the largest weapon range per owner entity. It then builds a list of
 * interest sources from ships and defense drones that are not suppressed. A parallel job asks
 * AsteroidSimulationInterestMath whether each asteroid should be active, and queues only the
 * asteroids whose state changes. After the job completes, woken asteroids get PhysicsWorldIndex 0
 * and sleeping ones get index 1.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup), OrderFirst = true)]
    [UpdateBefore(typeof(PredictedFixedStepSimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct ServerAsteroidPhysicsDormancySystem : ISystem
    {
        /// <summary>
        /// Interest sources for the current tick, cleared and rebuilt on every update and read by
        /// the job as an array.
        /// </summary>
        private NativeList<AsteroidSimulationInterestSource> sources;
        /// <summary>
        /// Maps each weapon owner to the largest non-negative effective range among its weapons.
        /// </summary>
        private NativeParallelHashMap<Entity, float> weaponRanges;
        /// <summary>
        /// Filled from parallel job threads with AddNoResize, so capacity must already cover every
        /// asteroid before scheduling.
        /// </summary>
        private NativeList<Entity> wakeRequests;
        private NativeList<Entity> sleepRequests;
        private EntityQuery asteroidQuery;
        private EntityQuery weaponQuery;

        public void OnCreate(ref SystemState state)
        {
            // The system stays idle until the config singleton exists, so GetSingleton in OnUpdate
            // has a value to read.
            state.RequireForUpdate<AsteroidSimulationInterestConfig>();
            sources = new NativeList<AsteroidSimulationInterestSource>(16, Allocator.Persistent);
            weaponRanges = new NativeParallelHashMap<Entity, float>(32, Allocator.Persistent);
            wakeRequests = new NativeList<Entity>(128, Allocator.Persistent);
            sleepRequests = new NativeList<Entity>(128, Allocator.Persistent);
            // Same component set the job matches through its Execute parameters and WithAll, so
            // its count bounds how many entities can request a change.
            asteroidQuery = SystemAPI.QueryBuilder()
                .WithAll<AsteroidTag, PhysicsCollider, LocalTransform, PhysicsVelocity, CollisionRadius, AsteroidPhysicsState>()
                .Build();
            weaponQuery = SystemAPI.QueryBuilder()
                .WithAll<WeaponOwner, EffectiveWeaponRange>()
                .Build();
        }

        public void OnDestroy(ref SystemState state)
        {
            // Guards against disposing containers that were never allocated.
            if (sources.IsCreated) sources.Dispose();
            if (weaponRanges.IsCreated) weaponRanges.Dispose();
            if (wakeRequests.IsCreated) wakeRequests.Dispose();
            if (sleepRequests.IsCreated) sleepRequests.Dispose();
        }

        public void OnUpdate(ref SystemState state)
        {
            int weaponCount = weaponQuery.CalculateEntityCount();
            // The number of distinct owners can't exceed the number of weapons, so this capacity
            // fits every entry added below.
            if (weaponRanges.Capacity < weaponCount)
                weaponRanges.Capacity = weaponCount;
            weaponRanges.Clear();

            foreach (var (owner, range) in SystemAPI.Query<RefRO<WeaponOwner>, RefRO<EffectiveWeaponRange>>())
            {
                Entity parent = owner.ValueRO.Value;
                // Negative ranges become 0. An owner with weapons of range 300 and 450 ends up
                // with 450.
                float effectiveRange = math.max(0f, range.ValueRO.Value);
                if (!weaponRanges.TryGetValue(parent, out float existing))
                {
                    weaponRanges.TryAdd(parent, effectiveRange);
                }
                else if (effectiveRange > existing)
                {
                    weaponRanges[parent] = effectiveRange;
                }
            }

            sources.Clear();

            foreach (var (transform, velocity, viewSize, radius, entity) in SystemAPI.Query<RefRO<LocalTransform>, RefRO<PhysicsVelocity>, RefRO<ShipViewSize>, RefRO<CollisionRadius>>()
                .WithAny<ShipTag, DefenseDroneTag>()
                .WithNone<GameplaySuppressed>()
                .WithEntityAccess())
            {
                // A ship or drone with no weapons keeps the default weaponRange of 0.
                weaponRanges.TryGetValue(entity, out float weaponRange);
                sources.Add(new AsteroidSimulationInterestSource
                {
                    Position = transform.ValueRO.Position,
                    Velocity = velocity.ValueRO.Linear,
                    ViewSize = viewSize.ValueRO.Value,
                    WeaponRange = weaponRange,
                    CollisionRadius = radius.ValueRO.Value
                });
            }

            // Each asteroid adds at most one entry to one list, so the asteroid count is a safe
            // capacity for both.
            int expectedCount = asteroidQuery.CalculateEntityCount();
            if (wakeRequests.Capacity < expectedCount) wakeRequests.Capacity = expectedCount;
            if (sleepRequests.Capacity < expectedCount) sleepRequests.Capacity = expectedCount;
            wakeRequests.Clear();
            sleepRequests.Clear();

            state.Dependency = new UpdateDormancyJob
            {
                Sources = sources.AsArray(),
                Config = SystemAPI.GetSingleton<AsteroidSimulationInterestConfig>(),
                WakeRequests = wakeRequests.AsParallelWriter(),
                SleepRequests = sleepRequests.AsParallelWriter()
            }.ScheduleParallel(state.Dependency);

            // The lists are read on the main thread just below, so the job must finish first.
            state.Dependency.Complete();

            if (!wakeRequests.IsEmpty)
                state.EntityManager.SetSharedComponent(wakeRequests.AsArray(), new PhysicsWorldIndex());
            if (!sleepRequests.IsEmpty)
                state.EntityManager.SetSharedComponent(sleepRequests.AsArray(), new PhysicsWorldIndex { Value = 1 });
        }

        [BurstCompile]
        [WithAll(typeof(AsteroidTag), typeof(PhysicsCollider))]
        internal partial struct UpdateDormancyJob : IJobEntity
        {
            /// <summary>
            /// Marked read-only so all job threads can read the sources at the same time.
            /// </summary>
            [ReadOnly]
            public NativeArray<AsteroidSimulationInterestSource> Sources;
            public AsteroidSimulationInterestConfig Config;
            public NativeList<Entity>.ParallelWriter WakeRequests;
            public NativeList<Entity>.ParallelWriter SleepRequests;

            private void Execute(
                Entity entity,
                in LocalTransform transform,
                in PhysicsVelocity velocity,
                in CollisionRadius radius,
                ref AsteroidPhysicsState physicsState)
            {
                // The current state is passed to ShouldBeActive so the decision can depend on it.
                bool isCurrentlyActive = physicsState.IsActive != 0;
                bool shouldBeActive = AsteroidSimulationInterestMath.ShouldBeActive(
                    ref Sources,
                    transform.Position,
                    velocity.Linear,
                    radius.Value,
                    isCurrentlyActive,
                    ref Config);

                // Asteroids that keep their state produce no request, which keeps both lists
                // small.
                if (shouldBeActive == isCurrentlyActive) return;

                // The flag is updated here in the job, so next tick compares against the new state
                // even though the world index changes only after completion.
                physicsState.IsActive = (byte)(shouldBeActive ? 1 : 0);
                if (shouldBeActive)
                    WakeRequests.AddNoResize(entity);
                else
                    SleepRequests.AddNoResize(entity);
            }
        }
    }
}
