/*
 * Holds planar movement input as an unreplicated float2.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public struct ShipMovementInput : IComponentData
    {
        public float2 Value;
    }
}
