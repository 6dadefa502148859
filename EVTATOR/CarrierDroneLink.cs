using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Backlink from a drone to its exact Carrier owner.
    /// </summary>
    [GhostComponent(PrefabType = GhostPrefabType.Server)]
    public struct CarrierDroneLink : IComponentData
    {
        public Entity Carrier;
        public int SlotIndex;
    }
}
