/*
 * Unreplicated weapon display size, four-component color and sorting order.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public struct WeaponVisualConfig : IComponentData
    {
        public float2 Size;
        public float4 Color;
        public int SortingOrder;
    }
}
