using Unity.Entities;

namespace EVTATOR
{
    public enum MissileLaunchMode : byte
    {
        Forward,
        Vertical
    }

    public struct MissileFlightConfig : IComponentData
    {
        public MissileLaunchMode LaunchMode;
        public float InitialSpeed;
        public float MaximumSpeed;
        /// <summary>Duration with the captured unguided velocity; zero starts steering at spawn.</summary>
        public float UnguidedDurationSeconds;
        /// <summary>Compatibility name: duration of linear speed easing from launch to steering.</summary>
        public float AccelerationDurationSeconds;
        public float LifetimeSeconds;
        public float TurnRadiansPerSecond;
        /// <summary>Angular acceleration in radians per second squared.</summary>
        public float TurnAccelerationRadiansPerSecondSquared;
        /// <summary>Perpendicular acceleration in meters per second squared.</summary>
        public float LateralAcceleration;
        public float AcquisitionRadius;
        public float AcquisitionHalfAngleRadians;
        public float ExplosionRadius;
        /// <summary>Damage fraction applied at the explosion edge.</summary>
        public float EdgeDamageFraction;
    }
}
