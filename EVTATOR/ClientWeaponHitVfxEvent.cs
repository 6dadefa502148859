/*
 * Dynamic-buffer element holding a weapon definition id, a world position, a team byte, a source
 * ghost id, and the shot's network id, mount index and sequence number.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public struct ClientWeaponHitVfxEvent : IBufferElementData
    {
        public FixedString64Bytes WeaponDefinitionId;
        public float3 Position;
        public byte TeamId;
        public int SourceGhostId;
        public int ShotNetworkId;
        public int ShotMountIndex;
        public uint ShotSequence;
    }
}
