/*
 * Unreplicated weapon component that holds a turn speed in radians.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct WeaponBaseUpgradeStats : IComponentData
    {
        public float TurnSpeedRadians;
    }
}
