/*
 * Upgrade data: the effect kinds, each player's rank per upgrade replicated only to the owner, and
 * unreplicated upgrade definitions with rank cap, maximum bonus and curve exponent. Ranks and
 * definitions both carry an Id of the same FixedString64Bytes type.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public enum PlayerUpgradeEffect : byte
    {
        HullDurability,
        EnginePower,
        Maneuverability,
        WeaponDamage,
        FireRate,
        ProjectileSpeed,
        Regeneration
    }

    [GhostComponent(OwnerSendType=SendToOwnerType.SendToOwner)]
    public struct PlayerUpgradeRank : IBufferElementData
    {
        [GhostField]
        public FixedString64Bytes Id;

        [GhostField]
        public int Rank;
    }

    public struct PlayerUpgradeConfig : IBufferElementData
    {
        public FixedString64Bytes Id;
        public PlayerUpgradeEffect Effect;
        public int MaximumRank;
        public float MaximumBonusPercent;
        public float CurveExponent;
    }
}
