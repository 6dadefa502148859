/*
 * A player's level, unspent points and reset counter, replicated only to the owner.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(OwnerSendType = SendToOwnerType.SendToOwner)]
    public struct PlayerLevelState : IComponentData
    {
        [GhostField]
        public int Level;

        [GhostField]
        public int UnspentPoints;

        [GhostField]
        public uint ResetVersion;
    }
}
