/*
 * Runs on the server each frame, after predicted simulation and before
 * AimDirectionFromTargetSystem, so aiming sees updated weapon transforms. It moves each tagged
 * weapon to its owner's position plus a 2D mount offset rotated by the owner's rotation. If the
 * weapon has a relative rotation, the weapon's rotation also follows the owner.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// 무장 부모 엔티티 Transform에 로컬 마운트 오프셋을 매 프레임 반영합니다.
    /// </summary>
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PredictedSimulationSystemGroup))]
    [UpdateBefore(typeof(AimDirectionFromTargetSystem))]
    public partial struct WeaponMountSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system is skipped while no entity has WeaponTag.
            state.RequireForUpdate<WeaponTag>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            ComponentLookup<LocalTransform> localTransforms = SystemAPI.GetComponentLookup<LocalTransform>(true);
            ComponentLookup<WeaponRelativeRotation> relativeRotations = SystemAPI.GetComponentLookup<WeaponRelativeRotation>(true);

            foreach ((
                RefRW<LocalTransform> weaponTransform,
                RefRO<WeaponOwner> weaponOwner,
                RefRO<WeaponMountOffset> mountOffset,
                Entity weapon)
                in SystemAPI.Query<
                    RefRW<LocalTransform>,
                    RefRO<WeaponOwner>,
                    RefRO<WeaponMountOffset>>()
                    .WithAll<WeaponTag>()
                    .WithEntityAccess())
            {
                // Weapons reported active by ManualKineticPrediction keep their current transform
                // this frame.
                if (ManualKineticPrediction.IsActiveWeapon(state.EntityManager, weapon))
                {
                    continue;
                }

                // If the owner has no LocalTransform, the weapon keeps its last position.
                if (!localTransforms.TryGetComponent(weaponOwner.ValueRO.Value, out LocalTransform ownerTransform))
                {
                    continue;
                }

                weaponTransform.ValueRW.Position = CalculatePosition(in ownerTransform, mountOffset.ValueRO.Value);
                // Without WeaponRelativeRotation the weapon's rotation is left unchanged and only
                // its position follows the owner.
                if (relativeRotations.TryGetComponent(weapon, out WeaponRelativeRotation relativeRotation))
                {
                    weaponTransform.ValueRW.Rotation = math.mul(ownerTransform.Rotation, relativeRotation.Value);
                }
            }
        }

        private static float3 CalculatePosition(
            in LocalTransform ownerTransform,
            float2 localOffset)
        {
            // The offset lies in the XY plane with z = 0. Example: an owner at the origin, rotated
            // 90° about Z, with offset (1, 0) gives (0, 1, 0).
            return ownerTransform.Position + math.mul(
                ownerTransform.Rotation,
                new float3(localOffset, 0f));
        }
    }
}
