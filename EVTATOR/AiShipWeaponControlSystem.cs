/*
 * Each server simulation frame, every weapon tagged PlayerWeaponControl whose owner carries
 * AiShipTag is switched from manual to automatic control and made its own input source. Ordering
 * places this after PlayerWeaponControlModeSystem and before AiWeaponTimingInitializationSystem.
 */
using UnityEngine;
using Unity.NetCode;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Burst;
using Unity.Transforms;
using Unity.Physics.Systems;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PlayerWeaponControlModeSystem))]
    [UpdateBefore(typeof(AiWeaponTimingInitializationSystem))]
    public partial struct AiShipWeaponControlSystem : ISystem
    {
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach (var (owner, input, entity) in SystemAPI.Query<RefRO<WeaponOwner>, RefRW<WeaponInputSource>>().WithAll<PlayerWeaponControl>().WithEntityAccess())
            {
                if(SystemAPI.HasComponent<AiShipTag>(owner.ValueRO.Value))
                {
                    SystemAPI.SetComponentEnabled<ManualWeaponControl>(entity, false);
                    SystemAPI.SetComponentEnabled<AutomaticWeaponControl>(entity, true);

                    // The weapon entity becomes its own input source, replacing whatever entity
                    // was stored there before.
                    input.ValueRW.Value = entity;
                }
            }
        }
    }
}
