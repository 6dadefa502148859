/*
 * Replicated aim target, weapon direction and rotation speed for child entities.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    // These components are child entity components, not root entity components.
    [GhostComponent(SendDataForChildEntity=true)]
    public struct ReplicatedAimTarget : IComponentData
    {
        [GhostField]
        public float2 Value;
    }

    [GhostComponent(
        SendDataForChildEntity=true)]
    public struct ReplicatedWeaponDirection : IComponentData
    {
        /// <summary>
        /// Interpolated per component, so a value between two snapshots blends the two direction
        /// vectors rather than rotating between them.
        /// </summary>
        [GhostField(Smoothing=SmoothingAction.Interpolate)]
        public float2 Value;
    }

    [GhostComponent(SendDataForChildEntity=true)]
    public struct RotationSpeed : IComponentData
    {
        [GhostField]
        public float RadiansPerSecond;
    }
}
