/*
 * Builds gameplay physics data: a centred sphere collider with no friction or bounce that raises
 * collision events, and a dynamic mass limited to planar rotation.
 */
using Unity.Mathematics;
using Unity.Physics;

namespace EVTATOR
{
    public static class GameplayPhysicsMath
    {
        public static Unity.Entities.BlobAssetReference<Collider> CreateSphere(float radius)
        {
            SphereGeometry geometry = new SphereGeometry { Center = float3.zero, Radius = radius};

            Material material = new Material
            {
                Friction = 0f, Restitution = 0f,
                CollisionResponse = CollisionResponsePolicy.CollideRaiseCollisionEvents
            };

            return SphereCollider.Create(geometry, CollisionFilter.Default, material);
        }
        public static PhysicsMass CreatePlanarMass(in MassProperties properties, float mass, bool controlledRotation)
        {
            PhysicsMass result = PhysicsMass.CreateDynamic(properties, mass);
            // Zero inverse inertia on x and y stops rotation about those axes. With
            // controlledRotation the z axis is locked too, so contacts cannot turn the body.
            result.InverseInertia.xy = float2.zero;
            if (controlledRotation) result.InverseInertia.z = 0f;
            return result;
        }
    }
}
