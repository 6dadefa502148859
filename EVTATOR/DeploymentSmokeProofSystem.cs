/*
 * Runs on the server at the end of simulation to handle a two-step check requested by an in-game
 * client connection. A begin request records the connection's session, ship, ship position and
 * session resources as a baseline, and a later completion request asks for one final verdict. Each
 * update first consumes incoming request RPCs, then re-reads the tracked connections'
 * authoritative state to accumulate evidence and send the final result, and last strips the
 * per-connection components from connections no longer in game. Two components live on the
 * connection entity: a lifecycle whose flags let each request kind act once, and a proof state
 * holding the baseline and evidence.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateAfter(typeof(ResourcePickupSystem))]
    public partial class DeploymentSmokeProofSystem : SystemBase
    {
        /// <summary>
        /// Incoming request RPC entities; the ReceiveRpcCommandRequest on each names the connection
        /// that sent it.
        /// </summary>
        private EntityQuery requests;
        /// <summary>
        /// Connections on which Begin succeeded and added a proof state.
        /// </summary>
        private EntityQuery trackedConnections;
        /// <summary>
        /// Connections that have sent at least one request that passed validation.
        /// </summary>
        private EntityQuery lifecycles;

        protected override void OnCreate()
        {
            requests = GetEntityQuery(
                ComponentType.ReadOnly<DeploymentSmokeProofRequestRpc>(),
                ComponentType.ReadOnly<ReceiveRpcCommandRequest>());
            trackedConnections = GetEntityQuery(
                ComponentType.ReadOnly<DeploymentSmokeProofState>());
            lifecycles = GetEntityQuery(
                ComponentType.ReadOnly<DeploymentSmokeProofLifecycle>());
        }

        /// <summary>
        /// The order matters: a completion flagged by ProcessRequests is answered by
        /// ObserveTrackedConnections in the same update, and cleanup runs last so it sees
        /// connections that left the game.
        /// </summary>
        protected override void OnUpdate()
        {
            ProcessRequests();
            ObserveTrackedConnections();
            CleanupDisconnectedLifecycles();
        }

        private void ProcessRequests()
        {
            // The entity list is copied up front because the loop destroys entities and adds
            // components, which are structural changes.
            using var entities = requests.ToEntityArray(Allocator.Temp);
            for (var entityIndex = 0; entityIndex < entities.Length; entityIndex++)
            {
                var command = entities[entityIndex];
                var request = EntityManager.GetComponentData<DeploymentSmokeProofRequestRpc>(command);
                var connection = EntityManager.GetComponentData<ReceiveRpcCommandRequest>(command).SourceConnection;
                // The command is destroyed before validation, so a rejected or duplicate request
                // is still consumed and is not seen again next update.
                EntityManager.DestroyEntity(command);

                // Drops a client index outside 0..7, a completion value other than 0 or 1, and
                // connections that are gone or not in game. For example, ClientIndex 8 or
                // CompletionRequested 2 is discarded with no reply.
                if (request.ClientIndex < 0 ||
                    request.ClientIndex > 7 ||
                    request.CompletionRequested > 1 ||
                    !EntityManager.Exists(connection) ||
                    !EntityManager.HasComponent<NetworkStreamInGame>(connection))
                    continue;

                // The lifecycle is added with default values, so both flags start at 0.
                if (!EntityManager.HasComponent<DeploymentSmokeProofLifecycle>(connection))
                    EntityManager.AddComponent<DeploymentSmokeProofLifecycle>(connection);

                var lifecycle = EntityManager.GetComponentData<DeploymentSmokeProofLifecycle>(connection);
                // The completion flag is latched before Complete runs, so it is set even when
                // Complete returns early (no proof state or a different client index), and a later
                // completion request from this connection is ignored.
                if (request.CompletionRequested != 0)
                {
                    if (lifecycle.CompletionReceived == 0)
                    {
                        lifecycle.CompletionReceived = 1;
                        EntityManager.SetComponentData(connection, lifecycle);
                        Complete(connection, request.ClientIndex);
                    }
                }
                else if (lifecycle.BeginReceived == 0)
                {
                    // Begin is latched the same way: if the session or ship cannot be resolved
                    // now, a later begin request from this connection does not retry.
                    lifecycle.BeginReceived = 1;
                    EntityManager.SetComponentData(connection, lifecycle);
                    Begin(connection, request.ClientIndex);
                }
            }
        }

        /// <summary>
        /// Does nothing if a proof state already exists or the authoritative state cannot be
        /// resolved; otherwise stores the baseline and sends a non-final reply.
        /// </summary>
        private void Begin(Entity connection, int clientIndex)
        {
            if (!EntityManager.Exists(connection) ||
                EntityManager.HasComponent<DeploymentSmokeProofState>(connection) ||
                !TryResolveAuthoritativeState(
                    connection,
                    out var session,
                    out var ship,
                    out var transform,
                    out var resources)) return;

            EntityManager.AddComponentData(connection, new DeploymentSmokeProofState
            {
                ClientIndex = clientIndex,
                Session = session,
                Ship = ship,
                InitialPosition = transform.Position,
                InitialResources = resources.Value,
                Evidence = DeploymentSmokeEvidence.ShipAcquired
            });
            // The state is read back instead of reusing the initializer, so the reply carries
            // exactly what was stored. The first reply is non-final and already reports success
            // with the ShipAcquired evidence.
            var state = EntityManager.GetComponentData<DeploymentSmokeProofState>(connection);
            SendResult(connection, state.ClientIndex, false, true, state.Evidence);
        }

        /// <summary>
        /// Only marks the proof state; the final reply is sent by ObserveTrackedConnections. It
        /// requires the client index given at begin, e.g. begin with 3 then completion with 5 is
        /// ignored, and acts only if no completion or final reply happened before.
        /// </summary>
        private void Complete(Entity connection, int clientIndex)
        {
            if (!EntityManager.Exists(connection) ||
                !EntityManager.HasComponent<DeploymentSmokeProofState>(connection)) return;

            var state = EntityManager.GetComponentData<DeploymentSmokeProofState>(connection);
            if (state.ClientIndex != clientIndex ||
                state.CompletionRequested != 0 ||
                state.FinalSent != 0) return;

            state.CompletionRequested = 1;
            EntityManager.SetComponentData(connection, state);
        }

        private void ObserveTrackedConnections()
        {
            using var entities = trackedConnections.ToEntityArray(Allocator.Temp);
            for (var entityIndex = 0; entityIndex < entities.Length; entityIndex++)
            {
                var connection = entities[entityIndex];
                var state = EntityManager.GetComponentData<DeploymentSmokeProofState>(connection);
                // A connection that left the game loses its proof state without any final reply.
                if (!EntityManager.HasComponent<NetworkStreamInGame>(connection))
                {
                    EntityManager.RemoveComponent<DeploymentSmokeProofState>(connection);
                    continue;
                }
                // After the final reply the state is kept but no longer updated, so one proof
                // state yields at most one final result.
                if (state.FinalSent != 0) continue;

                // The observation counts only if the state resolves and still points to the same
                // session and ship entities recorded at begin; a different session or ship is
                // treated as lost.
                var hasAuthoritativeState = TryResolveAuthoritativeState(
                    connection,
                    out var session,
                    out var ship,
                    out var transform,
                    out var resources) &&
                    session == state.Session &&
                    ship == state.Ship;
                if (hasAuthoritativeState)
                {
                    // The client's fire command as it reached the ship: a session in automatic
                    // fire mode (the default) never turns it into the ship's FireInput.
                    var fired = EntityManager.HasComponent<NetworkPlayerInput>(ship) &&
                        EntityManager.GetComponentData<NetworkPlayerInput>(ship).Fire;
                    // Evidence accumulates: the previous value is passed in and replaced by the
                    // result, with the squared distance from the initial position and the initial
                    // and current resource values as inputs.
                    state.Evidence = DeploymentSmokeProofEvaluator.Observe(
                        state.Evidence,
                        true,
                        math.distancesq(state.InitialPosition, transform.Position),
                        fired,
                        state.InitialResources,
                        resources.Value);
                    EntityManager.SetComponentData(connection, state);
                }

                // Completion is answered on the first observation after it was flagged, even if
                // the evidence is not complete; the verdict is then false, and it is also false
                // when the authoritative state could not be confirmed this update.
                if (state.CompletionRequested != 0)
                {
                    var complete = hasAuthoritativeState &&
                        DeploymentSmokeProofEvaluator.IsComplete(state.Evidence);
                    SendResult(
                        connection,
                        state.ClientIndex,
                        true,
                        complete,
                        state.Evidence);
                    state.FinalSent = 1;
                    EntityManager.SetComponentData(connection, state);
                }
            }
        }

        /// <summary>
        /// Follows connection to PlayerSessionBinding to session to PlayerSessionShip to ship,
        /// requiring every link to exist, the session to be Active and carry ActorResources, and
        /// the ship to have a LocalTransform. On false the outputs may be partly filled, so callers
        /// use them only when it returns true.
        /// </summary>
        private bool TryResolveAuthoritativeState(
            Entity connection,
            out Entity session,
            out Entity ship,
            out LocalTransform transform,
            out ActorResources resources)
        {
            session = Entity.Null;
            ship = Entity.Null;
            transform = default;
            resources = default;
            if (!EntityManager.Exists(connection) ||
                !EntityManager.HasComponent<NetworkStreamInGame>(connection) ||
                !EntityManager.HasComponent<PlayerSessionBinding>(connection))
                return false;

            session = EntityManager.GetComponentData<PlayerSessionBinding>(connection).Value;
            if (session == Entity.Null ||
                !EntityManager.Exists(session) ||
                !EntityManager.HasComponent<PlayerSessionState>(session) ||
                EntityManager.GetComponentData<PlayerSessionState>(session).Value !=
                    PlayerSessionPresence.Active ||
                !EntityManager.HasComponent<PlayerSessionShip>(session) ||
                !EntityManager.HasComponent<ActorResources>(session))
                return false;

            ship = EntityManager.GetComponentData<PlayerSessionShip>(session).Value;
            if (ship == Entity.Null ||
                !EntityManager.Exists(ship) ||
                !EntityManager.HasComponent<LocalTransform>(ship))
                return false;

            transform = EntityManager.GetComponentData<LocalTransform>(ship);
            // Resources are read from the session entity, not from the ship.
            resources = EntityManager.GetComponentData<ActorResources>(session);
            return true;
        }

        /// <summary>
        /// Creates a new entity carrying the result RPC and a SendRpcCommandRequest aimed at the
        /// connection, which NetCode sends as an RPC; the two flags travel as bytes 0 or 1.
        /// </summary>
        private void SendResult(
            Entity connection,
            int clientIndex,
            bool isFinal,
            bool succeeded,
            DeploymentSmokeEvidence evidence)
        {
            if (!EntityManager.Exists(connection))
                return;

            var message = EntityManager.CreateEntity(
                typeof(DeploymentSmokeProofResultRpc),
                typeof(SendRpcCommandRequest));
            EntityManager.SetComponentData(message, new DeploymentSmokeProofResultRpc
            {
                ClientIndex = clientIndex,
                IsFinal = isFinal ? (byte)1 : (byte)0,
                Succeeded = succeeded ? (byte)1 : (byte)0,
                Evidence = evidence
            });
            EntityManager.SetComponentData(message, new SendRpcCommandRequest
            {
                TargetConnection = connection
            });
        }

        /// <summary>
        /// Removing the lifecycle clears both request flags, so if the same connection entity is in
        /// game again it starts with fresh flags and no leftover proof state.
        /// </summary>
        private void CleanupDisconnectedLifecycles()
        {
            using var entities = lifecycles.ToEntityArray(Allocator.Temp);
            for (var entityIndex = 0; entityIndex < entities.Length; entityIndex++)
            {
                var connection = entities[entityIndex];
                if (EntityManager.HasComponent<NetworkStreamInGame>(connection))
                    continue;
                if (EntityManager.HasComponent<DeploymentSmokeProofState>(connection))
                    EntityManager.RemoveComponent<DeploymentSmokeProofState>(connection);
                EntityManager.RemoveComponent<DeploymentSmokeProofLifecycle>(connection);
            }
        }
    }
}
