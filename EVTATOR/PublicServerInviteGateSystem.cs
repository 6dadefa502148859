/*
 * Runs on the server once per simulation update, after network receive and before the player-name
 * handler, and decides which provisional connections may go on. Invite RPCs are checked against
 * the per-source and per-invite rate limiters, the degraded-health flag and either the allowlist
 * or the Open-mode path. Accepted connections get a PublicServerInviteBinding; refused ones get
 * PublicServerInviteRejected and a disconnect request; every request is answered and logged. Name
 * RPCs are then parked as Disabled until their connection is bound, dropped for rejected or
 * duplicate connections, refused as degraded or InUse, or released to the name handler. Both
 * passes defer structural changes to a command buffer played back at the end and track decisions
 * made within the pass in local sets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Networking.Transport;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Gates provisional public-server connections before protocol RPC discovery.
    ///
    /// Netcode delivers requests for an active connection in an unspecified
    /// order. A delayed name RPC must therefore not disable the connection or
    /// rewrite its invite binding while the invite RPC is still queued.
    ///
    /// TR3:
    /// This system performs policy admission validation only.
    /// It does not process gameplay RPCs.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(NetworkReceiveSystemGroup))]
    [UpdateBefore(typeof(ServerPlayerNameRpcSystem))]
    public partial struct PublicServerInviteGateSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // The system does not update at all until a policy entity exists, so GetPolicy never
            // runs against a world without one.
            state.RequireForUpdate<PublicServerPolicyState>();
        }

        /// <summary>
        /// Policy and degraded state are read once, so both passes judge this update's RPCs against
        /// the same values.
        /// </summary>
        public void OnUpdate(ref SystemState state)
        {
            var entityManager = state.EntityManager;
            var policy = GetPolicy(entityManager);
            var isDegraded = IsServerDegraded(entityManager);

            // Order matters: this pass plays back its command buffer before returning. Bindings
            // and rejections made here are therefore already on the connections when name RPCs are
            // examined. A name RPC that arrives in the same batch as its accepted invite is
            // released instead of parked.
            ProcessInviteRpcs(entityManager, policy, state.WorldUnmanaged.Time.ElapsedTime, isDegraded);
            // Name gating uses the same isDegraded value, but unlike the invite pass it also
            // refuses connections that are already bound.
            GatePlayerNameRpcs(entityManager, policy, isDegraded);
        }

        /// <summary>
        /// Handles every PublicServerInviteRpc received this update. Each one is judged, answered,
        /// logged and destroyed, so no invite request carries over to a later frame.
        /// </summary>
        private static void ProcessInviteRpcs(
            EntityManager entityManager,
            PublicServerPolicyState policy,
            double nowSeconds,
            bool isDegraded)
        {
            // Invite ids already bound to any connection; a second connection presenting one of
            // them is refused as InUse.
            var claimedInviteIds = new HashSet<string>(StringComparer.Ordinal);
            // Maps each connection to the id it is bound to. It starts from the world and gains
            // ids as this batch accepts them. It lets a repeated request be compared with the id
            // already held, and lets degraded mode keep serving bound connections.
            var boundInviteIds = new Dictionary<Entity, string>();
            // Seeded only from bound connections that already carry PublicServerInviteRejected;
            // connections refused during this batch are added further down.
            var rejectedConnections = new HashSet<Entity>();
            // Entities with a binding but no NetworkStreamConnection are not seeded, so they count
            // as neither claims nor bound connections here.
            using (var bindingQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PublicServerInviteBinding>(),
                ComponentType.ReadOnly<NetworkStreamConnection>()))
            using (var entities = bindingQuery.ToEntityArray(Allocator.Temp))
            {
                for (var i = 0; i < entities.Length; i++)
                {
                    var entity = entities[i];
                    var binding = entityManager.GetComponentData<PublicServerInviteBinding>(entity);
                    var inviteId = binding.InviteId.ToString();
                    claimedInviteIds.Add(inviteId);
                    boundInviteIds[entity] = inviteId;

                    if (entityManager.HasComponent<PublicServerInviteRejected>(entity))
                    {
                        rejectedConnections.Add(entity);
                    }
                }
            }

            // Structural changes for the whole batch go into commandBuffer, so Exists and
            // HasComponent below still see the world as it was before this batch. Effects from
            // earlier in the batch are visible only through the three local collections.
            using (var rpcQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PublicServerInviteRpc>(),
                ComponentType.ReadOnly<ReceiveRpcCommandRequest>()))
            using (var rpcEntities = rpcQuery.ToEntityArray(Allocator.Temp))
            using (var commandBuffer = new EntityCommandBuffer(Allocator.Temp))
            {
                for (var rpcIndex = 0; rpcIndex < rpcEntities.Length; rpcIndex++)
                {
                    var rpcEntity = rpcEntities[rpcIndex];
                    // The source connection may already be gone; each later use of the entity is
                    // guarded by Exists, directly or through the live check.
                    var connection = entityManager.GetComponentData<ReceiveRpcCommandRequest>(rpcEntity).SourceConnection;
                    // Invalid stays the answer whenever the request is not live for a reason with
                    // no code of its own below, such as a missing NetworkId or an earlier
                    // rejection.
                    var result = PublicServerInviteResultCode.Invalid;
                    string inviteId = null;
                    // A connection without PublicServerSourceIdentity yields an empty fingerprint.
                    // That skips the source limiter and blocks admission outright.
                    var sourceText = entityManager.Exists(connection)
                        && entityManager.HasComponent<PublicServerSourceIdentity>(connection)
                        ? entityManager.GetComponentData<PublicServerSourceIdentity>(connection).Fingerprint
                        : default;
                    var sourceFingerprint = sourceText.ToString();
                    var request = entityManager.GetComponentData<PublicServerInviteRpc>(rpcEntity);
                    var requestedToken = request.Token.ToString();
                    // The literal token "OPEN" only means open access in Open mode; in any
                    // other mode it goes through allowlist authentication like any token.
                    var usesOpenLifecycle = policy.AccessMode == PublicServerAccessMode.Open
                        && string.Equals(requestedToken, "OPEN", StringComparison.Ordinal);
                    // Stays null for Open-mode OPEN requests and for tokens that fail the format
                    // check. A non-null value keys both per-invite limiters and the failure count
                    // below.
                    string attemptedInviteId = null;
                    if (!usesOpenLifecycle)
                    {
                        TryIdentifyInvite(requestedToken, out attemptedInviteId);
                    }

                    // TryConsume spends one unit of the source's admission budget on every request
                    // that has a fingerprint, whether or not it is later accepted. A source
                    // sending many invite RPCs therefore reaches RateLimited even with valid
                    // tokens.
                    var sourceDecision = sourceText.Length > 0
                        ? policy.AdmissionLimiter.TryConsume(sourceFingerprint, nowSeconds,
                            policy.SecurityLimits.AdmissionLimit,
                            policy.SecurityLimits.AdmissionWindowSeconds,
                            policy.SecurityLimits.RefusalSeconds)
                        : default;
                    // Check only reads the failed-invite state here. A failure is recorded further
                    // down, and only for requests that fail for a reason other than a limiter or
                    // degraded mode.
                    var failedInviteDecision = attemptedInviteId != null
                        ? policy.FailedInviteLimiter.Check(attemptedInviteId, nowSeconds,
                            policy.SecurityLimits.FailedInviteLimit,
                            policy.SecurityLimits.FailedInviteWindowSeconds,
                            policy.SecurityLimits.RefusalSeconds)
                        : default;
                    // The gameplay-violation limiter is only read by this system; nothing here
                    // records violations into it.
                    var gameplayViolationDecision = attemptedInviteId != null
                        ? policy.GameplayViolationLimiter.Check(attemptedInviteId, nowSeconds,
                            policy.SecurityLimits.GameplayViolationLimit,
                            policy.SecurityLimits.GameplayViolationWindowSeconds,
                            policy.SecurityLimits.RefusalSeconds)
                        : default;

                    // Repeated delivery of the same live connection is harmless.
                    // A new connecting request, including a same-frame disconnect
                    // followed by reconnect, is still validated from scratch.
                    var live = !rejectedConnections.Contains(connection)
                        && entityManager.Exists(connection)
                        && !entityManager.HasComponent<PublicServerInviteRejected>(connection)
                        && entityManager.HasComponent<NetworkId>(connection)
                        && sourceText.Length > 0
                        && sourceDecision.IsAllowed
                        && (!isDegraded || boundInviteIds.ContainsKey(connection))
                        && failedInviteDecision.IsAllowed
                        && gameplayViolationDecision.IsAllowed;

                    // Short-circuiting keeps refused requests away from TryAuthenticate and from
                    // minting an open id. inviteId and result keep their initial null and Invalid
                    // unless one of the two authentication paths runs.
                    var normalAuthenticated = live
                        && !usesOpenLifecycle
                        && PublicServerInvitePolicy.TryAuthenticate(policy.Allowlist, requestedToken, out inviteId, out result);
                    // A bound connection repeating the open token presents its own id again.
                    var openAuthenticated = live
                        && usesOpenLifecycle
                        && (boundInviteIds.TryGetValue(connection, out inviteId) || TryCreateOpenInviteId(out inviteId, out result));
                    // For a live OPEN request on an unbound connection, TryCreateOpenInviteId
                    // always succeeds, so every such request is authenticated with a new random
                    // id.
                    var authenticated = normalAuthenticated || openAuthenticated;

                    // These checks follow the order of the live conditions, so the reported code
                    // names the first one that blocked the request. Example: a source already over
                    // its admission budget reports RateLimited even while the server is also
                    // degraded.
                    if (sourceText.Length == 0)
                    {
                        result = PublicServerInviteResultCode.Invalid;
                    }
                    else if (!sourceDecision.IsAllowed)
                    {
                        result = PublicServerInviteResultCode.RateLimited;
                    }
                    else if (isDegraded && !boundInviteIds.ContainsKey(connection))
                    {
                        result = PublicServerInviteResultCode.ServerDegraded;
                    }
                    else if (!failedInviteDecision.IsAllowed)
                    {
                        result = PublicServerInviteResultCode.RateLimited;
                    }
                    else if (!gameplayViolationDecision.IsAllowed)
                    {
                        result = PublicServerInviteResultCode.RateLimited;
                    }

                    // An already bound connection keeps its binding. A later invite is Accepted
                    // only when it resolves to the same id. A different valid token is answered
                    // Invalid, and because authenticated becomes false the connection is then
                    // rejected and disconnected.
                    if (authenticated)
                    {
                        if (boundInviteIds.TryGetValue(connection, out var boundInviteId))
                        {
                            authenticated = string.Equals(boundInviteId, inviteId, StringComparison.Ordinal);
                            result = authenticated
                                ? PublicServerInviteResultCode.Accepted
                                : PublicServerInviteResultCode.Invalid;
                        }
                        else if (claimedInviteIds.Contains(inviteId))
                        {
                            // The id is held by another connection, either from an earlier update
                            // or from earlier in this batch, so this second claimant is refused as
                            // InUse.
                            authenticated = false;
                            result = PublicServerInviteResultCode.InUse;
                        }
                    }

                    // Stays default, with count and limit zero, unless a failure is recorded
                    // below; it is used only for the security record.
                    var failedInviteDecisionForTelemetry = default(PublicServerRateLimitDecision);
                    // Only failures of a well-formed token are counted against that invite.
                    // Requests already refused by a limiter or by degraded mode are not counted as
                    // invite failures again.
                    if (!authenticated
                        && attemptedInviteId != null
                        && result != PublicServerInviteResultCode.RateLimited
                        && result != PublicServerInviteResultCode.ServerDegraded)
                    {
                        // Unlike the Check above, TryConsume records this failure. If the limiter
                        // then refuses, the request is reported as RateLimited instead of its
                        // original code.
                        failedInviteDecisionForTelemetry = policy.FailedInviteLimiter.TryConsume(attemptedInviteId,
                            nowSeconds,
                            policy.SecurityLimits.FailedInviteLimit,
                            policy.SecurityLimits.FailedInviteWindowSeconds,
                            policy.SecurityLimits.RefusalSeconds);
                        if (!failedInviteDecisionForTelemetry.IsAllowed)
                        {
                            result = PublicServerInviteResultCode.RateLimited;
                        }
                    }

                    // The binding is queued only on the first acceptance. The local collections
                    // are updated at once, so a later RPC in this batch sees the id as claimed:
                    // InUse for another connection, Accepted for this one.
                    if (authenticated && !boundInviteIds.ContainsKey(connection))
                    {
                        commandBuffer.AddComponent(connection, new PublicServerInviteBinding
                        {
                            InviteId = new FixedString64Bytes(inviteId),
                        });
                        claimedInviteIds.Add(inviteId);
                        boundInviteIds.Add(connection, inviteId);
                    }

                    // rejectedConnections.Add returns false for a connection already refused, so
                    // the rejection component and disconnect request are queued at most once per
                    // connection in a batch.
                    if (!authenticated && entityManager.Exists(connection) && rejectedConnections.Add(connection))
                    {
                        commandBuffer.AddComponent(connection, new PublicServerInviteRejected
                        {
                            Result = result
                        });

                        // HasComponent sees only the state before this batch, so this avoids a
                        // second disconnect request on a connection that is already disconnecting.
                        if (!entityManager.HasComponent<NetworkStreamRequestDisconnect>(connection))
                        {
                            commandBuffer.AddComponent<NetworkStreamRequestDisconnect>(connection);
                        }
                    }

                    // Each request whose connection still exists gets a result RPC, accepted or
                    // refused; a repeated request from a bound connection receives Accepted again.
                    if (entityManager.Exists(connection))
                    {
                        QueueResult(commandBuffer, connection, result);
                    }

                    // RateLimited can come from three limiters. sourceLimited and gameplayLimited
                    // choose the security code. The decision passed along supplies the count and
                    // limit recorded with it, falling back to the failure just recorded, or its
                    // default, when no limiter refused.
                    var sourceLimited = result == PublicServerInviteResultCode.RateLimited && !sourceDecision.IsAllowed;
                    var gameplayLimited = result == PublicServerInviteResultCode.RateLimited && !gameplayViolationDecision.IsAllowed;
                    EmitSecurityResult(entityManager, result, sourceText, attemptedInviteId, sourceLimited, gameplayLimited,
                        sourceLimited ? sourceDecision
                        : result == PublicServerInviteResultCode.RateLimited && !failedInviteDecision.IsAllowed ? failedInviteDecision
                        : result == PublicServerInviteResultCode.RateLimited && !gameplayViolationDecision.IsAllowed ? gameplayViolationDecision
                        : failedInviteDecisionForTelemetry);
                    // The RPC entity is destroyed whatever the outcome, so an invite request is
                    // answered in the frame it arrives and never retried.
                    commandBuffer.DestroyEntity(rpcEntity);
                }

                // Until this call, none of the queued bindings, rejections, result RPCs or
                // disconnect requests exist. RPC entities stay readable during the loop because
                // their destruction is deferred too.
                commandBuffer.Playback(entityManager);
            }
        }

        /// <summary>
        /// Decides the fate of each PlayerNameRpc before later systems see it: destroy it, park it
        /// as Disabled, or leave it enabled to pass through.
        /// </summary>
        private static void GatePlayerNameRpcs(
            EntityManager entityManager,
            PublicServerPolicyState policy,
            bool isDegraded)
        {
            // Holds invite ids, not player names. It contains ids of entities that already have a
            // PlayerAdmissionRequest, plus each id whose name RPC passes in this batch, so one
            // invite gets at most one admission.
            var admittedNames = new HashSet<string>(StringComparer.Ordinal);
            using (var admittedQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerAdmissionRequest>(),
                ComponentType.ReadOnly<PublicServerInviteBinding>()))
            using (var admittedBindings = admittedQuery.ToComponentDataArray<PublicServerInviteBinding>(Allocator.Temp))
            {
                for (var i = 0; i < admittedBindings.Length; i++)
                {
                    admittedNames.Add(admittedBindings[i].InviteId.ToString());
                }
            }

            using (var nameQuery = entityManager.CreateEntityQuery(new EntityQueryDesc
                   {
                       All = new[]
                       {
                           ComponentType.ReadOnly<PlayerNameRpc>(),
                           ComponentType.ReadOnly<ReceiveRpcCommandRequest>(),
                       },
                       // A name RPC on a rejected provisional connection must
                       // still reach this gate. Otherwise the connection-level
                       // disconnect request has no authoritative batch boundary.
                       Options = EntityQueryOptions.IncludeDisabledEntities,
                   }))
            using (var rpcEntities = nameQuery.ToEntityArray(Allocator.Temp))
            using (var commandBuffer = new EntityCommandBuffer(Allocator.Temp))
            {
                // Only the first name RPC from each connection in this pass is considered. The
                // rest are destroyed, including parked ones that happen to come later in the
                // array.
                var seenConnections = new HashSet<Entity>();
                for (var rpcIndex = 0; rpcIndex < rpcEntities.Length; rpcIndex++)
                {
                    var rpcEntity = rpcEntities[rpcIndex];
                    var connection = entityManager.GetComponentData<ReceiveRpcCommandRequest>(rpcEntity).SourceConnection;

                    if (!seenConnections.Add(connection))
                    {
                        commandBuffer.DestroyEntity(rpcEntity);
                        continue;
                    }

                    // A refused connection is already being disconnected, so its name RPC is
                    // discarded without another result message.
                    if (!entityManager.Exists(connection) ||
                        entityManager.HasComponent<PublicServerInviteRejected>(connection))
                    {
                        commandBuffer.DestroyEntity(rpcEntity);
                        continue;
                    }

                    // The connection's invite has not been accepted yet and may still be queued,
                    // so the name RPC is disabled rather than dropped. Default queries skip
                    // Disabled entities, so later systems do not see it. This gate's query
                    // includes disabled entities and revisits it next update.
                    if (!entityManager.HasComponent<PublicServerInviteBinding>(connection))
                    {
                        // HasComponent reflects the state before this pass, so an RPC already
                        // parked is not given Disabled a second time.
                        if (!entityManager.HasComponent<Disabled>(rpcEntity))
                        {
                            commandBuffer.AddComponent<Disabled>(rpcEntity);
                        }

                        continue;
                    }

                    // Bindings from this update's invite pass were already played back, so they
                    // can be read directly.
                    var binding = entityManager.GetComponentData<PublicServerInviteBinding>(connection);
                    var inviteId = binding.InviteId.ToString();

                    // Degraded mode refuses even bound connections at the name stage. The invite
                    // pass, by contrast, still accepts repeated invites from bound connections.
                    if (isDegraded)
                    {
                        QueueResult(commandBuffer, connection, PublicServerInviteResultCode.ServerDegraded);
                        commandBuffer.AddComponent(connection, new PublicServerInviteRejected
                        {
                            Result = PublicServerInviteResultCode.ServerDegraded
                        });

                        if (!entityManager.HasComponent<NetworkStreamRequestDisconnect>(connection))
                        {
                            commandBuffer.AddComponent<NetworkStreamRequestDisconnect>(connection);
                        }

                        // The security record gets zero count and limit because no rate limiter is
                        // involved in this refusal.
                        PublicServerSecurityResultUtility.Create(entityManager,
                            PublicServerSecurityResultCode.ServerDegraded,
                            GetSourceFingerprint(entityManager, connection),
                            new FixedString64Bytes(inviteId),
                            0, 0);
                        commandBuffer.DestroyEntity(rpcEntity);
                        continue;
                    }

                    var request = entityManager.GetComponentData<PlayerNameRpc>(rpcEntity);
                    // In Open mode, a credential whose digest matches exactly one stored session
                    // rebinds this connection to that session's invite id. The checks below then
                    // treat the connection as that invite's holder.
                    if (policy.AccessMode == PublicServerAccessMode.Open
                        && TryResolveOpenReconnectInvite(entityManager, request.Credential, out var openReconnectInviteId))
                    {
                        // SetComponentData is not a structural change, so it applies immediately
                        // rather than through the command buffer; the random open id the
                        // connection held is overwritten.
                        entityManager.SetComponentData(connection, new PublicServerInviteBinding
                        {
                            InviteId = new FixedString64Bytes(openReconnectInviteId)
                        });
                        inviteId = openReconnectInviteId;
                    }

                    // Both a credential mismatch and a second name for the same invite in this
                    // batch are reported as InUse.
                    if (!CanClaimSession(entityManager, inviteId, request.Credential) || !admittedNames.Add(inviteId))
                    {
                        // Short-circuiting means admittedNames gains only ids that passed
                        // CanClaimSession. Example: two connections present the same invite with a
                        // valid credential in one batch. The first adds the id; the second fails
                        // Add and is refused as InUse.
                        QueueResult(commandBuffer, connection, PublicServerInviteResultCode.InUse);
                        commandBuffer.AddComponent(connection, new PublicServerInviteRejected
                        {
                            Result = PublicServerInviteResultCode.InUse
                        });

                        if (!entityManager.HasComponent<NetworkStreamRequestDisconnect>(connection))
                        {
                            commandBuffer.AddComponent<NetworkStreamRequestDisconnect>(connection);
                        }

                        PublicServerSecurityResultUtility.Create(entityManager,
                            PublicServerSecurityResultCode.InviteInUse,
                            GetSourceFingerprint(entityManager, connection),
                            new FixedString64Bytes(inviteId),
                            0, 0);
                        commandBuffer.DestroyEntity(rpcEntity);
                        continue;
                    }

                    // Removing Disabled releases a previously parked RPC, so systems ordered after
                    // this one see it again; an RPC that was never parked is left untouched.
                    if (entityManager.HasComponent<Disabled>(rpcEntity))
                    {
                        commandBuffer.RemoveComponent<Disabled>(rpcEntity);
                    }
                }

                // Applies the pass: parked and released RPCs, rejections, disconnect requests and
                // result RPCs all take effect here, before the name handler runs.
                commandBuffer.Playback(entityManager);
            }
        }

        /// <summary>
        /// Reconnect admission must binary-compare the submitted credential with
        /// the retained session digest before interpreting its fingerprint.
        /// Equal fingerprints are only primary-index candidates.
        /// </summary>
        private static bool CanClaimSession(
            EntityManager entityManager,
            string inviteId,
            FixedString64Bytes credential)
        {
            // Only entities with a session id, an invite binding and credential state count as
            // sessions, so a bound connection alone never matches here.
            using (var sessionQuery = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<PlayerSessionId>(),
                       ComponentType.ReadOnly<PublicServerInviteBinding>(),
                       ComponentType.ReadOnly<PlayerCredentialState>()))
            using (var sessions = sessionQuery.ToEntityArray(Allocator.Temp))
            {
                // Scans every session so that an id held by two session entities is detected and
                // refused outright rather than resolved to either one.
                var matchingSession = Entity.Null;
                for (var index = 0; index < sessions.Length; index++)
                {
                    var sessionEntity = sessions[index];
                    var binding = entityManager.GetComponentData<PublicServerInviteBinding>(sessionEntity);
                    if (!string.Equals(binding.InviteId.ToString(), inviteId, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    if (matchingSession != Entity.Null)
                    {
                        return false;
                    }

                    matchingSession = sessionEntity;
                }

                // No session holds this invite yet, so any caller may claim it and the credential
                // is not examined.
                if (matchingSession == Entity.Null)
                {
                    return true;
                }

                // A session exists, so a credential that fails IsValidCredential can never claim
                // it.
                if (!ServerCredentialUtility.IsValidCredential(credential))
                {
                    return false;
                }

                // Only digests are compared. The submitted credential is hashed and checked
                // against the session's ActiveDigest with FixedTimeEquals.
                var credentialDigest = ServerCredentialUtility.ComputeDigest(credential);
                var state = entityManager.GetComponentData<PlayerCredentialState>(matchingSession);
                return ServerCredentialUtility.FixedTimeEquals(in credentialDigest, in state.ActiveDigest);
            }
        }

        private static bool TryResolveOpenReconnectInvite(
            EntityManager entityManager,
            FixedString64Bytes credential,
            out string inviteId)
        {
            // On a false return inviteId may still hold the first match; the only caller reads it
            // only when the method returns true.
            inviteId = null;
            if (!ServerCredentialUtility.IsValidCredential(credential))
            {
                return false;
            }

            // The digest is computed once and compared against every session, whereas
            // CanClaimSession starts from a known invite id.
            var credentialDigest = ServerCredentialUtility.ComputeDigest(credential);
            using (var sessionQuery = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<PlayerCredentialState>(),
                       ComponentType.ReadOnly<PublicServerInviteBinding>()))
            using (var sessions = sessionQuery.ToEntityArray(Allocator.Temp))
            {
                for (var index = 0; index < sessions.Length; index++)
                {
                    var sessionEntity = sessions[index];
                    var state = entityManager.GetComponentData<PlayerCredentialState>(sessionEntity);
                    if (!ServerCredentialUtility.FixedTimeEquals(in credentialDigest, in state.ActiveDigest))
                    {
                        continue;
                    }

                    // Two sessions with the same active digest are ambiguous, so no reconnect id
                    // is resolved.
                    if (inviteId != null)
                    {
                        return false;
                    }

                    var binding = entityManager.GetComponentData<PublicServerInviteBinding>(sessionEntity);
                    inviteId = binding.InviteId.ToString();
                }

                return inviteId != null;
            }
        }

        /// <summary>
        /// GetSingletonEntity needs exactly one policy entity, while RequireForUpdate only
        /// guarantees at least one. The returned struct is a copy, but it refers to the same
        /// runtime object as the stored component.
        /// </summary>
        private static PublicServerPolicyState GetPolicy(EntityManager entityManager)
        {
            using (var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<PublicServerPolicyState>()))
            {
                return entityManager.GetComponentData<PublicServerPolicyState>(query.GetSingletonEntity());
            }
        }

        private static bool IsServerDegraded(EntityManager entityManager)
        {
            using (var query = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<PublicServerOperationsHealthState>()))
            {
                // A missing health singleton counts as healthy; only an IsDegraded value of
                // exactly 1 means degraded.
                return !query.IsEmpty &&
                       query.GetSingleton<PublicServerOperationsHealthState>().IsDegraded == 1;
            }
        }

        /// <summary>
        /// The invite id is the token text itself when it has a valid shape. Anything else yields
        /// null, which leaves the request out of per-invite limiting and failure counting.
        /// </summary>
        private static void TryIdentifyInvite(string token, out string inviteId)
        {
            // A failed invite is rate limited by its canonical claim identity.
            // Unknown credentials stay anonymous to avoid retaining their length
            // or bytes. This does not treat the claim text as a gameplay secret.
            inviteId = PublicServerAccessToken.IsValid(token) ? token : null;
        }

        /// <summary>
        /// An open-access connection gets a fresh random invite id of its own, so the session,
        /// reconnect and revocation bookkeeping work as for allowlisted invites.
        /// </summary>
        private static bool TryCreateOpenInviteId(out string inviteId, out PublicServerInviteResultCode result)
        {
            // 16 random bytes from the cryptographic generator become 32 lowercase hex digits.
            // With the five-character prefix the id is 37 ASCII bytes, which fits
            // FixedString64Bytes' 61-byte capacity, so the binding stores it whole.
            Span<byte> bytes = stackalloc byte[16];
            System.Security.Cryptography.RandomNumberGenerator.Fill(bytes);
            inviteId = "open-" + Convert.ToHexString(bytes).ToLowerInvariant();
            // This path cannot fail, so an Open-mode request on an unbound connection is decided
            // entirely by the live check.
            result = PublicServerInviteResultCode.Accepted;
            return true;
        }

        /// <summary>
        /// Returns an empty fingerprint when the connection carries no source identity; callers
        /// pass only connections already known to exist.
        /// </summary>
        private static FixedString64Bytes GetSourceFingerprint(EntityManager entityManager, Entity connection)
        {
            return entityManager.HasComponent<PublicServerSourceIdentity>(connection)
                ? entityManager.GetComponentData<PublicServerSourceIdentity>(connection).Fingerprint
                : default;
        }

        private static void EmitSecurityResult(
            EntityManager entityManager,
            PublicServerInviteResultCode result,
            FixedString64Bytes sourceFingerprint,
            string inviteId,
            bool sourceLimited,
            bool gameplayLimited,
            PublicServerRateLimitDecision decision)
        {
            // Each result maps to one security code. RateLimited is split by which limiter
            // refused, and any result not listed, including Invalid, is recorded as InviteInvalid.
            var code = result switch
            {
                PublicServerInviteResultCode.Accepted => PublicServerSecurityResultCode.AdmissionAccepted,
                PublicServerInviteResultCode.AlreadyConnected => PublicServerSecurityResultCode.AlreadyConnected,
                PublicServerInviteResultCode.InUse => PublicServerSecurityResultCode.InviteInUse,
                PublicServerInviteResultCode.ServerFull => PublicServerSecurityResultCode.ServerFull,
                PublicServerInviteResultCode.RateLimited => sourceLimited
                    ? PublicServerSecurityResultCode.AdmissionSourceRateLimited
                    : gameplayLimited
                        ? PublicServerSecurityResultCode.GameplayViolationRateLimited
                        : PublicServerSecurityResultCode.InviteFailureRateLimited,
                PublicServerInviteResultCode.ServerDegraded => PublicServerSecurityResultCode.ServerDegraded,
                _ => PublicServerSecurityResultCode.InviteInvalid,
            };
            // A null or empty invite id is recorded as an empty fixed string; the decision
            // supplies the observed count and limit, both zero for a default decision.
            PublicServerSecurityResultUtility.Create(entityManager, code, sourceFingerprint,
                !string.IsNullOrEmpty(inviteId) ? new FixedString64Bytes(inviteId) : default,
                decision.ObservedCount, decision.Limit);
        }

        private static void QueueResult(
            EntityCommandBuffer commandBuffer,
            Entity connection,
            PublicServerInviteResultCode result)
        {
            // Entity.Null gets no reply, since no connection could receive one.
            if (connection == Entity.Null)
            {
                return;
            }

            // The result travels as its own RPC entity. After playback creates it, netcode's send
            // path delivers it to TargetConnection through the SendRpcCommandRequest.
            var resultEntity = commandBuffer.CreateEntity();
            commandBuffer.AddComponent(resultEntity, new PublicServerInviteResultRpc
            {
                Code = result
            });
            commandBuffer.AddComponent(resultEntity, new SendRpcCommandRequest
            {
                TargetConnection = connection
            });
        }
    }
}
