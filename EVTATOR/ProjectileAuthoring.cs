/*
 * Bakes a projectile prefab entity with a dynamic transform and a full set of projectile
 * components. All of them are neutral except the interaction category, which is fixed to
 * Projectile. Because every component is added at bake time, all projectile instances share the
 * same component layout.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public sealed class ProjectileAuthoring : UnityEngine.MonoBehaviour
    {
        private sealed class ProjectileBaker : Baker<ProjectileAuthoring>
        {
            public override void Bake(ProjectileAuthoring authoring)
            {
                // Each projectile field is added with a neutral value: zero motion, lifetime,
                // damage and radius, and no owner.
                Entity entity = GetEntity(TransformUsageFlags.Dynamic);
                // The authoring component has no fields, so nothing set in the inspector changes
                // the baked result.
                AddComponent<ProjectileTag>(entity);
                AddComponent<ManualProjectileState>(entity);
                AddComponent<TeamId>(entity);
                // The interaction category is the only value here that is not a default or zero.
                AddComponent(entity, new InteractionCategoryId { Value = InteractionCategory.Projectile });
                AddComponent<GameplayDefinitionId>(entity);
                AddComponent(entity, new ProjectileVelocity { Value = float2.zero });
                AddComponent(entity, new ProjectileLifetime { Remaining = 0f });
                AddComponent(entity, new ProjectilePreviousPosition { Value = float3.zero });
                AddComponent(entity, new Damage { Value = 0f });
                AddComponent(entity, new ProjectileImpactImpulse { Value = 0f });
                AddComponent(entity, new CollisionRadius { Value = 0f });
                // The owner starts as Entity.Null, so a projectile that is never given an owner
                // refers to no entity.
                AddComponent(entity, new ProjectileSourceOwner { Value = Entity.Null });
                // LinkedEntityIndex -1 together with Entity.Null marks a weapon source that has
                // not been assigned yet.
                AddComponent(entity, new ProjectileSourceWeapon
                {
                    Owner = Entity.Null,
                    LinkedEntityIndex = -1
                });
            }
        }
    }
}
