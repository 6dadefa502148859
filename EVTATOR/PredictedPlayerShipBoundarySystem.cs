/*
 * Each fixed step, before physics, this corrects the planar velocity of player-controlled ships so
 * ships beyond the game field are steered back. It runs in both server and client simulation,
 * after the movement system. It schedules a parallel job with the field config singleton. The job
 * covers simulated ship entities that carry player input and are neither gameplay-suppressed nor
 * AI-controlled.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation |
                       WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateBefore(typeof(PhysicsSystemGroup))]
    [UpdateAfter(typeof(PredictedPlayerShipMovementSystem))]
    public partial struct PredictedPlayerShipBoundarySystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<NetworkPlayerInput>();
            // GetSingleton in OnUpdate depends on this config entity existing.
            state.RequireForUpdate<GameFieldConfig>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Chaining onto state.Dependency orders the job after earlier jobs touching these
            // components.
            state.Dependency = new BoundaryJob
            {
                Field = SystemAPI.GetSingleton<GameFieldConfig>(),
                DeltaTime = state.WorldUnmanaged.Time.DeltaTime
            }.ScheduleParallel(state.Dependency);
        }

        [BurstCompile]
        [WithAll(typeof(ShipTag), typeof(NetworkPlayerInput), typeof(Simulate))]
        [WithNone(typeof(GameplaySuppressed), typeof(AiShipTag))]
        internal partial struct BoundaryJob : IJobEntity
        {
            public GameFieldConfig Field;
            public float DeltaTime;

            void Execute(in LocalTransform transform,
                         ref PhysicsVelocity velocity)
            {
                var previousXY = velocity.Linear.xy;
                // The check uses where integration would place the ship this step, e.g. position
                // (9,0), velocity (20,0), DeltaTime 0.05 gives (10,0).
                var predictedPosition = transform.Position.xy + previousXY * DeltaTime;
                var nextXY = GameFieldBoundaryMath.CalculateVelocity(
                    predictedPosition,
                    previousXY,
                    Field.FieldSize,
                    Field.ReturnBandWidth,
                    Field.OutwardVelocityDampingExponent,
                    Field.ReturnAcceleration,
                    DeltaTime);

                // Only X and Y are replaced; Z velocity is kept.
                velocity.Linear.xy = nextXY;
            }
        }
    }
}
