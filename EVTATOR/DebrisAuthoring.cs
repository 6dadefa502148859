/*
 * Bakes a debris prefab into a dynamic, gravity-free physics body. It gets debris and
 * projectile-blocker tags, health of 1, unit collision values, zero velocity and a one-second
 * lifetime, plus default state components. Physics comes from a unit-radius sphere collider with a
 * planar mass derived from it, placed in physics world 0.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.GraphicsIntegration;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Authoring component for a neutral destructible debris prefab.
    /// </summary>
    public sealed class DebrisAuthoring : MonoBehaviour
    {
        private sealed class DebrisBaker : Baker<DebrisAuthoring>
        {
            public override void Bake(DebrisAuthoring authoring)
            {
                var entity = GetEntity(TransformUsageFlags.Dynamic);

                AddComponent<NeutralDebrisTag>(entity);

                AddComponent<ProjectileBlockerTag>(entity);

                // Both current and maximum health start at 1.
                AddComponent(entity, new Health
                {
                    Current = 1f,
                    Maximum = 1f
                });
                AddComponent(entity, new InteractionCategoryId { Value = InteractionCategory.Debris });

                AddComponent(entity, new CollisionRadius { Value = 1f });
                AddComponent(entity, new CollisionMass { Value = 1f });
                // With a damage value of 0, debris deals no collision damage.
                AddComponent(entity, new CollisionDamage { Value = 0f });
                AddComponent(entity, new CollisionCooldown { Remaining = 0f });

                AddComponent(entity, new PhysicsVelocity
                {
                    Linear = float3.zero,
                    Angular = float3.zero
                });

                // Lifetime starts at 1, so the baked prefab begins with one second remaining.
                AddComponent(entity, new DebrisLifetime
                {
                    Remaining = 1f
                });

                AddComponent<DebrisSpawnOrder>(entity);
                AddComponent<DebrisLinearDeceleration>(entity);
                AddComponent<DebrisVisual>(entity);
                AddComponent<DebrisHitState>(entity);
                AddComponent<WeaponImpulseAccumulator>(entity);

                // The collider blob is registered with AddBlobAsset so baking manages its lifetime
                // and can share identical blobs. The returned hash is discarded.
                var colliderBlob = GameplayPhysicsMath.CreateSphere(1f);
                AddBlobAsset(ref colliderBlob, out _);
                AddComponent(entity, new PhysicsCollider { Value = colliderBlob });

                // The mass properties come from the sphere collider itself, so the mass stays
                // consistent with its shape.
                var mass = colliderBlob.Value.MassProperties;
                AddComponent(
                    entity,
                    GameplayPhysicsMath.CreatePlanarMass(ref mass, 1f, false));
                // Adds PhysicsMassOverride, PhysicsBodyStartPosition and graphical smoothing, the
                // last with ApplySmoothing set to 1.
                AddComponent(entity, new PhysicsMassOverride());
                AddComponent(entity, new PhysicsBodyStartPosition());
                AddComponent(entity, new PhysicsGraphicalSmoothing { ApplySmoothing = 1 });
                // A gravity factor of 0 keeps debris unaffected by any gravity set on the physics
                // step.
                AddComponent(entity, new PhysicsGravityFactor { Value = 0f });

                // World index 0 places the body in the default physics world.
                AddSharedComponent(entity, new PhysicsWorldIndex(0));
            }
        }
    }
}
