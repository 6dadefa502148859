using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// One Burst-safe missile flight state; derived Transform and Velocity remain authoritative.
    /// </summary>
    public struct MissileFlightState : IComponentData
    {
        [GhostField]
        public Entity Target;
        [GhostField]
        public float SpeedMultiplier;
        [GhostField]
        public float AngularVelocityRadians;
        /// <summary>Separate lock memory from the current gameplay lifetime.</summary>
        public byte HasLocked;
    }
}
