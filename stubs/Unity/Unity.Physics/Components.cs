// Part of the Unity stand-in: Unity.Physics body components and the step settings (see README, stubs/).
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    /// <summary>A body's velocity: linear in world space, angular about the body's own axes.</summary>
    public struct PhysicsVelocity : IComponentData
    {
        public float3 Linear;
        public float3 Angular;

        public static PhysicsVelocity Zero => new PhysicsVelocity();
    }

    /// <summary>Inverse mass and inverse inertia; zero means infinite (kinematic, or a locked axis).</summary>
    public struct PhysicsMass : IComponentData
    {
        public float InverseMass;
        public float3 InverseInertia;

        public static PhysicsMass CreateDynamic(MassProperties massProperties, float mass)
        {
            float3 inertia = massProperties.InertiaTensor * mass;
            return new PhysicsMass
            {
                InverseMass = 1f / mass,
                InverseInertia = new float3(Inverse(inertia.x), Inverse(inertia.y), Inverse(inertia.z)),
            };
        }

        /// <summary>Infinite mass and inertia: the body moves only by the velocity it is given.</summary>
        public static PhysicsMass CreateKinematic(MassProperties massProperties) => new PhysicsMass();

        static float Inverse(float x) => x > 0f ? 1f / x : 0f;
    }

    /// <summary>Fraction of velocity lost per second.</summary>
    public struct PhysicsDamping : IComponentData
    {
        public float Linear;
        public float Angular;
    }

    /// <summary>Scales the step's gravity for one body (1 when absent).</summary>
    public struct PhysicsGravityFactor : IComponentData
    {
        public float Value;
    }

    /// <summary>Makes a dynamic body kinematic for now, and optionally still.</summary>
    public struct PhysicsMassOverride : IComponentData
    {
        public byte IsKinematic;
        public byte SetVelocityToZero;
    }

    public struct PhysicsCollider : IComponentData
    {
        public BlobAssetReference<Collider> Value;

        public MassProperties MassProperties => Value.Value.MassProperties;
    }

    /// <summary>The physics world a body belongs to; the physics step simulates world 0.</summary>
    public struct PhysicsWorldIndex : ISharedComponentData
    {
        public uint Value;

        public PhysicsWorldIndex(uint worldIndex = 0) { Value = worldIndex; }
    }

    /// <summary>Settings of the step: gravity, and whether queries after the step see the moved bodies.</summary>
    public struct PhysicsStep : IComponentData
    {
        public float3 Gravity;
        public byte SynchronizeCollisionWorld;

        public static PhysicsStep Default => new PhysicsStep { Gravity = new float3(0f, -9.81f, 0f) };
    }
}
