/*
 * Consumes resource-pickup RPCs received on the client, queuing each as a pending notification on
 * the connection entity that sent it and incrementing that connection's tutorial count of
 * collected resources. Each RPC entity is destroyed once handled, whether or not its connection
 * still exists.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public partial struct ClientResourcePickupNotificationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            var entityManager = state.EntityManager;
            var query = SystemAPI.QueryBuilder()
                .WithAll<ResourcePickupCollectedRpc, ReceiveRpcCommandRequest>()
                .Build();
            // The entities are copied into a temporary array first because the loop makes
            // structural changes (adding buffers and components, destroying entities) that would
            // disturb direct iteration over the query.
            using (var entities = query.ToEntityArray(Allocator.Temp))
            {
                for (var i = 0; i < entities.Length; i++)
                {
                    var entity = entities[i];
                    var sourceConnection =
                        entityManager.GetComponentData<ReceiveRpcCommandRequest>(entity).SourceConnection;
                    if (sourceConnection != Entity.Null
                        && entityManager.Exists(sourceConnection))
                    {
                        if (!entityManager.HasBuffer<ClientResourcePickupNotification>(sourceConnection))
                            entityManager.AddBuffer<ClientResourcePickupNotification>(sourceConnection);

                        var notification = entityManager.GetComponentData<ResourcePickupCollectedRpc>(entity);
                        // A connection without tutorial state starts from a default value, so its
                        // first pickup leaves ResourcesCollected at 1 and the component is then
                        // added.
                        var tutorialEvents = entityManager.HasComponent<FirstRunTutorialEventState>(sourceConnection)
                            ? entityManager.GetComponentData<FirstRunTutorialEventState>(sourceConnection)
                            : default;
                        tutorialEvents.ResourcesCollected++;
                        if (entityManager.HasComponent<FirstRunTutorialEventState>(sourceConnection))
                            entityManager.SetComponentData(sourceConnection, tutorialEvents);
                        else
                            entityManager.AddComponentData(sourceConnection, tutorialEvents);

                        // The buffer is fetched only after AddComponentData, because that
                        // structural change would invalidate a buffer handle taken earlier.
                        var pending = entityManager.GetBuffer<ClientResourcePickupNotification>(sourceConnection);
                        pending.Add(new ClientResourcePickupNotification
                        {
                            Position = notification.Position,
                            Value = notification.Value,
                            EmitterId = notification.EmitterId,
                        });
                    }

                    // Destroying the RPC even when its connection is missing keeps it from being
                    // processed again next frame.
                    entityManager.DestroyEntity(entity);
                }
            }
        }
    }
}
