/*
 * Matches predicted projectile ghosts arriving from the server with projectiles the client already
 * spawned locally. It runs after the default classification pass. Each unclassified predicted
 * spawn carrying an enabled ManualProjectileState is paired with a local predicted spawn whose
 * shot key and ghost type match, and disabled shots are demoted to interpolated. Local spawns that
 * were paired are then removed from the predicted spawn list.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel;

namespace EVTATOR {
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(GhostSpawnClassificationSystemGroup))]
    [UpdateAfter(typeof(GhostSpawnClassificationSystem))]
    [CreateAfter(typeof(GhostCollectionSystem))]
    [CreateAfter(typeof(GhostReceiveSystem))]
    public partial struct ManualProjectileClassificationSystem : ISystem {
        /// <summary>
        /// Reads component values straight from raw snapshot data for spawns that have no entity
        /// yet. It needs the ghost collection and spawned-ghost map singletons, which the
        /// CreateAfter ordering makes sure exist in OnCreate.
        /// </summary>
        SnapshotDataLookupHelper snapshots;

        public void OnCreate(ref SystemState state) {
            snapshots = new SnapshotDataLookupHelper(ref state,
                SystemAPI.QueryBuilder().WithAll<GhostCollection>().WithOptions(EntityQueryOptions.IncludeSystems).Build().GetSingletonEntity(),
                SystemAPI.QueryBuilder().WithAll<SpawnedGhostEntityMap>().WithOptions(EntityQueryOptions.IncludeSystems).Build().GetSingletonEntity());
            state.RequireForUpdate<GhostSpawnQueue>();
            state.RequireForUpdate<PredictedGhostSpawnList>();
        }

        public void OnUpdate(ref SystemState state) {
            var spawnBuffers = SystemAPI.QueryBuilder().WithAllRW<GhostSpawnBuffer>()
                .WithOptions(EntityQueryOptions.IncludeSystems).Build().GetSingletonBuffer<GhostSpawnBuffer>(true);
            if (spawnBuffers.Length == 0)
                return;
            // Pending jobs may still touch the buffers that are read and written directly below,
            // so they are completed first.
            state.Dependency.Complete();
            snapshots.Update(ref state);
            var snapshotBuffers = snapshots.CreateSnapshotBufferLookup();
            var predictedSpawns = SystemAPI.QueryBuilder().WithAllRW<PredictedGhostSpawn>()
                .WithOptions(EntityQueryOptions.IncludeSystems).Build().GetSingletonBuffer<PredictedGhostSpawn>();
            var shots = SystemAPI.GetComponentLookup<ManualProjectileState>(true);
            var bySimulated = new NativeHashMap<uint4, PredictedGhostSpawn>(math.max(1, predictedSpawns.Length), Allocator.Temp);
            var claimed = new NativeHashSet<Entity>(math.max(1, predictedSpawns.Length), Allocator.Temp);
            try {
                for (int i = 0; i < predictedSpawns.Length; ++i) {
                    // Only enabled local shots are indexed. On a duplicate key, TryAdd keeps the
                    // first spawn in list order.
                    if (shots.TryGetComponent(predictedSpawns[i].entity, out var shot) && shot.Enabled != 0)
                        bySimulated.TryAdd(Key(shot), predictedSpawns[i]);
                }
                foreach (var (queueSpawns, snapshotData) in SystemAPI.Query<DynamicBuffer<GhostSpawnBuffer>, DynamicBuffer<SnapshotDataBuffer>>()
                    .WithAll<GhostSpawnQueue>()) {
                    var spawns = queueSpawns;
                    for (int spawnIndex = 0; spawnIndex < queueSpawns.Length; ++spawnIndex) {
                        var spawn = queueSpawns[spawnIndex];
                        if (spawn.SpawnType != GhostSpawnBuffer.Type.Predicted || spawn.HasClassifiedPredictedSpawn ||
                            !snapshotBuffers.TryGetComponentDataFromSpawnBuffer<ManualProjectileState>(in spawn, in snapshotData, out var shot))
                            continue;
                        // A disabled shot is not predicted: it becomes interpolated and is marked
                        // classified, so the check above skips it on later updates.
                        if (shot.Enabled == 0) {
                            spawn.SpawnType = GhostSpawnBuffer.Type.Interpolated;
                            spawn.HasClassifiedPredictedSpawn = true;
                            spawns[spawnIndex] = spawn;
                            continue;
                        }
                        // The spawn is marked classified even without a match, so an unmatched
                        // predicted spawn keeps its type and is not examined again.
                        spawn.HasClassifiedPredictedSpawn = true;
                        // A match needs both the same key and the same ghost type. claimed.Add
                        // fails for an entity already given to an earlier spawn, so each local
                        // projectile backs at most one server spawn.
                        if (bySimulated.TryGetValue(Key(shot), out var simulated) &&
                            simulated.ghostType == spawn.GhostType && claimed.Add(simulated.entity))
                            spawn.PredictedSpawnEntity = simulated.entity;
                        spawns[spawnIndex] = spawn;
                    }
                }
                // Walks backwards because RemoveAtSwapBack moves the last element into slot i, and
                // a forward walk would skip that moved entry.
                for (int i = predictedSpawns.Length - 1; i >= 0; --i) {
                    if (claimed.Contains(predictedSpawns[i].entity)) predictedSpawns.RemoveAtSwapBack(i);
                }
            } finally { claimed.Dispose(); bySimulated.Dispose(); }
        }

        /// <summary>
        /// Packs the four values that together identify one shot (network id, mount index, sequence
        /// and shot tick) into a single hash key.
        /// </summary>
        static uint4 Key(ManualProjectileState shot) {
            return new uint4((uint)shot.NetworkId, (uint)shot.MountIndex,
                shot.Sequence, shot.ShotTick.SerializedData);
        }
    }
}
