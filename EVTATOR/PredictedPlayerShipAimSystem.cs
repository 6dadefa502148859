/*
 * Every fixed step after physics, on server and client, turns each simulated player ship toward
 * its input aim point at a capped rate. It then stores the share of the maximum turn rate that was
 * used in the ship's thrust state. The job runs in parallel per entity.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(PhysicsSystemGroup))]
    public partial struct PredictedPlayerShipAimSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Storing the returned handle makes later systems wait for this job.
            state.Dependency = new AimJob
            {
                DeltaTime = state.WorldUnmanaged.Time.DeltaTime
            }.ScheduleParallel(state.Dependency);
        }

        [BurstCompile]
        [WithAll(typeof(ShipTag), typeof(Simulate))]
        [WithNone(typeof(GameplaySuppressed), typeof(AiShipTag))]
        internal partial struct AimJob : IJobEntity
        {
            public float DeltaTime;

            void Execute(ref LocalTransform transform, in NetworkPlayerInput input, in RotationSpeed rotationSpeed,
                ref ShipThrustState thrust)
            {
                // Kept before the overwrite, because the ratio needs both old and new rotations.
                quaternion priorRotation = transform.Rotation;
                // Aiming is planar, so the position's z is ignored.
                float2 toAim = input.AimWorldPosition - transform.Position.xy;
                quaternion nextRotation = AimRotationMath.RotateToward(
                    priorRotation,
                    toAim,
                    rotationSpeed.RadiansPerSecond,
                    DeltaTime);

                transform.Rotation = nextRotation;
                // The ratio is derived from the rotation actually applied, not the requested one.
                thrust.Angular = AimRotationMath.CalculateAppliedAngularRateRatio(
                    priorRotation,
                    nextRotation,
                    rotationSpeed.RadiansPerSecond,
                    DeltaTime);
            }
        }
    }
}
