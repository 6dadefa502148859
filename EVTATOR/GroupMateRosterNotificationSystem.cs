/*
 * Rebuilds every human player's roster each frame by comparing its group key with every other
 * session's, so the work grows with the square of the session count. A signature built from the
 * owner id and the mates sums up each roster. An RPC goes out only when that signature or the
 * target connection differs from what was last stored on the session. A new connection entity
 * therefore causes a resend even when the roster itself is unchanged.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Sends each connected player the session ids of the other players who joined with the same
    /// group key, whenever that roster or the player's connection changes.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public partial struct GroupMateRosterNotificationSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            EntityManager manager = state.EntityManager;
            using EntityQuery query = manager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerGroupKey>(),
                ComponentType.ReadOnly<PlayerSessionId>(),
                ComponentType.ReadOnly<PlayerSessionConnection>(),
                ComponentType.Exclude<BotSessionTag>());
            using NativeArray<Entity> sessions = query.ToEntityArray(Allocator.Temp);
            for (int s = 0; s < sessions.Length; s++)
            {
                Entity session = sessions[s];
                Entity connection = manager.GetComponentData<PlayerSessionConnection>(session).Value;
                // Sessions without an in-game connection are skipped and their stored sent state
                // is left untouched.
                if (connection == Entity.Null || !manager.Exists(connection) ||
                    !manager.HasComponent<NetworkStreamInGame>(connection))
                    continue;

                FixedString32Bytes key = manager.GetComponentData<PlayerGroupKey>(session).Value;
                var roster = new GroupMateRosterRpc
                {
                    OwnerSessionId = manager.GetComponentData<PlayerSessionId>(session).Value
                };
                // Sessions are visited in query order, so the same group always gives the same
                // list and signature.
                ulong signature = roster.OwnerSessionId;
                // An empty key means no group: the loop never runs and the roster has no mates.
                for (int m = 0; m < sessions.Length && key.Length > 0; m++)
                {
                    // Mates beyond the fixed list's capacity are dropped without error and do not
                    // affect the signature.
                    if (m == s || manager.GetComponentData<PlayerGroupKey>(sessions[m]).Value != key ||
                        roster.MateSessionIds.Length >= roster.MateSessionIds.Capacity)
                        continue;
                    uint mate = manager.GetComponentData<PlayerSessionId>(sessions[m]).Value;
                    roster.MateSessionIds.Add(mate);
                    // Multiplication comes before XOR and wraps on overflow; adding 1 lets a mate
                    // id of 0 still change the signature. E.g. owner 5, mate 7 gives (5 ×
                    // 1099511628211) ^ 8.
                    signature = signature * 1099511628211UL ^ (mate + 1UL);
                }

                // Missing state defaults to Entity.Null, which never equals an in-game connection,
                // so the first roster is always sent.
                var sent = manager.HasComponent<GroupMateRosterSentState>(session)
                    ? manager.GetComponentData<GroupMateRosterSentState>(session)
                    : default;
                if (sent.Connection == connection && sent.Signature == signature)
                    continue;

                Entity request = manager.CreateEntity(typeof(GroupMateRosterRpc), typeof(SendRpcCommandRequest));
                manager.SetComponentData(request, roster);
                manager.SetComponentData(request, new SendRpcCommandRequest { TargetConnection = connection });
                sent = new GroupMateRosterSentState { Connection = connection, Signature = signature };
                if (manager.HasComponent<GroupMateRosterSentState>(session))
                    manager.SetComponentData(session, sent);
                else
                    manager.AddComponentData(session, sent);
            }
        }
    }
}
