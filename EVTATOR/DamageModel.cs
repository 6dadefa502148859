/*
 * Damage data for Netcode for Entities. It holds replicated damage and health values, the details
 * of the last hit kept on the damaged entity, and a HitEvent buffer of pending hits. Fields marked
 * GhostField are replicated. LastDamageSourceOwner, LastDamageResourceYieldMultiplier and all of
 * HitEvent have no GhostField, so they stay in the world that writes them.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    [GhostComponent(SendDataForChildEntity = true)]
    public struct ProjectileDamageConfig : IComponentData
    {
        [GhostField] public float Value;
    }

    public struct Health : IComponentData
    {
        [GhostField]
        public float Current;

        [GhostField]
        public float Maximum;
    }

    public struct LastDamageSourceOwner : IComponentData
    {
        public Entity Value;
    }

    public struct LastDamageHitPosition : IComponentData
    {
        [GhostField]
        public float3 Value;

        [GhostField]
        public int ShotNetworkId;

        [GhostField]
        public int ShotMountIndex;

        [GhostField]
        public uint ShotSequence;
    }

    public struct LastDamageResourceYieldMultiplier : IComponentData
    {
        public float Value;
    }

    public struct LastDamageTeamId : IComponentData
    {
        [GhostField]
        public byte Value;
    }

    public struct LastDamageWeaponDefinitionId : IComponentData
    {
        [GhostField]
        public FixedString64Bytes Value;
    }

    /// <summary>
    /// Each element pairs the projectile, the target, the impact point and the damage of one hit.
    /// </summary>
    public struct HitEvent : IBufferElementData
    {
        public Entity Projectile;

        public Entity Target;

        public float3 Position;

        public float Damage;
    }
}
