/*
 * Admits human players on the server through a two-step credential handshake. An admission request
 * on a connection becomes a pending offer entity holding a digest of a fresh token, and the raw
 * token goes to the client by RPC. A matching commit RPC then creates a new session and ship,
 * reconnects an existing session, or moves a session to another team. Each update expires or
 * unclaims pending offers first, then handles commits, then rebuilds per-team counts (live
 * sessions plus new-slot reservations) and handles requests against them. Expired or retired
 * credential digests stay as tombstones for 300 seconds, so later attempts report
 * CredentialExpired rather than CredentialInvalid.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PlayerSessionDisconnectCleanupSystem))]
    public partial struct ServerPlayerSpawnSystem : ISystem
    {
        /// <summary>
        /// Queries are built once in OnCreate and passed into the static helpers, which take no
        /// system state of their own.
        /// </summary>
        private EntityQuery admissionTelemetryQuery;
        private EntityQuery admissionRequestsQuery;
        private EntityQuery credentialCommitsQuery;
        private EntityQuery pendingAdmissionsQuery;
        private EntityQuery humanSessionsQuery;
        private EntityQuery sessionTeamsQuery;
        /// <summary>
        /// Seeded once in OnCreate and kept across updates; it is passed by ref into automatic team
        /// selection, so each pick advances the same sequence.
        /// </summary>
        private Random teamSelectionRandom;

        public void OnCreate(ref SystemState state)
        {
            // UnityEngine.Random.Range with int bounds excludes the upper bound, so the seed falls
            // in 1..int.MaxValue-1 and is never zero, which Unity.Mathematics.Random does not
            // accept as a seed.
            teamSelectionRandom = new Random((uint)UnityEngine.Random.Range(1, int.MaxValue));
            // The system does not update until both singletons exist, so OnUpdate can read them
            // without checks.
            state.RequireForUpdate<NetworkPlayerSpawnerConfig>();
            state.RequireForUpdate<GameFieldConfig>();

            // The telemetry singleton is optional; TryGetAdmissionCounters checks whether this
            // query is empty before any counter is touched.
            admissionTelemetryQuery = state.GetEntityQuery(ComponentType.ReadWrite<ArenaLoadAdmissionCounters>());
            // Excluding NetworkPlayerSpawned keeps connections that were already accepted out of
            // request handling, even if a request component is still on them.
            admissionRequestsQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<NetworkId>(),
                ComponentType.ReadOnly<PlayerAdmissionRequest>(),
                ComponentType.Exclude<NetworkPlayerSpawned>());
            // Matches RPC entities received from clients; each is destroyed as soon as it is read
            // in ProcessCommits.
            credentialCommitsQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<CredentialCommitRpc>(),
                ComponentType.ReadOnly<ReceiveRpcCommandRequest>());
            pendingAdmissionsQuery = state.GetEntityQuery(ComponentType.ReadWrite<PendingCredentialAdmission>());
            // Counts every non-prefab, non-bot session; CanCommitNew uses it for the server-wide
            // player limit.
            humanSessionsQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<PlayerSessionId>(),
                ComponentType.Exclude<Prefab>(),
                ComponentType.Exclude<BotSessionTag>());
            // Adds TeamId to the human-session filter, giving the per-team counts built in
            // TryCreateTeamCounts.
            sessionTeamsQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<PlayerSessionId>(),
                ComponentType.ReadOnly<TeamId>(),
                ComponentType.Exclude<Prefab>(),
                ComponentType.Exclude<BotSessionTag>());
        }

        /// <summary>
        /// Handles every pending admission request in turn and either rejects it or turns it into
        /// an offer. Each outcome removes PlayerAdmissionRequest, so a connection is handled once
        /// per request. The shared teamCounts list is incremented after each new-slot offer, so
        /// later requests in the same frame see earlier reservations.
        /// </summary>
        private static void ProcessAdmissionRequests(
            EntityManager entityManager,
            NetworkPlayerSpawnerConfig config,
            NativeArray<BaseSpawnPoint> basePoints,
            TeamAdmissionRules rules,
            ref FixedList32Bytes<int> teamCounts,
            bool hasValidTeamBases,
            double elapsedTime,
            double offerLifetimeSeconds,
            EntityQuery telemetryQuery,
            EntityQuery requestsQuery,
            EntityQuery pendingQuery,
            EntityQuery sessionsQuery,
            ref Random teamSelectionRandom)
        {
            using NativeArray<Entity> requestEntities = requestsQuery.ToEntityArray(Allocator.Temp);
            // Entities are read up front because RejectConnection and CreateOffer change the world
            // while the loop runs.
            for (int requestIndex = 0; requestIndex < requestEntities.Length; requestIndex++)
            {
                Entity connection = requestEntities[requestIndex];
                PlayerAdmissionRequest request = entityManager.GetComponentData<PlayerAdmissionRequest>(connection);
                // RequestTeamChange is a 0/1 flag on the wire; any larger value is treated as a
                // malformed request.
                bool requestsTeamChange = request.RequestTeamChange == 1;
                if (request.RequestTeamChange > 1)
                {
                    RejectConnection(entityManager, connection, PlayerAdmissionResultCode.ProtocolRejected, telemetryQuery);
                    continue;
                }

                // A team change needs a group key that normalizes to something non-empty, because
                // the key is what names the target team.
                FixedString32Bytes normalizedRequestedGroupKey = default;
                if (requestsTeamChange
                    && (!PlayerGroupKeyUtility.TryNormalize(request.GroupKey, ref normalizedRequestedGroupKey)
                        || normalizedRequestedGroupKey.Length == 0))
                {
                    RejectConnection(entityManager, connection, PlayerAdmissionResultCode.InvalidGroupKey, telemetryQuery);
                    continue;
                }

                // A team change must carry a credential, so it is checked even when empty; a plain
                // join with no credential skips this check and takes the fresh-join path below.
                if ((requestsTeamChange || request.Credential.Length > 0)
                    && !ServerCredentialUtility.IsValidCredential(request.Credential))
                {
                    RejectConnection(entityManager, connection, PlayerAdmissionResultCode.CredentialInvalid, telemetryQuery);
                    continue;
                }
                // A credential means the client claims an existing session, either to reconnect to
                // it or to move it to the team its group key maps to.
                if (request.Credential.Length > 0)
                {
                    CredentialDigest digest = ServerCredentialUtility.ComputeDigest(request.Credential);
                    // The tombstone check runs before the session lookup, so a retired or recently
                    // expired token reports CredentialExpired rather than CredentialInvalid.
                    if (HasTombstone(entityManager, digest, elapsedTime))
                    {
                        RejectConnection(entityManager, connection, PlayerAdmissionResultCode.CredentialExpired, telemetryQuery);
                        continue;
                    }

                    // Looks up the human session whose active digest equals this credential's
                    // digest.
                    Entity existing = FindSession(entityManager, digest);

                    if (existing == Entity.Null)
                    {
                        RejectConnection(entityManager, connection, PlayerAdmissionResultCode.CredentialInvalid, telemetryQuery);
                        continue;
                    }

                    // targetTeamId starts as the current team; TryFindGroupTeam only runs for
                    // team-change requests and overwrites it through its out parameter.
                    TeamId currentTeamId = entityManager.GetComponentData<TeamId>(existing);
                    TeamId targetTeamId = currentTeamId;
                    // A move happens only when the group maps to a team and that team differs.
                    // Example: the session is on team 1 and the key is held by a team 2 session,
                    // so the target is 2. If the key maps to team 1 or to no team, the request
                    // becomes a reconnect.
                    bool wantsTeamChange = requestsTeamChange
                        && TryFindGroupTeam(entityManager, normalizedRequestedGroupKey, out targetTeamId)
                        && targetTeamId.Value != currentTeamId.Value;
                    // Another live connection holding an offer for this session always blocks. A
                    // live old connection blocks only plain reconnects, because a committed team
                    // change retires the old session and disconnects it.
                    if (HasLivePendingClaim(entityManager, pendingQuery, existing)
                        || (!wantsTeamChange && HasLiveSessionConnection(entityManager, existing)))
                    {
                        RejectConnection(entityManager, connection, PlayerAdmissionResultCode.CredentialInUse, telemetryQuery);
                        continue;
                    }

                    // Offers for this session whose claiming connection is gone are removed first,
                    // so they neither block nor reserve a slot.
                    RemoveDeadPendingForSession(entityManager, pendingQuery, existing);
                    // Counts are rebuilt because offers may just have been destroyed. Offers
                    // created earlier in this loop already exist as entities, so
                    // AddPendingReservations includes them, and hasValidTeamBases is updated for
                    // later requests too.
                    hasValidTeamBases = TryCreateTeamCounts(entityManager, sessionsQuery, basePoints, out teamCounts);
                    AddPendingReservations(entityManager, pendingQuery, ref teamCounts);

                    if (wantsTeamChange)
                    {
                        // The decrement below works on a local copy, so the mover's removal from
                        // the current team does not leak into the shared counts.
                        FixedList32Bytes<int> counts = teamCounts;
                        // Team ids are 1-based; team 1 lives at index 0.
                        int currentTeamIndex = currentTeamId.Value - 1;
                        if (!hasValidTeamBases
                            || currentTeamIndex < 0
                            || currentTeamIndex >= counts.Length)
                        {
                            RejectConnection(entityManager, connection, PlayerAdmissionResultCode.TeamUnavailable, telemetryQuery);
                            continue;
                        }

                        // The mover leaves the current team before the target is judged. Example:
                        // counts [3,2] moving from team 1 to team 2 become [2,2], and
                        // CanAdmitToTeam then judges adding one to team 2.
                        counts[currentTeamIndex]--;
                        BaseSpawnPoint targetBase = default;
                        if (!TeamAdmissionPolicy.CanAdmitToTeam(ref counts, ref rules, targetTeamId)
                            || !TeamAdmissionPolicy.TrySelectBaseForTeam(basePoints, targetTeamId, out targetBase))
                        {
                            // A failed move leaves the player on the old session, so its reconnect
                            // grace is extended when it has no live connection.
                            RenewPreviousGrace(entityManager, existing, elapsedTime);
                            RejectConnection(entityManager, connection, PlayerAdmissionResultCode.TeamUnavailable, telemetryQuery);
                            continue;
                        }
                    }

                    // The normalized key is stored on the offer; CreateOffer copies
                    // RequestTeamChange into UpdateGroupKey, so a reconnect commit also writes
                    // this key to the session.
                    if (requestsTeamChange)
                    {
                        request.GroupKey = new FixedString64Bytes(normalizedRequestedGroupKey.ToString());
                    }

                    // Passing !wantsTeamChange as the reconnect flag makes a credentialed request
                    // with no effective move a reconnect offer; CreateOffer sets IsTeamChange when
                    // it is not a reconnect and a session is given.
                    CreateOffer(
                        entityManager,
                        connection,
                        request,
                        wantsTeamChange ? targetTeamId : currentTeamId,
                        existing,
                        !wantsTeamChange,
                        elapsedTime,
                        offerLifetimeSeconds);
                    // Only a move reserves a slot, on the target team; reconnect offers add
                    // nothing because AddPendingReservations skips them and their session is
                    // already counted.
                    if (wantsTeamChange)
                    {
                        int currentTeamIndex = targetTeamId.Value - 1;
                        teamCounts[currentTeamIndex]++;
                    }
                    entityManager.RemoveComponent<PlayerAdmissionRequest>(connection);
                    continue;
                }

                // Fresh join with no credential; a key that fails normalization is rejected, and a
                // key that normalizes to empty leads to an automatic team pick.
                FixedString32Bytes requestedGroup = default;
                if (!PlayerGroupKeyUtility.TryNormalize(request.GroupKey, ref requestedGroup))
                {
                    RejectConnection(entityManager, connection, PlayerAdmissionResultCode.InvalidGroupKey, telemetryQuery);
                    continue;
                }
                // Invalid base setup makes every fresh join report ServerFull. CountPlayers sums
                // live sessions and pending reservations, so outstanding offers also take room.
                bool admissionSnapshotIsValid = hasValidTeamBases;
                if (!admissionSnapshotIsValid || CountPlayers(in teamCounts) >= rules.MaximumPlayers)
                {
                    RejectConnection(entityManager, connection, PlayerAdmissionResultCode.ServerFull, telemetryQuery);
                    continue;
                }

                TeamId selectedTeam = default;
                BaseSpawnPoint selectedBase = default;
                // A key held by an existing session or offer sends this player to that team;
                // otherwise TrySelectAutomaticTeam picks one with the shared random state.
                bool hasRequestedTeam = requestedGroup.Length > 0
                    && TryFindGroupTeam(entityManager, requestedGroup, out selectedTeam);
                bool selected = hasRequestedTeam
                    || TeamAdmissionPolicy.TrySelectAutomaticTeam(
                        ref teamCounts,
                        ref rules,
                        ref teamSelectionRandom,
                        out selectedTeam);
                // Both paths still have to pass CanAdmitToTeam and find a base for the team, so a
                // group cannot push its team past the configured limits.
                if (!selected
                    || !TeamAdmissionPolicy.CanAdmitToTeam(ref teamCounts, ref rules, selectedTeam)
                    || !TeamAdmissionPolicy.TrySelectBaseForTeam(basePoints, selectedTeam, out selectedBase))
                {
                    // A group that maps to a team reports TeamUnavailable. An automatic pick that finds
                    // no room reports ServerFull and is counted in telemetry.
                    RejectConnection(
                        entityManager,
                        connection,
                        hasRequestedTeam ? PlayerAdmissionResultCode.TeamUnavailable : PlayerAdmissionResultCode.ServerFull,
                        telemetryQuery);
                    continue;
                }

                // The normalized key replaces the raw one, so later TryFindGroupTeam lookups
                // compare normalized text.
                request.GroupKey = new FixedString64Bytes(requestedGroup.ToString());
                // A fresh offer has no existing session and is not a reconnect, so CreateOffer
                // marks it as neither reconnect nor team change.
                CreateOffer(entityManager, connection, request, selectedTeam, Entity.Null, false, elapsedTime, offerLifetimeSeconds);
                {
                    // Reserves the slot on the chosen team so later requests in this frame see it.
                    int currentTeamIndex = selectedTeam.Value - 1;
                    teamCounts[currentTeamIndex]++;
                }
                entityManager.RemoveComponent<PlayerAdmissionRequest>(connection);
            }
        }

        /// <summary>
        /// Handles every commit RPC received this frame. The offer id and token digest must match a
        /// pending offer; failing that, a repeat commit of an already completed offer is answered
        /// again. A matched offer then reconnects its session, or passes capacity checks and
        /// creates a new session and ship, retiring the old session on a team change. Every path
        /// that reaches a live connection answers with SendResult.
        /// </summary>
        private static void ProcessCommits(
            EntityManager entityManager,
            NetworkPlayerSpawnerConfig config,
            NativeArray<BaseSpawnPoint> basePoints,
            ref GameFieldConfig field,
            ref PlayerSessionIdAllocator allocator,
            double elapsedTime,
            NetworkTick currentTick,
            uint simulationTickRate,
            EntityQuery telemetryQuery,
            EntityQuery commitsQuery,
            EntityQuery pendingQuery,
            EntityQuery humanSessionsQuery,
            EntityQuery sessionsQuery)
        {
            using NativeArray<Entity> commitEntities = commitsQuery.ToEntityArray(Allocator.Temp);
            for (int commitIndex = 0; commitIndex < commitEntities.Length; commitIndex++)
            {
                Entity commit = commitEntities[commitIndex];
                CredentialCommitRpc rpc = entityManager.GetComponentData<CredentialCommitRpc>(commit);
                Entity connection = entityManager.GetComponentData<ReceiveRpcCommandRequest>(commit).SourceConnection;
                // The RPC entity is destroyed before any early exit, so each commit is handled
                // exactly once.
                entityManager.DestroyEntity(commit);
                // A commit from a connection that has closed gets no reply, since there is no
                // connection to send it to.
                if (!entityManager.Exists(connection) || !entityManager.HasComponent<NetworkId>(connection))
                {
                    continue;
                }
                if (!ServerCredentialUtility.IsValidCredential(rpc.Credential))
                {
                    SendResult(entityManager, connection, PlayerAdmissionResultCode.CredentialInvalid, default, rpc.OfferIdLow, rpc.OfferIdHigh);
                    continue;
                }

                CredentialDigest digest = ServerCredentialUtility.ComputeDigest(rpc.Credential);
                // Both the offer id and the token digest have to match, so a token cannot be
                // committed against a different offer.
                Entity pending = FindPending(entityManager, rpc.OfferIdLow, rpc.OfferIdHigh, digest);
                if (pending == Entity.Null)
                {
                    // No pending offer: this may be a retry of a commit that already went through,
                    // recognized by the session's active digest and last committed offer id.
                    Entity committed = FindCommittedSession(
                        entityManager,
                        digest,
                        rpc.OfferIdLow,
                        rpc.OfferIdHigh);
                    if (committed == Entity.Null)
                    {
                        // A recently expired or retired credential gets CredentialExpired for up
                        // to the tombstone lifetime, rather than CredentialInvalid.
                        PlayerAdmissionResultCode missingCode = HasTombstone(entityManager, digest, elapsedTime)
                            ? PlayerAdmissionResultCode.CredentialExpired
                            : PlayerAdmissionResultCode.CredentialInvalid;
                        SendResult(entityManager, connection, missingCode, default, rpc.OfferIdLow, rpc.OfferIdHigh);
                        continue;
                    }

                    // The committed session already exists; what happens depends on whether its
                    // recorded connection is still live.
                    Entity sessionConnection = entityManager.GetComponentData<PlayerSessionConnection>(committed).Value;
                    if (IsLiveConnection(entityManager, sessionConnection))
                    {
                        // The same connection repeating its commit gets Accepted again and its
                        // in-game tags are re-ensured; any other connection gets CredentialInUse.
                        if (sessionConnection == connection)
                        {
                            EnsureAcceptedConnectionState(entityManager, connection);
                            SendResult(
                                entityManager,
                                connection,
                                PlayerAdmissionResultCode.Accepted,
                                entityManager.GetComponentData<TeamId>(committed),
                                rpc.OfferIdLow,
                                rpc.OfferIdHigh);
                        }
                        else
                        {
                            SendResult(entityManager, connection, PlayerAdmissionResultCode.CredentialInUse, default, rpc.OfferIdLow, rpc.OfferIdHigh);
                        }

                        continue;
                    }

                    // The session's connection has dropped, so this connection takes the session
                    // over as a reconnect. The session's own current name is passed, and telemetry
                    // is not counted.
                    ReconnectSession(
                        entityManager,
                        connection,
                        committed,
                        entityManager.GetComponentData<NetworkId>(connection).Value,
                        entityManager.GetComponentData<PlayerName>(committed).Value,
                        elapsedTime);
                    AcceptConnection(
                        entityManager,
                        connection,
                        entityManager.GetComponentData<TeamId>(committed),
                        false,
                        telemetryQuery,
                        rpc.OfferIdLow,
                        rpc.OfferIdHigh);
                    continue;
                }

                PendingCredentialAdmission offer = entityManager.GetComponentData<PendingCredentialAdmission>(pending);
                // ReleaseDeadAndExpiredPending has already removed offers expired by the same
                // elapsedTime in this update; this branch repeats that cleanup: renew old grace
                // for a move, tombstone the token, drop the offer.
                if (offer.ExpiresAt <= elapsedTime)
                {
                    if (offer.IsTeamChange != 0)
                    {
                        RenewPreviousGrace(entityManager, offer.ExistingSession, elapsedTime);
                    }
                    CreateExpiryTombstone(entityManager, offer.PendingDigest, elapsedTime);
                    entityManager.DestroyEntity(pending);
                    SendResult(entityManager, connection, PlayerAdmissionResultCode.CredentialExpired, default, rpc.OfferIdLow, rpc.OfferIdHigh);
                    continue;
                }
                // An offer stays bound to its claiming connection while that connection lives.
                // Once the release step has cleared a dead claim to Entity.Null, any connection
                // presenting the id and token may commit it.
                if (offer.ClaimConnection != connection && IsLiveConnection(entityManager, offer.ClaimConnection))
                {
                    SendResult(entityManager, connection, PlayerAdmissionResultCode.CredentialInUse, default, rpc.OfferIdLow, rpc.OfferIdHigh);
                    continue;
                }

                int networkId = entityManager.GetComponentData<NetworkId>(connection).Value;
                Entity session;
                // Reconnect offers reuse the existing session and its ship instead of spawning.
                if (offer.IsReconnect != 0)
                {
                    session = offer.ExistingSession;
                    // The session is gone, so the offer cannot be used; the offer is dropped
                    // without a tombstone.
                    if (!entityManager.Exists(session))
                    {
                        entityManager.DestroyEntity(pending);
                        SendResult(entityManager, connection, PlayerAdmissionResultCode.CredentialExpired, default, rpc.OfferIdLow, rpc.OfferIdHigh);
                        continue;
                    }
                    // The pending offer is kept so that a later commit can succeed once the old
                    // connection has dropped.
                    if (HasLiveSessionConnection(entityManager, session))
                    {
                        SendResult(entityManager, connection, PlayerAdmissionResultCode.CredentialInUse, default, rpc.OfferIdLow, rpc.OfferIdHigh);
                        continue;
                    }

                    // Reconnects keep the session's current name; the name in the offer is not
                    // applied on this path.
                    FixedString64Bytes reconnectName = entityManager.GetComponentData<PlayerName>(session).Value;
                    ReconnectSession(entityManager, connection, session, networkId, reconnectName, elapsedTime);
                    // Set for team-change requests whose group key resolved to the current team;
                    // the 64-byte key is copied into the 32-byte session key through its string
                    // form.
                    if (offer.UpdateGroupKey != 0)
                    {
                        entityManager.SetComponentData(session, new PlayerGroupKey
                        {
                            Value = new FixedString32Bytes(offer.GroupKey.ToString()),
                        });
                    }
                }
                else
                {
                    // A move whose old session has vanished is treated like an expired offer.
                    if (offer.IsTeamChange != 0 && !entityManager.Exists(offer.ExistingSession))
                    {
                        CreateExpiryTombstone(entityManager, offer.PendingDigest, elapsedTime);
                        entityManager.DestroyEntity(pending);
                        SendResult(entityManager, connection, PlayerAdmissionResultCode.CredentialExpired, default, rpc.OfferIdLow, rpc.OfferIdHigh);
                        continue;
                    }
                    // Capacity is rechecked at commit time, since sessions and reservations may
                    // have changed since the offer was made.
                    bool canCommit = offer.IsTeamChange != 0
                        ? CanCommitTeamChange(entityManager, config, basePoints, offer, pendingQuery, sessionsQuery)
                        : CanCommitNew(entityManager, config, offer.TeamId, pendingQuery, humanSessionsQuery, sessionsQuery);
                    BaseSpawnPoint basePoint = default;
                    // A base for the team is needed as the spawn anchor; without one the offer
                    // fails like a full team.
                    if (!canCommit || !TeamAdmissionPolicy.TrySelectBaseForTeam(basePoints, offer.TeamId, out basePoint))
                    {
                        // Failure tombstones the token and drops the offer. A move reports
                        // TeamUnavailable and renews the old session's grace; a new join reports
                        // ServerFull without going through RejectConnection, so the ServerFull
                        // telemetry counter is not raised here.
                        if (offer.IsTeamChange != 0)
                        {
                            RenewPreviousGrace(entityManager, offer.ExistingSession, elapsedTime);
                        }
                        CreateExpiryTombstone(entityManager, offer.PendingDigest, elapsedTime);
                        entityManager.DestroyEntity(pending);
                        SendResult(
                            entityManager,
                            connection,
                            offer.IsTeamChange != 0 ? PlayerAdmissionResultCode.TeamUnavailable : PlayerAdmissionResultCode.ServerFull,
                            default,
                            rpc.OfferIdLow,
                            rpc.OfferIdHigh);
                        continue;
                    }

                    // Only the name is carried over; CreateSession reads nothing else from the
                    // request.
                    var request = new PlayerAdmissionRequest { Name = offer.Name };
                    // The session records the token's digest and this offer id, so a repeated
                    // commit is later found by FindCommittedSession.
                    session = CreateSession(
                        entityManager,
                        config.PlayerSessionPrefab,
                        connection,
                        networkId,
                        request,
                        new FixedString32Bytes(offer.GroupKey.ToString()),
                        offer.TeamId,
                        digest,
                        rpc.OfferIdLow,
                        rpc.OfferIdHigh,
                        ref allocator);
                    // CreatePlayer advances field.BaseRandomState through the ref; OnUpdate writes
                    // the field back after all processing.
                    Entity player = CreatePlayer(entityManager, config.PlayerPrefab, session, networkId, basePoint, elapsedTime, currentTick, simulationTickRate, ref field);
                    entityManager.SetComponentData(session, new PlayerSessionShip { Value = player });
                    entityManager.SetComponentData(session, new PlayerSessionSpawnState { ShipPrefab = config.PlayerPrefab });
                    // The old session is retired after the new one exists: its connection loses
                    // its binding and game tags and is asked to disconnect, its ship is destroyed,
                    // and its digest is tombstoned.
                    if (offer.IsTeamChange != 0)
                    {
                        RetirePreviousSession(entityManager, offer.ExistingSession, elapsedTime);
                    }
                    BindConnection(entityManager, connection, session, player);
                }

                // For reconnects this replaces the session's credential with the newly committed
                // token, so FindSession no longer matches the previous token; for new sessions it
                // repeats what CreateSession set.
                entityManager.SetComponentData(session, new PlayerCredentialState
                {
                    ActiveDigest = digest,
                    LastCommittedOfferIdLow = rpc.OfferIdLow,
                    LastCommittedOfferIdHigh = rpc.OfferIdHigh,
                });
                entityManager.DestroyEntity(pending);
                // Only non-reconnect commits, new joins and team moves, raise the AcceptedSessions
                // counter.
                AcceptConnection(entityManager, connection, offer.TeamId, offer.IsReconnect == 0, telemetryQuery, rpc.OfferIdLow, rpc.OfferIdHigh);
            }
        }

        /// <summary>
        /// Makes a one-time token and offer id, stores only the token's digest in a pending offer
        /// entity, and sends the raw token to the client. The client has to send that token back
        /// with the id in a commit RPC.
        /// </summary>
        private static void CreateOffer(
            EntityManager entityManager,
            Entity connection,
            PlayerAdmissionRequest request,
            TeamId team,
            Entity session,
            bool reconnect,
            double now,
            double offerLifetimeSeconds)
        {
            // The token is produced by the same generator used for session credentials, so the
            // committed token later serves as the session's credential.
            FixedString64Bytes commitToken = ServerCredentialUtility.GenerateCredential();
            ServerCredentialUtility.GenerateOfferId(out ulong offerLow, out ulong offerHigh);

            Entity pending = entityManager.CreateEntity(typeof(PendingCredentialAdmission));
            // ExpiresAt uses a floor of one second. Example: now 100 and lifetime 60 expire at
            // 160; a lifetime of 0 would expire at 101.
            entityManager.SetComponentData(pending, new PendingCredentialAdmission
            {
                OfferIdLow = offerLow,
                OfferIdHigh = offerHigh,
                PendingDigest = ServerCredentialUtility.ComputeDigest(commitToken),
                ClaimConnection = connection,
                ExistingSession = session,
                Name = request.Name,
                GroupKey = request.GroupKey,
                TeamId = team,
                ExpiresAt = now + math.max(1d, offerLifetimeSeconds),
                IsReconnect = (byte)(reconnect ? 1 : 0),
                IsTeamChange = (byte)(!reconnect && session != Entity.Null ? 1 : 0),
                UpdateGroupKey = request.RequestTeamChange,
            });

            // SendRpcCommandRequest on a new entity queues the offer RPC to the claiming
            // connection.
            Entity offerRpc = entityManager.CreateEntity(typeof(CredentialOfferRpc), typeof(SendRpcCommandRequest));
            entityManager.SetComponentData(offerRpc, new CredentialOfferRpc
            {
                Credential = commitToken,
                OfferIdLow = offerLow,
                OfferIdHigh = offerHigh,
            });
            entityManager.SetComponentData(offerRpc, new SendRpcCommandRequest { TargetConnection = connection });
        }

        /// <summary>
        /// Runs first each update. Expired offers renew the old session's grace for moves, leave a
        /// tombstone for their token, and are destroyed. Live offers whose claiming connection is
        /// gone get ClaimConnection cleared, which releases the claim for HasLivePendingClaim and
        /// the commit-time claim check.
        /// </summary>
        private static void ReleaseDeadAndExpiredPending(
            EntityManager entityManager,
            EntityQuery pendingQuery,
            double now)
        {
            using NativeArray<Entity> offers = pendingQuery.ToEntityArray(Allocator.Temp);
            for (int offerIndex = 0; offerIndex < offers.Length; offerIndex++)
            {
                Entity offer = offers[offerIndex];
                PendingCredentialAdmission data = entityManager.GetComponentData<PendingCredentialAdmission>(offer);
                if (data.ExpiresAt <= now)
                {
                    if (data.IsTeamChange != 0)
                    {
                        RenewPreviousGrace(entityManager, data.ExistingSession, now);
                    }
                    CreateExpiryTombstone(entityManager, data.PendingDigest, now);
                    entityManager.DestroyEntity(offer);
                }
                else if (!IsLiveConnection(entityManager, data.ClaimConnection))
                {
                    data.ClaimConnection = Entity.Null;
                    entityManager.SetComponentData(offer, data);
                }
            }
        }

        /// <summary>
        /// Adds one to the target team for each offer that will add a new session, new joins and
        /// team moves. Reconnect offers are skipped because their session is already counted. Team
        /// ids outside 1..counts.Length are ignored, so bad data cannot index past the list.
        /// </summary>
        private static void AddPendingReservations(
            EntityManager entityManager,
            EntityQuery pendingQuery,
            ref FixedList32Bytes<int> counts)
        {
            using NativeArray<PendingCredentialAdmission> offers =
                pendingQuery.ToComponentDataArray<PendingCredentialAdmission>(Allocator.Temp);
            for (int index = 0; index < offers.Length; index++)
            {
                if (offers[index].IsReconnect == 0 && offers[index].TeamId.Value > 0 && offers[index].TeamId.Value <= counts.Length)
                {
                    int countIndex = offers[index].TeamId.Value - 1;
                    counts[countIndex]++;
                }
            }
        }

        /// <summary>
        /// A group key maps to the team of a human session that already holds it, or else of a
        /// pending offer made for it, so group mates land on one team. An unknown key maps to no
        /// team and the caller picks one automatically.
        /// </summary>
        private static bool TryFindGroupTeam(EntityManager entityManager, FixedString32Bytes groupKey, out TeamId team)
        {
            team = default;
            if (groupKey.Length == 0)
            {
                return false;
            }

            string key = groupKey.ToString();
            using (EntityQuery query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerGroupKey>(),
                ComponentType.ReadOnly<TeamId>(),
                ComponentType.Exclude<Prefab>(),
                ComponentType.Exclude<BotSessionTag>()))
            using (NativeArray<Entity> sessions = query.ToEntityArray(Allocator.Temp))
            {
                for (int index = 0; index < sessions.Length; index++)
                {
                    // The first matching session decides; if its TeamId is 0 the method returns
                    // false without checking pending offers.
                    if (entityManager.GetComponentData<PlayerGroupKey>(sessions[index]).Value.ToString() == key)
                    {
                        team = entityManager.GetComponentData<TeamId>(sessions[index]);
                        return team.Value != 0;
                    }
                }
            }

            // Offers are checked after sessions, so group mates whose offers are still pending in
            // this frame land on the same team.
            using (EntityQuery query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<PendingCredentialAdmission>()))
            using (NativeArray<PendingCredentialAdmission> offers = query.ToComponentDataArray<PendingCredentialAdmission>(Allocator.Temp))
            {
                for (int index = 0; index < offers.Length; index++)
                {
                    if (offers[index].GroupKey.ToString() == key && offers[index].TeamId.Value != 0)
                    {
                        team = offers[index].TeamId;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Linear scan over human sessions comparing each active digest with FixedTimeEquals; the
        /// first match is returned, or Entity.Null.
        /// </summary>
        private static Entity FindSession(EntityManager entityManager, CredentialDigest digest)
        {
            using EntityQuery query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerCredentialState>(),
                ComponentType.Exclude<Prefab>(),
                ComponentType.Exclude<BotSessionTag>());
            using NativeArray<Entity> sessions = query.ToEntityArray(Allocator.Temp);
            for (int index = 0; index < sessions.Length; index++)
            {
                PlayerCredentialState state = entityManager.GetComponentData<PlayerCredentialState>(sessions[index]);
                if (ServerCredentialUtility.FixedTimeEquals(in state.ActiveDigest, in digest))
                {
                    return sessions[index];
                }
            }
            return Entity.Null;
        }

        /// <summary>
        /// A session counts as committed for this offer only if it holds this digest and recorded
        /// this exact offer id as its last commit.
        /// </summary>
        private static Entity FindCommittedSession(
            EntityManager entityManager,
            CredentialDigest digest,
            ulong offerLow,
            ulong offerHigh)
        {
            Entity session = FindSession(entityManager, digest);
            if (session == Entity.Null)
            {
                return Entity.Null;
            }

            PlayerCredentialState state = entityManager.GetComponentData<PlayerCredentialState>(session);
            // Both halves of the 128-bit offer id must match.
            return state.LastCommittedOfferIdLow == offerLow && state.LastCommittedOfferIdHigh == offerHigh
                ? session
                : Entity.Null;
        }

        /// <summary>
        /// Finds the pending offer with this id whose stored digest matches the presented token, or
        /// Entity.Null.
        /// </summary>
        private static Entity FindPending(EntityManager entityManager, ulong low, ulong high, CredentialDigest digest)
        {
            using EntityQuery query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<PendingCredentialAdmission>());
            using NativeArray<Entity> offers = query.ToEntityArray(Allocator.Temp);
            for (int offerIndex = 0; offerIndex < offers.Length; offerIndex++)
            {
                PendingCredentialAdmission data = entityManager.GetComponentData<PendingCredentialAdmission>(offers[offerIndex]);
                if (data.OfferIdLow == low
                    && data.OfferIdHigh == high
                    && ServerCredentialUtility.FixedTimeEquals(in data.PendingDigest, in digest))
                {
                    return offers[offerIndex];
                }
            }
            return Entity.Null;
        }

        /// <summary>
        /// Reports whether an unexpired tombstone holds this digest, destroying expired tombstones
        /// as it scans. A match returns early, so expired tombstones after it are left for a later
        /// call.
        /// </summary>
        private static bool HasTombstone(EntityManager entityManager, CredentialDigest digest, double now)
        {
            using EntityQuery query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<CredentialExpiryTombstone>());
            using NativeArray<Entity> tombstones = query.ToEntityArray(Allocator.Temp);
            for (int index = 0; index < tombstones.Length; index++)
            {
                CredentialExpiryTombstone tombstone =
                    entityManager.GetComponentData<CredentialExpiryTombstone>(tombstones[index]);
                if (tombstone.ExpiresAt > now
                    && ServerCredentialUtility.FixedTimeEquals(in tombstone.Digest, in digest))
                {
                    return true;
                }

                if (tombstone.ExpiresAt <= now)
                {
                    entityManager.DestroyEntity(tombstones[index]);
                }
            }
            return false;
        }

        /// <summary>
        /// An empty digest is never tombstoned, so a session or offer without a credential leaves
        /// no tombstone.
        /// </summary>
        private static void CreateExpiryTombstone(EntityManager entityManager, CredentialDigest digest, double now)
        {
            if (digest.IsEmpty)
            {
                return;
            }

            Entity tombstone = entityManager.CreateEntity(typeof(CredentialExpiryTombstone));
            // Tombstones last 300 seconds. Example: created at 100, they match digests until 400
            // and are purged by the first HasTombstone call at or after 400.
            entityManager.SetComponentData(tombstone, new CredentialExpiryTombstone
            {
                Digest = digest,
                ExpiresAt = now + 300d,
            });
        }

        private static bool HasLiveSessionConnection(EntityManager entityManager, Entity session)
        {
            // The session's recorded connection is checked with the same liveness rule as any
            // other connection.
            return IsLiveConnection(entityManager, entityManager.GetComponentData<PlayerSessionConnection>(session).Value);
        }

        private static bool IsLiveConnection(EntityManager entityManager, Entity connection)
        {
            // A connection counts as live while its entity exists and still carries NetworkId;
            // Entity.Null is never live.
            return connection != Entity.Null && entityManager.Exists(connection) && entityManager.HasComponent<NetworkId>(connection);
        }

        /// <summary>
        /// True when some offer targets this session and its claiming connection is live; claims
        /// cleared by the release step do not count.
        /// </summary>
        private static bool HasLivePendingClaim(EntityManager entityManager, EntityQuery pendingQuery, Entity session)
        {
            using NativeArray<PendingCredentialAdmission> offers =
                pendingQuery.ToComponentDataArray<PendingCredentialAdmission>(Allocator.Temp);
            for (int index = 0; index < offers.Length; index++)
            {
                if (offers[index].ExistingSession == session
                    && IsLiveConnection(entityManager, offers[index].ClaimConnection))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Capacity check for committing a new session. Reservations include the offer being
        /// committed, since it is still pending, hence the less-or-equal tests. Example: limit 8, 7
        /// human sessions and only this offer gives 8 ≤ 8 and passes. Team-size difference is not
        /// checked here.
        /// </summary>
        private static bool CanCommitNew(
            EntityManager entityManager,
            NetworkPlayerSpawnerConfig config,
            TeamId team,
            EntityQuery pendingQuery,
            EntityQuery humanSessionsQuery,
            EntityQuery sessionsQuery)
        {
            using NativeArray<PendingCredentialAdmission> offers =
                pendingQuery.ToComponentDataArray<PendingCredentialAdmission>(Allocator.Temp);
            int reservations = 0;
            int teamReservations = 0;
            for (int index = 0; index < offers.Length; index++)
            {
                // Reconnect offers do not add players, so they are left out of both totals.
                if (offers[index].IsReconnect != 0)
                {
                    continue;
                }

                reservations++;
                if (offers[index].TeamId.Value == team.Value)
                {
                    teamReservations++;
                }
            }

            NativeArray<TeamId> teams = sessionsQuery.ToComponentDataArray<TeamId>(Allocator.Temp);
            try
            {
                int liveTeamCount = 0;
                for (int index = 0; index < teams.Length; index++)
                {
                    liveTeamCount += teams[index].Value == team.Value ? 1 : 0;
                }

                return humanSessionsQuery.CalculateEntityCount() + reservations <= config.MaximumPlayers
                    && liveTeamCount + teamReservations <= config.MaximumPlayersPerTeam;
            }
            finally
            {
                teams.Dispose();
            }
        }

        /// <summary>
        /// Capacity check for committing a move. The counts include the session on its current team
        /// and this offer's reservation on the target, so both are removed before CanAdmitToTeam
        /// judges the mover joining the target. Example: live [3,2] plus the reservation gives
        /// [3,3], then [2,2].
        /// </summary>
        private static bool CanCommitTeamChange(
            EntityManager entityManager,
            NetworkPlayerSpawnerConfig config,
            NativeArray<BaseSpawnPoint> basePoints,
            PendingCredentialAdmission offer,
            EntityQuery pendingQuery,
            EntityQuery sessionsQuery)
        {
            if (!TryCreateTeamCounts(entityManager, sessionsQuery, basePoints, out FixedList32Bytes<int> counts))
            {
                return false;
            }

            AddPendingReservations(entityManager, pendingQuery, ref counts);
            int currentTeamIndex = entityManager.GetComponentData<TeamId>(offer.ExistingSession).Value - 1;
            int targetTeamIndex = offer.TeamId.Value - 1;
            // Out-of-range teams or a move to the same team fail the commit.
            if (currentTeamIndex < 0
                || currentTeamIndex >= counts.Length
                || targetTeamIndex < 0
                || targetTeamIndex >= counts.Length
                || currentTeamIndex == targetTeamIndex)
            {
                return false;
            }

            counts[currentTeamIndex]--;
            counts[targetTeamIndex]--;
            var rules = new TeamAdmissionRules
            {
                MaximumPlayers = config.MaximumPlayers,
                MaximumPlayersPerTeam = config.MaximumPlayersPerTeam,
                MaxTeamSizeDifference = config.MaxTeamSizeDifference,
            };
            return TeamAdmissionPolicy.CanAdmitToTeam(ref counts, ref rules, offer.TeamId);
        }

        /// <summary>
        /// Extends the reconnect window of a session that still exists and has no live connection.
        /// The grace comes from GameplayBalanceConfig with a floor of one second, or 60 seconds
        /// when that config is missing. The expiry never moves earlier: ExpiresAt 150, now 120 and
        /// grace 60 give 180.
        /// </summary>
        private static void RenewPreviousGrace(EntityManager entityManager, Entity session, double now)
        {
            if (!entityManager.Exists(session) || HasLiveSessionConnection(entityManager, session))
            {
                return;
            }

            using EntityQuery query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<GameplayBalanceConfig>());
            double grace = query.IsEmptyIgnoreFilter
                ? 60d
                : math.max(1d, query.GetSingleton<GameplayBalanceConfig>().ReconnectGraceSeconds);
            var state = entityManager.GetComponentData<PlayerSessionGracePeriod>(session);
            state.IsActive = 1;
            state.ExpiresAt = math.max(state.ExpiresAt, now + grace);
            entityManager.SetComponentData(session, state);
        }

        /// <summary>
        /// Removes a session replaced by a team move. Its connection, if it still exists, stops
        /// targeting a ship, loses binding and game tags, and is asked to disconnect when live. Its
        /// ship and the session are destroyed and its digest is tombstoned.
        /// </summary>
        private static void RetirePreviousSession(EntityManager entityManager, Entity session, double now)
        {
            Entity connection = entityManager.GetComponentData<PlayerSessionConnection>(session).Value;
            if (entityManager.Exists(connection))
            {
                if (entityManager.HasComponent<CommandTarget>(connection))
                {
                    entityManager.SetComponentData(connection, new CommandTarget { targetEntity = Entity.Null });
                }
                entityManager.RemoveComponent<PlayerSessionBinding>(connection);
                entityManager.RemoveComponent<NetworkStreamInGame>(connection);
                entityManager.RemoveComponent<NetworkPlayerSpawned>(connection);
                // Disconnect is requested only once and only on a live connection.
                if (IsLiveConnection(entityManager, connection)
                    && !entityManager.HasComponent<NetworkStreamRequestDisconnect>(connection))
                {
                    entityManager.AddComponent<NetworkStreamRequestDisconnect>(connection);
                }
            }

            Entity ship = entityManager.GetComponentData<PlayerSessionShip>(session).Value;
            if (entityManager.Exists(ship))
            {
                entityManager.DestroyEntity(ship);
            }

            CredentialDigest digest = entityManager.GetComponentData<PlayerCredentialState>(session).ActiveDigest;
            CreateExpiryTombstone(entityManager, digest, now);
            entityManager.DestroyEntity(session);
        }

        /// <summary>
        /// Drops offers for a session whose claiming connection is gone; unlike expiry, no
        /// tombstone is left and no grace is renewed.
        /// </summary>
        private static void RemoveDeadPendingForSession(
            EntityManager entityManager,
            EntityQuery pendingQuery,
            Entity session)
        {
            using NativeArray<Entity> offers = pendingQuery.ToEntityArray(Allocator.Temp);
            for (int index = 0; index < offers.Length; index++)
            {
                PendingCredentialAdmission offer = entityManager.GetComponentData<PendingCredentialAdmission>(offers[index]);
                if (offer.ExistingSession == session
                    && !IsLiveConnection(entityManager, offer.ClaimConnection))
                {
                    entityManager.DestroyEntity(offers[index]);
                }
            }
        }

        /// <summary>
        /// Each update reads config, field and base points, expires offers, handles commits,
        /// rebuilds team counts, and then handles requests. Field and allocator are local copies
        /// changed by ref and written back at the end, so session ids and spawn scatter state carry
        /// over to the next update.
        /// </summary>
        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;
            NetworkPlayerSpawnerConfig config =
                SystemAPI.GetSingleton<NetworkPlayerSpawnerConfig>();
            Entity configEntity = SystemAPI.GetSingletonEntity<NetworkPlayerSpawnerConfig>();
            Entity fieldEntity = SystemAPI.GetSingletonEntity<GameFieldConfig>();
            GameFieldConfig field = entityManager.GetComponentData<GameFieldConfig>(fieldEntity);
            DynamicBuffer<BaseSpawnPoint> buffer = entityManager.GetBuffer<BaseSpawnPoint>(fieldEntity);
            // The base buffer is copied to a temporary array because the helpers change the world
            // structurally while they run; the finally block disposes it.
            NativeArray<BaseSpawnPoint> basePoints = buffer.ToNativeArray(Allocator.Temp);
            try
            {
                var rules = new TeamAdmissionRules
                {
                    MaximumPlayers = config.MaximumPlayers,
                    MaximumPlayersPerTeam = config.MaximumPlayersPerTeam,
                    MaxTeamSizeDifference = config.MaxTeamSizeDifference,
                };
                var allocator = entityManager.GetComponentData<PlayerSessionIdAllocator>(configEntity);
                double elapsedTime = state.WorldUnmanaged.Time.ElapsedTime;
                // Without a NetworkTime singleton the warp start tick falls back to tick 1.
                NetworkTick currentTick = SystemAPI.TryGetSingleton<NetworkTime>(out NetworkTime networkTime)
                    ? networkTime.ServerTick
                    : new NetworkTick(1);
                // 60 Hz is assumed unless a positive simulation tick rate is configured; it
                // converts warp duration into ticks.
                uint simulationTickRate = 60;
                if (SystemAPI.TryGetSingleton<ClientServerTickRate>(out ClientServerTickRate tickRate)
                    && tickRate.SimulationTickRate > 0)
                {
                    simulationTickRate = (uint)tickRate.SimulationTickRate;
                }
                // Offers live as long as the reconnect grace, 60 seconds by default and never
                // under one second.
                double offerLifetimeSeconds = 60d;
                if (SystemAPI.TryGetSingleton<GameplayBalanceConfig>(out GameplayBalanceConfig balanceConfig))
                {
                    offerLifetimeSeconds = math.max(1d, balanceConfig.ReconnectGraceSeconds);
                }
                // Runs before commits so that expired offers are gone and dead claims are cleared
                // when commits are matched.
                ReleaseDeadAndExpiredPending(entityManager, pendingAdmissionsQuery, elapsedTime);
                ProcessCommits(
                    entityManager,
                    config,
                    basePoints,
                    ref field,
                    ref allocator,
                    elapsedTime,
                    currentTick,
                    simulationTickRate,
                    admissionTelemetryQuery,
                    credentialCommitsQuery,
                    pendingAdmissionsQuery,
                    humanSessionsQuery,
                    sessionTeamsQuery);
                // Counts are built after commits, so sessions created this frame are counted as
                // live rather than as reservations.
                bool hasValidTeamBases = TryCreateTeamCounts(entityManager, sessionTeamsQuery, basePoints, out FixedList32Bytes<int> teamCounts);
                AddPendingReservations(entityManager, pendingAdmissionsQuery, ref teamCounts);
                ProcessAdmissionRequests(
                    entityManager,
                    config,
                    basePoints,
                    rules,
                    ref teamCounts,
                    hasValidTeamBases,
                    elapsedTime,
                    offerLifetimeSeconds,
                    admissionTelemetryQuery,
                    admissionRequestsQuery,
                    pendingAdmissionsQuery,
                    sessionTeamsQuery,
                    ref teamSelectionRandom);
                // Writes back the random state advanced by CreatePlayer and the allocator advanced
                // by CreateSession.
                entityManager.SetComponentData(fieldEntity, field);
                entityManager.SetComponentData(configEntity, allocator);
            }
            finally
            {
                basePoints.Dispose();
            }
        }

        /// <summary>
        /// Builds one zeroed count per base and then tallies human sessions by team. It requires 2
        /// to 4 bases whose team ids are distinct and lie in 1..base count. Example: teams 1,2,3
        /// give [0,0,0]; teams 1,1,2 or 1,2,4 fail. A session on a team outside that range also
        /// fails. On false the out list may be partly filled, and callers rely on the result.
        /// </summary>
        private static bool TryCreateTeamCounts(
            EntityManager entityManager,
            EntityQuery sessionsQuery,
            NativeArray<BaseSpawnPoint> basePoints,
            out FixedList32Bytes<int> teamCounts)
        {
            teamCounts = default;
            if (basePoints.Length < 2
                || basePoints.Length > 4)
            {
                return false;
            }
            byte definedMask = 0;
            for (int index = 0; index < basePoints.Length; index++)
            {
                teamCounts.Add(0);
                int teamIndex = basePoints[index].Team.Value - 1;
                // One bit per team index records which teams have a base; a repeated bit means two
                // bases name one team.
                byte teamBit = teamIndex >= 0 && teamIndex < basePoints.Length
                    ? (byte)(1 << teamIndex)
                    : (byte)0;
                if (teamBit == 0 || (definedMask & teamBit) != 0)
                {
                    return false;
                }

                definedMask |= teamBit;
            }

            NativeArray<TeamId> teams = sessionsQuery.ToComponentDataArray<TeamId>(Allocator.Temp);
            try
            {
                for (int index = 0; index < teams.Length; index++)
                {
                    int teamIndex = teams[index].Value - 1;
                    if (teamIndex < 0 || teamIndex >= teamCounts.Length)
                    {
                        return false;
                    }
                    teamCounts[teamIndex]++;
                }

                return true;
            }
            finally
            {
                teams.Dispose();
            }
        }

        /// <summary>
        /// Sums every team's count; in admission this is live sessions plus pending new-slot
        /// reservations.
        /// </summary>
        private static int CountPlayers(in FixedList32Bytes<int> teamCounts)
        {
            int total = 0;
            for (int index = 0; index < teamCounts.Length; index++)
            {
                total += teamCounts[index];
            }
            return total;
        }

        /// <summary>
        /// Instantiates a session from the prefab, assigns the next session id, and fills
        /// ownership, name, presence, connection, credential, grace, team and group key.
        /// </summary>
        private static Entity CreateSession(
            EntityManager entityManager,
            Entity sessionPrefab,
            Entity connection,
            int networkId,
            PlayerAdmissionRequest admission,
            FixedString32Bytes groupKey,
            TeamId team,
            CredentialDigest digest,
            ulong offerLow,
            ulong offerHigh,
            ref PlayerSessionIdAllocator allocator)
        {
            Entity session = entityManager.Instantiate(sessionPrefab);
            // Session ids skip zero: NextValue 0 gives id 1 and next 2, and uint.MaxValue gives
            // that id and wraps next to 1.
            uint sessionId = allocator.NextValue == 0 ? 1u : allocator.NextValue;
            allocator.NextValue = sessionId == uint.MaxValue ? 1u : sessionId + 1;
            entityManager.SetComponentData(session, new GhostOwner { NetworkId = networkId });
            entityManager.SetComponentData(session, new PlayerSessionId { Value = sessionId });
            entityManager.SetComponentData(session, new PlayerName
            {
                Value = PlayerName.Normalize(admission.Name, sessionId),
                IsAssigned = 1,
            });
            entityManager.SetComponentData(session, new ActorResources { Value = 0 });
            entityManager.SetComponentData(session, new PlayerSessionState { Value = PlayerSessionPresence.Active });
            entityManager.SetComponentData(session, new PlayerSessionConnection { Value = connection });
            entityManager.SetComponentData(session, new PlayerSessionSpawnState());
            entityManager.SetComponentData(session, new PlayerCredentialState
            {
                ActiveDigest = digest,
                LastCommittedOfferIdLow = offerLow,
                LastCommittedOfferIdHigh = offerHigh,
            });
            entityManager.SetComponentData(session, new PlayerSessionGracePeriod());
            entityManager.SetComponentData(session, team);
            entityManager.SetComponentData(session, new PlayerGroupKey { Value = groupKey });
            return session;
        }

        /// <summary>
        /// Spawns the ship for a new session. It starts outside the field and warps to a point
        /// scattered around its base, with gameplay suppressed on the new entity. The shared field
        /// random state is advanced, so each spawn gets a different scatter point.
        /// </summary>
        private static Entity CreatePlayer(
            EntityManager entityManager,
            Entity prefab,
            Entity session,
            int networkId,
            BaseSpawnPoint basePoint,
            double elapsedTime,
            NetworkTick currentTick,
            uint simulationTickRate,
            ref GameFieldConfig field)
        {
            Entity player = entityManager.Instantiate(prefab);
            entityManager.SetComponentData(player, new GhostOwner { NetworkId = networkId });
            entityManager.SetComponentData(player, basePoint.Team);
            PlayerSessionShipOwnerUtility.Assign(entityManager, player, session);
            // A zero state is replaced with 1 because Unity.Mathematics.Random does not accept a
            // zero state.
            var random = new Random(field.BaseRandomState == 0 ? 1u : field.BaseRandomState);
            float2 endPosition = WarpEntryMath.CalculateEndpoint(
                basePoint.Position,
                field.BaseSpawnScatterRadius,
                ref random);
            float2 startPosition = WarpEntryMath.CalculateStartPosition(
                basePoint.Position,
                field.FieldSize,
                field.WarpEntryOutsideDistance);
            // Saving the advanced state lets the next spawn continue the sequence instead of
            // repeating this scatter.
            field.BaseRandomState = random.state;

            LocalTransform transform = entityManager.GetComponentData<LocalTransform>(player);
            transform.Position = new float3(startPosition, 0f);
            transform.Rotation = WarpEntryMath.CalculateFacingRotation(startPosition, endPosition, transform.Rotation);
            entityManager.SetComponentData(player, transform);
            // Warp timing is kept in seconds and in ticks. Example: 1.5 seconds at 60 Hz gives 90
            // ticks; a duration of 0 is raised to 0.01 seconds, which gives ceil(0.6) = 1 tick.
            entityManager.SetComponentData(player, new WarpEntryState
            {
                StartPosition = startPosition,
                EndPosition = endPosition,
                StartedAt = (float)elapsedTime,
                Duration = math.max(0.01f, field.WarpEntryDuration),
                StartedAtTick = currentTick.IsValid ? currentTick.SerializedData : 1u,
                DurationTicks = (uint)math.max(1, (int)math.ceil(math.max(0.01f, field.WarpEntryDuration) * simulationTickRate)),
            });
            entityManager.SetComponentEnabled<GameplaySuppressed>(player, true);
            return player;
        }

        /// <summary>
        /// Hands a session to a new connection and clears its grace. If its ship still exists, the
        /// ship changes owner, its input is reset, and the connection targets it. Otherwise a
        /// respawn is scheduled for now, unless one is already pending, and the connection is bound
        /// with no command target.
        /// </summary>
        private static void ReconnectSession(
            EntityManager entityManager,
            Entity connection,
            Entity session,
            int networkId,
            FixedString64Bytes requestedName,
            double elapsedTime)
        {
            uint sessionId = entityManager.GetComponentData<PlayerSessionId>(session).Value;
            entityManager.SetComponentData(session, new GhostOwner { NetworkId = networkId });
            entityManager.SetComponentData(session, new PlayerName
            {
                Value = PlayerName.Normalize(requestedName, sessionId),
                IsAssigned = 1,
            });
            entityManager.SetComponentData(session, new PlayerSessionConnection { Value = connection });
            entityManager.SetComponentData(session, new PlayerSessionGracePeriod());

            Entity ship = entityManager.GetComponentData<PlayerSessionShip>(session).Value;
            if (ship != Entity.Null && entityManager.Exists(ship))
            {
                entityManager.SetComponentData(ship, new GhostOwner { NetworkId = networkId });
                PlayerShipInputUtility.Reset(entityManager, ship);
                entityManager.SetComponentData(session, new PlayerSessionState { Value = PlayerSessionPresence.Active });
                BindConnection(entityManager, connection, session, ship);
                return;
            }

            // An existing pending respawn keeps its timing; only an idle session gets an immediate
            // one.
            var spawnState = entityManager.GetComponentData<PlayerSessionSpawnState>(session);
            if (spawnState.RespawnPending == 0)
            {
                spawnState.RespawnPending = 1;
                spawnState.RespawnAt = elapsedTime;
                spawnState.RespawnRequested = 0;
                entityManager.SetComponentData(session, spawnState);
            }
            entityManager.SetComponentData(session, new PlayerSessionState { Value = PlayerSessionPresence.Respawning });
            BindConnection(entityManager, connection, session, Entity.Null);
        }

        /// <summary>
        /// Points the connection's command target at the ship and binds it to the session, adding
        /// either component when it is missing.
        /// </summary>
        private static void BindConnection(EntityManager entityManager, Entity connection, Entity session, Entity ship)
        {
            var target = new CommandTarget { targetEntity = ship };
            if (entityManager.HasComponent<CommandTarget>(connection))
            {
                entityManager.SetComponentData(connection, target);
            }
            else
            {
                entityManager.AddComponentData(connection, target);
            }

            var binding = new PlayerSessionBinding { Value = session };
            if (entityManager.HasComponent<PlayerSessionBinding>(connection))
            {
                entityManager.SetComponentData(connection, binding);
            }
            else
            {
                entityManager.AddComponentData(connection, binding);
            }
        }

        /// <summary>
        /// Marks the connection as in game, sends Accepted with the team and offer id, and counts
        /// the session in telemetry only when it is new.
        /// </summary>
        private static void AcceptConnection(
            EntityManager entityManager,
            Entity connection,
            TeamId team,
            bool isNewSession,
            EntityQuery telemetryQuery,
            ulong offerLow,
            ulong offerHigh)
        {
            EnsureAcceptedConnectionState(entityManager, connection);
            SendResult(entityManager, connection, PlayerAdmissionResultCode.Accepted, team, offerLow, offerHigh);
            if (isNewSession
                && TryGetAdmissionCounters(entityManager, telemetryQuery, out Entity telemetryEntity, out ArenaLoadAdmissionCounters counters))
            {
                counters.AcceptedSessions++;
                entityManager.SetComponentData(telemetryEntity, counters);
            }
        }

        /// <summary>
        /// NetworkPlayerSpawned keeps the connection out of the admission request query, and
        /// NetworkStreamInGame is the Netcode for Entities tag that starts ghost snapshot traffic
        /// to it.
        /// </summary>
        private static void EnsureAcceptedConnectionState(EntityManager entityManager, Entity connection)
        {
            if (!entityManager.HasComponent<NetworkPlayerSpawned>(connection))
            {
                entityManager.AddComponent<NetworkPlayerSpawned>(connection);
            }

            if (!entityManager.HasComponent<NetworkStreamInGame>(connection))
            {
                entityManager.AddComponent<NetworkStreamInGame>(connection);
            }
        }

        /// <summary>
        /// Sends the failure code with a zero offer id and removes the request. A ServerFull
        /// rejection is counted, and so is one that hits a connection already showing admission
        /// state.
        /// </summary>
        private static void RejectConnection(EntityManager entityManager, Entity connection, PlayerAdmissionResultCode code, EntityQuery telemetryQuery)
        {
            if (code == PlayerAdmissionResultCode.ServerFull
                && TryGetAdmissionCounters(entityManager, telemetryQuery, out Entity telemetryEntity, out ArenaLoadAdmissionCounters counters))
            {
                counters.ServerFullRejections++;
                if (HasPartialAdmissionState(entityManager, connection))
                {
                    counters.ServerFullPartialStateViolations++;
                }
                entityManager.SetComponentData(telemetryEntity, counters);
            }

            SendResult(entityManager, connection, code, default, 0ul, 0ul);
            entityManager.RemoveComponent<PlayerAdmissionRequest>(connection);
        }

        private static bool TryGetAdmissionCounters(
            EntityManager entityManager,
            EntityQuery query,
            out Entity telemetryEntity,
            out ArenaLoadAdmissionCounters counters)
        {
            // Telemetry is optional; with no counters entity nothing is recorded.
            if (query.IsEmptyIgnoreFilter)
            {
                telemetryEntity = Entity.Null;
                counters = default;
                return false;
            }

            telemetryEntity = query.GetSingletonEntity();
            counters = entityManager.GetComponentData<ArenaLoadAdmissionCounters>(telemetryEntity);
            return true;
        }

        /// <summary>
        /// True when the connection carries any accepted-state tag or binding, or when any
        /// non-prefab session records it as its connection.
        /// </summary>
        private static bool HasPartialAdmissionState(EntityManager entityManager, Entity connection)
        {
            if (entityManager.HasComponent<NetworkPlayerSpawned>(connection)
                || entityManager.HasComponent<NetworkStreamInGame>(connection)
                || entityManager.HasComponent<PlayerSessionBinding>(connection))
            {
                return true;
            }

            using EntityQuery query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerSessionConnection>(),
                ComponentType.Exclude<Prefab>());
            using NativeArray<PlayerSessionConnection> connections =
                query.ToComponentDataArray<PlayerSessionConnection>(Allocator.Temp);
            for (int index = 0; index < connections.Length; index++)
            {
                if (connections[index].Value == connection)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Queues a PlayerAdmissionResultRpc to the connection; failures pass a default team, and
        /// rejections from RejectConnection pass a zero offer id.
        /// </summary>
        private static void SendResult(
            EntityManager entityManager,
            Entity connection,
            PlayerAdmissionResultCode code,
            TeamId team,
            ulong offerLow,
            ulong offerHigh)
        {
            Entity rpc = entityManager.CreateEntity(typeof(PlayerAdmissionResultRpc), typeof(SendRpcCommandRequest));
            entityManager.SetComponentData(rpc, new PlayerAdmissionResultRpc
            {
                Code = code,
                Team = team,
                OfferIdLow = offerLow,
                OfferIdHigh = offerHigh,
            });
            entityManager.SetComponentData(rpc, new SendRpcCommandRequest { TargetConnection = connection });
        }
    }
}
