/*
 * Moves each queried projectile on the server by its planar velocity every frame, saving the old
 * position first, and counts down its lifetime. Projectiles with ManualProjectileState enabled are
 * skipped, so they neither move nor age. Expired projectiles are destroyed through the
 * end-of-simulation command buffer, not immediately.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(WeaponFireSystem))]
    public partial struct ProjectileMovementSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // OnUpdate fetches this singleton with GetSingleton, which needs exactly one to exist.
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();
            state.RequireForUpdate<ProjectileTag>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var deltaTime = state.WorldUnmanaged.Time.DeltaTime;
            var ecbSingleton = SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>();
            var ecb = ecbSingleton.CreateCommandBuffer(state.WorldUnmanaged);

            foreach (var (transform, previousPosition, velocity, lifetime, entity) in
                     SystemAPI.Query<RefRW<LocalTransform>, RefRW<ProjectilePreviousPosition>, RefRO<ProjectileVelocity>, RefRW<ProjectileLifetime>>()
                         .WithAll<ProjectileTag, ProjectileVelocity>()
                         .WithEntityAccess())
            {
                // An enabled manual state skips the whole body, including the lifetime countdown.
                if (state.EntityManager.HasComponent<ManualProjectileState>(entity))
                {
                    var manualState = state.EntityManager.GetComponentData<ManualProjectileState>(entity);
                    if (manualState.Enabled != 0)
                    {
                        continue;
                    }
                }

                // Saved before moving, so this pair spans exactly this frame's step.
                previousPosition.ValueRW.Value = transform.ValueRO.Position;
                // Velocity is two-component, and z is appended as zero: velocity (4, 2) with
                // deltaTime 0.5 adds (2, 1, 0).
                transform.ValueRW.Position += new float3(velocity.ValueRO.Value * deltaTime, 0f);

                lifetime.ValueRW.Remaining -= deltaTime;
                if (lifetime.ValueRO.Remaining <= 0f)
                {
                    // Deferred until playback, so the entity keeps this frame's final move.
                    ecb.DestroyEntity(entity);
                }
            }
        }
    }
}
