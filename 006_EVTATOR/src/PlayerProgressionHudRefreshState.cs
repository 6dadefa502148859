using System.Collections.Generic;
using Unity.Collections;

namespace EVTATOR
{
    /// <summary>
    /// Cached HUD inputs; the initialized flag gates whether the cached values are trusted as a
    /// baseline for comparison.
    /// </summary>
    internal sealed class PlayerProgressionHudRefreshState
    {
        private int resources;
        private PlayerLevelState levelState;
        private FireControlMode fireControlMode;
        private FixedString64Bytes playerName;
        private bool initialized;

        /// <summary>
        /// Clears only the flag, so the next refresh treats every stored field as stale.
        /// </summary>
        public void Invalidate()
        {
            initialized = false;
        }

        private readonly List<PlayerUpgradeRank> ranks = new List<PlayerUpgradeRank>(8);
    }
}
