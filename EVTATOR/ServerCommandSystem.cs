/*
 * Handles server command request entities on the server each frame, before predicted simulation
 * runs. Each request whose ServerCommandResult is still Pending is checked for schema and id,
 * fingerprinted, and either given the outcome of an earlier completed request with the same id or
 * passed to a handler chosen by its Kind. The ServerCommandResult component is the state shared by
 * every step: handlers record success or rejection there, replay reads it from earlier requests,
 * and pruning orders finished requests by its CompletedAt. Pruning runs last, after the whole
 * batch, and removes the oldest finished requests once more than 128 exist.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateBefore(typeof(PredictedSimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct ServerCommandSystem : ISystem
    {
        /// <summary>
        /// Matches every request entity that carries both a request and a result. The same query
        /// drives dispatch, the replay lookup and the pruning, so all three see the same set of
        /// entities.
        /// </summary>
        private EntityQuery commandsQuery;

        public void OnCreate(ref SystemState state)
        {
            // Because both components are required, a request entity without a ServerCommandResult
            // is never seen by this system and never gets an outcome.
            commandsQuery = state.GetEntityQuery(ComponentType.ReadOnly<ServerCommandRequest>(), ComponentType.ReadWrite<ServerCommandResult>());
        }

        public void OnUpdate(ref SystemState state)
        {
            var entityManager = state.EntityManager;
            // The array is a snapshot taken once per frame. Requests that are added after it is
            // taken wait for the next update.
            using var commands = commandsQuery.ToEntityArray(Allocator.Temp);
            for (var index = 0; index < commands.Length; index++)
            {
                var request = commands[index];
                // Only Pending requests are handled; a request that already has a result is left
                // alone so it is never executed twice.
                if (entityManager.GetComponentData<ServerCommandResult>(request).Status != ServerCommandStatus.Pending)
                {
                    continue;
                }

                var command = entityManager.GetComponentData<ServerCommandRequest>(request);
                // Every request in this frame gets the same world-time value as CompletedAt. That
                // value later orders both the replay copies and the pruning.
                var now = state.WorldUnmanaged.Time.ElapsedTime;
                // Only schema version 1 with a non-empty request id is accepted; anything else is
                // rejected before the payload is fingerprinted.
                if (command.SchemaVersion != 1 || command.RequestId.IsEmpty)
                {
                    ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.InvalidArgument, now, "Invalid schema version or request id.");
                    continue;
                }

                // The fingerprint is stored on the request before the replay check, so later
                // requests with the same id can be compared against it.
                var payloadHash = ServerCommandRequestFingerprint.Calculate(entityManager, request, command.Kind);
                command.PayloadHash = payloadHash;
                // The command is a struct copy, so the updated hash has to be written back to the
                // entity. TryReplayCompleted reads PayloadHash from the stored component of
                // earlier requests, not from this local copy.
                entityManager.SetComponentData(request, command);
                // If a completed request with the same id and payload already exists, its outcome
                // is replayed and this request is not executed again.
                if (TryReplayCompleted(entityManager, commandsQuery, request, command, payloadHash, now))
                {
                    continue;
                }

                // Read once per request; handlers that need the progression config reject through
                // RejectMissingPayload when it is absent.
                var hasProgressionConfig = SystemAPI.TryGetSingleton<LevelProgressionConfig>(out var progressionConfig);
                // Each branch either calls a handler or rejects the request, so after this switch
                // no request is left Pending by the dispatch itself.
                switch (command.Kind)
                {
                    // The read-only query kinds share one handler and need no payload component,
                    // so they are never rejected here for a missing payload.
                    case ServerCommandKind.PlayersList:
                    case ServerCommandKind.PlayerGet:
                    case ServerCommandKind.BotsList:
                    case ServerCommandKind.TeamsList:
                    case ServerCommandKind.ServerStatus:
                    case ServerCommandKind.WorldSnapshot:
                        ServerCommandQueryHandler.Execute(entityManager, request, command.Kind, now);
                        break;
                    case ServerCommandKind.PlayerResourcesAdd:
                    case ServerCommandKind.PlayerResourcesSet:
                        // Each command kind requires its own payload component; a missing payload
                        // or a missing singleton gives InvalidArgument rather than a partial run.
                        if (entityManager.HasComponent<ServerCommandResourcePayload>(request))
                        {
                            // The resource handler receives the config flag together with the
                            // config and decides for itself what to do without it. Level advance
                            // and ship set instead reject here when the config is absent.
                            ServerCommandResourceHandler.Execute(entityManager, request, command.Kind,
                                entityManager.GetComponentData<ServerCommandResourcePayload>(request), hasProgressionConfig, progressionConfig, now);
                        }
                        else
                        {
                            RejectMissingPayload(entityManager, request, now);
                        }
                        break;

                    case ServerCommandKind.PlayerLevelAdvance:
                        if (hasProgressionConfig && entityManager.HasComponent<ServerCommandLevelPayload>(request))
                        {
                            ServerCommandProgressionHandler.AdvanceLevel(entityManager, request,
                                entityManager.GetComponentData<ServerCommandLevelPayload>(request), progressionConfig, now);
                        }
                        else
                        {
                            RejectMissingPayload(entityManager, request, now);
                        }
                        break;
                    case ServerCommandKind.SessionShipSet:
                        // Ship set needs three things at once: the progression config, its payload
                        // and the player spawner singleton. If any one is missing, the request is
                        // rejected as a missing payload.
                        if (hasProgressionConfig &&
                            entityManager.HasComponent<ServerCommandShipPayload>(request) &&
                            SystemAPI.HasSingleton<NetworkPlayerSpawnerConfig>())
                        {
                            ServerCommandShipHandler.Execute(
                                entityManager,
                                request,
                                entityManager.GetComponentData<ServerCommandShipPayload>(request),
                                SystemAPI.GetSingletonEntity<NetworkPlayerSpawnerConfig>(),
                                progressionConfig,
                                now);
                        }
                        else
                        {
                            RejectMissingPayload(entityManager, request, now);
                        }
                        break;
                    case ServerCommandKind.SessionTeleportToSession:
                        if (entityManager.HasComponent<ServerCommandTeleportPayload>(request))
                        {
                            ServerCommandTeleportHandler.ToSession(entityManager, request,
                                entityManager.GetComponentData<ServerCommandTeleportPayload>(request), now);
                        }
                        else RejectMissingPayload(entityManager, request, now);
                        break;
                    case ServerCommandKind.SessionTeleportBase:
                        // The base spawn points live in a buffer on the GameFieldConfig entity, so
                        // that singleton is required and its entity is passed on.
                        if (entityManager.HasComponent<ServerCommandSessionPayload>(request) &&
                            SystemAPI.HasSingleton<GameFieldConfig>())
                        {
                            ServerCommandTeleportHandler.ToBase(entityManager, request,
                                entityManager.GetComponentData<ServerCommandSessionPayload>(request),
                                SystemAPI.GetSingletonEntity<GameFieldConfig>(), now);
                        }
                        else RejectMissingPayload(entityManager, request, now);
                        break;
                    case ServerCommandKind.SessionTeleportPosition:
                        if (entityManager.HasComponent<ServerCommandPositionPayload>(request))
                        {
                            ServerCommandTeleportHandler.ToPosition(entityManager, request,
                                entityManager.GetComponentData<ServerCommandPositionPayload>(request), now);
                        }
                        else RejectMissingPayload(entityManager, request, now);
                        break;
                    case ServerCommandKind.SessionTeamSet:
                        if (entityManager.HasComponent<ServerCommandTeamPayload>(request) &&
                            SystemAPI.HasSingleton<GameFieldConfig>())
                        {
                            // The AI config entity is passed as Entity.Null when it is absent. The
                            // team handler rejects only a bot move on that, so player team changes
                            // still work without AI config.
                            ServerCommandTeamHandler.Execute(entityManager, request,
                                entityManager.GetComponentData<ServerCommandTeamPayload>(request),
                                SystemAPI.GetSingletonEntity<GameFieldConfig>(),
                                SystemAPI.HasSingleton<AiShipAgentConfig>() ? SystemAPI.GetSingletonEntity<AiShipAgentConfig>() : Entity.Null,
                                now);
                        }
                        else RejectMissingPayload(entityManager, request, now);
                        break;
                    case ServerCommandKind.PlayerKill:
                    case ServerCommandKind.PlayerRespawn:
                    case ServerCommandKind.ConnectionDisconnect:
                    case ServerCommandKind.SessionEvict:
                    case ServerCommandKind.BotRemove:
                        // All five lifecycle kinds share ServerCommandSessionPayload. It is
                        // checked once here and then read before the Kind is split into separate
                        // calls below.
                        if (!entityManager.HasComponent<ServerCommandSessionPayload>(request))
                        {
                            RejectMissingPayload(entityManager, request, now);
                            break;
                        }
                        var sessionPayload = entityManager.GetComponentData<ServerCommandSessionPayload>(request);
                        // Entity.Null when no AI config exists; BotRemove rejects on that, while
                        // SessionEvict passes it through to Evict.
                        var populationConfig = SystemAPI.HasSingleton<AiShipAgentConfig>() ? SystemAPI.GetSingletonEntity<AiShipAgentConfig>() : Entity.Null;
                        if (command.Kind == ServerCommandKind.PlayerKill)
                        {
                            ServerCommandLifecycleHandler.Kill(entityManager, request, sessionPayload, now);
                        }
                        else if (command.Kind == ServerCommandKind.PlayerRespawn)
                        {
                            ServerCommandLifecycleHandler.Respawn(entityManager, request, sessionPayload, now);
                        }
                        else if (command.Kind == ServerCommandKind.ConnectionDisconnect)
                        {
                            ServerCommandLifecycleHandler.Disconnect(entityManager, request, sessionPayload, now);
                        }
                        else if (command.Kind == ServerCommandKind.BotRemove)
                        {
                            if (populationConfig == Entity.Null)
                            {
                                RejectMissingPayload(entityManager, request, now);
                                // This break leaves the whole switch, not the if chain, so the
                                // request ends rejected and no handler runs.
                                break;
                            }
                            ServerCommandBotPopulationHandler.Remove(entityManager, request, sessionPayload, populationConfig, now);
                        }
                        else
                        {
                            // Only SessionEvict can reach this final branch, since each of the
                            // other four kinds in this case group was tested above.
                            ServerCommandLifecycleHandler.Evict(entityManager, request, sessionPayload, populationConfig, now);
                        }
                        break;
                    case ServerCommandKind.BotsSetCount:
                        if (entityManager.HasComponent<ServerCommandBotCountPayload>(request) &&
                            SystemAPI.HasSingleton<AiShipAgentConfig>())
                        {
                            ServerCommandBotPopulationHandler.SetCount(entityManager, request,
                                entityManager.GetComponentData<ServerCommandBotCountPayload>(request),
                                SystemAPI.GetSingletonEntity<AiShipAgentConfig>(), now);
                        }
                        else RejectMissingPayload(entityManager, request, now);
                        break;
                    // Unknown or new kinds get InvalidArgument, so a request never stays Pending
                    // forever.
                    default:
                        ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.InvalidArgument, now, "Server command handler is not implemented.");
                        break;
                }
            }
            // Runs after every request this frame has been handled, so results written this frame
            // are visible to the pruning.
            CleanupCompleted(entityManager, commandsQuery);
        }

        /// <summary>
        /// Replaces the destination buffer's contents with the source's, adding the buffer if
        /// needed; a source without the buffer leaves the destination unchanged.
        /// </summary>
        private static void CopyBuffer<T>(EntityManager entityManager, Entity source, Entity destination) where T : unmanaged, IBufferElementData
        {
            if (!entityManager.HasBuffer<T>(source))
            {
                return;
            }

            // The destination buffer is taken first, possibly through AddBuffer, and the source
            // buffer is fetched only afterwards. A buffer fetched before the structural change
            // would no longer be usable.
            var destinationBuffer = entityManager.HasBuffer<T>(destination)
                ? entityManager.GetBuffer<T>(destination)
                : entityManager.AddBuffer<T>(destination);
            destinationBuffer.CopyFrom(entityManager.GetBuffer<T>(source).AsNativeArray());
        }

        /// <summary>
        /// Finds an earlier completed request with the same RequestId. With the same payload hash
        /// its outcome and response rows are copied onto this request; with another hash this
        /// request is rejected as DuplicateRequestMismatch. Returns false when there is none.
        /// </summary>
        private static bool TryReplayCompleted(EntityManager entityManager, EntityQuery query, Entity request,
            in ServerCommandRequest command, uint payloadHash, double completedAt)
        {
            // A fresh array is taken for every request, so each replay check scans every request
            // entity. Over a frame the cost grows with the square of the request count.
            using var entities = query.ToEntityArray(Allocator.Temp);
            for (var index = 0; index < entities.Length; index++)
            {
                var previous = entities[index];
                if (previous == request)
                {
                    continue;
                }

                var previousResult = entityManager.GetComponentData<ServerCommandResult>(previous);
                var previousCommand = entityManager.GetComponentData<ServerCommandRequest>(previous);
                // Only finished requests can supply an outcome. Within one frame, two requests
                // with the same id are handled in array order: the first one executes and becomes
                // non-Pending, and the second then finds it here and is replayed.
                if (previousResult.Status == ServerCommandStatus.Pending || !previousCommand.RequestId.Equals(command.RequestId))
                {
                    continue;
                }

                // Kind is compared as well as the hash, because the fingerprint is calculated per
                // kind. Equal hashes from two different kinds must not count as the same request.
                if (previousCommand.PayloadHash != payloadHash || previousCommand.Kind != command.Kind)
                {
                    ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.DuplicateRequestMismatch,
                        completedAt, "Request id was already used with a different payload.");
                    return true;
                }

                // The row buffers for players, teams, bots and world are copied, so a replayed
                // query answers with the same rows as the original.
                CopyBuffer<ServerCommandPlayerRow>(entityManager, previous, request);
                CopyBuffer<ServerCommandTeamRow>(entityManager, previous, request);
                CopyBuffer<ServerCommandBotRow>(entityManager, previous, request);
                CopyBuffer<ServerCommandWorldRow>(entityManager, previous, request);
                // Status data is a component, not a buffer. It is set when the request already has
                // it and added otherwise, because SetComponentData needs the component to be
                // present.
                if (entityManager.HasComponent<ServerCommandServerStatusData>(previous))
                {
                    var status = entityManager.GetComponentData<ServerCommandServerStatusData>(previous);
                    if (entityManager.HasComponent<ServerCommandServerStatusData>(request))
                    {
                        entityManager.SetComponentData(request, status);
                    }
                    else
                    {
                        entityManager.AddComponentData(request, status);
                    }
                }

                // The copy keeps every field of the earlier result except CompletedAt. That field
                // is set to now, so the replay counts as just finished when pruning orders
                // requests by age.
                previousResult.CompletedAt = completedAt;
                entityManager.SetComponentData(request, previousResult);
                // The first earlier completed match in array order decides the outcome, even if
                // more than one earlier request used this id.
                return true;
            }

            return false;
        }

        /// <summary>
        /// One shared rejection for every missing payload or missing singleton. Callers cannot tell
        /// from the message which of the two was absent.
        /// </summary>
        private static void RejectMissingPayload(EntityManager entityManager, Entity request, double completedAt)
        {
            ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.InvalidArgument, completedAt,
                "Required payload or runtime configuration is missing.");
        }

        /// <summary>
        /// Keeps at most 128 request entities. Each pass destroys the completed request with the
        /// earliest CompletedAt; with 131 entities, three passes remove the three oldest finished
        /// ones.
        /// </summary>
        private static void CleanupCompleted(EntityManager entityManager, EntityQuery query)
        {
            using var entities = query.ToEntityArray(Allocator.Temp);
            // This is a selection scan, quadratic in the count; pending requests are never pruned,
            // so the total can stay above 128.
            for (var remaining = entities.Length - 128; remaining > 0; remaining--)
            {
                // -1 marks that no finished request has been found yet. double.MaxValue lets the
                // first finished request seen become the candidate.
                var oldestIndex = -1;
                var oldest = double.MaxValue;
                for (var index = 0; index < entities.Length; index++)
                {
                    var entity = entities[index];
                    // Entities destroyed in earlier passes are still in the array, so they are
                    // skipped here.
                    if (!entityManager.Exists(entity))
                    {
                        continue;
                    }

                    var result = entityManager.GetComponentData<ServerCommandResult>(entity);
                    // A strict less-than comparison, so on ties the earliest index in the array
                    // wins.
                    if (result.Status == ServerCommandStatus.Pending || result.CompletedAt >= oldest)
                    {
                        continue;
                    }

                    oldest = result.CompletedAt;
                    oldestIndex = index;
                }

                // Only pending requests are left, so nothing more can be removed.
                if (oldestIndex < 0)
                {
                    return;
                }

                // The entity is destroyed at once. Its slot stays in the array, and later passes
                // skip it through the Exists check.
                entityManager.DestroyEntity(entities[oldestIndex]);
            }
        }
    }
}
