/*
 * On the server, after the brain system runs, copies each AI actor's intent into its ship movement
 * input and preferred target every frame; the system updates only while some entity has an
 * AiActorIntent.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(AiActorBrainSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct AiActorIntentApplicationSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<AiActorIntent>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Only entities that have all three components are visited.
            foreach (var (intent, movementInput, preferredTarget) in
                     SystemAPI.Query<RefRO<AiActorIntent>, RefRW<ShipMovementInput>, RefRW<PreferredTarget>>())
            {
                // The direction is scaled to length 1, so a length-5 vector becomes a unit vector;
                // a zero vector yields zero rather than NaN.
                movementInput.ValueRW.Value = math.normalizesafe(intent.ValueRO.Movement);
                preferredTarget.ValueRW.Value = intent.ValueRO.PreferredTarget;
            }
        }
    }
}
