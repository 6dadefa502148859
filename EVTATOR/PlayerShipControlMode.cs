using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public enum ShipControlMode : byte
    {
        Cursor,
        Course
    }

    /// <summary>
    /// Owner-only preference; visibility is restricted by the ghost component.
    /// </summary>
    [GhostComponent(OwnerSendType = SendToOwnerType.SendToOwner)]
    public struct PlayerShipControlMode : IComponentData
    {
        [GhostField]
        public ShipControlMode Value;
    }
}
