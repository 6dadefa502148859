/*
 * Each client update, this system finds the single local player ship and decides, for each nearby
 * asteroid and neutral debris ghost, whether it should be predicted or interpolated, then queues
 * conversion requests on the prediction switching queues. Asteroids also move between physics
 * worlds: newly active ones go to PhysicsWorldIndex 0, and inactive ones that are no longer
 * predicted go to index 1. Two parallel jobs make the choices and fill the wake and sleep lists
 * plus a queue of debris with no applied snapshot. After the jobs complete, the main thread
 * decides for that debris from raw snapshot data and then applies the shared component changes.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(GhostSimulationSystemGroup))]
    [UpdateAfter(typeof(GhostReceiveSystem))]
    [UpdateBefore(typeof(GhostPredictionSwitchingSystem))]
    [CreateAfter(typeof(GhostCollectionSystem))]
    [CreateAfter(typeof(GhostReceiveSystem))]
    public partial struct ClientNearbyPhysicsPredictionSystem : ISystem
    {
        /// <summary>
        /// Asteroids that became active this update, filled in parallel by SelectAsteroidJob and
        /// moved to physics world 0 afterwards; the list is persistent and cleared each update.
        /// </summary>
        private NativeList<Entity> wakeRequests;
        /// <summary>
        /// Asteroids that went inactive while not predicted, filled in parallel and moved to
        /// physics world 1 afterwards.
        /// </summary>
        private NativeList<Entity> sleepRequests;

        /// <summary>
        /// Used only to count asteroids so both lists have enough capacity for AddNoResize. It does
        /// not exclude SwitchPredictionSmoothing as the job does, so its count is never below the
        /// number of entities the job visits.
        /// </summary>
        private EntityQuery asteroidQuery;
        /// <summary>
        /// Debris whose snapshot has not been applied yet, so its components do not hold received
        /// values. SelectDebrisJob fills this queue and SelectFreshDebris drains it on the main
        /// thread.
        /// </summary>
        private NativeQueue<Entity> freshDebris;
        /// <summary>
        /// Reads component values straight out of a ghost's snapshot history, for debris whose
        /// components are not applied yet.
        /// </summary>
        private SnapshotDataLookupHelper snapshots;

        public void OnCreate(ref SystemState state)
        {
            // GetSingletonEntity throws unless exactly one matching entity exists; the CreateAfter
            // attributes order this system's creation after the systems that own these singletons.
            snapshots = new SnapshotDataLookupHelper(
                ref state,
                SystemAPI.QueryBuilder().WithAll<GhostCollection>().WithOptions(EntityQueryOptions.IncludeSystems).Build().GetSingletonEntity(),
                SystemAPI.QueryBuilder().WithAll<SpawnedGhostEntityMap>().WithOptions(EntityQueryOptions.IncludeSystems).Build().GetSingletonEntity());
            // OnUpdate fetches both singletons directly, so updates are skipped until they exist.
            state.RequireForUpdate<GhostPredictionSwitchingQueues>();
            state.RequireForUpdate<AsteroidSimulationInterestConfig>();
            // The starting capacity of 128 is grown in OnUpdate to the asteroid count when needed.
            wakeRequests = new NativeList<Entity>(128, Allocator.Persistent);
            sleepRequests = new NativeList<Entity>(128, Allocator.Persistent);
            freshDebris = new NativeQueue<Entity>(Allocator.Persistent);
            asteroidQuery = SystemAPI.QueryBuilder()
                .WithAll<
                    AsteroidTag,
                    GhostInstance,
                    PhysicsCollider,
                    LocalTransform,
                    PhysicsVelocity,
                    CollisionRadius,
                    AsteroidPhysicsState>()
                .Build();
        }

        public void OnDestroy(ref SystemState state)
        {
            if (freshDebris.IsCreated)
            {
                freshDebris.Dispose();
            }

            if (wakeRequests.IsCreated)
            {
                wakeRequests.Dispose();
            }

            if (sleepRequests.IsCreated)
            {
                sleepRequests.Dispose();
            }
        }

        public void OnUpdate(ref SystemState state)
        {
            // localNetworkId stays 0 when there is no local connection or it has no NetworkId yet.
            // The ship loop rejects ids at or below 0, so no owner is found in that case.
            var localConnectionQuery = SystemAPI.QueryBuilder()
                .WithAll<LocalConnection>()
                .WithOptions(EntityQueryOptions.IncludeSystems)
                .Build();
            var localNetworkId = 0;
            if (localConnectionQuery.TryGetSingletonEntity<LocalConnection>(out var localConnection)
                && SystemAPI.HasComponent<NetworkId>(localConnection))
            {
                localNetworkId = SystemAPI.GetComponent<NetworkId>(localConnection).Value;
            }

            var ownerCount = 0;
            var ownerEntity = Entity.Null;
            var ownerPosition = float3.zero;
            var ownerVelocity = float3.zero;
            var ownerViewSize = 0f;
            var ownerWeaponRange = 0f;
            var ownerCollisionRadius = 0f;

            // The loop keeps the last ship that passes the check and counts all of them.
            foreach (var (transform, velocity, viewSize, radius, owner, entity) in SystemAPI
                .Query<
                    RefRO<LocalTransform>,
                    RefRO<PhysicsVelocity>,
                    RefRO<ShipViewSize>,
                    RefRO<CollisionRadius>,
                    RefRO<GhostOwner>>()
                .WithAll<ShipTag, GhostOwnerIsLocal>()
                .WithNone<GameplaySuppressed>()
                .WithEntityAccess())
            {
                if (localNetworkId <= 0 || owner.ValueRO.NetworkId != localNetworkId)
                {
                    continue;
                }

                ownerEntity = entity;
                ownerPosition = transform.ValueRO.Position;
                ownerVelocity = velocity.ValueRO.Linear;
                ownerViewSize = viewSize.ValueRO.Value;
                ownerCollisionRadius = radius.ValueRO.Value;
                ownerCount++;
            }

            // Only exactly one ship counts as an owner. With zero or two matches HasOwner is
            // false, so every asteroid and debris ghost evaluates to not predicted, and currently
            // predicted ones are queued to become interpolated.
            if (ownerCount == 1)
            {
                // The weapon range is the largest EffectiveWeaponRange among weapons owned by the
                // ship. For example, ranges 40 and 65 give 65, and no weapons leave it at 0.
                foreach (var (weaponOwner, range) in SystemAPI.Query<RefRO<WeaponOwner>, RefRO<EffectiveWeaponRange>>())
                {
                    if (weaponOwner.ValueRO.Value == ownerEntity)
                    {
                        ownerWeaponRange = math.max(ownerWeaponRange, range.ValueRO.Value);
                    }
                }
            }

            var queues = SystemAPI.GetSingletonRW<GhostPredictionSwitchingQueues>();
            var predictedLookup = SystemAPI.GetComponentLookup<PredictedGhost>(true);
            // The jobs use AddNoResize, which cannot grow a list, so capacity must cover every
            // asteroid the job might add before scheduling.
            var asteroidCount = asteroidQuery.CalculateEntityCount();
            if (wakeRequests.Capacity < asteroidCount)
            {
                wakeRequests.Capacity = asteroidCount;
            }

            if (sleepRequests.Capacity < asteroidCount)
            {
                sleepRequests.Capacity = asteroidCount;
            }

            // Clear keeps the capacity set above.
            wakeRequests.Clear();
            sleepRequests.Clear();

            new SelectAsteroidJob
            {
                Queues = queues.ValueRW,
                Predicted = predictedLookup,
                Config = SystemAPI.GetSingleton<AsteroidSimulationInterestConfig>(),
                WakeRequests = wakeRequests.AsParallelWriter(),
                SleepRequests = sleepRequests.AsParallelWriter(),
                HasOwner = ownerCount == 1,
                OwnerPosition = ownerPosition,
                OwnerVelocity = ownerVelocity,
                OwnerViewSize = ownerViewSize,
                OwnerWeaponRange = ownerWeaponRange,
                OwnerCollisionRadius = ownerCollisionRadius,
            }.ScheduleParallel();

            new SelectDebrisJob
            {
                Queues = queues.ValueRW,
                Predicted = predictedLookup,
                Snapshots = SystemAPI.GetComponentLookup<SnapshotData>(true),
                FreshDebris = freshDebris.AsParallelWriter(),
                HasOwner = ownerCount == 1,
                OwnerPosition = ownerPosition,
                OwnerVelocity = ownerVelocity,
                ViewSize = ownerViewSize,
            }.ScheduleParallel();

            // The jobs write freshDebris and both lists, which the main thread reads next; the
            // shared component changes below are structural and need the jobs finished.
            state.Dependency.Complete();
            // Debris with no applied snapshot is decided here because reading snapshot history
            // needs the EntityManager and the snapshot helper.
            SelectFreshDebris(
                ref state,
                queues.ValueRW,
                ownerCount == 1,
                ownerPosition,
                ownerVelocity,
                ownerViewSize);
            // Setting a shared component moves each listed entity into a chunk for that physics
            // world index.
            if (!wakeRequests.IsEmpty)
            {
                state.EntityManager.SetSharedComponent(
                    wakeRequests.AsArray(),
                    new PhysicsWorldIndex(0));
            }

            if (!sleepRequests.IsEmpty)
            {
                state.EntityManager.SetSharedComponent(
                    sleepRequests.AsArray(),
                    new PhysicsWorldIndex(1));
            }
        }

        private void SelectFreshDebris(
            ref SystemState state,
            GhostPredictionSwitchingQueues queues,
            bool hasOwner,
            float3 ownerPosition,
            float3 ownerVelocity,
            float viewSize)
        {
            // Returning early skips refreshing the snapshot helper when there is nothing to read.
            if (freshDebris.IsEmpty())
            {
                return;
            }

            // The helper must be refreshed before creating a lookup in each update.
            snapshots.Update(ref state);
            var snapshotLookup = snapshots.CreateSnapshotBufferLookup();
            while (freshDebris.TryDequeue(out var entity))
            {
                // Only entities with SnapshotData are enqueued, so this read has a component to
                // find.
                var snapshot = state.EntityManager.GetComponentData<SnapshotData>(entity);
                if (!state.EntityManager.HasBuffer<SnapshotDataBuffer>(entity))
                {
                    continue;
                }

                var buffer = state.EntityManager.GetBuffer<SnapshotDataBuffer>(entity, true);
                // The latest index must lie inside the history buffer. For example, with a buffer
                // length of 640 and a SnapshotSize of 64 there are 10 slots, so LatestIndex 0 to 9
                // passes and 10 is skipped. A zero size is rejected before the division.
                if (snapshot.SnapshotSize <= 0
                    || snapshot.LatestIndex < 0
                    || snapshot.LatestIndex >= buffer.Length / snapshot.SnapshotSize)
                {
                    continue;
                }

                var ghostType = state.EntityManager.GetComponentData<GhostInstance>(entity).ghostType;
                // Each of transform, velocity and radius must be readable from the latest
                // snapshot; if any read fails, the debris is left as it is this update.
                if (!snapshotLookup.TryGetComponentDataFromSnapshotHistory(
                        ghostType,
                        ref buffer,
                        out LocalTransform transform,
                        snapshot.LatestIndex)
                    || !snapshotLookup.TryGetComponentDataFromSnapshotHistory(
                        ghostType,
                        ref buffer,
                        out PhysicsVelocity velocity,
                        snapshot.LatestIndex)
                    || !snapshotLookup.TryGetComponentDataFromSnapshotHistory(
                        ghostType,
                        ref buffer,
                        out CollisionRadius radius,
                        snapshot.LatestIndex))
                {
                    continue;
                }

                var wasPredicted = state.EntityManager.HasComponent<PredictedGhost>(entity);
                // This is the same decision SelectDebrisJob makes, but it uses snapshot values in
                // place of the unapplied components.
                var shouldBePredicted = hasOwner
                    && NearbyPhysicsPredictionMath.ShouldPredict(
                        transform.Position - ownerPosition,
                        velocity.Linear - ownerVelocity,
                        viewSize,
                        radius.Value,
                        wasPredicted);
                if (shouldBePredicted == wasPredicted)
                {
                    continue;
                }

                // Debris switched here uses a zero transition duration, while the jobs use 0.1
                // seconds.
                var request = new ConvertPredictionEntry
                {
                    TargetEntity = entity,
                    TransitionDurationSeconds = 0,
                };
                if (shouldBePredicted)
                {
                    queues.ConvertToPredictedQueue.Enqueue(request);
                }
                else
                {
                    queues.ConvertToInterpolatedQueue.Enqueue(request);
                }
            }
        }

        [BurstCompile]
        [WithAll(typeof(GhostInstance), typeof(PhysicsCollider), typeof(AsteroidTag))]
        [WithNone(typeof(SwitchPredictionSmoothing))]
        internal partial struct SelectAsteroidJob : IJobEntity
        {
            /// <summary>
            /// This is passed in by value from the singleton; the job enqueues conversion requests
            /// on its queues.
            /// </summary>
            public GhostPredictionSwitchingQueues Queues;
            [ReadOnly] public ComponentLookup<PredictedGhost> Predicted;
            public AsteroidSimulationInterestConfig Config;
            public NativeList<Entity>.ParallelWriter WakeRequests;
            public NativeList<Entity>.ParallelWriter SleepRequests;
            public bool HasOwner;
            public float3 OwnerPosition;
            public float3 OwnerVelocity;
            public float OwnerViewSize;
            public float OwnerWeaponRange;
            public float OwnerCollisionRadius;

            private void Execute(
                Entity entity,
                in LocalTransform transform,
                in PhysicsVelocity velocity,
                in CollisionRadius radius,
                ref AsteroidPhysicsState physicsState)
            {
                // A nonzero IsActive marks an asteroid this system has placed in physics world 0.
                var wasPhysics = physicsState.IsActive != 0;
                var wasPredicted = Predicted.HasComponent(entity);
                // Without a single owner ship, every asteroid is judged inactive.
                var shouldBeActive = HasOwner
                    && AsteroidSimulationInterestMath.ShouldBeActive(
                        transform.Position - OwnerPosition,
                        velocity.Linear - OwnerVelocity,
                        OwnerViewSize,
                        OwnerWeaponRange,
                        OwnerCollisionRadius,
                        radius.Value,
                        wasPhysics,
                        in Config);

                // A wake request is added only on the inactive-to-active transition, and the flag
                // is set at once so later updates do not wake it again.
                if (shouldBeActive && !wasPhysics)
                {
                    physicsState.IsActive = 1;
                    WakeRequests.AddNoResize(entity);
                }

                // Prediction requests depend only on whether PredictedGhost matches the decision,
                // independent of the physics transition above.
                if (shouldBeActive != wasPredicted)
                {
                    var request = new ConvertPredictionEntry
                    {
                        TargetEntity = entity,
                        TransitionDurationSeconds = 0.1f,
                    };
                    if (shouldBeActive)
                    {
                        Queues.ConvertToPredictedQueue.Enqueue(request);
                    }
                    else
                    {
                        Queues.ConvertToInterpolatedQueue.Enqueue(request);
                    }
                }

                // An asteroid that is still predicted stays in physics world 0. For example, if it
                // is predicted and active but should no longer be active, it is queued to become
                // interpolated here and only put to sleep on a later update once PredictedGhost is
                // gone.
                if (!shouldBeActive && !wasPredicted && wasPhysics)
                {
                    physicsState.IsActive = 0;
                    SleepRequests.AddNoResize(entity);
                }
            }
        }

        [BurstCompile]
        [WithAll(typeof(GhostInstance), typeof(PhysicsCollider), typeof(NeutralDebrisTag))]
        [WithNone(typeof(SwitchPredictionSmoothing))]
        internal partial struct SelectDebrisJob : IJobEntity
        {
            /// <summary>
            /// These are the same shared owner values as in the asteroid job, without the weapon
            /// range or the interest config.
            /// </summary>
            public GhostPredictionSwitchingQueues Queues;
            [ReadOnly] public ComponentLookup<PredictedGhost> Predicted;
            [ReadOnly] public ComponentLookup<SnapshotData> Snapshots;
            public NativeQueue<Entity>.ParallelWriter FreshDebris;
            public bool HasOwner;
            public float3 OwnerPosition;
            public float3 OwnerVelocity;
            public float ViewSize;

            private void Execute(
                Entity entity,
                in LocalTransform transform,
                in PhysicsVelocity velocity,
                in CollisionRadius radius)
            {
                // An invalid AppliedTick means no snapshot has reached this entity's components,
                // so its transform and velocity are not meaningful yet. Entities without
                // SnapshotData skip this check.
                if (Snapshots.TryGetComponent(entity, out var snapshot) && !snapshot.AppliedTick.IsValid)
                {
                    FreshDebris.Enqueue(entity);
                    return;
                }

                var wasPredicted = Predicted.HasComponent(entity);
                // The current prediction state is passed in along with the relative position and
                // velocity.
                var shouldBePredicted = HasOwner
                    && NearbyPhysicsPredictionMath.ShouldPredict(
                        transform.Position - OwnerPosition,
                        velocity.Linear - OwnerVelocity,
                        ViewSize,
                        radius.Value,
                        wasPredicted);
                // If the current state already matches the decision, no request is queued.
                if (shouldBePredicted == wasPredicted)
                {
                    return;
                }

                var request = new ConvertPredictionEntry
                {
                    TargetEntity = entity,
                    TransitionDurationSeconds = 0.1f,
                };
                if (shouldBePredicted)
                {
                    Queues.ConvertToPredictedQueue.Enqueue(request);
                }
                else
                {
                    Queues.ConvertToInterpolatedQueue.Enqueue(request);
                }
            }
        }
    }
}
