/*
 * Each server frame, copies the owner's AimTargetPosition onto weapons marked CopyOwnerAimTarget,
 * after mounts are resolved and before aim directions are derived from targets. Weapons with
 * AutomaticWeaponControl are left untouched.
 */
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

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // A single read-write lookup serves both to read the owner's target and to write the
            // weapon's own, so the query does not need RefRW.
            var ownerAims = SystemAPI.GetComponentLookup<AimTargetPosition>();
            // A turret under automatic control is aimed by AiWeaponAimSystem instead.
            foreach (var (owner, entity) in SystemAPI.Query<RefRO<WeaponOwner>>()
                         .WithAll<CopyOwnerAimTarget, AimTargetPosition>()
                         .WithNone<AutomaticWeaponControl>()
                         .WithEntityAccess())
            {
                // If the owner has no AimTargetPosition, the weapon keeps its previous target.
                if (ownerAims.TryGetComponent(owner.ValueRO.Value, out AimTargetPosition ownerAim))
                {
                    ownerAims[entity] = ownerAim;
                }
            }
        }
    }
}
