using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// One projectile the client predicts before the server's copy arrives; built by
    /// <see cref="ClientProjectilePrediction.Create"/> and linked to its authoritative twin once
    /// confirmed.
    /// </summary>
    public struct ClientProjectilePredictionState
    {
        public float3 Position;
        public quaternion Rotation;
        public float2 Velocity;
        /// <summary>Turn rate of a guided missile, in radians per second.</summary>
        public float AngularVelocityRadians;
        public float CollisionRadius;
        public float RemainingLifetime;
        public float ConfirmationRemaining;
        public float MaximumMatchDistance;
        public Entity SourceWeapon;
        public FixedString64Bytes DefinitionId;
        public Entity AuthoritativeEntity;
    }
}
