/*
 * Each server simulation frame, counts down the remaining lifetime of every entity carrying debris
 * lifetime, health and the neutral debris tag, and queues its destruction through the
 * end-of-simulation command buffer once the timer reaches zero. Debris whose health has dropped to
 * zero or below gets its timer cut to a short cleanup delay first.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(HealthSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct DebrisLifetimeSystem : ISystem
    {
        private const float DestroyedCleanupDelaySeconds = 0.75f;
        
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Without this requirement, the singleton lookup in OnUpdate would throw when no
            // command buffer system exists.
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            float deltaTime = state.WorldUnmanaged.Time.DeltaTime;

            EntityCommandBuffer ecb = SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>().CreateCommandBuffer(state.WorldUnmanaged);

            foreach ((RefRW<DebrisLifetime> debris, RefRO<Health> health, Entity entity) in SystemAPI
                         .Query<RefRW<DebrisLifetime>, RefRO<Health>>()
                         .WithAll<NeutralDebrisTag>()
                         .WithEntityAccess())
            {
                // If something (e.g. a weapon) drove the debris to 0, allow quick cleanup.
                if (health.ValueRO.Current <= 0)
                {
                    // Taking the minimum keeps a shorter timer: 5 s left becomes 0.75 s, while 0.3
                    // s stays 0.3 s.
                    debris.ValueRW.Remaining = math.min(debris.ValueRO.Remaining, DestroyedCleanupDelaySeconds);
                }

                debris.ValueRW.Remaining -= deltaTime;
                if (debris.ValueRO.Remaining <= 0)
                {
                    // Destruction is deferred until the buffer plays back at the end of
                    // simulation.
                    ecb.DestroyEntity(entity);
                }
            }
        }
    }
}
