/*
 * Bakes a missile ghost prefab into a kinematic trigger body, with health and flight settings
 * taken from its fire effect. The baker adds nothing unless the effect points back at this same
 * prefab and the prefab also has ProjectileAuthoring.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Material = Unity.Physics.Material;

namespace EVTATOR
{
    [DisallowMultipleComponent]
    public sealed class MissileAuthoring : MonoBehaviour
    {
        [SerializeField, Tooltip("Ракетный fire effect, которому принадлежит этот prefab и его баланс.")]
        private MissileFireEffectDefinition definition;

        private sealed class MissileBaker : Baker<MissileAuthoring>
        {
            public override void Bake(MissileAuthoring authoring)
            {
                var effect = authoring.definition;
                DependsOn(effect);
                // The prefab and its effect must reference each other, so a missile prefab cannot
                // be baked with another effect's balance.
                if (effect == null || effect.ProjectilePrefab != authoring.gameObject || authoring.GetComponent<ProjectileAuthoring>() == null
                    || !effect.TryValidate(out var error))
                {
                    Debug.LogError("MissileAuthoring requires its matching valid missile effect and ProjectileAuthoring.", authoring);
                    return;
                }

                var entity = GetEntity(TransformUsageFlags.Dynamic);
                AddComponent<MissileTag>(entity);
                AddComponent(entity, new Health { Current = effect.MissileHealth, Maximum = effect.MissileHealth });
                AddComponent(entity, effect.CreateFlightConfig());
                AddComponent<MissileFlightState>(entity);

                // RaiseTriggerEvents makes contacts report trigger events instead of producing a
                // collision response.
                var collider = SphereCollider.Create(new SphereGeometry
                {
                    Center = float3.zero,
                    Radius = effect.ProjectileCollisionRadius
                }, CollisionFilter.Default, new Material { CollisionResponse = CollisionResponsePolicy.RaiseTriggerEvents });
                // Registered with the baker so the collider blob is stored with the baked data.
                AddBlobAsset(ref collider, out _);
                AddComponent(entity, new PhysicsCollider { Value = collider });
                // Kinematic mass and a zero gravity factor keep the solver's contacts and gravity
                // from pushing the body.
                AddComponent(entity, PhysicsMass.CreateKinematic(collider.Value.MassProperties));
                AddComponent<PhysicsVelocity>(entity);
                AddComponent(entity, new PhysicsGravityFactor { Value = 0f });
                AddComponent<PhysicsBodyStartPosition>(entity);
                // Index 0 places the body in the default physics world.
                AddSharedComponent(entity, new PhysicsWorldIndex(0));
            }
        }
    }
}
