/*
 * Defines a level curve and the upgrades that go with it. The level and threshold lookups both
 * pass the same five stored curve values to LevelProgressionMath, so they always use matching
 * settings. TryValidate checks its rules in order and stops at the first failure. It checks the
 * curve values, then each upgrade, then whether the upgrades supply enough ranks, then whether the
 * top threshold saturates, and last whether the ship upgrade levels are ordered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVTATOR
{
    [CreateAssetMenu(menuName = "EVTATOR/Gameplay/Level Progression Definition", fileName = "LevelProgressionDefinition")]
    public sealed class LevelProgressionDefinition : ScriptableObject
    {
        [SerializeField, Min(1)] private int maximumLevel = 30;
        [SerializeField, Min(1)] private int firstLevelCost = 100;
        [SerializeField, Min(1.000001f)] private float growthFactor = 1.2f;
        [SerializeField, Min(1)] private int roundingStep = 100;
        /// <summary>
        /// This array may be left null, and ShipUpgradeLevels then returns an empty list.
        /// </summary>
        [SerializeField] private int[] shipUpgradeLevels;
        [SerializeField] private PlayerUpgradeDefinition[] upgrades;

        public int MaximumLevel => maximumLevel;
        public int FirstLevelCost => firstLevelCost;
        public float GrowthFactor => growthFactor;
        public int RoundingStep => roundingStep;
        public IReadOnlyList<int> ShipUpgradeLevels => shipUpgradeLevels ?? Array.Empty<int>();
        public IReadOnlyList<PlayerUpgradeDefinition> Upgrades => upgrades;

        public int CalculateLevel(int resources)
        {
            return LevelProgressionMath.CalculateLevel(
                resources, maximumLevel, firstLevelCost, growthFactor, roundingStep);
        }

        public int CalculateThreshold(int level)
        {
            return LevelProgressionMath.CalculateThreshold(
                level, maximumLevel, firstLevelCost, growthFactor, roundingStep);
        }

        public bool TryValidate(out string error)
        {
            if (maximumLevel <= 0 || firstLevelCost <= 0 || roundingStep <= 0
                || float.IsNaN(growthFactor) || float.IsInfinity(growthFactor) || growthFactor <= 1f)
            {
                error = name + " contains invalid progression values.";
                return false;
            }

            var stableIds = new HashSet<string>();
            var exposedRanks = 0;
            if (upgrades == null || upgrades.Length == 0)
            {
                error = name + " requires at least one upgrade definition.";
                return false;
            }
            // When an upgrade fails its own validation, that upgrade's message is returned
            // unchanged, without this asset's name in front.
            foreach (var upgrade in upgrades)
            {
                if (upgrade == null)
                {
                    error = name + " contains a missing upgrade definition.";
                    return false;
                }
                if (!upgrade.TryValidate(out error))
                    return false;
                if (!stableIds.Add(upgrade.StableId))
                {
                    error = name + " contains duplicate upgrade ID '" + upgrade.StableId + "'.";
                    return false;
                }
                // The ranks of all upgrades are summed, and the total must reach maximumLevel. For
                // example, three upgrades of rank 10 give 30, which passes for maximumLevel 30,
                // while a total of 29 fails.
                exposedRanks += upgrade.MaximumRank;
            }
            if (exposedRanks < maximumLevel)
            {
                error = string.Format("{0} exposes {1} ranks for {2} levels.", name, exposedRanks, maximumLevel);
                return false;
            }
            // If the threshold at the top level equals int.MaxValue, the resource count is treated
            // as saturated and the asset is rejected.
            if (CalculateThreshold(maximumLevel) == int.MaxValue)
            {
                error = name + " reaches Int32 resource saturation before its maximum level.";
                return false;
            }

            // Because this starts at 0, every entry must be at least 1. With maximumLevel 30, {5,
            // 10, 20} passes, while {5, 5}, {0} or {31} fails.
            var previousShipLevel = 0;
            if (shipUpgradeLevels != null)
            {
                foreach (var shipLevel in shipUpgradeLevels)
                {
                    if (shipLevel <= previousShipLevel || shipLevel > maximumLevel)
                    {
                        error = name + " ship upgrade levels must be strictly increasing and within maximum level.";
                        return false;
                    }
                    previousShipLevel = shipLevel;
                }
            }

            error = null;
            return true;
        }
    }
}
