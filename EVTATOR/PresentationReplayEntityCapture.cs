/*
 * Turns a live ECS entity into a replay actor definition and a pose sample, both keyed by the
 * actorId the caller passes in. TryCapture first checks that the entity exists, has a
 * LocalTransform and has a recognised kind from TryResolveKind. Drones then use the marker id,
 * while every other kind needs GameplayDefinitionId. Team, local ownership and thrust are optional
 * and fall back to defaults instead of failing. Position and rotation are copied field by field
 * from Unity.Mathematics values into UnityEngine Vector3 and Quaternion. No state is kept; every
 * read goes through the EntityManager that is passed in.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;

namespace EVTATOR
{
    public static class PresentationReplayEntityCapture
    {
        /// <summary>
        /// Drones have no gameplay definition, so this marker stands in for their definition id.
        /// </summary>
        public const string DefenseDroneDefinitionId = "__defense_drone__";

        /// <summary>
        /// Fails for missing entities, entities without LocalTransform, unknown kinds, or
        /// non-drones without GameplayDefinitionId; outputs are then default.
        /// </summary>
        public static bool TryCapture(
            EntityManager entityManager,
            Entity entity,
            int actorId,
            out PresentationReplayActorDefinition definition,
            out PresentationReplayActorSample sample)
        {
            // The checks short-circuit, so TryResolveKind only runs for existing entities that
            // have a transform.
            if (!entityManager.Exists(entity) ||
                !entityManager.HasComponent<LocalTransform>(entity) ||
                !TryResolveKind(entityManager, entity, out PresentationReplayActorKind kind))
            {
                definition = default;
                sample = default;
                return false;
            }

            // Drones keep this marker, and every other kind overwrites it below.
            string definitionId = DefenseDroneDefinitionId;
            if (kind != PresentationReplayActorKind.DefenseDrone)
            {
                if (!entityManager.HasComponent<GameplayDefinitionId>(entity))
                {
                    definition = default;
                    sample = default;
                    return false;
                }

                GameplayDefinitionId gameplayDefinition =
                    entityManager.GetComponentData<GameplayDefinitionId>(entity);
                // ToString turns the fixed-size string into a managed string for the definition
                // record.
                definitionId = gameplayDefinition.Value.ToString();
            }
            // Entities without a team record team 0, and the local flag needs the component both
            // present and enabled.
            byte teamId = entityManager.HasComponent<TeamId>(entity)
                ? entityManager.GetComponentData<TeamId>(entity).Value
                : (byte)0;
            // The NetCode type is fully qualified because this file has no using for
            // Unity.NetCode.
            bool isLocalPlayer = entityManager.HasComponent<Unity.NetCode.GhostOwnerIsLocal>(entity) &&
                                 entityManager.IsComponentEnabled<Unity.NetCode.GhostOwnerIsLocal>(entity);
            LocalTransform transform = entityManager.GetComponentData<LocalTransform>(entity);
            // Actors without thrust state record zero thrust.
            ShipThrustState thrust = entityManager.HasComponent<ShipThrustState>(entity)
                ? entityManager.GetComponentData<ShipThrustState>(entity)
                : default;

            // Both outputs carry the same actorId, which links the definition to the sample.
            definition = new PresentationReplayActorDefinition(
                actorId,
                kind,
                definitionId,
                teamId,
                isLocalPlayer);
            // Rotation components are copied in the x, y, z, w order of quaternion.value, with no
            // normalisation here.
            sample = new PresentationReplayActorSample(
                actorId,
                new Vector3(transform.Position.x, transform.Position.y, transform.Position.z),
                new Quaternion(
                    transform.Rotation.value.x,
                    transform.Rotation.value.y,
                    transform.Rotation.value.z,
                    transform.Rotation.value.w),
                thrust.Linear,
                thrust.Angular);
            return true;
        }

        /// <summary>
        /// Checks run in priority order, so an entity with several tags takes the first matching
        /// kind.
        /// </summary>
        private static bool TryResolveKind(
            EntityManager entityManager,
            Entity entity,
            out PresentationReplayActorKind kind)
        {
            // Ship is checked first, so an entity tagged both ShipTag and ProjectileTag is
            // recorded as Ship.
            if (entityManager.HasComponent<ShipTag>(entity))
            {
                kind = PresentationReplayActorKind.Ship;
                return true;
            }
            if (entityManager.HasComponent<DefenseDroneTag>(entity))
            {
                kind = PresentationReplayActorKind.DefenseDrone;
                return true;
            }
            if (entityManager.HasComponent<AsteroidTag>(entity))
            {
                kind = PresentationReplayActorKind.Asteroid;
                return true;
            }
            if (entityManager.HasComponent<ProjectileTag>(entity))
            {
                kind = PresentationReplayActorKind.Projectile;
                return true;
            }

            // With no recognised tag, the kind is left at its default and false is returned.
            kind = default;
            return false;
        }
    }
}
