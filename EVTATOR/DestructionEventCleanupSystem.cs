/*
 * Empties the singleton hit, destruction and resource-drop event buffers first in each server
 * simulation frame, before projectile movement, so events written during the frame are seen within
 * it and never carry over.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateBefore(typeof(ProjectileMovementSystem))]
    public partial struct DestructionEventCleanupSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CombatEventStreamTag>();
            // Update runs only once both of these exist; the hit and destruction buffers are not
            // required here, and GetSingletonBuffer throws unless exactly one of each exists.
            state.RequireForUpdate<ResourceDropRequest>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var hitEvents = SystemAPI.GetSingletonBuffer<HitEvent>();
            hitEvents.Clear();

            var destructionEvents = SystemAPI.GetSingletonBuffer<DestructionEvent>();
            destructionEvents.Clear();

            var resourceDropRequests = SystemAPI.GetSingletonBuffer<ResourceDropRequest>();
            resourceDropRequests.Clear();
        }
    }
}
