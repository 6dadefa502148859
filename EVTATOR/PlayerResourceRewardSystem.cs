/*
 * Applies each destroyed player ship's resource loss and its killer's reward to per-owner
 * balances. Balances of every entity with ActorResources are snapshotted into one map, and changes
 * build up in a second map with the same keys. Each qualifying destruction event is charged
 * against its owner and written back with the amounts it moved. Only after all events are read are
 * the summed changes applied, clamped, and reflected in peak statistics.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Applies authoritative death-loss and kill-transfer resources once per destroyed ship.
    /// Running after destruction and before asteroid spawning makes the economic consequence
    /// land in the same tick.
    /// </summary>
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(DeathSystem))]
    [UpdateBefore(typeof(AsteroidSpawnerSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
    public partial struct PlayerResourceRewardSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system does not update until both singletons exist, so the singleton reads below
            // can assume them.
            state.RequireForUpdate<CombatEventStreamTag>();
            state.RequireForUpdate<GameplayBalanceConfig>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            DynamicBuffer<DestructionEvent> events = SystemAPI.GetSingletonBuffer<DestructionEvent>(false);
            // With no destruction events this tick there is nothing to charge, so no balances or
            // statistics change.
            if (events.IsEmpty)
            {
                return;
            }

            GameplayBalanceConfig balance = SystemAPI.GetSingleton<GameplayBalanceConfig>();
            // The entity count sizes both balance maps, and math.max keeps each capacity at least
            // one when the count is zero.
            int count = SystemAPI.QueryBuilder().WithAll<ActorResources>().Build().CalculateEntityCount();
            using NativeParallelHashMap<Entity, int> initial = new NativeParallelHashMap<Entity, int>(math.max(1, count), Allocator.Temp);
            using NativeParallelHashMap<Entity, long> deltas = new NativeParallelHashMap<Entity, long>(math.max(1, count), Allocator.Temp);
            using NativeParallelHashSet<Entity> sessions = new NativeParallelHashSet<Entity>(math.max(1, events.Length), Allocator.Temp);

            foreach (var (resources, entity) in SystemAPI.Query<RefRO<ActorResources>>().WithEntityAccess())
            {
                // Losses are computed from this start-of-tick balance, so two deaths charged to
                // one owner in a tick use the same base rather than compounding. Negative balances
                // count as zero.
                initial.TryAdd(entity, math.max(0, resources.ValueRO.Value));
                // Seeding a zero delta here limits AddDelta to entities that hold ActorResources.
                deltas.TryAdd(entity, 0L);
            }

            ComponentLookup<ActorOwner> owners = SystemAPI.GetComponentLookup<ActorOwner>(true);
            ComponentLookup<TeamId> teams = SystemAPI.GetComponentLookup<TeamId>(true);
            ComponentLookup<ActorResources> resourcesLookup = SystemAPI.GetComponentLookup<ActorResources>(false);
            ComponentLookup<PlayerSessionMatchStatistics> statistics = SystemAPI.GetComponentLookup<PlayerSessionMatchStatistics>(false);
            for (int index = 0; index < events.Length; index++)
            {
                DestructionEvent evt = events[index];
                // Only player ships destroyed by damage count. Adding the destroyed entity to the
                // set means a ship reported twice is charged once. The victim's balance is looked
                // up through its owner entity.
                if (evt.TargetKind != DestructionTargetKind.Player ||
                    evt.Reason != DestructionReason.Damage ||
                    evt.DestroyedEntity == Entity.Null ||
                    !sessions.Add(evt.DestroyedEntity) ||
                    !owners.TryGetComponent(evt.DestroyedEntity, out ActorOwner victimOwner) ||
                    victimOwner.Value == Entity.Null ||
                    !initial.TryGetValue(victimOwner.Value, out int victimBalance))
                {
                    continue;
                }

                int loss = PlayerDeathResourceMath.CalculateLoss(
                    victimBalance,
                    balance.MaximumDeathResourceLossPercent,
                    balance.DeathResourceFullRiskThreshold,
                    balance.DeathResourceLossExponent,
                    balance.MinimumDeathResourceLoss);
                // A zero loss leaves the event unchanged and grants no transfer.
                if (loss <= 0)
                {
                    continue;
                }

                AddDelta(deltas, victimOwner.Value, -loss);
                // The amounts are kept on the event for the death telemetry that reads it later.
                evt.LostResources = loss;
                Entity killerSession = evt.SourceOwner;
                // The killer is rewarded only when IsEnemySession passes, so self-kills and
                // same-team kills still cost the victim but pay nobody.
                if (IsEnemySession(killerSession, victimOwner.Value, initial, teams))
                {
                    int reward = PlayerDeathResourceMath.CalculateTransfer(loss, balance.KillerTransferPercent);
                    AddDelta(deltas, killerSession, reward);
                    evt.TransferredResources = reward;
                }
                // The event was read as a copy, so the recorded amounts reach the buffer only
                // through this write.
                events[index] = evt;
            }

            foreach (var (resources, entity) in SystemAPI.Query<RefRO<ActorResources>>().WithEntityAccess())
            {
                // Entities whose deltas cancel out or stay zero are not written.
                if (!deltas.TryGetValue(entity, out long delta) || delta == 0)
                {
                    continue;
                }

                // Summing in long avoids int overflow. For example, 2,000,000,000 plus 500,000,000
                // gives 2,500,000,000, which the next step clamps to int.MaxValue.
                long result = resources.ValueRO.Value + delta;
                ActorResources updated = resources.ValueRO;
                updated.Value = result <= 0 ? 0 : result >= int.MaxValue ? int.MaxValue : (int)result;
                // The query reads resources as read-only, so the write goes through the writable
                // lookup.
                resourcesLookup[entity] = updated;
                // The peak only ever rises, and only for entities that carry session statistics.
                if (statistics.TryGetComponent(entity, out PlayerSessionMatchStatistics session) && updated.Value > session.PeakResources)
                {
                    session.PeakResources = updated.Value;
                    statistics[entity] = session;
                }
            }
        }

        /// <summary>
        /// A kill counts as enemy only when the killer is another owner that holds resources and
        /// both owners carry different non-zero TeamId values. Team zero never counts as an enemy.
        /// </summary>
        private static bool IsEnemySession(Entity killer, Entity victim, NativeParallelHashMap<Entity, int> initialBalances, ComponentLookup<TeamId> teams)
        {
            return killer != Entity.Null &&
                killer != victim &&
                initialBalances.ContainsKey(killer) &&
                teams.TryGetComponent(killer, out TeamId killerTeam) &&
                teams.TryGetComponent(victim, out TeamId victimTeam) &&
                killerTeam.Value != 0 &&
                victimTeam.Value != 0 &&
                killerTeam.Value != victimTeam.Value;
        }

        private static void AddDelta(NativeParallelHashMap<Entity, long> deltas, Entity session, long value)
        {
            // A reward for an owner that is absent from the map is silently dropped.
            if (deltas.TryGetValue(session, out long current))
            {
                deltas[session] = current + value;
            }
        }
    }
}
