using Unity.Entities;
using Unity.Burst;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(WeaponMountSystem))]
    [UpdateBefore(typeof(AimDirectionFromTargetSystem))]
    public partial struct WeaponAimTargetSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system updates only while some entity has CopyOwnerAimTarget.
            state.RequireForUpdate<CopyOwnerAimTarget>();
        }
    }
}
