/*
 * Replaces the ship of a resolved session with a variant from the runtime catalog. It first checks
 * the definition, then finds the variant and the level its depth needs, and raises the owner's
 * resources to that level's threshold. Only then does it swap the ship through a human or a bot
 * path. The human path records the prefab in PlayerSessionSpawnState and retargets the
 * connection's CommandTarget; the bot path records it in AiAgent and marks the agent with
 * AiAgentShipOverride. When a live ship exists, both paths copy its avatar state, reapply upgrade
 * ranks from the config, and destroy it only after the replacement exists.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    public static partial class ServerCommandShipHandler
    {
        /// <summary>
        /// Switches a session's ship while keeping its level and upgrades. Both an empty definition
        /// and an unresolved session are reported as NotFound.
        /// </summary>
        public static void Execute(
            EntityManager entityManager,
            Entity request,
            in ServerCommandShipPayload payload,
            Entity configEntity,
            in LevelProgressionConfig progression,
            double completedAt)
        {
            if (payload.DefinitionId.IsEmpty ||
                !ServerCommandTargetResolver.TryResolve(entityManager, payload.TargetSessionId, out ServerCommandTarget target))
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.NotFound,
                    completedAt,
                    "Session or ship definition was not found.");
                return;
            }

            // GetBuffer requires both buffers on the config entity and throws if either is
            // missing.
            DynamicBuffer<ShipPrefabVariant> variants = entityManager.GetBuffer<ShipPrefabVariant>(configEntity);
            DynamicBuffer<ShipUpgradeLevel> levels = entityManager.GetBuffer<ShipUpgradeLevel>(configEntity);
            // Three cases give ShipUnavailable: the definition is not in the catalog, its depth
            // has no level row, or its prefab is Null or destroyed.
            if (!TryResolveVariant(variants, levels, payload.DefinitionId, out ShipPrefabVariant variant, out int requiredLevel) ||
                variant.Prefab == Entity.Null ||
                !entityManager.Exists(variant.Prefab))
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.ShipUnavailable,
                    completedAt,
                    "Requested ship is not available in the runtime catalog.");
                return;
            }

            // The level requirement is applied before the swap, so the new ship is created with
            // resources already at or above the threshold.
            EnsureRequiredLevel(entityManager, in target, requiredLevel, in progression);
            if (target.IsBot)
            {
                SetBotShip(entityManager, in target, in variant, configEntity);
            }
            else
            {
                SetHumanShip(entityManager, in target, in variant, configEntity);
            }
            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Session {payload.TargetSessionId} ship set to {payload.DefinitionId}.");
        }

        /// <summary>
        /// This only raises resources and never lowers them: with a threshold of 500, an owner at
        /// 300 becomes 500 and one at 800 stays at 800. The level is synchronised in both cases. An
        /// owner without ActorResources is left untouched, and so is its level.
        /// </summary>
        private static void EnsureRequiredLevel(
            EntityManager entityManager,
            in ServerCommandTarget target,
            int requiredLevel,
            in LevelProgressionConfig progression)
        {
            if (!entityManager.HasComponent<ActorResources>(target.Owner))
            {
                return;
            }

            var resources = entityManager.GetComponentData<ActorResources>(target.Owner);
            // A root variant passes requiredLevel 0 here, so its threshold comes from level 0.
            int required = LevelProgressionMath.CalculateThreshold(
                requiredLevel,
                progression.MaximumLevel,
                progression.FirstLevelCost,
                progression.GrowthFactor,
                progression.RoundingStep);
            if (resources.Value < required)
            {
                resources.Value = required;
                entityManager.SetComponentData(target.Owner, resources);
            }

            ServerCommandProgressionHandler.SynchronizeLevel(
                entityManager,
                target.Owner,
                resources.Value,
                in progression);
            // A bot gets the owner's resources and level mirrored onto its session entity, as in
            // the resource handler.
            if (target.IsBot)
            {
                entityManager.SetComponentData(target.Session, resources);
                ServerCommandProgressionHandler.SynchronizeLevel(
                    entityManager,
                    target.Session,
                    resources.Value,
                    in progression);
            }
        }

        /// <summary>
        /// The spawn prefab is updated even when there is no live ship; in that case nothing else
        /// changes.
        /// </summary>
        internal static void SetHumanShip(
            EntityManager entityManager,
            in ServerCommandTarget target,
            in ShipPrefabVariant variant,
            Entity configEntity)
        {
            var spawn = entityManager.GetComponentData<PlayerSessionSpawnState>(target.Session);
            spawn.ShipPrefab = variant.Prefab;
            entityManager.SetComponentData(target.Session, spawn);
            if (target.Ship == Entity.Null || !entityManager.Exists(target.Ship))
            {
                return;
            }

            Entity replacement = entityManager.Instantiate(variant.Prefab);
            // Avatar state is copied while the old ship still exists, since it is destroyed only
            // at the end.
            PlayerUpgradeApplication.CopyAvatarState(entityManager, target.Ship, replacement);
            PlayerSessionShipOwnerUtility.Assign(entityManager, replacement, target.Session);
            if (entityManager.HasBuffer<PlayerUpgradeRank>(target.Session) &&
                entityManager.HasBuffer<PlayerUpgradeConfig>(configEntity))
            {
                PlayerUpgradeApplication.ApplyToShip(
                    entityManager,
                    replacement,
                    entityManager.GetBuffer<PlayerUpgradeRank>(target.Session),
                    entityManager.GetBuffer<PlayerUpgradeConfig>(configEntity));
            }
            // The session and then the connection's CommandTarget are pointed at the replacement
            // before the old ship is destroyed.
            entityManager.SetComponentData(target.Session, new PlayerSessionShip { Value = replacement });
            if (entityManager.HasComponent<PlayerSessionConnection>(target.Session))
            {
                Entity connection = entityManager.GetComponentData<PlayerSessionConnection>(target.Session).Value;
                if (connection != Entity.Null &&
                    entityManager.Exists(connection) &&
                    entityManager.HasComponent<CommandTarget>(connection))
                {
                    entityManager.SetComponentData(connection, new CommandTarget
                    {
                        targetEntity = replacement
                    });
                }
            }

            // This runs last, after CopyAvatarState has read from the old ship and all references
            // have moved to the replacement.
            entityManager.DestroyEntity(target.Ship);
        }

        /// <summary>
        /// The bot path differs from the human one in two ways: upgrade ranks and TeamId come from
        /// the agent entity, not the session, and the replacement is spawned through
        /// AiAgentPopulationSystem.
        /// </summary>
        private static void SetBotShip(
            EntityManager entityManager,
            in ServerCommandTarget target,
            in ShipPrefabVariant variant,
            Entity configEntity)
        {
            AiAgent agent = entityManager.GetComponentData<AiAgent>(target.Agent);
            agent.ShipPrefab = variant.Prefab;
            agent.ShipDefinitionId = variant.DefinitionId;
            if (target.Ship != Entity.Null && entityManager.Exists(target.Ship))
            {
                TeamId team = entityManager.GetComponentData<TeamId>(target.Agent);
                // The replacement is spawned at the old ship's x and y position with the agent's
                // team.
                Entity replacement = AiAgentPopulationSystem.SpawnShip(
                    entityManager,
                    variant.Prefab,
                    variant.DefinitionId,
                    target.Agent,
                    team,
                    entityManager.GetComponentData<LocalTransform>(target.Ship).Position.xy);
                PlayerUpgradeApplication.CopyAvatarState(entityManager, target.Ship, replacement);
                if (entityManager.HasBuffer<PlayerUpgradeRank>(target.Agent) &&
                    entityManager.HasBuffer<PlayerUpgradeConfig>(configEntity))
                {
                    PlayerUpgradeApplication.ApplyToShip(
                        entityManager,
                        replacement,
                        entityManager.GetBuffer<PlayerUpgradeRank>(target.Agent),
                        entityManager.GetBuffer<PlayerUpgradeConfig>(configEntity));
                }
                entityManager.DestroyEntity(target.Ship);
                // The agent's and the session's ship references are both moved to the replacement
                // after the old ship is destroyed.
                agent.Ship = replacement;
                entityManager.SetComponentData(target.Session, new PlayerSessionShip { Value = replacement });
            }
            // The AiAgent is written back even without a live ship, so the new prefab and
            // definition id are stored either way.
            entityManager.SetComponentData(target.Agent, agent);
            // The override tag is added only if missing, so repeated ship changes leave a single
            // tag.
            if (!entityManager.HasComponent<AiAgentShipOverride>(target.Agent))
            {
                entityManager.AddComponent<AiAgentShipOverride>(target.Agent);
            }
        }

        /// <summary>
        /// Finds the catalog variant of a definition and the level its depth requires. The root
        /// (depth 0) needs no level; a deeper variant without a level row does not resolve.
        /// </summary>
        internal static bool TryResolveVariant(
            DynamicBuffer<ShipPrefabVariant> variants,
            DynamicBuffer<ShipUpgradeLevel> levels,
            Unity.Collections.FixedString64Bytes definitionId,
            out ShipPrefabVariant variant,
            out int requiredLevel)
        {
            // requiredLevel is set up front so every return path leaves it defined; a root match
            // returns 0.
            requiredLevel = 0;
            for (int index = 0; index < variants.Length; index++)
            {
                variant = variants[index];
                // The first variant with a matching definition id decides the result, and any
                // later variant with the same id is never examined.
                if (!variant.DefinitionId.Equals(definitionId))
                {
                    continue;
                }

                if (variant.Depth <= 0)
                {
                    return true;
                }

                // For example, a depth-2 variant with level rows for depth 1 (level 3) and depth 2
                // (level 7) resolves with requiredLevel 7.
                for (int levelIndex = 0; levelIndex < levels.Length; levelIndex++)
                {
                    if (levels[levelIndex].Depth == variant.Depth)
                    {
                        requiredLevel = levels[levelIndex].RequiredLevel;
                        return true;
                    }
                }

                // A matching definition whose depth has no level row fails at once, without
                // scanning the remaining variants.
                return false;
            }

            // No variant matched, so the out value is the default and the caller rejects the
            // request.
            variant = default;
            return false;
        }
    }
}
