/*
 * On the server, creates one entity when the system is created. It carries CombatEventStreamTag
 * and the buffers for combat events that other systems reach as singletons. OnUpdate does nothing.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public partial struct CombatEventStreamInitializationSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // This entity satisfies the CombatEventStreamTag requirement that gates the collision
            // systems.
            var entity = state.EntityManager.CreateEntity(typeof(CombatEventStreamTag));
            state.EntityManager.AddBuffer<DamageEvent>(entity);
            state.EntityManager.AddBuffer<CollisionVfxEvent>(entity);
            state.EntityManager.AddBuffer<HitEvent>(entity);
            state.EntityManager.AddBuffer<DestructionEvent>(entity);
            state.EntityManager.AddBuffer<ResourceDropRequest>(entity);
        }

        public void OnUpdate(ref SystemState state)
        {
        }
    }
}
