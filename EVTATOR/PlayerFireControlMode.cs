/*
 * Holds the chosen FireControlMode, replicated only to the owning client.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>Persisted per-character weapon-control preference.</summary>
    [GhostComponent(OwnerSendType=SendToOwnerType.SendToOwner)]
    public struct PlayerFireControlMode : IComponentData
    {
        [GhostField]
        public FireControlMode Value;
    }
}
