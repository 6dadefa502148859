using EVTATOR;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Gameplay-owned warp entry motion: moves the ship along the arrival
    /// tangent while warp entry is active.
    /// </summary>
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateBefore(typeof(PredictedSimulationSystemGroup))]
    public partial struct WarpEntryMovementSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach (var (entryRef, transformRef, inputRef, velocityRef, thrustRef, suppressRef)
                in SystemAPI.Query<
                        RefRW<WarpEntryState>,
                        RefRW<LocalTransform>,
                        RefRW<ShipMovementInput>,
                        RefRW<Unity.Physics.PhysicsVelocity>,
                        RefRW<ShipThrustState>,
                        EnabledRefRW<GameplaySuppressed>>()
                    .WithAll<ShipTag>()
                    .WithNone<ShipTerminalState>())
            {
                // Ships whose warp entry is inactive are left untouched.
                if (!entryRef.ValueRO.IsActive)
                    continue;

                var entry = entryRef.ValueRO;
                float speed = entry.SectorSpeed;
                float3 desiredVelocity = entry.ArrivalTangent * speed;

                // Position is stepped by hand using the entry's own DeltaTime: tangent (0,0,1),
                // speed 200, DeltaTime 0.05 moves the ship 10 units along z.
                transformRef.ValueRW.Position += desiredVelocity * entry.DeltaTime;

                // Input is cleared here, ahead of the predicted simulation group, so no steering,
                // boost or autopilot applies during entry.
                inputRef.ValueRW.MoveAxes = float2.zero;
                inputRef.ValueRW.BoostPurpose = ShipBoostPurpose.None;
                inputRef.ValueRW.BoostInputEdge = false;
                inputRef.ValueRW.BoostReleaseEdge = false;
                inputRef.ValueRW.AutopilotEnabled = false;

                // Zeroed so physics adds no motion on top of the manual step.
                velocityRef.ValueRW.Linear = float3.zero;
                velocityRef.ValueRW.Angular = float3.zero;

                thrustRef.ValueRW.PreviousMoveState = ThrustState.Idle;
                thrustRef.ValueRW.MoveState = ThrustState.Idle;
                thrustRef.ValueRW.ShortageState = ThrustShortageState.None;
            }
        }
    }
}
