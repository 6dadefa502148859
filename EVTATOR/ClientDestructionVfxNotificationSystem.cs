/*
 * Moves destruction effect notifications received over the network onto the client connection that
 * sent them, and counts asteroid kills made by the local player. Each update snapshots the request
 * entities and appends each payload to a ClientDestructionVfxEvent buffer on the source
 * connection. It creates the buffer or the tutorial component when missing, then destroys the
 * request. Requests whose connection is null or gone produce no event and no count.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.Default)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    /// <summary>
    /// Converts received destruction VFX RPCs into client events buffered on the source connection.
    /// </summary>
    /// <remarks>
    /// Asteroids destroyed by the local player are also counted in FirstRunTutorialEventState.
    /// </remarks>
    public partial struct ClientDestructionVfxNotificationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;
            using Unity.Collections.NativeArray<Entity> requests =
                SystemAPI.QueryBuilder().WithAll<DestructionVfxRpc, ReceiveRpcCommandRequest>().Build()
                .ToEntityArray(Unity.Collections.Allocator.Temp);
            for (int index = 0; index < requests.Length; ++index)
            {
                Entity request = requests[index];
                Entity connection = entityManager.GetComponentData<ReceiveRpcCommandRequest>(request).SourceConnection;
                if (connection != Entity.Null && entityManager.Exists(connection))
                {
                    if (!entityManager.HasBuffer<ClientDestructionVfxEvent>(connection))
                    {
                        entityManager.AddBuffer<ClientDestructionVfxEvent>(connection);
                    }

                    DestructionVfxRpc value = entityManager.GetComponentData<DestructionVfxRpc>(request);
                    // A connection without a NetworkId yields 0, which the check below can never
                    // match because a source of 0 is rejected first.
                    int localNetworkId = entityManager.HasComponent<NetworkId>(connection)
                        ? entityManager.GetComponentData<NetworkId>(connection).Value
                        : 0;
                    // Example: an asteroid event with SourceNetworkId 3 arriving on a connection
                    // with NetworkId 3 adds one to AsteroidsDestroyed; the same event with source
                    // 5, or with any other target kind, only produces the effect event.
                    if (value.TargetKind == DestructionTargetKind.Asteroid &&
                        value.SourceNetworkId != 0 &&
                        value.SourceNetworkId == localNetworkId)
                    {
                        // Read-modify-write: a missing component starts from its default, is
                        // incremented, then added, so the first counted kill leaves
                        // AsteroidsDestroyed one above its default.
                        FirstRunTutorialEventState tutorialState =
                            entityManager.HasComponent<FirstRunTutorialEventState>(connection)
                                ? entityManager.GetComponentData<FirstRunTutorialEventState>(connection)
                                : default;
                        tutorialState.AsteroidsDestroyed++;
                        if (entityManager.HasComponent<FirstRunTutorialEventState>(connection))
                        {
                            entityManager.SetComponentData(connection, tutorialState);
                        }
                        else
                        {
                            entityManager.AddComponentData(connection, tutorialState);
                        }
                    }

                    // Fetched after the AddBuffer and AddComponentData calls above, since
                    // structural changes invalidate buffer handles obtained earlier.
                    DynamicBuffer<ClientDestructionVfxEvent> events =
                        entityManager.GetBuffer<ClientDestructionVfxEvent>(connection);
                    events.Add(new ClientDestructionVfxEvent
                    {
                        DefinitionId = value.DefinitionId,
                        Position = value.Position,
                        CollisionRadius = value.CollisionRadius,
                        TargetKind = value.TargetKind,
                        Phase = value.Phase,
                        SourceNetworkId = value.SourceNetworkId
                    });
                }

                // The request is destroyed in every case, including when it had no valid
                // connection, so each RPC is handled once.
                entityManager.DestroyEntity(request);
            }
        }
    }
}
