/*
 * Copies each connection's invite binding onto the player session entity that refers to that
 * connection, running after the spawn system in the same group. Sessions that already carry a
 * binding are left out of the query, so each session is bound at most once. A session whose
 * connection is null, destroyed or not yet bound is skipped and tried again on a later update.
 */
using Unity.Entities;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(ServerPlayerSpawnSystem))]
    public partial struct PublicServerSessionInviteBindingSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<PublicServerPolicyState>();
        }

        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;
            using (EntityQuery query = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<PlayerSessionId>(),
                       ComponentType.ReadOnly<PlayerSessionConnection>(),
                       ComponentType.Exclude<PublicServerInviteBinding>()))
            using (Unity.Collections.NativeArray<Entity> sessions = query.ToEntityArray(
                       Unity.Collections.Allocator.Temp))
            {
                for (int i = 0; i < sessions.Length; i++)
                {
                    Entity session = sessions[i];
                    Entity connection = entityManager
                        .GetComponentData<PlayerSessionConnection>(session).Value;
                    if (connection == Entity.Null ||
                        !entityManager.Exists(connection) ||
                        !entityManager.HasComponent<PublicServerInviteBinding>(connection))
                    {
                        continue;
                    }

                    // The entity list is a snapshot taken before the loop, so adding components
                    // here does not disturb the iteration.
                    entityManager.AddComponentData(
                        session,
                        entityManager.GetComponentData<PublicServerInviteBinding>(connection));
                }
            }
        }
    }
}
