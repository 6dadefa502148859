/*
 * Turns each received WeaponHitVfxRpc entity into its own ClientWeaponHitVfxEvent on the
 * connection entity that sent it. The buffer is added on first use, and all RPC fields are copied
 * across, including the shot's network id, mount index and sequence. Every RPC entity is destroyed
 * after handling. If the source connection is null or gone, the event is dropped.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Stores a distinct event for every validly received hit notification.
    /// </summary>
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.Default)]
    public partial struct ClientWeaponHitVfxNotificationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            var manager = state.EntityManager;

            // The entities are snapshotted into an array because the loop makes structural changes
            // (AddBuffer, DestroyEntity).
            using var rpcs =
                SystemAPI.QueryBuilder()
                    .WithAll<WeaponHitVfxRpc, ReceiveRpcCommandRequest>()
                    .Build()
                    .ToEntityArray(Allocator.Temp);

            for (var rpcIndex = 0; rpcIndex < rpcs.Length; rpcIndex++)
            {
                var rpcEntity = rpcs[rpcIndex];
                var connection = manager.GetComponentData<ReceiveRpcCommandRequest>(rpcEntity).SourceConnection;
                if (connection != Entity.Null && manager.Exists(connection))
                {
                    if (!manager.HasBuffer<ClientWeaponHitVfxEvent>(connection))
                        manager.AddBuffer<ClientWeaponHitVfxEvent>(connection);

                    // The RPC data is read and the buffer fetched after any AddBuffer, so neither
                    // handle is taken across that structural change.
                    var rpc = manager.GetComponentData<WeaponHitVfxRpc>(rpcEntity);
                    var buffer = manager.GetBuffer<ClientWeaponHitVfxEvent>(connection, false);
                    buffer.Add(new ClientWeaponHitVfxEvent
                    {
                        WeaponDefinitionId = rpc.WeaponDefinitionId,
                        Position = rpc.Position,
                        TeamId = rpc.TeamId,
                        SourceGhostId = rpc.SourceGhostId,
                        ShotNetworkId = rpc.ShotNetworkId,
                        ShotMountIndex = rpc.ShotMountIndex,
                        ShotSequence = rpc.ShotSequence
                    });
                }

                manager.DestroyEntity(rpcEntity);
            }
        }
    }
}
