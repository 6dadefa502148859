/*
 * Replicated 2D offset at which a weapon is mounted.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    public struct WeaponMountOffset : IComponentData
    {
        [GhostField]
        public float2 Value;
    }
}
