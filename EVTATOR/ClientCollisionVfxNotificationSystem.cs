/*
 * Moves collision effect notifications received over the network onto the client connection that
 * sent them. Each update collects every request entity that carries both the collision payload and
 * the receive marker. It copies the payload into a ClientCollisionVfxEvent buffer on the source
 * connection, creating that buffer on first use, and then destroys the request. Requests whose
 * source connection is null or no longer exists are destroyed without producing an event.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.Default)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public partial struct ClientCollisionVfxNotificationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            // The requests are copied into a temporary array first because AddBuffer and
            // DestroyEntity are structural changes, which would disturb iteration over a live
            // query.
            EntityManager entityManager = state.EntityManager;
            using Unity.Collections.NativeArray<Entity> requests =
                SystemAPI.QueryBuilder().WithAll<CollisionVfxRpc, ReceiveRpcCommandRequest>().Build()
                .ToEntityArray(Unity.Collections.Allocator.Temp);
            for (int index = 0; index < requests.Length; ++index)
            {
                Entity request = requests[index];
                Entity connection = entityManager.GetComponentData<ReceiveRpcCommandRequest>(request).SourceConnection;
                if (connection != Entity.Null && entityManager.Exists(connection))
                {
                    if (!entityManager.HasBuffer<ClientCollisionVfxEvent>(connection))
                    {
                        entityManager.AddBuffer<ClientCollisionVfxEvent>(connection);
                    }

                    CollisionVfxRpc value = entityManager.GetComponentData<CollisionVfxRpc>(request);
                    // The buffer is fetched only after the possible AddBuffer, since a structural
                    // change invalidates buffer handles taken before it.
                    DynamicBuffer<ClientCollisionVfxEvent> events =
                        entityManager.GetBuffer<ClientCollisionVfxEvent>(connection);
                    events.Add(new ClientCollisionVfxEvent
                    {
                        Position = value.Position,
                        Normal = value.Normal,
                        FirstGhostId = value.FirstGhostId,
                        SecondGhostId = value.SecondGhostId,
                        ParticleCount = value.ParticleCount
                    });
                }

                entityManager.DestroyEntity(request);
            }
        }
    }
}
