/*
 * Bakes a base object into an entity after checking that its stationary object definition is set
 * and passes TryValidate. If either check fails, an error is logged and the entity gets none of
 * the base components. On success it adds the base tag, the definition's stable id, a team, a
 * score, a safe zone, a defense zone, a collision radius, the Base interaction category and the
 * team marker offset. Values taken from the definition are clamped as they are copied.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

namespace EVTATOR
{
    public sealed class BaseAuthoring : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Definition базы с prefab, безопасной зоной и параметрами прочности.")]
        private StationaryObjectDefinition definition;

        /// <summary>
        /// Unlike the definition values, this offset is copied unclamped, so a negative value
        /// reaches TeamMarkerRadiusOffset as authored.
        /// </summary>
        [SerializeField]
        [Tooltip("Добавка к радиусу командного маркера в мировых единицах.")]
        private float teamMarkerRadiusOffset = 0f;

        private sealed class BaseBaker : Baker<BaseAuthoring>
        {
            public override void Bake(BaseAuthoring authoring)
            {
                // The null check comes before DependsOn, so a missing definition registers no
                // dependency.
                if (authoring.definition == null)
                {
                    Debug.LogError("BaseAuthoring requires a stationary object definition.", authoring);
                    return;
                }

                // The dependency is registered before validation, so correcting an invalid
                // definition triggers a rebake.
                DependsOn(authoring.definition);
                if (!authoring.definition.TryValidate(out var error))
                {
                    Debug.LogError($"BaseAuthoring requires a valid stationary object definition: {error}", authoring);
                    return;
                }

                var entity = GetEntity(TransformUsageFlags.Dynamic);

                AddComponent<BaseTag>(entity);
                AddComponent(entity, new GameplayDefinitionId { Value = authoring.definition.StableId });
                // Team and score start at defaults, and a system sets them at runtime when the
                // base is assigned.
                AddComponent<TeamId>(entity);
                AddComponent<TeamScore>(entity);
                // The radius is floored at 0 and the regeneration multiplier at 1. A radius of -3
                // bakes as 0, and a multiplier of 0.5 bakes as 1.
                AddComponent(entity, new BaseSafeZone
                {
                    Radius = math.max(0f, authoring.definition.SafeZoneRadius),
                    RegenerationMultiplier = math.max(1f, authoring.definition.RegenerationMultiplier)
                });
                // Added empty here and filled in at runtime.
                AddComponent<BaseDefenseZone>(entity);
                // A negative authored collision radius bakes as 0.
                AddComponent(entity, new CollisionRadius { Value = math.max(0f, authoring.definition.CollisionRadius) });
                AddComponent(entity, new InteractionCategoryId { Value = InteractionCategory.Base });
                AddComponent(entity, new TeamMarkerRadiusOffset { Value = authoring.teamMarkerRadiusOffset });
            }
        }
    }
}
