/*
 * Turns each received hit-confirmation RPC entity into a separate ClientHitConfirmation entry on
 * the connection entity that sent it, so several confirmations in one frame stay separate. The
 * buffer is added on first use. Every RPC entity is destroyed after it is handled. If its source
 * connection is null or no longer exists, the confirmation is dropped.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Stores a distinct event for each received hit confirmation RPC.
    /// </summary>
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.Default)]
    public partial struct ClientHitConfirmationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            var manager = state.EntityManager;

            // The entities are copied into an array first because AddBuffer and DestroyEntity are
            // structural changes made inside the loop.
            using var rpcs =
                SystemAPI.QueryBuilder()
                    .WithAll<HitConfirmationV1Rpc, ReceiveRpcCommandRequest>()
                    .Build()
                    .ToEntityArray(Allocator.Temp);

            for (var rpcIndex = 0; rpcIndex < rpcs.Length; rpcIndex++)
            {
                var rpcEntity = rpcs[rpcIndex];
                var source = manager.GetComponentData<ReceiveRpcCommandRequest>(rpcEntity).SourceConnection;
                if (source != Entity.Null && manager.Exists(source))
                {
                    if (!manager.HasBuffer<ClientHitConfirmation>(source))
                        manager.AddBuffer<ClientHitConfirmation>(source);

                    // The buffer is fetched after any AddBuffer, because a structural change can
                    // invalidate a buffer handle taken earlier.
                    var confirmations = manager.GetBuffer<ClientHitConfirmation>(source, false);
                    confirmations.Add(new ClientHitConfirmation
                    {
                        TargetKind = manager.GetComponentData<HitConfirmationV1Rpc>(rpcEntity).TargetKind
                    });
                }

                manager.DestroyEntity(rpcEntity);
            }
        }
    }
}
