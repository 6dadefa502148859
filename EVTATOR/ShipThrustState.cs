/*
 * Replicated ship thrust, linear and angular, with each value sent at 0.01 precision, so 1.234
 * arrives as 1.23.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(PrefabType = GhostPrefabType.All)]
    public struct ShipThrustState : IComponentData
    {
        [GhostField(Quantization = 100)]
        public float2 Linear;

        [GhostField(Quantization = 100)]
        public float Angular;
    }
}
