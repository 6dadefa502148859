/*
 * Death report replicated only to the owning client, plus a respawn RPC whose DeathSequence has
 * the same uint type as Sequence.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(OwnerSendType = SendToOwnerType.SendToOwner)]
    public struct PlayerDeathEventState : IComponentData
    {
        [GhostField] public uint Sequence;
        [GhostField] public FixedString64Bytes SourceName;
        /// <summary>
        /// HasSource is a byte kept apart from SourceName, so whether there is a source and its
        /// name are stored separately.
        /// </summary>
        [GhostField] public byte HasSource;
        [GhostField] public int Level;
        [GhostField] public int PeakResources;
        [GhostField] public int DestroyedEnemyShips;
        [GhostField] public FixedString64Bytes WeaponDefinitionId;
        /// <summary>
        /// Tick fields are raw uint values rather than NetworkTick.
        /// </summary>
        [GhostField] public uint StartedAtTick;
        [GhostField] public uint RevealDurationTicks;

        // Authoritative display duration. Terminal respawn may extend it above
        // the configured reveal duration.
        [GhostField] public uint DurationTicks;
    }

    public struct PlayerRespawnRpc : IRpcCommand
    {
        public uint DeathSequence;
    }
}
