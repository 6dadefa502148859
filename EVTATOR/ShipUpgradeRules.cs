using Unity.Collections;
using Unity.Entities;
using Random = Unity.Mathematics.Random;

namespace EVTATOR
{
    /// <summary>
    /// Чистые правила выбора варианта корабля по уровню улучшения.
    /// </summary>
    public static partial class ShipUpgradeRules
    {
        /// <summary>
        /// Returns true only when the variant resolves and currentLevel has reached its required
        /// level. When the level is too low, result can still hold the resolved variant.
        /// </summary>
        private static bool TryResolveAvailableVariant(
            DynamicBuffer<ShipPrefabVariant> variants,
            DynamicBuffer<ShipUpgradeLevel> levels,
            FixedString64Bytes definitionId,
            int currentLevel,
            out ShipPrefabVariant result)
        {
            int requiredLevel;
            if (!TryResolveVariantAndRequiredLevel(variants, levels, definitionId, out result, out requiredLevel))
                return false;

            return currentLevel >= requiredLevel;
        }

        /// <summary>
        /// Picks one child of shipDefinitionId that the level has unlocked, each equally likely.
        /// Returns false when no child is available.
        /// </summary>
        public static bool TrySelectRandomAvailableChild(
            DynamicBuffer<ShipPrefabVariant> variants,
            DynamicBuffer<ShipUpgradeEdge> edges,
            DynamicBuffer<ShipUpgradeLevel> levels,
            FixedString64Bytes shipDefinitionId,
            int level,
            ref Random random,
            out ShipPrefabVariant option)
        {
            option = default;
            int availableCount = 0;
            for (int index = 0; index < edges.Length; index++)
            {
                // Reservoir sampling: the n-th available child replaces the pick with chance 1/n.
                if (!edges[index].ParentDefinitionId.Equals(shipDefinitionId) ||
                    !TryResolveAvailableVariant(variants, levels, edges[index].ChildDefinitionId, level, out ShipPrefabVariant child))
                    continue;
                availableCount++;
                if (random.NextInt(availableCount) == 0)
                    option = child;
            }

            return availableCount > 0;
        }

        /// <summary>
        /// Finds the variant of definitionId and the level its depth requires. The root (depth 0)
        /// needs no level; a deeper variant without a level row does not resolve.
        /// </summary>
        private static bool TryResolveVariantAndRequiredLevel(
            DynamicBuffer<ShipPrefabVariant> variants,
            DynamicBuffer<ShipUpgradeLevel> levels,
            FixedString64Bytes definitionId,
            out ShipPrefabVariant result,
            out int requiredLevel)
        {
            requiredLevel = 0;
            for (int index = 0; index < variants.Length; index++)
            {
                result = variants[index];
                if (!result.DefinitionId.Equals(definitionId))
                    continue;
                if (result.Depth <= 0)
                    return true;
                for (int levelIndex = 0; levelIndex < levels.Length; levelIndex++)
                {
                    if (levels[levelIndex].Depth == result.Depth)
                    {
                        requiredLevel = levels[levelIndex].RequiredLevel;
                        return true;
                    }
                }
                return false;
            }

            result = default;
            return false;
        }
    }
}
