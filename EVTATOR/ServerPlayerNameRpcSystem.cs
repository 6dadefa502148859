using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateBefore(typeof(ServerPlayerSpawnSystem))]
    public partial struct ServerPlayerNameRpcSystem : ISystem
    {
        FixedString128Bytes configuredArenaId;

        public void OnCreate(ref SystemState state)
        {
            // An unset environment variable gives an empty arena id.
            configuredArenaId = new FixedString128Bytes(System.Environment.GetEnvironmentVariable("EVTATOR_ARENA_ID") ?? string.Empty);
        }

        /// <summary>
        /// Turns each name RPC into the admission request that ServerPlayerSpawnSystem handles on
        /// its connection. A client of another version is refused as VersionMismatch, and a client
        /// that names another arena than EVTATOR_ARENA_ID as ProtocolRejected; a client naming no
        /// arena, or a server given none, passes the arena check.
        /// </summary>
        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;
            var serverVersion = new FixedString64Bytes(UnityEngine.Application.version);
            var commandBuffer = new EntityCommandBuffer(Allocator.Temp);
            foreach (var (rpc, request, rpcEntity) in SystemAPI
                         .Query<RefRO<PlayerNameRpc>, RefRO<ReceiveRpcCommandRequest>>()
                         .WithEntityAccess())
            {
                commandBuffer.DestroyEntity(rpcEntity);
                Entity connection = request.ValueRO.SourceConnection;
                // A name from a connection that is gone, or that already waits for admission, is
                // dropped.
                if (!entityManager.Exists(connection)
                    || !entityManager.HasComponent<NetworkId>(connection)
                    || entityManager.HasComponent<PlayerAdmissionRequest>(connection))
                {
                    continue;
                }

                PlayerNameRpc name = rpc.ValueRO;
                if (!name.ClientVersion.Equals(serverVersion))
                {
                    QueueResult(commandBuffer, connection, PlayerAdmissionResultCode.VersionMismatch, serverVersion);
                    continue;
                }

                if (configuredArenaId.Length > 0 && name.ArenaId.Length > 0 && !name.ArenaId.Equals(configuredArenaId))
                {
                    QueueResult(commandBuffer, connection, PlayerAdmissionResultCode.ProtocolRejected, serverVersion);
                    continue;
                }

                commandBuffer.AddComponent(connection, new PlayerAdmissionRequest
                {
                    Name = name.Name,
                    GroupKey = name.GroupKey,
                    Credential = name.Credential,
                    RequestTeamChange = name.RequestTeamChange,
                });
            }

            commandBuffer.Playback(entityManager);
            commandBuffer.Dispose();
        }

        /// <summary>
        /// The RPC entity exists only once the buffer is played back. SendRpcCommandRequest
        /// addresses it to this one connection.
        /// </summary>
        static void QueueResult(
            EntityCommandBuffer commandBuffer,
            Entity connection,
            PlayerAdmissionResultCode code,
            FixedString64Bytes serverVersion)
        {
            var rpcEntity = commandBuffer.CreateEntity();
            commandBuffer.AddComponent(rpcEntity, new PlayerAdmissionResultRpc
            {
                Code = code,
                ServerVersion = serverVersion,
            });
            commandBuffer.AddComponent(rpcEntity, new SendRpcCommandRequest
            {
                TargetConnection = connection,
            });
        }
    }
}
