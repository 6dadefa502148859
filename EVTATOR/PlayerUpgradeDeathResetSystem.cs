/*
 * Wipes a player's upgrades when their actor is destroyed, in the server or default world, after
 * PlayerLevelSystem and ServerPlayerUpgradeSystem. For each Player destruction event it follows
 * the actor's ActorOwner to the owning entity. It clears that owner's PlayerUpgradeRank buffer,
 * sets UnspentPoints to the current Level and increments ResetVersion.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PlayerLevelSystem))]
    [UpdateAfter(typeof(ServerPlayerUpgradeSystem))]
    public partial struct PlayerUpgradeDeathResetSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CombatEventStreamTag>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var events = SystemAPI.GetSingletonBuffer<DestructionEvent>();
            var entityManager = state.EntityManager;
            // Tracks handled actors so that a duplicate event for the same actor resets only once;
            // capacity stays at least 1 even with no events. The check is per actor, so two actors
            // sharing an owner reset that owner twice.
            using var handledActors = new NativeParallelHashSet<Entity>(math.max(1, events.Length), Allocator.Temp);
            for (var i = 0; i < events.Length; i++)
            {
                var destructionEvent = events[i];
                var actor = destructionEvent.DestroyedEntity;
                if (destructionEvent.TargetKind != DestructionTargetKind.Player || actor == Entity.Null || !entityManager.Exists(actor) || !handledActors.Add(actor) || !entityManager.HasComponent<ActorOwner>(actor)) continue;
                var owner = entityManager.GetComponentData<ActorOwner>(actor).Value;
                if (owner == Entity.Null || !entityManager.Exists(owner) || !entityManager.HasComponent<PlayerLevelState>(owner) || !entityManager.HasComponent<PlayerUpgradeRank>(owner)) continue;
                var ranks = entityManager.GetBuffer<PlayerUpgradeRank>(owner);
                ranks.Clear();
                var level = entityManager.GetComponentData<PlayerLevelState>(owner);
                // Refunds everything: an owner at level 5 ends with 5 unspent points and no ranks,
                // whatever was spent before.
                level.UnspentPoints = level.Level;
                level.ResetVersion++;
                entityManager.SetComponentData(owner, level);
            }
        }
    }
}
