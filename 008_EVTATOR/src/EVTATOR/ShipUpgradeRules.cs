using Unity.Collections;
using Unity.Entities;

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
    }
}
