/*
 * Runs on the client each simulation update and consumes every received admission-result RPC. It
 * copies the result fields into a ClientAdmissionState on the connection the RPC came from,
 * creating that state if it is missing. It also bumps a sequence counter and marks the connection
 * in game when the result is Accepted.
 */
namespace EVTATOR
{
    using Unity.Collections;
    using Unity.Entities;
    using Unity.NetCode;

    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    public partial struct ClientAdmissionResultSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;
            EntityQuery resultQuery = SystemAPI.QueryBuilder()
                .WithAll<PlayerAdmissionResultRpc, ReceiveRpcCommandRequest>()
                .Build();

            using NativeArray<Entity> results = resultQuery.ToEntityArray(Allocator.Temp);
            // The entities are copied into a temporary array first, so the structural changes
            // inside the loop do not affect the list being iterated.
            for (int i = 0; i < results.Length; i++)
            {
                Entity resultEntity = results[i];
                PlayerAdmissionResultRpc result = entityManager.GetComponentData<PlayerAdmissionResultRpc>(resultEntity);
                Entity sourceConnection = entityManager.GetComponentData<ReceiveRpcCommandRequest>(resultEntity).SourceConnection;
                // If the source connection no longer exists, the RPC is discarded without
                // recording any state.
                if (!entityManager.Exists(sourceConnection))
                {
                    entityManager.DestroyEntity(resultEntity);
                    continue;
                }

                // A missing state starts from default, so Sequence is 0 and the first result sets
                // it to 1.
                ClientAdmissionState admissionState = entityManager.HasComponent<ClientAdmissionState>(sourceConnection)
                    ? entityManager.GetComponentData<ClientAdmissionState>(sourceConnection)
                    : default;
                admissionState.Code = result.Code;
                admissionState.ServerVersion = result.ServerVersion;
                admissionState.Team = result.Team;
                admissionState.OfferIdLow = result.OfferIdLow;
                admissionState.OfferIdHigh = result.OfferIdHigh;
                // Wraps from uint.MaxValue to 1 rather than 0, so after any result Sequence is
                // never 0; for example 4294967295 becomes 1.
                admissionState.Sequence = admissionState.Sequence == uint.MaxValue ? 1u : admissionState.Sequence + 1u;

                if (entityManager.HasComponent<ClientAdmissionState>(sourceConnection))
                {
                    entityManager.SetComponentData(sourceConnection, admissionState);
                }
                else
                {
                    entityManager.AddComponentData(sourceConnection, admissionState);
                }

                // Only acceptance adds the tag; a later rejection does not remove an existing
                // NetworkStreamInGame.
                if (result.Code == PlayerAdmissionResultCode.Accepted &&
                    !entityManager.HasComponent<NetworkStreamInGame>(sourceConnection))
                {
                    entityManager.AddComponent<NetworkStreamInGame>(sourceConnection);
                }

                // Destroying the RPC entity consumes it, so each result is applied only once.
                entityManager.DestroyEntity(resultEntity);
            }
        }
    }
}
