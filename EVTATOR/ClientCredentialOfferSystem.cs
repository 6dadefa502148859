/*
 * Applies credential offers that the server sends to this client, and builds the commit RPC that
 * answers them. Each update, every received offer RPC entity is read, its credential and offer id
 * are copied into a ClientCredentialOfferState component on the source connection, that
 * component's sequence counter is advanced, and the RPC entity is destroyed. The ordering
 * attribute runs this ahead of ClientAdmissionResultSystem in the same simulation group, so that
 * system sees offers applied this frame. SendCommit creates a new RPC entity that carries a stored
 * record's credential and offer id to a given connection.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(ClientAdmissionResultSystem))]
    public partial struct ClientCredentialOfferSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;
            EntityQuery query = SystemAPI.QueryBuilder()
                .WithAll<CredentialOfferRpc, ReceiveRpcCommandRequest>()
                .Build();
            using NativeArray<Entity> rpcEntities = query.ToEntityArray(
                Allocator.Temp);
            // Entities are first copied into a temporary array because the loop makes structural
            // changes (destroy, add component) that would invalidate direct iteration over the
            // query.
            for (int index = 0; index < rpcEntities.Length; index++)
            {
                Entity rpcEntity = rpcEntities[index];
                CredentialOfferRpc rpc = entityManager.GetComponentData<CredentialOfferRpc>(rpcEntity);
                Entity connection = entityManager
                    .GetComponentData<ReceiveRpcCommandRequest>(rpcEntity)
                    .SourceConnection;
                // If the source connection entity no longer exists, the offer is dropped, but the
                // RPC entity is still destroyed so it is not handled again next update.
                if (!entityManager.Exists(connection))
                {
                    entityManager.DestroyEntity(rpcEntity);
                    continue;
                }

                // When the connection has no state yet, the default value starts with Sequence 0,
                // so the first offer it receives gets Sequence 1.
                ClientCredentialOfferState offer =
                    entityManager.HasComponent<ClientCredentialOfferState>(connection)
                        ? entityManager.GetComponentData<ClientCredentialOfferState>(connection)
                        : default;
                offer.Credential = rpc.Credential;
                offer.OfferIdLow = rpc.OfferIdLow;
                offer.OfferIdHigh = rpc.OfferIdHigh;
                // On wrap-around the sequence goes to 1 rather than 0 (4294967295 becomes 1), so 0
                // only ever appears in a state that has received no offer.
                offer.Sequence = offer.Sequence == uint.MaxValue
                    ? 1u
                    : offer.Sequence + 1u;

                // The existence check is repeated because GetComponentData cannot be used on a
                // component that is missing: the first offer adds the component, and later offers
                // overwrite it.
                if (entityManager.HasComponent<ClientCredentialOfferState>(connection))
                {
                    entityManager.SetComponentData(connection, offer);
                }
                else
                {
                    entityManager.AddComponentData(connection, offer);
                }

                // Destroying the RPC entity after applying it ensures the same offer is not
                // applied twice and the sequence is not advanced twice.
                entityManager.DestroyEntity(rpcEntity);
            }
        }
    }

    /// <summary>
    /// Creates the dedicated commit RPC.
    /// </summary>
    public static class ClientCredentialRpcUtility
    {
        /// <summary>
        /// The new entity has both an RPC payload and a SendRpcCommandRequest, so NetCode's send
        /// path delivers it to the connection named in TargetConnection. The record's credential
        /// string is copied into a fixed-size string.
        /// </summary>
        public static void SendCommit(EntityManager entityManager,
            Entity connection,
            ReconnectCredentialRecord record)
        {
            Entity rpcEntity = entityManager.CreateEntity(
                typeof(CredentialCommitRpc),
                typeof(SendRpcCommandRequest));
            entityManager.SetComponentData(rpcEntity, new CredentialCommitRpc
            {
                Credential = new FixedString64Bytes(record.Credential),
                OfferIdLow = record.OfferIdLow,
                OfferIdHigh = record.OfferIdHigh
            });
            entityManager.SetComponentData(rpcEntity, new SendRpcCommandRequest
            {
                TargetConnection = connection
            });
        }
    }
}
