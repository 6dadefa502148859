/*
 * Handles ship-selection result RPCs on the client. Each received RPC entity is read, and its code
 * and definition ids are copied into a ClientShipSelectionState on the connection that sent it,
 * adding that component when it is absent. The RPC entity is then destroyed.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR {
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    public partial struct ClientShipSelectionResultSystem : ISystem {
        public void OnUpdate(ref SystemState state) {
            var entityManager = state.EntityManager;
            var query = SystemAPI.QueryBuilder()
                .WithAll<ShipSelectionResultRpc, ReceiveRpcCommandRequest>()
                .Build();
            using (var entities = query.ToEntityArray(Unity.Collections.Allocator.Temp)) {
                for (int i = 0; i < entities.Length; ++i) {
                    var entity = entities[i];
                    var rpc = entityManager.GetComponentData<ShipSelectionResultRpc>(entity);
                    var source = entityManager.GetComponentData<ReceiveRpcCommandRequest>(entity).SourceConnection;
                    // A missing or destroyed source connection skips the state update, but the RPC
                    // entity is still destroyed below, so it is never handled twice.
                    if (source != Entity.Null && entityManager.Exists(source)) {
                        var selection = entityManager.HasComponent<ClientShipSelectionState>(source)
                            ? entityManager.GetComponentData<ClientShipSelectionState>(source)
                            : new ClientShipSelectionState();
                        selection.Code = rpc.Code;
                        selection.CurrentDefinitionId = rpc.CurrentDefinitionId;
                        selection.RequestedDefinitionId = rpc.RequestedDefinitionId;
                        // Sequence changes on every result, so readers can spot a new one even
                        // when the fields are identical. It wraps from uint.MaxValue to 1 and
                        // skips 0. A newly added state goes from 0 to 1.
                        selection.Sequence = selection.Sequence == uint.MaxValue ? 1u : selection.Sequence + 1u;
                        if (entityManager.HasComponent<ClientShipSelectionState>(source))
                            entityManager.SetComponentData(source, selection);
                        else entityManager.AddComponentData(source, selection);
                    }
                    entityManager.DestroyEntity(entity);
                }
            }
        }
    }
}
