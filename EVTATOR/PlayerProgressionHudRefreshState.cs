/*
 * Decides when the progression HUD needs a redraw by comparing each frame's inputs with copies
 * kept from the last time they changed. Observe returns true on the first call after construction
 * or after Invalidate, and whenever resources, the three compared level fields, fire control mode,
 * player name or the upgrade rank list differ. On a change it overwrites every stored value in one
 * pass, so the next call compares against the newest inputs.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    internal sealed class PlayerProgressionHudRefreshState
    {
        private int resources;
        private PlayerLevelState levelState;
        private FireControlMode fireControlMode;
        private FixedString64Bytes playerName;
        /// <summary>
        /// False until the first Observe and again after Invalidate, which forces the next Observe
        /// to report a change whatever the inputs are.
        /// </summary>
        private bool initialized;

        public void Invalidate()
        {
            initialized = false;
        }

        /// <summary>
        /// Rank entries are copied into this managed list, so later comparisons need no reference
        /// to the entity's buffer; the list is cleared and refilled on each reported change.
        /// </summary>
        private readonly List<PlayerUpgradeRank> ranks = new List<PlayerUpgradeRank>(8);

        /// <summary>
        /// Stores the inputs and returns true when any of them differs from the stored ones, or
        /// when nothing was stored since the last Invalidate.
        /// </summary>
        public bool Observe(
            int nextResources,
            in PlayerLevelState nextLevelState,
            in PlayerFireControlMode nextFireControlMode,
            in FixedString64Bytes nextPlayerName,
            DynamicBuffer<PlayerUpgradeRank> nextRanks)
        {
            // Only Level, UnspentPoints and ResetVersion of the level state are compared, so a
            // change limited to any other field of PlayerLevelState does not report a change.
            if (initialized &&
                resources == nextResources &&
                levelState.Level == nextLevelState.Level &&
                levelState.UnspentPoints == nextLevelState.UnspentPoints &&
                levelState.ResetVersion == nextLevelState.ResetVersion &&
                fireControlMode == nextFireControlMode.Value &&
                playerName.Equals(nextPlayerName) &&
                SameRanks(nextRanks))
            {
                return false;
            }

            resources = nextResources;
            levelState = nextLevelState;
            fireControlMode = nextFireControlMode.Value;
            playerName = nextPlayerName;
            ranks.Clear();
            for (int index = 0; index < nextRanks.Length; index++)
            {
                ranks.Add(nextRanks[index]);
            }
            initialized = true;
            return true;
        }

        /// <summary>
        /// Compares by position, so the same ranks in a different order count as a change; a length
        /// mismatch returns false at once, and two empty lists are equal.
        /// </summary>
        private bool SameRanks(DynamicBuffer<PlayerUpgradeRank> nextRanks)
        {
            if (ranks.Count != nextRanks.Length)
            {
                return false;
            }

            for (int index = 0; index < ranks.Count; index++)
            {
                if (ranks[index].Rank != nextRanks[index].Rank || !ranks[index].Id.Equals(nextRanks[index].Id))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
