/*
 * Yields the query's entity only when exactly one matches. Zero or several matches give false and
 * Entity.Null, and the temporary array is disposed either way.
 */
using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    public static class EntityQuerySelection
    {
        public static bool TryGetSingleEntity(EntityQuery query, out Entity entity)
        {
            using (NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp))
                if (entities.Length == 1)
                {
                    entity = entities[0];
                    return true;
                }
                else entity = Entity.Null;
            return false;
        }
    }
}
