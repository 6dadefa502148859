/*
 * For each AI agent on the server, this spends its upgrade points on random upgrades and may
 * advance its ship through the upgrade tree to a child variant. When the variant changes and a
 * ship is alive, that ship is swapped for a new one; otherwise any new upgrades are applied to the
 * existing ship. All random choices come from a seed stored in AiAgent, which is written back each
 * update so the sequence continues across frames. Shared config buffers live on the
 * PlayerUpgradeConfig singleton entity.
 */
using EVTATOR;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PlayerUpgradeDeathResetSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct AiAgentProgressionSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<AiAgent>();
            state.RequireForUpdate<PlayerUpgradeConfig>();
            state.RequireForUpdate<ShipPrefabVariant>();
            state.RequireForUpdate<ShipUpgradeEdge>();
            state.RequireForUpdate<ShipUpgradeLevel>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var entityManager = state.EntityManager;
            var configEntity = SystemAPI.GetSingletonEntity<PlayerUpgradeConfig>();

            // Agents are copied into a temporary array first because the loop spawns and destroys
            // entities, and those structural changes would break live query iteration.
            using var agents = SystemAPI.QueryBuilder()
                .WithAll<AiAgent, PlayerLevelState, PlayerUpgradeRank, TeamId>()
                .Build()
                .ToEntityArray(Allocator.Temp);

            for (var agentIndex = 0; agentIndex < agents.Length; agentIndex++)
            {
                // Buffers are fetched again for every agent because ReplaceLiveShip makes
                // structural changes, which invalidate DynamicBuffer handles obtained earlier.
                var configs = entityManager.GetBuffer<PlayerUpgradeConfig>(configEntity);
                var variants = entityManager.GetBuffer<ShipPrefabVariant>(configEntity);
                var edges = entityManager.GetBuffer<ShipUpgradeEdge>(configEntity);
                var levels = entityManager.GetBuffer<ShipUpgradeLevel>(configEntity);
                var agent = agents[agentIndex];
                var aiAgent = entityManager.GetComponentData<AiAgent>(agent);
                var level = entityManager.GetComponentData<PlayerLevelState>(agent);
                var rankBuffer = entityManager.GetBuffer<PlayerUpgradeRank>(agent);
                // Unity.Mathematics Random rejects a zero seed, so a stored zero is mapped to 1
                // first.
                var random = new Random(NormalizeSeed(aiAgent.ProgressionRandomState));

                var upgraded = false;
                // Spends repeatedly until TrySpendRandom returns false; upgraded records whether
                // at least one spend succeeded.
                while (PlayerUpgradeRules.TrySpendRandom(ref level, rankBuffer, configs, ref random))
                {
                    upgraded = true;
                }

                var replacementVariant = default(ShipPrefabVariant);
                var replaceShip = false;
                var overridesShip = entityManager.HasComponent<AiAgentShipOverride>(agent);
                // Each pass picks a child of the current definition at the agent's level, so one
                // update can climb several tiers. The walk is capped at variants.Length steps and
                // skipped entirely for agents with AiAgentShipOverride.
                for (var variantIndex = 0; !overridesShip && variantIndex < variants.Length; variantIndex++)
                {
                    if (!ShipUpgradeRules.TrySelectRandomAvailableChild(
                            variants,
                            edges,
                            levels,
                            aiAgent.ShipDefinitionId,
                            level.Level,
                            ref random,
                            out var replacementOption))
                    {
                        // No eligible child remains, so the agent stays on the definition reached
                        // so far.
                        break;
                    }

                    replacementVariant = replacementOption;
                    aiAgent.ShipPrefab = replacementOption.Prefab;
                    aiAgent.ShipDefinitionId = replacementOption.DefinitionId;
                    replaceShip = true;
                }

                // Saving the advanced generator state keeps the next update from repeating the
                // same draws.
                aiAgent.ProgressionRandomState = NormalizeSeed(random.state);
                entityManager.SetComponentData(agent, aiAgent);
                entityManager.SetComponentData(agent, level);
                // Without a live ship, only the new prefab and definition saved above change.
                if (replaceShip && aiAgent.Ship != Entity.Null && entityManager.Exists(aiAgent.Ship))
                {
                    aiAgent.Ship = ReplaceLiveShip(
                        entityManager,
                        aiAgent.Ship,
                        replacementVariant,
                        agent,
                        entityManager.GetComponentData<TeamId>(agent),
                        configEntity);
                    entityManager.SetComponentData(agent, aiAgent);
                    // After the swap, the agent's goal and targets are cleared and the brain
                    // restarts from Wander.
                    ResetBrain(entityManager, agent);
                }
                else if (upgraded)
                {
                    // Runs only when no swap happened, because ReplaceLiveShip already applies the
                    // ranks to the new ship.
                    PlayerUpgradeApplication.ApplyToShip(entityManager, aiAgent.Ship, rankBuffer, configs);
                }
            }
        }

        private static Entity ReplaceLiveShip(
            EntityManager entityManager,
            Entity currentShip,
            in ShipPrefabVariant variant,
            Entity agent,
            TeamId team,
            Entity configEntity)
        {
            // Only Position.xy is passed to the spawn, so the replacement starts at the old ship's
            // planar position.
            var transform = entityManager.GetComponentData<LocalTransform>(currentShip);
            var replacement = AiAgentPopulationSystem.SpawnShip(
                entityManager,
                variant.Prefab,
                variant.DefinitionId,
                agent,
                team,
                transform.Position.xy);
            PlayerUpgradeApplication.CopyAvatarState(entityManager, currentShip, replacement);
            PlayerUpgradeApplication.ApplyToShip(
                entityManager,
                replacement,
                entityManager.GetBuffer<PlayerUpgradeRank>(agent),
                entityManager.GetBuffer<PlayerUpgradeConfig>(configEntity));
            // The old ship is destroyed last because its transform and avatar state are read
            // first.
            entityManager.DestroyEntity(currentShip);
            return replacement;
        }

        /// <summary>
        /// Does nothing for agents without AiShipBrainState.
        /// </summary>
        private static void ResetBrain(EntityManager entityManager, Entity agent)
        {
            if (!entityManager.HasComponent<AiShipBrainState>(agent))
            {
                return;
            }

            var brain = entityManager.GetComponentData<AiShipBrainState>(agent);
            brain.Goal = AiShipGoal.Wander;
            brain.Target = Entity.Null;
            brain.SuppressedTarget = Entity.Null;
            brain.SuppressedUntil = 0;
            brain.HasWanderTarget = 0;
            entityManager.SetComponentData(agent, brain);
        }

        /// <summary>
        /// For example, 0 becomes 1 and 5 stays 5.
        /// </summary>
        private static uint NormalizeSeed(uint seed)
        {
            return seed == 0 ? 1u : seed;
        }
    }
}
