using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// One direct-owner upgrade rank copied at fatal-hit time. Hull durability
    /// and derived movement multipliers travel separately in the snapshot.
    /// </summary>
    public struct FatalHitUpgradeRank : IBufferElementData
    {
        public byte IsKiller;
        public FixedString64Bytes Id;
        public int Rank;
    }
}
