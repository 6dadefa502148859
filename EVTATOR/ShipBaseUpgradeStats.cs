using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Definition-stable hull, movement and regeneration baseline assigned by
    /// the ship archetype.  Merchant upgrades are owner/session state; this
    /// component must never be mutated to imply a derelict received them.
    /// </summary>
    public struct ShipBaseUpgradeStats : IComponentData
    {
        /// <summary>
        /// TurnSpeedRadians is in radians.
        /// </summary>
        public float MaximumHealth;
        public float RegenerationPercentPerSecond;
        public float Acceleration;
        public float MaximumSpeed;
        public float TurnSpeedRadians;
    }
}
