/*
 * Replicated state of one manually fired shot: byte flags for enabled and finished, the hit target
 * and position, and the shot's network id, mount index, sequence and NetworkTick.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    public struct ManualProjectileState : IComponentData
    {
        [GhostField]
        public byte Enabled;

        [GhostField]
        public byte Finished;

        [GhostField]
        public Entity HitTarget;

        [GhostField]
        public float3 HitPosition;

        [GhostField]
        public int NetworkId;

        [GhostField]
        public int MountIndex;

        [GhostField]
        public uint Sequence;

        [GhostField]
        public NetworkTick ShotTick;
    }
}
