/*
 * Unreplicated pending 2D impulse stored on an entity.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public struct WeaponImpulseAccumulator : IComponentData
    {
        public float2 PendingImpulse;
    }
}
