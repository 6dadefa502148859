/*
 * Bakes a ship's health, regeneration, collision values and last-damage tracking from the
 * ShipDefinition on its ShipAuthoring. Without a definition that passes TryValidate, it logs an
 * error and adds nothing. Definition values are clamped to minimums before they are stored. The
 * collision radius may grow to fit an optional ShipHullAuthoring, and that final radius also
 * drives prediction smoothing and the resource pickup range.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;

namespace EVTATOR
{
    public sealed class HealthAuthoring : MonoBehaviour
    {
        private sealed class HealthBaker : Baker<HealthAuthoring>
        {
            public override void Bake(HealthAuthoring authoring)
            {
                ShipAuthoring shipAuthoring = authoring.GetComponent<ShipAuthoring>();
                if (shipAuthoring == null || shipAuthoring.Definition == null)
                {
                    Debug.LogError("HealthAuthoring requires a ShipAuthoring with a ShipDefinition.", authoring);
                    return;
                }

                DependsOn(shipAuthoring.Definition);
                // Validation runs before GetEntity, so an invalid definition bakes no components
                // at all.
                if (!shipAuthoring.Definition.TryValidate(out string shipDefinitionError))
                {
                    Debug.LogError("HealthAuthoring requires a valid ShipAuthoring definition: " +
                                   shipDefinitionError, authoring);
                    return;
                }

                Entity entity = GetEntity(TransformUsageFlags.Dynamic);
                ShipDefinition definition = shipAuthoring.Definition;
                DependsOn(definition);

                // The 0.01 floor keeps Maximum positive; a definition value of 0 or below bakes as
                // 0.01. Ships start at full health.
                float maximumHealth = math.max(0.01f, definition.MaximumHealth);
                AddComponent(entity, new Health { Current = maximumHealth, Maximum = maximumHealth });
                // A negative regeneration rate is clamped to 0, so regeneration never drains
                // health.
                AddComponent(entity, new ShipRegeneration
                {
                    PercentPerSecond = math.max(0f, definition.RegenerationPercentPerSecond),
                });
                // The final radius is the larger of the definition radius and the hull's
                // conservative radius. For example, a definition radius of 1.5 and a hull radius
                // of 2.1 give 2.1. Without a hull, the clamped definition radius is used.
                float collisionRadius = math.max(0f, definition.CollisionRadius);
                ShipHullAuthoring hull = authoring.GetComponentInChildren<ShipHullAuthoring>(true);
                if (hull != null)
                {
                    DependsOn(hull);
                    DependsOn(hull.Source);
                    collisionRadius = math.max(collisionRadius,
                        ShipHullColliderBuilder.CalculateConservativeRadius(
                            hull.Source, authoring.transform));
                }
                AddComponent(entity, new CollisionRadius { Value = collisionRadius });
                // Smoothing is built from the widened radius, so it matches the radius used for
                // collisions.
                AddComponent(entity, ShipPredictionSmoothingMath.Create(collisionRadius));
                AddComponent(entity, new CollisionDamage { Value = math.max(0f, definition.CollisionDamage) });
                // The 0.0001 floor keeps the stored mass above zero even when the definition gives
                // 0 or less.
                AddComponent(entity, new CollisionMass { Value = math.max(0.0001f, definition.CollisionMass) });
                AddComponent(entity, new CollisionCooldown { Remaining = 0f });
                AddComponent(entity, ShipResourcePickupRange.FromDefinition(
                    collisionRadius,
                    definition.ResourceAttractionRange,
                    definition.ResourceCollectionPadding));
                // The last-damage records start empty: no owner, default id, position and team.
                // The yield multiplier is 1, the value that leaves a product unchanged.
                AddComponent(entity, new LastDamageSourceOwner { Value = Entity.Null });
                AddComponent<LastDamageWeaponDefinitionId>(entity);
                AddComponent<LastDamageHitPosition>(entity);
                AddComponent<LastDamageTeamId>(entity);
                AddComponent(entity, new LastDamageResourceYieldMultiplier { Value = 1f });
            }
        }
    }
}
