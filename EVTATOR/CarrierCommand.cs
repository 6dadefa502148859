using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Transparent live command input stored on the Carrier owner ship.
    /// </summary>
    [GhostComponent(PrefabType = GhostPrefabType.Server)]
    public struct CarrierCommand : IComponentData
    {
        public float2 Cursor;
        public Entity PriorityTarget;
        public DroneMode Mode;

        public enum DroneMode : byte
        {
            Active,
            Returning,
            Docked
        }
    }
}
