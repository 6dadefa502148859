/*
 * Bakes one spawner entity that holds the match-wide configuration, read from a balance catalog, a
 * player session prefab and a bot nickname catalog. The baker first requires all three references
 * and then validates both catalogs. At the first failure it logs an error and stops without adding
 * any components. After that it registers each asset it reads as a bake dependency. It then
 * writes, in order, the spawner config, a session id allocator, the AI agent config, buffers for
 * ship variants, upgrade edges, ship upgrade levels, player upgrades and bot nicknames, and single
 * components for balance, movement, interaction rules and level progression.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Запекает данные спавнера управляемого игрока.
    /// </summary>
    public sealed class NetworkPlayerSpawnerAuthoring : MonoBehaviour
    {
        /// <summary>
        /// Source of nearly every baked value: the default ship, the ship list, team limits, death
        /// and pickup balance, and the movement, interaction, level progression and AI behaviour
        /// assets it references.
        /// </summary>
        [SerializeField] private GameBalanceCatalog catalog;
        /// <summary>
        /// Baked as an entity reference without transform data and stored in
        /// NetworkPlayerSpawnerConfig.PlayerSessionPrefab; if it is unset, the bake stops.
        /// </summary>
        [SerializeField] private GameObject playerSessionPrefab;

        /// <summary>
        /// Each non-blank entry of this catalog becomes one BotNicknameEntry; the catalog must be
        /// set and pass its own TryValidate before anything is baked.
        /// </summary>
        [Tooltip("Каталог отображаемых ников AI-агентов. Должен содержать уникальные непустые значения в пределах сетевого лимита имени.")]
        [SerializeField] private BotNicknameCatalog botNicknameCatalog;

        /// <summary>
        /// Every component and buffer this baker adds goes onto the authoring GameObject's own
        /// entity.
        /// </summary>
        private sealed class NetworkPlayerSpawnerBaker : Baker<NetworkPlayerSpawnerAuthoring>
        {
            /// <summary>
            /// Checks run in a fixed order: null references, then the balance catalog, then the
            /// nickname catalog. Each failure is logged with the authoring object as context, so
            /// selecting the log entry points at the offending GameObject.
            /// </summary>
            public override void Bake(NetworkPlayerSpawnerAuthoring authoring)
            {
                GameBalanceCatalog catalog = authoring.catalog;
                // Without the balance catalog, session prefab and nickname catalog there is
                // nothing to bake from, so the baker logs and adds no components at all.
                if (catalog == null || authoring.playerSessionPrefab == null || authoring.botNicknameCatalog == null)
                {
                    // One message names all three references, because this branch does not tell
                    // which one was missing.
                    Debug.LogError(
                        "NetworkPlayerSpawnerAuthoring requires a GameBalanceCatalog, player session prefab, and bot nickname catalog.",
                        authoring);
                    return;
                }

                // The catalogs are validated before any component is added, so a bad catalog
                // yields no spawner components rather than a half-filled set. They are dependencies
                // before validation, so correcting an invalid catalog triggers a rebake.
                DependsOn(catalog);
                DependsOn(authoring.botNicknameCatalog);
                // catalogError holds the catalog's own reason and is appended to the logged
                // message.
                if (!catalog.TryValidate(out string catalogError))
                {
                    Debug.LogError($"NetworkPlayerSpawnerAuthoring requires a valid GameBalanceCatalog: {catalogError}", authoring);
                    return;
                }

                // This runs only after the balance catalog has passed, so a single bake logs at
                // most one validation error.
                if (!authoring.botNicknameCatalog.TryValidate(out string nicknameCatalogError))
                {
                    Debug.LogError(
                        $"NetworkPlayerSpawnerAuthoring requires a valid BotNicknameCatalog: {nicknameCatalogError}",
                        authoring);
                    return;
                }

                // Registering each referenced asset as a dependency makes edits to those assets
                // re-run this bake; an asset read here without DependsOn would leave baked data
                // stale.
                DependsOn(catalog.MovementTuning);
                // These assets are registered only after both catalogs validate, because they are
                // read only on the success path below.
                DependsOn(catalog.InteractionRules);
                DependsOn(catalog.LevelProgression);
                DependsOn(catalog.AiShipBehavior);

                // TransformUsageFlags.None: the spawner is pure data and needs no position.
                Entity spawnerEntity = GetEntity(TransformUsageFlags.None);
                // The default ship supplies both the prefab that human players spawn with and the
                // stable id stored next to it.
                ShipDefinition defaultShip = catalog.DefaultShip;
                LevelProgressionDefinition levelProgression = catalog.LevelProgression;

                // Ship prefabs are requested with Dynamic transform usage so spawned ships keep a
                // movable transform, while the session prefab uses None. The three team limits are
                // copied unchanged from the catalog.
                AddComponent(spawnerEntity, new NetworkPlayerSpawnerConfig
                {
                    PlayerPrefab = GetEntity(defaultShip.Prefab, TransformUsageFlags.Dynamic),
                    PlayerSessionPrefab = GetEntity(authoring.playerSessionPrefab, TransformUsageFlags.None),
                    MaximumPlayers = catalog.MaximumPlayers,
                    MaximumPlayersPerTeam = catalog.MaximumPlayersPerTeam,
                    MaxTeamSizeDifference = catalog.MaxTeamSizeDifference,
                    DefaultShipDefinitionId = defaultShip.StableId
                });
                // Session ids start at 1; this allocator hands them out from that value.
                AddComponent(spawnerEntity, new PlayerSessionIdAllocator
                {
                    NextValue = 1
                });

                // AI ships take their hull from AiShipBehavior.StartingShip rather than from
                // DefaultShip, so bots and players can start in different ships.
                AiShipBehaviorDefinition aiBehavior = catalog.AiShipBehavior;
                ShipDefinition aiShip = aiBehavior.StartingShip;
                // The AI starting ship can sit outside catalog.Ships, so it gets its own
                // dependency here.
                DependsOn(aiShip);
                // Scalar tuning values are copied unchanged. Each Vector2 range is rebuilt as a
                // float2 with x first and y second, so a range of (0.2, 0.4) stays (0.2, 0.4).
                AddComponent(spawnerEntity, new AiShipAgentConfig
                {
                    ShipPrefab = GetEntity(aiShip.Prefab, TransformUsageFlags.Dynamic),
                    ShipDefinitionId = aiShip.StableId,
                    ShipsPerTeam = aiBehavior.ShipsPerTeam,
                    RespawnDelaySeconds = aiBehavior.RespawnDelaySeconds,
                    CombatAcquisitionRadius = aiBehavior.CombatAcquisitionRadius,
                    MiningAcquisitionRadius = aiBehavior.MiningAcquisitionRadius,
                    MiningWanderResumeDistance = aiBehavior.MiningWanderResumeDistance,
                    RetreatHealthFractionRange = new Unity.Mathematics.float2(
                        aiBehavior.RetreatHealthFractionRange.x,
                        aiBehavior.RetreatHealthFractionRange.y),
                    RecoveredHealthFraction = aiBehavior.RecoveredHealthFraction,
                    WanderStepDistance = aiBehavior.WanderStepDistance,
                    WanderArrivalRadius = aiBehavior.WanderArrivalRadius,
                    WanderCenterSeekingRange = new Unity.Mathematics.float2(
                        aiBehavior.WanderCenterSeekingRange.x,
                        aiBehavior.WanderCenterSeekingRange.y),
                    WanderCenterRoamRadius = aiBehavior.WanderCenterRoamRadius,
                    CombatInnerRangeFraction = aiBehavior.CombatInnerRangeFraction,
                    CombatOuterRangeFraction = aiBehavior.CombatOuterRangeFraction,
                    CombatRadialSpeedGain = aiBehavior.CombatRadialSpeedGain,
                    CombatOrbitSpeedFraction = aiBehavior.CombatOrbitSpeedFraction,
                    CombatFullThrustVelocityErrorFraction = aiBehavior.CombatFullThrustVelocityErrorFraction,
                    BaseArrivalRadius = aiBehavior.BaseArrivalRadius,
                    PursuitPersistenceRange = new Unity.Mathematics.float2(
                        aiBehavior.PursuitPersistenceRange.x,
                        aiBehavior.PursuitPersistenceRange.y),
                    AimErrorDegreesRange = new Unity.Mathematics.float2(
                        aiBehavior.AimErrorDegreesRange.x,
                        aiBehavior.AimErrorDegreesRange.y),
                    MinimumPursuitLeash = aiBehavior.MinimumPursuitLeash,
                    MaximumPursuitLeash = aiBehavior.MaximumPursuitLeash,
                    AbandonedTargetSuppressionSeconds = aiBehavior.AbandonedTargetSuppressionSeconds,
                    OrbitalBiasRange = new Unity.Mathematics.float2(
                        aiBehavior.OrbitalBiasRange.x,
                        aiBehavior.OrbitalBiasRange.y),
                    EnemyBaseSafetyMargin = aiBehavior.EnemyBaseSafetyMargin,
                    ObstacleLookAhead = aiBehavior.ObstacleLookAhead,
                    ObstacleClearance = aiBehavior.ObstacleClearance,
                    ObstacleAvoidanceWeight = aiBehavior.ObstacleAvoidanceWeight
                });

                // One variant per catalog ship, in catalog order; Depth is filled from
                // TryGetShipDepth and its result is ignored, so a failed lookup leaves depth at
                // whatever the out value holds.
                DynamicBuffer<ShipPrefabVariant> shipVariants = AddBuffer<ShipPrefabVariant>(spawnerEntity);
                foreach (ShipDefinition ship in catalog.Ships)
                {
                    // Each listed ship is a dependency, so editing any one of them re-runs this
                    // bake and refreshes its prefab entity and depth.
                    DependsOn(ship);
                    catalog.TryGetShipDepth(ship, out int depth);
                    shipVariants.Add(new ShipPrefabVariant
                    {
                        DefinitionId = ship.StableId,
                        Prefab = GetEntity(ship.Prefab, TransformUsageFlags.Dynamic),
                        Depth = depth
                    });
                }

                // Upgrade options become flat parent-to-child id pairs; a ship with three options
                // adds three edges, one with none adds nothing.
                DynamicBuffer<ShipUpgradeEdge> upgradeEdges = AddBuffer<ShipUpgradeEdge>(spawnerEntity);
                // The same catalog.Ships list is walked a second time, so edges come out grouped
                // by parent in catalog order. Only parents from that list contribute edges.
                foreach (ShipDefinition parent in catalog.Ships)
                {
                    foreach (ShipDefinition child in parent.UpgradeOptions)
                    {
                        upgradeEdges.Add(new ShipUpgradeEdge
                        {
                            ParentDefinitionId = parent.StableId,
                            ChildDefinitionId = child.StableId
                        });
                    }
                }

                // Depth starts at 1 for the first list entry: with levels [5, 10], depth 1 needs
                // level 5 and depth 2 needs level 10.
                DynamicBuffer<ShipUpgradeLevel> shipLevels = AddBuffer<ShipUpgradeLevel>(spawnerEntity);
                // An empty ShipUpgradeLevels list yields an empty buffer; entries are copied in
                // list order without sorting or range checks.
                for (int index = 0; index < levelProgression.ShipUpgradeLevels.Count; index++)
                {
                    shipLevels.Add(new ShipUpgradeLevel
                    {
                        Depth = index + 1,
                        RequiredLevel = levelProgression.ShipUpgradeLevels[index]
                    });
                }

                // Death-loss, respawn, reconnect, pickup and weapon limits are copied as they are,
                // with no clamping at this point.
                AddComponent(spawnerEntity, new GameplayBalanceConfig
                {
                    MaximumDeathResourceLossPercent = catalog.MaximumDeathResourceLossPercent,
                    DeathResourceFullRiskThreshold = catalog.DeathResourceFullRiskThreshold,
                    DeathResourceLossExponent = catalog.DeathResourceLossExponent,
                    MinimumDeathResourceLoss = catalog.MinimumDeathResourceLoss,
                    KillerTransferPercent = catalog.KillerTransferPercent,
                    RespawnDelaySeconds = catalog.RespawnDelaySeconds,
                    ShipTerminalDelaySeconds = catalog.ShipTerminalDelaySeconds,
                    ReconnectGraceSeconds = catalog.ReconnectGraceSeconds,
                    ResourcePickupAttractionSpeed = catalog.ResourcePickupAttractionSpeed,
                    ResourcePickupLifetimeSeconds = catalog.ResourcePickupLifetimeSeconds,
                    MaximumResourcePickupsPerDrop = catalog.MaximumResourcePickupsPerDrop,
                    MaximumWeaponVelocityDeltaPerTick = catalog.MaximumWeaponVelocityDeltaPerTick
                });

                ShipMovementTuningDefinition movementTuning = catalog.MovementTuning;
                // Only the strafe, reverse and exhaust values of the movement tuning asset are
                // baked here. That asset was registered as a dependency above, so editing it
                // triggers a rebake.
                AddComponent(spawnerEntity, new ShipMovementGlobalConfig
                {
                    StrafeEfficiency = movementTuning.StrafeEfficiency,
                    ReverseEfficiency = movementTuning.ReverseEfficiency,
                    ExhaustInitialPower = movementTuning.ExhaustInitialPower
                });

                // The interaction rules are turned into their runtime form here and stored as one
                // component.
                InteractionRulesConfig interactionRules = catalog.InteractionRules.BuildRuntime();
                // BuildRuntime runs at bake time, so its result stays fixed in the baked data
                // until the InteractionRules asset changes and triggers a rebake.
                AddComponent(spawnerEntity, interactionRules);

                // Only the level curve parameters are stored here; the levels required for each
                // ship depth were already written to the ShipUpgradeLevel buffer.
                AddComponent(spawnerEntity, new LevelProgressionConfig
                {
                    MaximumLevel = levelProgression.MaximumLevel,
                    FirstLevelCost = levelProgression.FirstLevelCost,
                    GrowthFactor = levelProgression.GrowthFactor,
                    RoundingStep = levelProgression.RoundingStep
                });

                // Adds one PlayerUpgradeConfig per entry of levelProgression.Upgrades, in list
                // order and keyed by StableId. Each upgrade asset is a dependency, so editing its
                // rank or bonus values triggers a rebake.
                DynamicBuffer<PlayerUpgradeConfig> playerUpgrades = AddBuffer<PlayerUpgradeConfig>(spawnerEntity);
                foreach (PlayerUpgradeDefinition upgrade in levelProgression.Upgrades)
                {
                    DependsOn(upgrade);
                    playerUpgrades.Add(new PlayerUpgradeConfig
                    {
                        Id = upgrade.StableId,
                        Effect = upgrade.Effect,
                        MaximumRank = upgrade.MaximumRank,
                        MaximumBonusPercent = upgrade.MaximumBonusPercent,
                        CurveExponent = upgrade.CurveExponent
                    });
                }

                // Blank or whitespace-only nicknames are skipped, and the rest are trimmed before
                // conversion, so spaces around a name do not count toward the FixedString32Bytes
                // size.
                DynamicBuffer<BotNicknameEntry> botNicknames = AddBuffer<BotNicknameEntry>(spawnerEntity);
                BotNicknameCatalog nicknameCatalog = authoring.botNicknameCatalog;
                DependsOn(nicknameCatalog);
                IReadOnlyList<string> nicknames = nicknameCatalog.Nicknames;
                // The buffer keeps catalog order minus the skipped entries. For example, ["A", "
                // ", " B "] produces "A" and "B".
                for (int index = 0; index < nicknames.Count; index++)
                {
                    string nickname = nicknames[index];
                    if (string.IsNullOrWhiteSpace(nickname))
                    {
                        continue;
                    }

                    botNicknames.Add(new BotNicknameEntry
                    {
                        Value = (Unity.Collections.FixedString32Bytes)nickname.Trim()
                    });
                }
            }
        }
    }
}
