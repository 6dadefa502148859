/*
 * Registers a Netcode serialization variant for the physics PhysicsVelocity component rather than
 * a component of its own. Its fields match PhysicsVelocity by name, and OwnerSendType All sends
 * them to owning and non-owning clients alike.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;

namespace EVTATOR
{
    [GhostComponent(
        PrefabType=GhostPrefabType.All,
        OwnerSendType=SendToOwnerType.All)]
    [GhostComponentVariation(typeof(PhysicsVelocity), "Gameplay physics velocity", false)]
    public struct GameplayPhysicsVelocityVariant
    {
        /// <summary>
        /// Linear is sent at 0.01 resolution and Angular at 0.001, both interpolated.
        /// </summary>
        [GhostField(Quantization=100, Smoothing=SmoothingAction.Interpolate)]
        public float3 Linear;

        [GhostField(Quantization=1000, Smoothing=SmoothingAction.Interpolate)]
        public float3 Angular;
    }
}
