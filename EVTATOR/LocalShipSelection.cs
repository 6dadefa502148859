/*
 * Picks a locally owned ship entity from a query and prefers the current selection. With a
 * definition id, the current entity is kept if it matches, otherwise the first matching entity in
 * the query is returned, and failure yields Entity.Null. Without an id, a valid current entity is
 * kept, else the query must produce a single entity through
 * EntityQuerySelection.TryGetSingleEntity.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    public static partial class LocalShipSelection
    {
        public static bool TrySelect(
            EntityManager entityManager,
            EntityQuery shipQuery,
            Entity current,
            FixedString64Bytes expectedDefinitionId,
            out Entity selected)
        {
            if (!expectedDefinitionId.IsEmpty)
            {
                if (Matches(entityManager, current, expectedDefinitionId))
                {
                    selected = current;
                    return true;
                }

                // Temp allocation, disposed by using at the end of the block. Candidates are
                // scanned in query order and the first match wins, so if several ships share the
                // id, that order decides.
                using var candidates = shipQuery.ToEntityArray(Allocator.Temp);
                for (var index = 0; index < candidates.Length; index++)
                {
                    if (!Matches(entityManager, candidates[index], expectedDefinitionId)) continue;
                    selected = candidates[index];
                    return true;
                }

                selected = Entity.Null;
                return false;
            }

            if (IsValid(entityManager, current))
            {
                selected = current;
                return true;
            }

            // Entities returned on this path are not checked with IsValid.
            return EntityQuerySelection.TryGetSingleEntity(shipQuery, out selected);
        }

        private static bool Matches(EntityManager entityManager, Entity entity, FixedString64Bytes definitionId) =>
            IsValid(entityManager, entity)
            && entityManager.GetComponentData<GameplayDefinitionId>(entity).Value.Equals(definitionId);

        /// <summary>
        /// Requires a ship tag, an enabled GhostOwnerIsLocal, a definition id and a transform. The
        /// null and Exists checks come first, and the &amp;&amp; short-circuits, so no component
        /// lookup touches a destroyed entity.
        /// </summary>
        private static bool IsValid(EntityManager entityManager, Entity entity) =>
            entity != Entity.Null && entityManager.Exists(entity)
            && entityManager.HasComponent<ShipTag>(entity)
            && entityManager.HasComponent<GhostOwnerIsLocal>(entity)
            && entityManager.IsComponentEnabled<GhostOwnerIsLocal>(entity)
            && entityManager.HasComponent<GameplayDefinitionId>(entity)
            && entityManager.HasComponent<LocalTransform>(entity);
    }
}
