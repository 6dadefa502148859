/*
 * Weapon firing settings replicated for child entities: the interval between shots, the muzzle
 * offset, the recoil and impact impulses, and the maximum spread angle.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// SendDataForChildEntity lets weapons that are child entities of a ghost replicate these
    /// values.
    /// </summary>
    [GhostComponent(SendDataForChildEntity = true)]
    public struct WeaponFireInterval : IComponentData
    {
        [GhostField]
        public float Seconds;
    }

    [GhostComponent(SendDataForChildEntity = true)]
    public struct WeaponMuzzleOffset : IComponentData
    {
        [GhostField]
        public float2 Value;
    }

    [GhostComponent(SendDataForChildEntity = true)]
    public struct WeaponImpulseConfig : IComponentData
    {
        [GhostField]
        public float RecoilImpulse;

        [GhostField]
        public float ImpactImpulse;
    }

    [GhostComponent(SendDataForChildEntity = true)]
    public struct WeaponShotSpread : IComponentData
    {
        /// <summary>
        /// Spread is in radians, so 0.1 is about 5.7 degrees.
        /// </summary>
        [GhostField]
        public float MaximumRadians;
    }
}
