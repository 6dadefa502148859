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
    /// Gameplay-owned warp entry motion: carries a spawned ship from outside the field to its
    /// endpoint along the warp entry path, then ends the gameplay suppression set at spawn.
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
            double elapsedTime = SystemAPI.Time.ElapsedTime;
            foreach (var (entryRef, transformRef, inputRef, velocityRef, thrustRef, suppressRef)
                in SystemAPI.Query<
                        RefRO<WarpEntryState>,
                        RefRW<LocalTransform>,
                        RefRW<ShipMovementInput>,
                        RefRW<Unity.Physics.PhysicsVelocity>,
                        RefRW<ShipThrustState>,
                        EnabledRefRW<GameplaySuppressed>>()
                    .WithAll<ShipTag>()
                    .WithNone<ShipTerminalState>())
            {
                // Only ships still suppressed by their spawn are in warp entry; the others are
                // left untouched.
                if (!suppressRef.ValueRO)
                    continue;

                var entry = entryRef.ValueRO;
                bool active = WarpEntryMath.IsActive(entry, elapsedTime);
                bool arrived = entry.Duration > 0f && elapsedTime >= entry.StartedAt + entry.Duration;
                if (!active && !arrived)
                    continue;

                // The position follows the eased entry path; for example halfway through the
                // entry time the ship has covered 87.5% of the distance.
                float2 position = active
                    ? WarpEntryMath.EvaluatePosition(entry, elapsedTime)
                    : entry.EndPosition;
                transformRef.ValueRW.Position = new float3(position, transformRef.ValueRO.Position.z);
                transformRef.ValueRW.Rotation = WarpEntryMath.CalculateFacingRotation(
                    entry.StartPosition, entry.EndPosition, transformRef.ValueRO.Rotation);

                // Input is cleared here, ahead of the predicted simulation group, so no steering
                // applies during entry.
                inputRef.ValueRW.Value = float2.zero;

                // Zeroed so physics adds no motion on top of the entry path.
                velocityRef.ValueRW.Linear = float3.zero;
                velocityRef.ValueRW.Angular = float3.zero;

                thrustRef.ValueRW.Linear = float2.zero;
                thrustRef.ValueRW.Angular = 0f;

                // At arrival the ship rests on its endpoint and gameplay takes over.
                if (!active)
                    suppressRef.ValueRW = false;
            }
        }
    }
}
