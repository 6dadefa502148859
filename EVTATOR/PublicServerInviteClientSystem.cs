/*
 * Sends this client's invite token to the server once a NetCode connection is up, then stores the
 * server's answer on that connection. Each frame, every connection that is Connected and lacks the
 * PublicServerInviteSent marker gets an RPC with the token from the PublicServerClientInvite
 * singleton and is then marked. Incoming result RPCs are grouped by the connection they came from
 * and written to PublicServerInviteClientState. All entity changes go through one command buffer
 * that is played back at the end of the update.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>Submits the private invite after NetCode connection and records the server's result.</summary>
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    public partial struct PublicServerInviteClientSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // Without an invite singleton the system never updates, so GetSingleton below only
            // runs when the component exists; it still needs exactly one.
            state.RequireForUpdate<PublicServerClientInvite>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var entityManager = state.EntityManager;
            var invite = SystemAPI.GetSingleton<PublicServerClientInvite>();
            // Changes are deferred because creating entities or adding components during a query
            // would break the iteration.
            using var commands = new EntityCommandBuffer(Allocator.Temp);
            foreach (var (connection, entity) in SystemAPI.Query<
                RefRO<NetworkStreamConnection>>().WithNone<PublicServerInviteSent>().WithEntityAccess())
            {
                // Connections that are still connecting get no marker, so they are tried again on
                // a later frame.
                if (connection.ValueRO.CurrentState != ConnectionState.State.Connected) continue;
                var request = commands.CreateEntity();
                commands.AddComponent(request, new PublicServerInviteRpc { Token = invite.Token });
                commands.AddComponent(request, new SendRpcCommandRequest { TargetConnection = entity });
                // The marker keeps the invite to at most one send per connection for as long as it
                // stays on.
                commands.AddComponent<PublicServerInviteSent>(entity);
            }
            var results = new System.Collections.Generic.Dictionary<Entity, PublicServerInviteResultCode>();
            foreach (var (rpc, source, rpcEntity) in SystemAPI.Query<
                RefRO<PublicServerInviteResultRpc>, RefRO<ReceiveRpcCommandRequest>>().WithEntityAccess())
            {
                // If several results arrive from one connection in a frame, the last one wins, but
                // every RPC entity is still destroyed.
                results[source.ValueRO.SourceConnection] = rpc.ValueRO.Code;
                commands.DestroyEntity(rpcEntity);
            }
            foreach (var pair in results)
            {
                // The connection can be gone by now; a command aimed at a missing entity would
                // fail at playback.
                if (!entityManager.Exists(pair.Key)) continue;
                // Set fails on a missing component, so the check picks Set or Add when the command
                // is recorded.
                if (entityManager.HasComponent<PublicServerInviteClientState>(pair.Key))
                    commands.SetComponent(pair.Key, new PublicServerInviteClientState { Result = pair.Value });
                else commands.AddComponent(pair.Key, new PublicServerInviteClientState { Result = pair.Value });
            }
            commands.Playback(entityManager);
        }
    }
}
