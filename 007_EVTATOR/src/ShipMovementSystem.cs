using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;
using Unity.Physics.Systems;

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
            // The system only updates once an entity with ShipMovementInput and one with
            // ShipMovementGlobalConfig both exist, so update code can rely on both.
            state.RequireForUpdate<ShipMovementInput>();
            state.RequireForUpdate<ShipMovementGlobalConfig>();
        }
    }
}
