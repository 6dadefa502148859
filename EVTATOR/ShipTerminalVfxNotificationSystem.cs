/*
 * Runs only on the server, after DeathSystem, and sends each ship's ShipCritical destruction VFX
 * RPC once to every in-game client connection. OnUpdate first walks the ship query, marking
 * terminal states as notified and buffering one payload per ship. It creates entities only after
 * that loop, because structural changes are not allowed while SystemAPI.Query is iterating.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(DeathSystem))]
    public partial struct ShipTerminalVfxNotificationSystem : ISystem
    {
        private EntityQuery connectionsQuery;

        public void OnCreate(ref SystemState state)
        {
            // Connections count only once they have both a NetworkId and NetworkStreamInGame, so
            // connections that have not yet entered the game receive nothing.
            connectionsQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<NetworkId>(),
                ComponentType.ReadOnly<NetworkStreamInGame>());
        }

        public void OnUpdate(ref SystemState state)
        {
            var ecb = state.EntityManager;
            using var notifications = new NativeList<DestructionVfxRpc>(Allocator.Temp);

            foreach (var (terminalState, localTransform, definitionId, collisionRadius)
                     in SystemAPI.Query<
                         RefRW<ShipTerminalState>,
                         RefRO<LocalTransform>,
                         RefRO<GameplayDefinitionId>,
                         RefRO<CollisionRadius>>()
                         .WithAll<ShipTag>())
            {
                // A nonzero flag means this ship was already reported on an earlier update.
                if (terminalState.ValueRO.NotificationSent != 0)
                    continue;

                // Setting the flag here makes later updates skip this ship, so its payload is
                // buffered only once.
                terminalState.ValueRW.NotificationSent = 1;

                notifications.Add(new DestructionVfxRpc
                {
                    DefinitionId = definitionId.ValueRO.Value,
                    Position = localTransform.ValueRO.Position,
                    CollisionRadius = collisionRadius.ValueRO.Value,
                    TargetKind = DestructionTargetKind.Player,
                    Phase = DestructionVfxPhase.ShipCritical,
                });
            }

            // When no ship needs notifying, this return skips building the connection array.
            if (notifications.IsEmpty)
            {
                return;
            }

            var connectionEntities = connectionsQuery.ToEntityArray(Allocator.Temp);
            try
            {
                for (int i = 0; i < notifications.Length; i++)
                {
                    var notification = notifications[i];
                    // Every payload is paired with every connection: for example, 2 ships and 3
                    // connections create 6 RPC entities.
                    for (int connectionIndex = 0; connectionIndex < connectionEntities.Length; connectionIndex++)
                    {
                        var rpcEntity = ecb.CreateEntity(
                            ComponentType.ReadWrite<DestructionVfxRpc>(),
                            ComponentType.ReadWrite<SendRpcCommandRequest>());
                        ecb.SetComponentData(rpcEntity, notification);
                        ecb.SetComponentData(rpcEntity, new SendRpcCommandRequest
                        {
                            TargetConnection = connectionEntities[connectionIndex],
                        });
                    }
                }
            }
            finally
            {
                // The temporary array is disposed even if entity creation throws.
                connectionEntities.Dispose();
            }
        }
    }
}
