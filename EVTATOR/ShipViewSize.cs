/*
 * Replicated view size value, present on every ghost prefab type.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(PrefabType = GhostPrefabType.All)]
    public struct ShipViewSize : IComponentData
    {
        [GhostField]
        public float Value;
    }
}
