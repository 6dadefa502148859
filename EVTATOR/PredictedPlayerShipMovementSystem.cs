/*
 * Steers player-controlled ships once per fixed simulation step. A parallel job passes each ship's
 * planar velocity, move input, rotation and configs to ShipMovementMath, writes back the new
 * velocity, and stores a thrust value for visuals. It runs before the physics group, so physics
 * applies the new velocity in the same step.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR {
    /// <summary>同一の移動処理をサーバーとクライアントの両ワールドで動かす。</summary>
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateBefore(typeof(PhysicsSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    [BurstCompile]
    public partial struct PredictedPlayerShipMovementSystem : ISystem {
        public void OnCreate(ref SystemState state) {
            // Updates are skipped until both components exist, because GetSingleton in OnUpdate
            // needs the config singleton to be present.
            state.RequireForUpdate<NetworkPlayerInput>();
            state.RequireForUpdate<ShipMovementGlobalConfig>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state) {
            state.Dependency = new MoveJob {
                DeltaTime = state.WorldUnmanaged.Time.DeltaTime,
                GlobalConfig = SystemAPI.GetSingleton<ShipMovementGlobalConfig>(),
            }.ScheduleParallel(state.Dependency);
        }

        [BurstCompile]
        [WithAll(typeof(ShipTag), typeof(Simulate))]
        [WithNone(typeof(Disabled), typeof(GameplaySuppressed), typeof(AiShipTag))]
        internal partial struct MoveJob : IJobEntity {
            /// <summary>
            /// This is the fixed-step delta, because the system updates inside the fixed-step
            /// group.
            /// </summary>
            public float DeltaTime;
            public ShipMovementGlobalConfig GlobalConfig;

            void Execute(
                in LocalTransform transform,
                in NetworkPlayerInput input,
                ref PhysicsVelocity velocity,
                in ShipMovementConfig config,
                ref ShipThrustState thrust)
            {
                var step = ShipMovementMath.CalculateStep(
                    velocity.Linear.xy,
                    input.Move,
                    transform.Rotation,
                    config,
                    GlobalConfig,
                    DeltaTime);

                // Only x and y are replaced, so the z part of linear velocity keeps its value.
                velocity.Linear.xy = step.Velocity;
                // Thrust is computed from step.Velocity, the velocity after this step, not from
                // the velocity read on entry.
                thrust.Linear =
                    ShipMovementMath.CalculateVisualLocalThrust(
                        input.Move,
                        transform.Rotation,
                        step.Velocity,
                        config,
                        GlobalConfig);
            }
        }
    }
}
