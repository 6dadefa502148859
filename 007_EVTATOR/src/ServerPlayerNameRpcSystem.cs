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
