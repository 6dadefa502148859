/*
 * Weapon range replicated on every prefab type and sent for child entities as well.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    [GhostComponent(
        PrefabType=GhostPrefabType.All,
        SendDataForChildEntity=true)]
    public struct EffectiveWeaponRange : IComponentData
    {
        /// <summary>
        /// Sent at 0.01 resolution, so 12.34 travels as the integer 1234.
        /// </summary>
        [GhostField(Quantization=100)]
        public float Value;
    }
}
