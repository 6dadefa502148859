/*
 * Copies each owner's rotation onto its tagged weapons on the server, after aim rotation is set
 * and before weapons fire, so firing uses this frame's aim.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(AimRotationSystem))]
    [UpdateBefore(typeof(WeaponFireSystem))]
    public partial struct FollowOwnerRotationSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<FollowOwnerRotation>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var ownerLookup = SystemAPI.GetComponentLookup<LocalTransform>(true);

            foreach (var (weaponTransform, owner) in
                     SystemAPI.Query<RefRW<LocalTransform>, RefRO<WeaponOwner>>()
                         .WithAll<WeaponTag, FollowOwnerRotation>())
            {
                // Weapons whose owner entity no longer exists or has no LocalTransform are skipped
                // and keep their previous rotation.
                if (!ownerLookup.TryGetComponent(owner.ValueRO.Value, out var ownerTransform))
                    continue;

                // Only rotation is copied; the weapon's position and scale stay as they were.
                weaponTransform.ValueRW.Rotation = ownerTransform.Rotation;
            }
        }
    }
}
