/*
 * Bakes a 2D polygon hull into a Unity Physics dynamic body. The baker takes a collision mass from
 * a ship, drone or asteroid definition and finds a GameplayHullAuthoring on the object or a child.
 * It turns that hull's PolygonCollider2D into a collider blob through
 * ShipHullColliderBuilder.TryCreate, then adds the collider, planar mass, zero gravity and a world
 * index. A missing definition, a missing hull or a failed build logs an error and returns before
 * any physics component is added.
 */
using Unity.Entities;
using Unity.Physics;
using Unity.Physics.GraphicsIntegration;
using UnityEngine;

namespace EVTATOR
{
    [DisallowMultipleComponent, RequireComponent(typeof(PolygonCollider2D))]
    public class GameplayHullAuthoring : MonoBehaviour
    {
        /// <summary>
        /// Looks up the collider on every access; RequireComponent makes Unity add a
        /// PolygonCollider2D when this component is added.
        /// </summary>
        public PolygonCollider2D Source => GetComponent<PolygonCollider2D>();
    }

    [DisallowMultipleComponent]
    public sealed class GameplayPhysicsAuthoring : MonoBehaviour
    {
        /// <summary>
        /// Read only when neither a ship definition nor a drone movement definition is set.
        /// </summary>
        [SerializeField, Tooltip("Definition астероида, задающий массу и damping. Для корабля или дрона используются их authoring-компоненты.")]
        private AsteroidDefinition asteroidDefinition;
        private sealed class PhysicsBaker : Baker<GameplayPhysicsAuthoring>
        {
            public override void Bake(GameplayPhysicsAuthoring authoring)
            {
                ShipAuthoring ship = GetComponent<ShipAuthoring>();
                DefenseDroneAuthoring drone = GetComponent<DefenseDroneAuthoring>();
                float mass;
                // Lookup order is ship, then drone, then asteroid. A ship definition wins over any
                // asteroid definition that is also set, and asteroid damping and world index further
                // down apply only to bodies without a ship or drone component.
                if (ship != null && ship.Definition != null) { DependsOn(ship.Definition); mass = ship.Definition.CollisionMass; }
                else if (drone != null && drone.MovementDefinition != null) { DependsOn(drone.MovementDefinition); mass = drone.MovementDefinition.CollisionMass; }
                else if (authoring.asteroidDefinition != null) { DependsOn(authoring.asteroidDefinition); mass = authoring.asteroidDefinition.CollisionMass; }
                else { Debug.LogError("GameplayPhysicsAuthoring requires a ship, defense drone, or asteroid definition.", authoring); return; }

                Entity entity = GetEntity(TransformUsageFlags.Dynamic);
                // The true argument includes inactive objects, so a hull on a disabled child is
                // still found.
                GameplayHullAuthoring hull = authoring.GetComponentInChildren<GameplayHullAuthoring>(true);
                if (hull == null)
                {
                    Debug.LogError("GameplayPhysicsAuthoring requires a disabled PolygonCollider2D marked with GameplayHullAuthoring.", authoring);
                    return;
                }
                // Both dependencies are needed: one rebakes on changes to the marker component,
                // the other on changes to the polygon itself.
                DependsOn(hull);
                DependsOn(hull.Source);
                if (!ShipHullColliderBuilder.TryCreate(hull.Source, authoring.transform,
                        out BlobAssetReference<Collider> collider, out string error))
                {
                    Debug.LogError("Invalid gameplay hull authoring: " + error, hull);
                    return;
                }
                BlobAssetReference<Collider> colliderAsset = collider;
                // AddBlobAsset takes the reference by ref so the baking store can swap in an
                // identical blob it already holds, and the collider must use that returned
                // reference.
                AddBlobAsset(ref colliderAsset, out _);
                AddComponent(entity, new PhysicsCollider { Value = colliderAsset });
                // The collider shape supplies the mass distribution and the definition supplies
                // the total mass; the last flag is true for ships and drones and false for
                // asteroids.
                MassProperties massProperties = colliderAsset.Value.MassProperties;
                AddComponent(entity, GameplayPhysicsMath.CreatePlanarMass(
                    ref massProperties, mass,
                    ship != null || drone != null));
                // A default PhysicsMassOverride leaves the body non-kinematic.
                AddComponent<PhysicsMassOverride>(entity);
                AddComponent<PhysicsBodyStartPosition>(entity);
                AddComponent<CollisionPreStepVelocity>(entity);
                AddComponent<WeaponImpulseAccumulator>(entity);
                AddComponent(entity, new PhysicsGraphicalSmoothing { ApplySmoothing = 1 });
                // A ShipAuthoring without a definition still blocks this branch. With only an
                // asteroid definition to fall back on, such a body takes the asteroid's mass but
                // gets no damping and uses world 0.
                if (ship == null && drone == null && authoring.asteroidDefinition != null)
                {
                    AddComponent(entity, new PhysicsDamping
                    {
                        Linear = authoring.asteroidDefinition.LinearDamping,
                        Angular = authoring.asteroidDefinition.AngularDamping,
                    });
                }
                AddComponent(entity, new PhysicsGravityFactor { Value = 0f });
                // Asteroids go into physics world 1 and ships and drones into world 0, so the two
                // groups are simulated in separate worlds.
                uint worldIndex = ship == null && drone == null && authoring.asteroidDefinition != null ? 1u : 0u;
                AddSharedComponent(entity, new PhysicsWorldIndex(worldIndex));
            }
        }
    }
}
