/*
 * Bakes an asteroid prefab into a dormant entity. It tags the entity as an asteroid and gives it a
 * token health, zero-initialised last-damage records, collision, velocity, fracture and
 * resource-drop components. Most of these components are added with default values, and
 * AsteroidPhysicsState starts inactive.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;

namespace EVTATOR
{
    /// <summary>
    /// Converts an asteroid prefab into its initial dormant state.
    /// </summary>
    public sealed class AsteroidAuthoring : UnityEngine.MonoBehaviour
    {
        private sealed class AsteroidBaker : Baker<AsteroidAuthoring>
        {
            public override void Bake(AsteroidAuthoring authoring)
            {
                var entity = GetEntity(TransformUsageFlags.Dynamic);
                AddComponent<AsteroidTag>(entity);
                AddComponent(entity, new InteractionCategoryId { Value = InteractionCategory.Asteroid });
                AddComponent<GameplayDefinitionId>(entity);

                // Health is tiny but above zero, 0.01 out of 0.01, so the entity does not start at
                // zero health.
                AddComponent(entity, new Health { Current = 0.01f, Maximum = 0.01f });
                AddComponent(entity, new LastDamageSourceOwner { Value = Entity.Null });
                AddComponent<LastDamageWeaponDefinitionId>(entity);
                AddComponent<LastDamageHitPosition>(entity);
                AddComponent<LastDamageTeamId>(entity);
                // The yield multiplier starts at 1 rather than the default 0.
                AddComponent(entity, new LastDamageResourceYieldMultiplier { Value = 1f });

                AddComponent<CollisionRadius>(entity);
                AddComponent<CollisionDamage>(entity);
                // The mass is a very small nonzero value, 0.0001, rather than the default 0.
                AddComponent(entity, new CollisionMass { Value = 0.0001f });
                AddComponent(entity, new CollisionCooldown { Remaining = 0f });
                AddComponent<PhysicsVelocity>(entity);
                AddComponent<FractureProfile>(entity);
                AddComponent<SpriteFractureSource>(entity);
                AddComponent<AsteroidResourceDrop>(entity);
                // IsActive = 0 bakes the asteroid with its physics state marked inactive.
                AddComponent(entity, new AsteroidPhysicsState { IsActive = 0 });
            }
        }
    }
}
