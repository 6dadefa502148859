/*
 * Ship movement tuning: global strafe, reverse and exhaust factors; per-ship acceleration, speed,
 * responsiveness and braking; and ShipMovementStep.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Physics;
using Unity.Mathematics;

namespace EVTATOR
{
    public struct ShipMovementGlobalConfig : IComponentData
    {
        public float StrafeEfficiency;
        public float ReverseEfficiency;
        public float ExhaustInitialPower;
    }

    public struct ShipMovementConfig : IComponentData
    {
        public float Acceleration;
        public float MaxSpeed;
        public float VelocityResponsiveness;
        public float Braking;
    }

    /// <summary>
    /// Not a component: a plain value pair of velocity and local thrust.
    /// </summary>
    public struct ShipMovementStep
    {
        public float2 Velocity;
        public float2 LocalThrust;
    }
}
