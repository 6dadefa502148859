/*
 * Stores match-wide balance numbers and references to gameplay definition assets (ships, weapons,
 * asteroids, stationary objects, game field, AI behavior, level progression and movement tuning)
 * as a Unity asset, and resolves definitions by stable ID. Gameplay code reads values through the
 * read-only properties, and TryValidate checks the whole catalog, stopping at the first problem
 * and returning it as a message. Validation runs in a fixed order: required references, nested
 * definitions, numeric ranges, stable-ID uniqueness across every definition kind, per-definition
 * checks, asteroid pickup counts, the ship upgrade tree, then AI behavior and the game field. The
 * ship upgrade tree is walked depth-first from the default ship, where depth counts upgrade steps
 * from that root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Game Balance Catalog", fileName = "GameBalanceCatalog")]
    public sealed class GameBalanceCatalog : ScriptableObject
    {
        [Header("Match")]
        [SerializeField, Min(1)] private int maximumPlayers = 8;
        [SerializeField, Min(1)] private int maximumPlayersPerTeam = 4;
        [SerializeField, Min(0)] private int maxTeamSizeDifference = 1;
        [SerializeField, Min(0f)] private float respawnDelaySeconds = 5f;
        [SerializeField, Min(0f), Tooltip("Время дрейфа смертельно повреждённого корабля до основного взрыва, секунды; в этот период управление и столкновения отключены.")]
        private float shipTerminalDelaySeconds = 0.3f;
        [SerializeField, Min(0f)] private float reconnectGraceSeconds = 60f;

        [Header("Death Resources")]
        [SerializeField, Range(0f, 100f)] private float maximumDeathResourceLossPercent = 35f;
        [SerializeField, Min(1)] private int deathResourceFullRiskThreshold = 10000;
        [SerializeField, Min(0.0001f)] private float deathResourceLossExponent = 0.25f;
        [SerializeField, Min(1)] private int minimumDeathResourceLoss = 2;
        [SerializeField, Range(0f, 100f)] private float killerTransferPercent = 70f;

        [Header("Resource Pickup")]
        [SerializeField, Min(0f)] private float resourcePickupAttractionSpeed = 8f;
        [SerializeField, Min(0.01f)] private float resourcePickupLifetimeSeconds = 30f;
        /// <summary>
        /// Every asteroid's ResourcePickupCount must be at or below this cap, or TryValidate fails
        /// naming that asteroid.
        /// </summary>
        [SerializeField, Min(1)] private int maximumResourcePickupsPerDrop = 32;

        /// <summary>
        /// TryValidate requires a finite value of zero or more.
        /// </summary>
        [SerializeField, Min(0f), Tooltip("Максимальное суммарное изменение линейной скорости от всех weapon impulse на одной сущности за simulation tick.")]
        private float maximumWeaponVelocityDeltaPerTick = 1f;
        [Tooltip("Общие для всех кораблей коэффициенты движения, звука двигателя и сглаживания выхлопов.")]
        [SerializeField] private ShipMovementTuningDefinition movementTuning;
        [SerializeField] private InteractionRulesDefinition interactionRules;
        [SerializeField] private LevelProgressionDefinition levelProgression;
        [Tooltip("Настройки популяции и поведения автономных кораблей матча.")]
        [SerializeField] private AiShipBehaviorDefinition aiShipBehavior;
        /// <summary>
        /// Root of the ship upgrade tree at depth 0; it must have a prefab and must also appear in
        /// the ships array.
        /// </summary>
        [SerializeField] private ShipDefinition defaultShip;
        [SerializeField] private GameFieldDefinition gameField;

        [Tooltip("Общая короткая вспышка при начале смертельного дрейфа корабля; масштабируется относительно CollisionRadius.")]
        [SerializeField] private GameObject shipCriticalVfxPrefab;

        [Tooltip("OneShot cue короткой вспышки корабля; клип можно назначить позже.")]
        [SerializeField] private AudioCueDefinition shipCriticalAudioCue;

        /// <summary>
        /// Every entry must be reachable from defaultShip through UpgradeOptions and must sit at
        /// exactly one depth.
        /// </summary>
        [SerializeField] private ShipDefinition[] ships;

        /// <summary>
        /// No property exposes this array; weapons are reached only by stable ID through
        /// TryGetWeapon.
        /// </summary>
        [SerializeField] private WeaponDefinition[] weapons;

        [SerializeField] private AsteroidDefinition[] asteroids;

        [Tooltip("Стационарные gameplay-объекты: базы и оборонительные турели.")]
        [SerializeField] private StationaryObjectDefinition[] stationaryObjects;

        public int MaximumPlayers => maximumPlayers;
        public int MaximumPlayersPerTeam => maximumPlayersPerTeam;
        public int MaxTeamSizeDifference => maxTeamSizeDifference;
        public float MaximumDeathResourceLossPercent => maximumDeathResourceLossPercent;
        public int DeathResourceFullRiskThreshold => deathResourceFullRiskThreshold;
        public float DeathResourceLossExponent => deathResourceLossExponent;
        public int MinimumDeathResourceLoss => minimumDeathResourceLoss;
        public float KillerTransferPercent => killerTransferPercent;
        public float RespawnDelaySeconds => respawnDelaySeconds;
        public float ShipTerminalDelaySeconds => shipTerminalDelaySeconds;
        public float ReconnectGraceSeconds => reconnectGraceSeconds;
        public float ResourcePickupAttractionSpeed => resourcePickupAttractionSpeed;
        public float ResourcePickupLifetimeSeconds => resourcePickupLifetimeSeconds;
        public int MaximumResourcePickupsPerDrop => maximumResourcePickupsPerDrop;
        public float MaximumWeaponVelocityDeltaPerTick => maximumWeaponVelocityDeltaPerTick;
        public ShipMovementTuningDefinition MovementTuning => movementTuning;
        public InteractionRulesDefinition InteractionRules => interactionRules;
        public LevelProgressionDefinition LevelProgression => levelProgression;
        public AiShipBehaviorDefinition AiShipBehavior => aiShipBehavior;
        public ShipDefinition DefaultShip => defaultShip;
        public GameFieldDefinition GameField => gameField;
        public GameObject ShipCriticalVfxPrefab => shipCriticalVfxPrefab;
        public AudioCueDefinition ShipCriticalAudioCue => shipCriticalAudioCue;
        /// <summary>
        /// Returns the serialized array itself, so it is null when no array is assigned.
        /// </summary>
        public IReadOnlyList<ShipDefinition> Ships => ships;
        public IReadOnlyList<StationaryObjectDefinition> StationaryObjects => stationaryObjects;

        /// <summary>
        /// Returns false with a human-readable error at the first failed rule; later rules may
        /// dereference objects that earlier checks guaranteed, so the order of checks matters.
        /// </summary>
        public bool TryValidate(out string error)
        {
            // Checked first because the ship tree walk later starts from defaultShip.
            if (defaultShip == null || defaultShip.Prefab == null)
            {
                error = name + " requires a default ship with a prefab.";
                return false;
            }

            if (interactionRules == null)
            {
                error = name + " requires interaction rules.";
                return false;
            }

            if (movementTuning == null)
            {
                error = name + " requires ship movement tuning.";
                return false;
            }

            // Nested definitions report their own error text through the shared out parameter.
            if (!movementTuning.TryValidate(out error))
            {
                return false;
            }

            if (levelProgression == null)
            {
                error = name + " requires a level progression definition.";
                return false;
            }

            if (!levelProgression.TryValidate(out error))
            {
                return false;
            }

            // Validated only after the null check further up, so the dereference cannot hit a
            // missing reference.
            if (!interactionRules.TryValidate(out error))
            {
                return false;
            }

            // Explicit NaN checks are needed because every comparison with NaN is false: a
            // respawnDelaySeconds of NaN would pass the "< 0f" test alone, but IsNaN rejects it.
            if (maximumPlayers <= 0 || maximumPlayersPerTeam <= 0 || maxTeamSizeDifference < 0
                || !IsFinitePercent(maximumDeathResourceLossPercent)
                || deathResourceFullRiskThreshold <= 0
                || float.IsNaN(deathResourceLossExponent) || float.IsInfinity(deathResourceLossExponent)
                || deathResourceLossExponent <= 0f
                || minimumDeathResourceLoss <= 0
                || !IsFinitePercent(killerTransferPercent)
                || float.IsNaN(respawnDelaySeconds) || float.IsInfinity(respawnDelaySeconds) || respawnDelaySeconds < 0f
                || !float.IsFinite(shipTerminalDelaySeconds) || shipTerminalDelaySeconds < 0f
                || float.IsNaN(reconnectGraceSeconds) || float.IsInfinity(reconnectGraceSeconds) || reconnectGraceSeconds < 0f
                || float.IsNaN(resourcePickupAttractionSpeed) || float.IsInfinity(resourcePickupAttractionSpeed) || resourcePickupAttractionSpeed < 0f
                || float.IsNaN(resourcePickupLifetimeSeconds) || float.IsInfinity(resourcePickupLifetimeSeconds) || resourcePickupLifetimeSeconds <= 0f
                || maximumResourcePickupsPerDrop <= 0
                || !float.IsFinite(maximumWeaponVelocityDeltaPerTick) || maximumWeaponVelocityDeltaPerTick < 0f)
            {
                error = name + " contains an invalid match rule.";
                return false;
            }

            // One set is shared across all four arrays, so a stable ID must be unique across
            // definition kinds, not just within one; the game field's ID is added to the same set
            // at the end.
            var usedIds = new HashSet<string>();
            // IDs are collected for all arrays before any definition is validated, so a null entry
            // is reported by the ID pass as a missing reference.
            if (!TryCollectDefinitionIds(ships, usedIds, out error)
                || !TryCollectDefinitionIds(weapons, usedIds, out error)
                || !TryCollectDefinitionIds(asteroids, usedIds, out error)
                || !TryCollectDefinitionIds(stationaryObjects, usedIds, out error)
                || !TryValidateDefinitions(ships, out error)
                || !TryValidateDefinitions(weapons, out error)
                || !TryValidateDefinitions(asteroids, out error)
                || !TryValidateDefinitions(stationaryObjects, out error))
            {
                return false;
            }

            // A null asteroid array is allowed; entries are known to be non-null here because the
            // ID pass rejected null entries.
            if (asteroids != null)
            {
                foreach (var asteroid in asteroids)
                {
                    if (asteroid.ResourcePickupCount > maximumResourcePickupsPerDrop)
                    {
                        error = asteroid.name + " exceeds the configured pickup-per-drop maximum.";
                        return false;
                    }
                }
            }

            // Array.IndexOf compares by equality, so the default ship must be the same asset as
            // one of the entries.
            if (ships == null || Array.IndexOf(ships, defaultShip) < 0)
            {
                error = name + " default ship must be included in the ship definitions.";
                return false;
            }

            // Relies on levelProgression having been null-checked above, since the tree depth is
            // compared with its upgrade levels.
            if (!TryValidateShipTree(out error))
            {
                return false;
            }

            if (aiShipBehavior == null || !aiShipBehavior.TryValidate(out error))
            {
                // When aiShipBehavior is null, error still holds the null left by the successful
                // tree check, so this fallback message is used; the same happens if a nested
                // validation fails without setting a message.
                if (error == null)
                {
                    error = name + " requires a valid AI ship behavior definition.";
                }

                return false;
            }

            // ships is known to be non-null here because of the default-ship membership check
            // above.
            if (Array.IndexOf(ships, aiShipBehavior.StartingShip) < 0)
            {
                error = name + " AI starting ship must be included in the ship definitions.";
                return false;
            }

            if (gameField == null || !gameField.TryValidate(out error))
            {
                if (error == null)
                {
                    error = name + " requires a valid game field definition.";
                }

                return false;
            }

            // Catches a game field whose stable ID collides with any ship, weapon, asteroid or
            // stationary object ID.
            if (!usedIds.Add(gameField.StableId))
            {
                error = "Game balance catalog contains duplicate stable ID '" + gameField.StableId + "'.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the full depth map from the default ship on every call, so its cost grows with
        /// the tree size. Returns false for a null target, a missing default ship, a cycle, a ship
        /// reachable at two depths, or a target not reachable from the root. Example: default
        /// upgrades to A and A upgrades to B, so B gets depth 2.
        /// </summary>
        public bool TryGetShipDepth(ShipDefinition target, out int depth)
        {
            if (target == null || defaultShip == null)
            {
                depth = -1;
                return false;
            }

            var depths = new Dictionary<ShipDefinition, int>();
            string error;
            if (!TryCollectShipDepths(defaultShip, 0, depths, new HashSet<ShipDefinition>(), out error))
            {
                // On a miss, TryGetValue below sets depth to 0 rather than -1.
                depth = -1;
                return false;
            }

            return depths.TryGetValue(target, out depth);
        }

        /// <summary>
        /// Checks that the upgrade graph from defaultShip is a cycle-free tree (shared children
        /// allowed at equal depth), that it covers every catalog ship, and that its deepest level
        /// has a matching ship upgrade level.
        /// </summary>
        private bool TryValidateShipTree(out string error)
        {
            if (ships == null || ships.Length == 0)
            {
                error = name + " requires at least one ship definition.";
                return false;
            }

            // The set drops repeated references, so the reachability check below compares against
            // distinct ships.
            var catalogShips = new HashSet<ShipDefinition>(ships);
            var depths = new Dictionary<ShipDefinition, int>();
            var activePath = new HashSet<ShipDefinition>();
            int maximumDepth = 0;
            if (!TryVisitShip(defaultShip, 0, catalogShips, depths, activePath, ref maximumDepth, out error))
            {
                return false;
            }

            // TryVisitShip records only ships that passed the catalog membership check, so the
            // recorded ships are a subset of the catalog and equal counts mean every catalog ship
            // was reached.
            if (depths.Count != catalogShips.Count)
            {
                error = name + " contains a ship that is unreachable from the default ship.";
                return false;
            }

            // Example: default, then A, then B gives a maximum depth of 2, which needs at least
            // two configured upgrade levels; with only one, validation fails.
            int configuredUpgrades = levelProgression.ShipUpgradeLevels?.Count ?? 0;
            if (maximumDepth > configuredUpgrades)
            {
                error = string.Format("{0} ship tree reaches depth {1}, but only {2} ship upgrade levels are configured.",
                    name, maximumDepth, configuredUpgrades);
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Depth-first walk where activePath holds the ships on the current recursion chain and
        /// depths records each visited ship's distance from the root. Reaching a ship already in
        /// activePath means a cycle; reaching an already visited ship by another route is accepted
        /// only at the same depth. Example: default to A to C and default to B to X to C puts C at
        /// depths 2 and 3, which fails. On failure the sets are left as they are and the caller
        /// discards them.
        /// </summary>
        private static bool TryVisitShip(ShipDefinition ship, int depth, HashSet<ShipDefinition> catalogShips,
            Dictionary<ShipDefinition, int> depths, HashSet<ShipDefinition> activePath, ref int maximumDepth, out string error)
        {
            // The cycle test comes before the depth lookup, so a ship that leads back to itself is
            // reported as a cycle and not as a depth mismatch.
            if (!activePath.Add(ship))
            {
                error = "Ship tree contains a cycle at " + ship.name + ".";
                return false;
            }

            if (depths.TryGetValue(ship, out int previousDepth))
            {
                // Undoes the add above, because this ship's children were already walked on its
                // first visit.
                activePath.Remove(ship);
                if (previousDepth != depth)
                {
                    error = ship.name + " is reachable at different depths in the ship upgrade graph.";
                    return false;
                }

                error = null;
                return true;
            }

            depths.Add(ship, depth);
            // Tracks the deepest level so the caller can compare it with the configured ship
            // upgrade levels.
            maximumDepth = Mathf.Max(maximumDepth, depth);
            foreach (var child in ship.UpgradeOptions)
            {
                // Membership is checked before recursing, so a ship outside the catalog is never
                // recorded in depths.
                if (!catalogShips.Contains(child))
                {
                    error = ship.name + " references a ship outside the balance catalog.";
                    return false;
                }

                if (!TryVisitShip(child, depth + 1, catalogShips, depths, activePath, ref maximumDepth, out error))
                {
                    return false;
                }
            }

            activePath.Remove(ship);
            error = null;
            return true;
        }

        /// <summary>
        /// Same walk and rules as TryVisitShip, but it skips the catalog membership check and the
        /// maximum-depth tracking; TryGetShipDepth uses it to build a depth map.
        /// </summary>
        private static bool TryCollectShipDepths(ShipDefinition current, int depth, Dictionary<ShipDefinition, int> depths,
            HashSet<ShipDefinition> activePath, out string error)
        {
            if (!activePath.Add(current))
            {
                error = "Ship upgrade graph contains a cycle at " + current.name + ".";
                return false;
            }

            if (depths.TryGetValue(current, out int previousDepth))
            {
                activePath.Remove(current);
                if (previousDepth != depth)
                {
                    error = current.name + " is reachable at different depths in the ship upgrade graph.";
                    return false;
                }

                error = null;
                return true;
            }

            depths.Add(current, depth);
            foreach (var child in current.UpgradeOptions)
            {
                if (!TryCollectShipDepths(child, depth + 1, depths, activePath, out error))
                {
                    return false;
                }
            }

            activePath.Remove(current);
            error = null;
            return true;
        }

        /// <summary>
        /// Accepts 0 through 100 inclusive and rejects NaN and infinities.
        /// </summary>
        private static bool IsFinitePercent(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value) && value >= 0f && value <= 100f;
        }

        public bool TryGetAsteroid(string stableId, out AsteroidDefinition definition)
        {
            return TryGetDefinition(asteroids, stableId, out definition);
        }

        /// <summary>
        /// The visual definition ID is looked up as an asteroid stable ID, and the pickup prefab
        /// comes from that asteroid; the method returns false if no asteroid matches or it has no
        /// prefab.
        /// </summary>
        public bool TryGetResourcePickupPrefab(string visualDefinitionId, out GameObject prefab)
        {
            if (TryGetAsteroid(visualDefinitionId, out var asteroid) && asteroid.ResourcePickupPrefab != null)
            {
                prefab = asteroid.ResourcePickupPrefab;
                return true;
            }

            prefab = null;
            return false;
        }

        public bool TryGetWeapon(string stableId, out WeaponDefinition definition)
        {
            return TryGetDefinition(weapons, stableId, out definition);
        }

        public bool TryGetShip(string stableId, out ShipDefinition definition)
        {
            return TryGetDefinition(ships, stableId, out definition);
        }

        public bool TryGetStationaryObject(string stableId, out StationaryObjectDefinition definition)
        {
            return TryGetDefinition(stationaryObjects, stableId, out definition);
        }

        /// <summary>
        /// A null array counts as empty and passes, but any null entry fails; validation stops at
        /// the first definition that reports an error.
        /// </summary>
        private static bool TryValidateDefinitions<T>(T[] definitions, out string error) where T : GameplayDefinition
        {
            if (definitions == null)
            {
                error = null;
                return true;
            }

            foreach (var definition in definitions)
            {
                if (definition == null)
                {
                    error = "Game balance catalog contains a missing definition reference.";
                    return false;
                }

                if (!definition.TryValidate(out error))
                {
                    return false;
                }
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Adds each stable ID to the shared set and fails on the first ID already present,
        /// including one added from an earlier array.
        /// </summary>
        private static bool TryCollectDefinitionIds<T>(T[] definitions, HashSet<string> usedIds, out string error) where T : GameplayDefinition
        {
            if (definitions != null)
            {
                foreach (var definition in definitions)
                {
                    if (definition == null)
                    {
                        error = "Game balance catalog contains a missing definition reference.";
                        return false;
                    }

                    if (!usedIds.Add(definition.StableId))
                    {
                        error = "Game balance catalog contains duplicate stable ID '" + definition.StableId + "'.";
                        return false;
                    }
                }
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Linear scan that returns the first non-null entry whose StableId equals the given string
        /// by ordinal comparison; null entries are skipped, and a null or empty array yields false
        /// with a null result.
        /// </summary>
        private static bool TryGetDefinition<T>(T[] definitions, string stableId, out T result) where T : GameplayDefinition
        {
            if (definitions != null)
            {
                foreach (var definition in definitions)
                {
                    if (definition != null && definition.StableId == stableId)
                    {
                        result = definition;
                        return true;
                    }
                }
            }

            result = null;
            return false;
        }
    }
}
