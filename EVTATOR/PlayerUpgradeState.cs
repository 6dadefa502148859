/*
 * Rules for spending upgrade points. Ranks per upgrade id are kept in a PlayerUpgradeRank buffer,
 * and a definition buffer lists ids with their maximum ranks. TrySpend raises one named upgrade
 * and takes one unspent point from PlayerLevelState. TrySpendRandom counts eligible upgrades,
 * picks one uniformly and passes its id to TrySpend. PlayerUpgradeBonusMath separately turns a
 * rank into a rounded bonus percent. Lookups are linear scans by id where the first match wins.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>Финальное округление server-side upgrade bonus.</summary>
    public static class PlayerUpgradeBonusMath
    {
        public static int CalculateRoundedBonusPercent(
            int rank,
            int maximumRank,
            float maximumBonusPercent,
            float curveExponent)
        {
            if (rank <= 0
                || maximumRank <= 0
                || maximumBonusPercent <= 0f
                || !math.isfinite(maximumBonusPercent)
                || !math.isfinite(curveExponent)
                || curveExponent <= 0f)
            {
                return 0;
            }

            // A rank above the maximum counts as the maximum; for example, rank 2 of 4 with 20%
            // and exponent 2 gives 20 × 0.25 = 5.
            float normalized = math.min(rank, maximumRank) / (float)maximumRank;
            // Adding 0.5 before the floor rounds halves up.
            return (int)math.floor(
                maximumBonusPercent * math.pow(normalized, curveExponent) + 0.5f);
        }
    }

    /// <summary>Чистое правило spent-point ledger без доступа к сети или World.</summary>
    public static partial class PlayerUpgradeRules
    {
        public static bool TrySpend(
            ref PlayerLevelState levelState,
            DynamicBuffer<PlayerUpgradeRank> ranks,
            DynamicBuffer<PlayerUpgradeConfig> definitions,
            FixedString64Bytes requestedId)
        {
            // Fails with no changes when no points are left or the id is empty.
            if (levelState.UnspentPoints <= 0 || requestedId.Length == 0)
                return false;

            int definitionIndex = FindDefinition(definitions, requestedId);
            if (definitionIndex < 0)
                return false;

            PlayerUpgradeConfig definition = definitions[definitionIndex];

            int rankIndex = FindRank(ranks, requestedId);
            // An upgrade with no rank entry is treated as rank 0.
            int currentRank = rankIndex >= 0 ? ranks[rankIndex].Rank : 0;
            // Negative or maxed-out ranks cannot be raised, and nothing is spent.
            if (currentRank < 0 || currentRank >= definition.MaximumRank)
                return false;

            // The buffer indexer returns a copy of the struct, so the entry is read, changed and
            // written back.
            if (rankIndex >= 0)
            {
                PlayerUpgradeRank rank = ranks[rankIndex];
                rank.Rank = currentRank + 1;
                ranks[rankIndex] = rank;
            }
            else
            {
                // The first raise appends an entry at rank 1.
                ranks.Add(new PlayerUpgradeRank {
                    Id = requestedId,
                    Rank = 1
                });
            }

            // The point is taken only after the rank has been written, so every failure path above
            // leaves the point count unchanged.
            levelState.UnspentPoints--;
            return true;
        }

        public static bool TrySpendRandom(
            ref PlayerLevelState levelState,
            DynamicBuffer<PlayerUpgradeRank> ranks,
            DynamicBuffer<PlayerUpgradeConfig> definitions,
            ref Random random)
        {
            if (levelState.UnspentPoints <= 0)
                return false;

            // Counting first makes the draw uniform over eligible upgrades; with none eligible, no
            // draw is made and the random state is untouched.
            int availableCount = CountAvailableUpgrades(ranks, definitions);
            if (availableCount <= 0)
                return false;

            int selectedOrdinal = random.NextInt(availableCount);
            // Uses the same eligibility test as CountAvailableUpgrades and spends on the eligible
            // definition at position selectedOrdinal; for example, ordinal 2 picks the third
            // eligible one.
            for (int index = 0; index < definitions.Length; index++)
            {
                PlayerUpgradeConfig definition = definitions[index];
                int rankIndex = FindRank(ranks, definition.Id);
                int currentRank = rankIndex >= 0 ? ranks[rankIndex].Rank : 0;
                if (definition.Id.Length == 0 || currentRank < 0 || definition.MaximumRank <= currentRank)
                    continue;

                if (selectedOrdinal-- == 0)
                    return TrySpend(ref levelState, ranks, definitions, definition.Id);
            }

            return false;
        }

        public static int CountSpentPoints(DynamicBuffer<PlayerUpgradeRank> ranks)
        {
            int spent = 0;
            for (int index = 0; index < ranks.Length; index++)
                spent += ranks[index].Rank > 0 ? ranks[index].Rank : 0;
            return spent;
        }

        private static int CountAvailableUpgrades(
            DynamicBuffer<PlayerUpgradeRank> ranks,
            DynamicBuffer<PlayerUpgradeConfig> definitions)
        {
            int availableCount = 0;
            for (int index = 0; index < definitions.Length; index++)
            {
                PlayerUpgradeConfig definition = definitions[index];
                int rankIndex = FindRank(ranks, definition.Id);
                int currentRank = rankIndex >= 0 ? ranks[rankIndex].Rank : 0;
                // Eligible means a non-empty id and a rank from zero up to, but not including, the
                // maximum.
                if (definition.Id.Length > 0 && currentRank >= 0 && definition.MaximumRank > currentRank)
                    availableCount++;
            }
            return availableCount;
        }

        /// <summary>
        /// Index of the rank entry for id, or -1 when the upgrade has never been raised.
        /// </summary>
        public static int FindRank(DynamicBuffer<PlayerUpgradeRank> ranks, FixedString64Bytes id)
        {
            for (int index = 0; index < ranks.Length; index++)
                if (ranks[index].Id.Equals(id))
                    return index;
            return -1;
        }

        /// <summary>
        /// Index of the definition with id, or -1 when the catalog has none.
        /// </summary>
        public static int FindDefinition(DynamicBuffer<PlayerUpgradeConfig> definitions, FixedString64Bytes id)
        {
            for (int index = 0; index < definitions.Length; index++)
                if (definitions[index].Id.Equals(id))
                    return index;
            return -1;
        }
    }
}
