/*
 * Resource pickup data: a replicated visual id and value, a server-only target record, a local
 * lifetime and yield multiplier, and an RPC reporting a collection with position, value and
 * emitter id.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    /// <summary>Replicated mineral-colour metadata for resource visuals.</summary>
    public struct ResourcePickup : IComponentData
    {
        [GhostField]
        public FixedString64Bytes VisualDefinitionId;

        [GhostField]
        public int Value;
    }

    /// <summary>
    /// Exists only on server prefabs, so owner, ship and claim state never reach clients.
    /// </summary>
    [GhostComponent(PrefabType = GhostPrefabType.Server)]
    public struct ResourcePickupTarget : IComponentData
    {
        public Entity Owner;
        public Entity Ship;
        public Entity PreferredOwner;
        public byte InitialClaimPending;
    }

    public struct ResourcePickupLifetime : IComponentData
    {
        public float RemainingSeconds;
    }

    public struct ResourceYieldMultiplier : IComponentData
    {
        public float Value;
    }

    public struct ResourcePickupCollectedRpc : IRpcCommand
    {
        public float3 Position;
        public int Value;
        public int EmitterId;
    }
}
