/*
 * Runs on the server each fixed step for every ship not marked GameplaySuppressed, except
 * player-input ships without AiShipTag. For each one it projects the planar position one step
 * ahead and passes it to GameFieldBoundaryMath.CalculateVelocity with the GameFieldConfig
 * singleton's settings. Any changed planar velocity is written back before physics integrates it.
 */
using Unity.Collections;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    // Enforces the hard game-field boundary after ship movement and before physics runs. The next position is
    // projected from the current velocity, and the velocity is adjusted when that position reaches the return band.
    [BurstCompile]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(ShipMovementSystem))]
    [UpdateBefore(typeof(PhysicsSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct ShipBoundarySystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Update is skipped until a ShipTag entity and a GameFieldConfig exist, which keeps
            // GetSingleton in OnUpdate from failing.
            state.RequireForUpdate<ShipTag>();
            state.RequireForUpdate<GameFieldConfig>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            GameFieldConfig fieldConfig = SystemAPI.GetSingleton<GameFieldConfig>();
            // The loop reads NetworkPlayerInput through a lookup on the main thread, so scheduled
            // jobs touching it must finish first.
            state.EntityManager.CompleteDependencyBeforeRO<NetworkPlayerInput>();
            float deltaTime = state.WorldUnmanaged.Time.DeltaTime;
            ComponentLookup<NetworkPlayerInput> inputLookup = SystemAPI.GetComponentLookup<NetworkPlayerInput>(true);
            ComponentLookup<AiShipTag> aiLookup = SystemAPI.GetComponentLookup<AiShipTag>(true);

            foreach ((RefRW<LocalTransform> localTransform, RefRW<PhysicsVelocity> physicsVelocity, Entity entity)
                in SystemAPI.Query<
                    RefRW<LocalTransform>,
                    RefRW<PhysicsVelocity>>()
                    .WithAll<ShipTag>()
                    .WithNone<GameplaySuppressed>()
                    .WithEntityAccess())
            {
                // Ships with player input that are not AI-controlled are left untouched here.
                if (inputLookup.HasComponent(entity) && !aiLookup.HasComponent(entity))
                    continue;
                float3 linearVelocity = physicsVelocity.ValueRO.Linear;
                // The boundary works only in the XY plane, so the Z component of position and
                // velocity is ignored.
                float2 velocity = linearVelocity.xy;
                float2 position = localTransform.ValueRO.Position.xy;
                // Example: position (10, 0), velocity (4, 0) and deltaTime 0.5 give a projected
                // position of (12, 0).
                float2 projectedPosition = position + velocity * deltaTime;
                float2 clampedVelocity = GameFieldBoundaryMath.CalculateVelocity(
                    projectedPosition,
                    velocity,
                    fieldConfig.FieldSize,
                    fieldConfig.ReturnBandWidth,
                    fieldConfig.OutwardVelocityDampingExponent,
                    fieldConfig.ReturnAcceleration,
                    deltaTime);

                // An exact comparison skips the write when nothing changed, and only x and y are
                // replaced, so linear Z velocity is kept.
                if (!math.all(clampedVelocity == velocity))
                    physicsVelocity.ValueRW.Linear.xy = clampedVelocity;
            }
        }
    }
}
