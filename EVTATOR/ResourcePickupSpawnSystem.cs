/*
 * Turns queued resource-drop requests into pickup entities. It reads the balance-config singleton,
 * the singleton request buffer and the end-of-simulation command buffer. Each request yields up to
 * a capped number of pickups around its position, each stamped with the request's visual id,
 * per-pickup value, preferred owner and a lifetime from the config. The entities are created only
 * when that command buffer plays back, so systems later in this frame cannot see them.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Converts queued resource-drop requests into world pickup entities on the server.
    /// The number of pickups per request is capped by the balance config.
    /// Runs after the asteroid drop requests are emitted and before the asteroid spawner.
    /// Pickups are created through the end-of-simulation command buffer.
    /// </summary>
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = false)]
    [UpdateAfter(typeof(AsteroidResourceDropRequestSystem))]
    [UpdateBefore(typeof(AsteroidSpawnerSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
    [BurstCompile]
    public partial struct ResourcePickupSpawnSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system does not update until all four of these singletons exist, which keeps the
            // singleton lookups in OnUpdate from failing.
            state.RequireForUpdate<CombatEventStreamTag>();
            state.RequireForUpdate<ResourceDropRequest>();
            state.RequireForUpdate<GameplayBalanceConfig>();
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            GameplayBalanceConfig config = SystemAPI.GetSingleton<GameplayBalanceConfig>();
            // A negative config cap is treated as 0, and a cap of 0 turns spawning off for the
            // whole update.
            int maximumPickupsPerDrop = math.max(0, config.MaximumResourcePickupsPerDrop);
            if (maximumPickupsPerDrop == 0)
            {
                return;
            }

            DynamicBuffer<ResourceDropRequest> requests = SystemAPI.GetSingletonBuffer<ResourceDropRequest>();
            EntityCommandBuffer ecb = SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>()
                .CreateCommandBuffer(state.WorldUnmanaged);

            for (int requestIndex = 0; requestIndex < requests.Length; requestIndex++)
            {
                ResourceDropRequest request = requests[requestIndex];
                // The count is clamped to between 0 and the cap. With a cap of 5, a count of 7
                // gives 5 and a count of -2 gives 0, so that request is skipped.
                int spawnCount = math.min(math.max(0, request.Count), maximumPickupsPerDrop);
                if (request.PickupPrefab == Entity.Null || request.ValuePerPickup <= 0 || spawnCount <= 0)
                {
                    continue;
                }

                for (int pickupIndex = 0; pickupIndex < spawnCount; pickupIndex++)
                {
                    Entity pickup = ecb.Instantiate(request.PickupPrefab);
                    // The 2D scatter offset is applied on X and Y only, with z set to 0, so
                    // pickups spread in a plane around the request position.
                    float2 offset = ResourcePickupMath.GetScatterOffset(
                        pickupIndex, spawnCount, request.ScatterRadius, request.RandomSeed);
                    ecb.SetComponent(pickup, LocalTransform.FromPosition(request.Position + new float3(offset, 0f)));
                    ecb.SetComponent(pickup, new ResourcePickup
                    {
                        VisualDefinitionId = request.VisualDefinitionId,
                        Value = request.ValuePerPickup,
                    });
                    ecb.SetComponent(pickup, new ResourcePickupTarget
                    {
                        PreferredOwner = request.PreferredOwner,
                        InitialClaimPending = 1,
                    });
                    // A negative configured lifetime becomes 0.
                    ecb.SetComponent(pickup, new ResourcePickupLifetime
                    {
                        RemainingSeconds = math.max(0f, config.ResourcePickupLifetimeSeconds),
                    });
                }
            }
        }
    }
}
