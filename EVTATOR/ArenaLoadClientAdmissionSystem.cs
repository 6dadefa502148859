/*
 * Drives a thin-client load bot through the player admission handshake, one step of each kind per
 * update. Each update sends the player name once a NetworkId exists, answers every pending
 * credential offer with a commit, and handles every admission result. It then points the
 * CommandTarget at the bot's single local ship. The nameSent flag is the only state kept between
 * updates; offers and results are consumed by destroying their request entities.
 */
namespace EVTATOR
{
    using Unity.Collections;
    using Unity.Entities;
    using Unity.NetCode;
    using UnityEngine;

    /// <summary>
    /// Admits a load client as the connection screen admits a player: its name once the
    /// connection has an id, the commit of each credential offer, and the admission answer. An
    /// accepted bot goes in game and its inputs go to the ship it owns; a capacity probe only logs
    /// its structured result.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(ArenaLoadClientStartSystem))]
    public partial class ArenaLoadClientAdmissionSystem : SystemBase
    {
        /// <summary>
        /// Never reset, so the name goes out once for the life of the system.
        /// </summary>
        private bool nameSent;
        /// <summary>
        /// Ships owned by this client, used to bind the command target at the end of each update.
        /// </summary>
        private EntityQuery localShips;

        protected override void OnCreate()
        {
            // Without the load-client singleton the system does not update, so GetSingleton in
            // OnUpdate has one to read.
            RequireForUpdate<ArenaLoadClientActive>();
            localShips = GetEntityQuery(ComponentType.ReadOnly<ShipTag>(), ComponentType.ReadOnly<GhostOwnerIsLocal>());
        }

        protected override void OnUpdate()
        {
            ArenaLoadClientActive active = SystemAPI.GetSingleton<ArenaLoadClientActive>();
            // Until the connection has a NetworkId the lookup fails and the check repeats next
            // update; ClientIndex 3 gives the name LoadBot3.
            if (!nameSent && SystemAPI.TryGetSingletonEntity<NetworkId>(out Entity connection))
            {
                nameSent = true;
                Send(connection, new PlayerNameRpc
                {
                    Name = new FixedString64Bytes("LoadBot" + active.ClientIndex),
                    ClientVersion = new FixedString64Bytes(Application.version)
                });
            }

            // Each received offer is answered by echoing its credential and both offer id halves
            // to the connection it came from.
            EntityQuery offers = SystemAPI.QueryBuilder().WithAll<CredentialOfferRpc, ReceiveRpcCommandRequest>().Build();
            using (NativeArray<Entity> entities = offers.ToEntityArray(Allocator.Temp))
            {
                foreach (Entity entity in entities)
                {
                    CredentialOfferRpc offer = EntityManager.GetComponentData<CredentialOfferRpc>(entity);
                    Entity source = EntityManager.GetComponentData<ReceiveRpcCommandRequest>(entity).SourceConnection;
                    // Destroying the request before answering means each offer is committed once;
                    // if its source connection no longer exists, no commit is sent.
                    EntityManager.DestroyEntity(entity);
                    if (EntityManager.Exists(source))
                        Send(source, new CredentialCommitRpc
                        {
                            Credential = offer.Credential,
                            OfferIdLow = offer.OfferIdLow,
                            OfferIdHigh = offer.OfferIdHigh
                        });
                }
            }

            EntityQuery results = SystemAPI.QueryBuilder().WithAll<PlayerAdmissionResultRpc, ReceiveRpcCommandRequest>().Build();
            using (NativeArray<Entity> entities = results.ToEntityArray(Allocator.Temp))
            {
                foreach (Entity entity in entities)
                {
                    PlayerAdmissionResultRpc result = EntityManager.GetComponentData<PlayerAdmissionResultRpc>(entity);
                    Entity source = EntityManager.GetComponentData<ReceiveRpcCommandRequest>(entity).SourceConnection;
                    EntityManager.DestroyEntity(entity);
                    // A capacity probe only logs every result and never goes in game; a refusal
                    // logs an error, and an acceptance adds NetworkStreamInGame only when it is
                    // missing, so a repeated acceptance adds nothing.
                    if (active.IsCapacityProbe)
                        Debug.Log(ArenaLoadCapacityProbeResult.FromAdmission(result.Code, active.ClientIndex).ToStructuredLog());
                    else if (result.Code != PlayerAdmissionResultCode.Accepted)
                        Debug.LogError("Arena load client " + active.ClientIndex + " was not admitted: " + result.Code);
                    else if (EntityManager.Exists(source) && !EntityManager.HasComponent<NetworkStreamInGame>(source))
                        EntityManager.AddComponent<NetworkStreamInGame>(source);
                }
            }

            // Only when exactly one local ship exists; with none or several the command target is
            // left as it was. Doing this every update rebinds inputs after the owned ship changes.
            if (localShips.CalculateEntityCount() == 1 && SystemAPI.TryGetSingletonEntity<CommandTarget>(out Entity target))
                EntityManager.SetComponentData(target, new CommandTarget { targetEntity = localShips.GetSingletonEntity() });
        }

        /// <summary>
        /// Each call creates one request entity carrying the RPC data and its target connection.
        /// </summary>
        private void Send<T>(Entity connection, T rpc) where T : unmanaged, IRpcCommand
        {
            Entity entity = EntityManager.CreateEntity(typeof(T), typeof(SendRpcCommandRequest));
            EntityManager.SetComponentData(entity, rpc);
            EntityManager.SetComponentData(entity, new SendRpcCommandRequest { TargetConnection = connection });
        }
    }
}
