/*
 * Each predicted simulation tick, before the fixed-step physics group runs, copies the position
 * and rotation from LocalTransform into PhysicsBodyStartPosition for every simulated entity with a
 * collider. It runs first in the predicted group on both client and server, as one parallel job
 * with no shared state.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup), OrderFirst = true)]
    [UpdateBefore(typeof(PredictedFixedStepSimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [BurstCompile]
    public partial struct PredictedPhysicsStartSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            new CaptureJob().ScheduleParallel();
        }

        [BurstCompile]
        [WithAll(typeof(PhysicsCollider), typeof(Simulate))]
        internal partial struct CaptureJob : IJobEntity
        {
            private void Execute(in LocalTransform pose, ref PhysicsBodyStartPosition start)
            {
                // Position and rotation are both recorded, so the stored pose is the one from
                // before the fixed-step group steps.
                start.Value = pose.Position;
                start.Rotation = pose.Rotation;
            }
        }
    }
}
