/*
 * On the server, reads the singleton DestructionEvent buffer each frame after DeathSystem and
 * turns each usable event into a DestructionVfxRpc for every connection that has both NetworkId
 * and NetworkStreamInGame. An event is used only if its kind is known and its destroyed entity
 * still exists with a GameplayDefinitionId. The source player's network id comes from the source
 * owner's GhostOwner. Messages are sent by creating entities that carry SendRpcCommandRequest,
 * which the NetCode RPC machinery then delivers.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(DeathSystem))]
    public partial struct DestructionVfxNotificationSystem : ISystem
    {
        private EntityQuery connectionsQuery;

        public void OnCreate(ref SystemState state)
        {
            // OnUpdate only runs once an entity with CombatEventStreamTag exists, which guards the
            // singleton lookup there.
            state.RequireForUpdate<CombatEventStreamTag>();
            // The query is built once and reused every frame to find connection entities that have
            // both a NetworkId and NetworkStreamInGame.
            connectionsQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<NetworkId>(),
                ComponentType.ReadOnly<NetworkStreamInGame>());
        }

        public void OnUpdate(ref SystemState state)
        {
            var destructionEventBuffer = SystemAPI.GetSingletonBuffer<DestructionEvent>();
            // Frames with no destructions skip building the connection array.
            if (destructionEventBuffer.IsEmpty)
                return;
            // Copied, since the RPC entities created below invalidate the buffer.
            using var destructionEvents = destructionEventBuffer.ToNativeArray(Allocator.Temp);

            var entityManager = state.EntityManager;
            // The connection list is copied once per frame, so the same set of connections serves
            // every event in the loop.
            using var connections = connectionsQuery.ToEntityArray(Allocator.Temp);

            for (int i = 0; i < destructionEvents.Length; i++)
            {
                var evt = destructionEvents[i];
                // Events of Unknown kind are dropped, so clients never receive that value in
                // TargetKind.
                if (evt.TargetKind == DestructionTargetKind.Unknown) continue;
                if (evt.DestroyedEntity == Entity.Null) continue;
                // The entity must still exist so its GameplayDefinitionId can be read below.
                if (!entityManager.Exists(evt.DestroyedEntity)) continue;
                if (!entityManager.HasComponent<GameplayDefinitionId>(evt.DestroyedEntity)) continue;

                // Stays 0 when the source owner is missing or has no GhostOwner.
                int sourceNetworkId = 0;
                if (evt.SourceOwner != Entity.Null && entityManager.Exists(evt.SourceOwner) &&
                    entityManager.HasComponent<GhostOwner>(evt.SourceOwner))
                {
                    sourceNetworkId = entityManager.GetComponentData<GhostOwner>(evt.SourceOwner).NetworkId;
                }

                // The same payload is copied into every connection's RPC entity, and only
                // TargetConnection differs between them.
                var rpc = new DestructionVfxRpc
                {
                    DefinitionId = entityManager.GetComponentData<GameplayDefinitionId>(evt.DestroyedEntity).Value,
                    Position = evt.Position,
                    CollisionRadius = evt.CollisionRadius,
                    TargetKind = evt.TargetKind,
                    SourceNetworkId = sourceNetworkId,
                };

                // One RPC entity per event per in-game connection. For example, 3 destructions and
                // 4 players make 12 entities. Connections without NetworkStreamInGame get nothing.
                for (int c = 0; c < connections.Length; c++)
                {
                    var rpcEntity = entityManager.CreateEntity(
                        typeof(DestructionVfxRpc),
                        typeof(SendRpcCommandRequest));
                    entityManager.SetComponentData(rpcEntity, rpc);
                    // Setting TargetConnection to a connection entity sends the RPC to that client
                    // alone rather than broadcasting it.
                    entityManager.SetComponentData(rpcEntity, new SendRpcCommandRequest
                    {
                        TargetConnection = connections[c],
                    });
                }
            }
        }
    }
}
