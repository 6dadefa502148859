/*
 * Each update first zeroes every ship's facing intent, then walks the automatically controlled
 * weapons that follow their owner's rotation. A weapon counts only if its owner is an AI ship
 * carrying the intent, it has a usable target and it is aiming at it. The ship's intent doubles as
 * the running best across query rows, and ShouldReplace compares each candidate against it.
 * Scheduling places this after AiWeaponAimSystem and before AimRotationSystem in the simulation
 * group.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Server-only projection from fixed-weapon aim solutions into the AI ship's facing intent.
    /// The intent is cleared every update; the fixed weapon with the greatest effective range
    /// drives it, and ties use the lowest weapon entity Index/Version.
    /// </summary>
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(AiWeaponAimSystem))]
    [UpdateBefore(typeof(AimRotationSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [BurstCompile]
    public partial struct AiFixedWeaponFacingSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // Without any intent component there is nothing to clear or fill, so the update is
            // skipped.
            state.RequireForUpdate<AiShipFacingIntent>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach (var intent in
                SystemAPI.Query<RefRW<AiShipFacingIntent>>())
            {
                // Resetting leaves a ship with no qualifying weapon this tick at IsActive 0 and a
                // null DrivingWeapon, instead of keeping last tick's aim; ShouldReplace relies on
                // IsActive 0 meaning the slot is empty.
                intent.ValueRW = default;
            }

            var aiShip = SystemAPI.GetComponentLookup<AiShipTag>(true);
            // This lookup is both read and written inside the loop, so a write for one weapon is
            // visible when the next weapon of the same ship is compared.
            var facingIntent = SystemAPI.GetComponentLookup<AiShipFacingIntent>(false);

            foreach (var (ownerReference, runtimeState, intent, targetPosition, effectiveRange, weaponEntity) in
                SystemAPI.Query<
                        RefRO<WeaponOwner>,
                        RefRO<AiRuntimeState>,
                        RefRO<AiIntent>,
                        RefRO<AimTargetPosition>,
                        RefRO<EffectiveWeaponRange>>()
                    .WithAll<AutomaticWeaponControl, FollowOwnerRotation>()
                    .WithEntityAccess())
            {
                Entity shipEntity = ownerReference.ValueRO.Value;
                // Both checks must pass before indexing the lookup by the owner entity.
                if (!aiShip.HasComponent(shipEntity) || !facingIntent.HasComponent(shipEntity))
                {
                    continue;
                }

                if (runtimeState.ValueRO.Target == Entity.Null ||
                    runtimeState.ValueRO.TargetWasUsable == 0 ||
                    intent.ValueRO.AimAtTarget == 0)
                {
                    continue;
                }

                AiShipFacingIntent current = facingIntent[shipEntity];
                // Negative ranges are clamped, so a weapon reporting -5 competes as 0 and ties
                // with a zero-range weapon.
                float candidateRange = math.max(0f, effectiveRange.ValueRO.Value);
                if (!ShouldReplace(in current, candidateRange, weaponEntity))
                {
                    continue;
                }

                facingIntent[shipEntity] = new AiShipFacingIntent
                {
                    AimPoint = targetPosition.ValueRO.Value,
                    DrivingWeapon = weaponEntity,
                    WeaponRange = candidateRange,
                    IsActive = 1
                };
            }
        }

        private static bool ShouldReplace(
            in AiShipFacingIntent current,
            float candidateRange,
            Entity candidateWeapon)
        {
            // Example: with the current range at 300, a candidate at 450 replaces it and one at
            // 200 is dropped.
            if (current.IsActive == 0 || candidateRange > current.WeaponRange)
            {
                return true;
            }

            if (candidateRange < current.WeaponRange)
            {
                return false;
            }

            // Exact range tie: lowest weapon identity (Index/Version) wins.
            // The first query row wins on a complete tie.
            return current.DrivingWeapon == Entity.Null ||
                   candidateWeapon.Index < current.DrivingWeapon.Index ||
                   (candidateWeapon.Index == current.DrivingWeapon.Index &&
                    candidateWeapon.Version < current.DrivingWeapon.Version);
        }
    }
}
