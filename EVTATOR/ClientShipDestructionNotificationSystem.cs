/*
 * Drains the ship-destruction RPCs received on the client and copies each one into a
 * ClientShipDestructionNotification buffer on the connection entity that sent it, adding that
 * buffer the first time it is needed. Every request entity is destroyed after its pass through the
 * loop, whether or not its connection still exists, so each RPC is consumed once and is not read
 * again on a later update.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    public partial struct ClientShipDestructionNotificationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            var entityManager = state.EntityManager;
            var queryRequests = SystemAPI.QueryBuilder()
                .WithAll<ShipDestructionNotificationV2Rpc, ReceiveRpcCommandRequest>()
                .Build();
            // Copying the matches into a Temp array lets the loop make structural changes such as
            // AddBuffer and DestroyEntity without iterating the live query, and the using
            // declaration disposes the array when the method returns.
            using var requestEntities = queryRequests.ToEntityArray(Unity.Collections.Allocator.Temp);

            for (int requestIndex = 0; requestIndex < requestEntities.Length; requestIndex++)
            {
                var requestEntity = requestEntities[requestIndex];
                var request = entityManager.GetComponentData<ReceiveRpcCommandRequest>(requestEntity);
                var connection = request.SourceConnection;

                // A request from a null or already destroyed connection produces no notification
                // but still reaches DestroyEntity below.
                if (connection != Entity.Null && entityManager.Exists(connection))
                {
                    if (!entityManager.HasBuffer<ClientShipDestructionNotification>(connection))
                    {
                        entityManager.AddBuffer<ClientShipDestructionNotification>(connection);
                    }

                    var rpc = entityManager.GetComponentData<ShipDestructionNotificationV2Rpc>(requestEntity);
                    // The buffer is fetched after any AddBuffer call, so the handle is taken once
                    // the structural change has been made.
                    var buffer = entityManager.GetBuffer<ClientShipDestructionNotification>(connection);
                    buffer.Add(new ClientShipDestructionNotification
                    {
                        KillerName = rpc.KillerName,
                        VictimName = rpc.VictimName,
                        KillerShipDefinitionId = rpc.KillerShipDefinitionId,
                        VictimShipDefinitionId = rpc.VictimShipDefinitionId,
                        KillerSessionId = rpc.KillerSessionId,
                        VictimSessionId = rpc.VictimSessionId,
                        KillerTeamId = rpc.KillerTeamId,
                        VictimTeamId = rpc.VictimTeamId,
                        HasKiller = rpc.HasKiller,
                    });
                }

                entityManager.DestroyEntity(requestEntity);
            }
        }
    }
}
