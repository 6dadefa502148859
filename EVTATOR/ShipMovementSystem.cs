/*
 * Each fixed server step sets the planar velocity of ships that have movement input and config and
 * are not suppressed, skipping ships with player input but no AI tag. CalculateStep derives the
 * new velocity from current velocity, input, rotation and per-ship and global config. Ships with a
 * thrust state also get a visual thrust computed from the same values.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Core high-level ship handling runs in the server's fixed-step simulation
    /// before Unity Physics consumes PhysicsVelocity this frame.
    /// </summary>
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateBefore(typeof(PhysicsSystemGroup))]
    public partial struct ShipMovementSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Both requirements must be met before OnUpdate runs, which also guards the singleton
            // read below.
            state.RequireForUpdate<ShipMovementInput>();
            state.RequireForUpdate<ShipMovementGlobalConfig>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            float deltaTime = SystemAPI.Time.DeltaTime;
            var globalConfig = SystemAPI.GetSingleton<ShipMovementGlobalConfig>();
            // These read-only lookups only test whether a component is present, for the skip
            // check.
            var playerInputs = SystemAPI.GetComponentLookup<NetworkPlayerInput>(true);
            var aiShips = SystemAPI.GetComponentLookup<AiShipTag>(true);
            // This lookup is writable because thrust state is optional and not part of the query.
            var thrusts = SystemAPI.GetComponentLookup<ShipThrustState>();
            foreach (var (input, config, transform, velocity, entity) in SystemAPI
                         .Query<RefRO<ShipMovementInput>, RefRO<ShipMovementConfig>, RefRO<LocalTransform>, RefRW<PhysicsVelocity>>()
                         .WithNone<GameplaySuppressed>()
                         .WithEntityAccess())
            {
                // Player ships are stepped from their command by PredictedPlayerShipMovementSystem;
                // bots, drones and carrier drones move here from ShipMovementInput.
                if (playerInputs.HasComponent(entity) && !aiShips.HasComponent(entity))
                {
                    // An entity with both player input and an AI tag is not skipped and moves
                    // here.
                    continue;
                }

                var step = ShipMovementMath.CalculateStep(
                    velocity.ValueRO.Linear.xy,
                    input.ValueRO.Value,
                    transform.ValueRO.Rotation,
                    config.ValueRO,
                    globalConfig,
                    deltaTime);
                // Only x and y are replaced, so the z of linear velocity and the angular velocity
                // stay unchanged.
                velocity.ValueRW.Linear.xy = step.Velocity;
                if (thrusts.HasComponent(entity))
                {
                    var thrust = thrusts[entity];
                    thrust.Linear = ShipMovementMath.CalculateVisualLocalThrust(
                        input.ValueRO.Value, transform.ValueRO.Rotation, step.Velocity, config.ValueRO, globalConfig);
                    // The lookup returns a copy, so the change is lost unless it is written back.
                    thrusts[entity] = thrust;
                }
            }
        }
    }
}
