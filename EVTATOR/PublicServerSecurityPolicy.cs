/*
 * Rate-limits string keys with fixed time windows, and checks every player-controlled ship's
 * network input on the server once per predicted tick. OnUpdate fetches the policy singleton and
 * passes each human ship to ValidateShip. ValidateShip rejects non-finite values, checks that the
 * ship, actor, connection and invite all agree, caps the move vector, and charges fire-control
 * toggles against the policy's limiters. A failed check clears the ship's input, may request a
 * disconnect, and emits a security result. The system runs after commands are copied into input
 * and before fixed-step simulation, so later simulation only reads input this system has checked.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using Unity.Collections;

namespace EVTATOR
{
    /// <summary>
    /// Counts events per key inside a window that starts at the key's first event and restarts once
    /// windowSeconds have passed. Going past the limit starts a refusal period. When the table is
    /// full, new keys are refused for refusalSeconds while known keys are still served.
    /// </summary>
    public sealed class PublicServerFixedWindowRateLimiter
    {
        /// <summary>
        /// Per-key state. Count is the number of events allowed in the current window.
        /// ExpiresAtSeconds is the time after which RemoveExpired may drop the entry.
        /// </summary>
        private struct Entry
        {
            public double WindowStartedAtSeconds;
            public int Count;
            public double DeniedUntilSeconds;
            public double ExpiresAtSeconds;
        }

        private readonly Dictionary<string, Entry> entries;
        private readonly int maximumEntries;
        /// <summary>
        /// Refusal deadline shared by all untracked keys. TryConsume or Deny sets it when the table
        /// is still full after pruning; known keys ignore it.
        /// </summary>
        private double capacityDeniedUntilSeconds;

        public PublicServerFixedWindowRateLimiter(int maximumEntries)
        {
            if (maximumEntries <= 0)
                throw new ArgumentOutOfRangeException(nameof(maximumEntries));
            this.maximumEntries = maximumEntries;
            // The starting capacity is capped at 1024, so a large maximum does not preallocate its
            // full size.
            entries = new Dictionary<string, Entry>(Math.Min(maximumEntries, 1024), StringComparer.Ordinal);
        }

        public int TrackedCount { get { return entries.Count; } }

        /// <summary>
        /// Read-only peek: it never creates, updates or prunes entries. A denial comes only from an
        /// active refusal period; otherwise the count is reported with Allowed, and the caller
        /// compares it to the limit.
        /// </summary>
        public PublicServerRateLimitDecision Check(
            string key, double nowSeconds, int limit,
            double windowSeconds, double refusalSeconds)
        {
            Validate(key, nowSeconds, limit, windowSeconds, refusalSeconds);
            if (!entries.TryGetValue(key, out var entry))
            {
                if (nowSeconds < capacityDeniedUntilSeconds)
                    return new PublicServerRateLimitDecision(
                        PublicServerRateLimitReason.TrackingCapacityReached,
                        0,
                        limit,
                        capacityDeniedUntilSeconds);
                return new PublicServerRateLimitDecision(PublicServerRateLimitReason.Allowed, 0, limit, 0.0);
            }

            if (nowSeconds < entry.DeniedUntilSeconds)
                return new PublicServerRateLimitDecision(
                    PublicServerRateLimitReason.DenyActive,
                    entry.Count,
                    limit,
                    entry.DeniedUntilSeconds);
            // The window has run out, so the next TryConsume would reset the count to zero; that
            // zero is reported now.
            if (nowSeconds - entry.WindowStartedAtSeconds >= windowSeconds)
                return new PublicServerRateLimitDecision(PublicServerRateLimitReason.Allowed, 0, limit, 0.0);
            return new PublicServerRateLimitDecision(
                PublicServerRateLimitReason.Allowed,
                entry.Count,
                limit,
                0.0);
        }

        /// <summary>
        /// Records one event for the key. With limit 3, window 10 and refusal 30, calls at t=0, 1
        /// and 2 are allowed with counts 1, 2 and 3. At t=3 the result is LimitExceeded, refused
        /// until 33. At t=5 it is DenyActive. At t=33 the window has elapsed, so the count resets
        /// and the call is allowed with count 1.
        /// </summary>
        public PublicServerRateLimitDecision TryConsume(
            string key, double nowSeconds, int limit,
            double windowSeconds, double refusalSeconds)
        {
            Validate(key, nowSeconds, limit, windowSeconds, refusalSeconds);
            if (!entries.TryGetValue(key, out var entry))
            {
                if (nowSeconds < capacityDeniedUntilSeconds)
                    return new PublicServerRateLimitDecision(
                        PublicServerRateLimitReason.TrackingCapacityReached,
                        0,
                        limit,
                        capacityDeniedUntilSeconds);
                // Pruning happens only when a new key needs a slot, and each call scans the whole
                // table.
                RemoveExpired(nowSeconds);
                if (entries.Count >= maximumEntries)
                {
                    // Once the table is full, every new key is refused until this deadline, even
                    // if entries expire before it.
                    capacityDeniedUntilSeconds = nowSeconds + refusalSeconds;
                    return new PublicServerRateLimitDecision(
                        PublicServerRateLimitReason.TrackingCapacityReached,
                        0,
                        limit,
                        capacityDeniedUntilSeconds);
                }

                // The new entry is stored only by the assignments below. Its zero
                // DeniedUntilSeconds lets it pass the refusal check.
                entry = new Entry { WindowStartedAtSeconds = nowSeconds, ExpiresAtSeconds = nowSeconds + windowSeconds };
            }

            if (nowSeconds < entry.DeniedUntilSeconds)
                return new PublicServerRateLimitDecision(
                    PublicServerRateLimitReason.DenyActive,
                    entry.Count,
                    limit,
                    entry.DeniedUntilSeconds);
            // A refusal has always ended before the window can reset here, because of the
            // DeniedUntilSeconds check above, so clearing it loses nothing.
            if (nowSeconds - entry.WindowStartedAtSeconds >= windowSeconds)
            {
                entry.WindowStartedAtSeconds = nowSeconds;
                entry.Count = 0;
                entry.DeniedUntilSeconds = 0.0;
                entry.ExpiresAtSeconds = nowSeconds + windowSeconds;
            }

            // A refused attempt is not counted, so Count stays at the limit.
            if (entry.Count >= limit)
            {
                entry.DeniedUntilSeconds = nowSeconds + refusalSeconds;
                // Expiry is pushed out to the refusal deadline so RemoveExpired cannot drop a
                // refused key early.
                entry.ExpiresAtSeconds = entry.DeniedUntilSeconds;
                entries[key] = entry;
                return new PublicServerRateLimitDecision(
                    PublicServerRateLimitReason.LimitExceeded,
                    entry.Count,
                    limit,
                    entry.DeniedUntilSeconds);
            }

            entry.Count += 1;
            entries[key] = entry;
            return new PublicServerRateLimitDecision(PublicServerRateLimitReason.Allowed, entry.Count, limit, 0.0);
        }

        /// <summary>
        /// Puts the key straight into a refused state, whatever its current count, and creates the
        /// entry if needed. The window value 1.0 is passed only to satisfy Validate.
        /// </summary>
        public PublicServerRateLimitDecision Deny(
            string key, double nowSeconds, int limit, double refusalSeconds)
        {
            Validate(key, nowSeconds, limit, 1.0, refusalSeconds);
            if (!entries.TryGetValue(key, out var entry))
            {
                if (nowSeconds < capacityDeniedUntilSeconds)
                    return new PublicServerRateLimitDecision(
                        PublicServerRateLimitReason.TrackingCapacityReached,
                        0,
                        limit,
                        capacityDeniedUntilSeconds);
                RemoveExpired(nowSeconds);
                if (entries.Count >= maximumEntries)
                {
                    capacityDeniedUntilSeconds = nowSeconds + refusalSeconds;
                    return new PublicServerRateLimitDecision(
                        PublicServerRateLimitReason.TrackingCapacityReached,
                        0,
                        limit,
                        capacityDeniedUntilSeconds);
                }
            }

            // Raises the count to at least the limit and keeps a higher count as it is. If the key
            // was missing, entry is the default value, so Count becomes the limit.
            entry.Count = Math.Max(entry.Count, limit);
            entry.WindowStartedAtSeconds = nowSeconds;
            entry.DeniedUntilSeconds = nowSeconds + refusalSeconds;
            entry.ExpiresAtSeconds = entry.DeniedUntilSeconds;
            entries[key] = entry;
            return new PublicServerRateLimitDecision(
                PublicServerRateLimitReason.LimitExceeded,
                entry.Count,
                limit,
                entry.DeniedUntilSeconds);
        }

        /// <summary>
        /// Expired keys are gathered first and removed afterwards, because changing a Dictionary
        /// while enumerating it throws.
        /// </summary>
        private void RemoveExpired(double nowSeconds)
        {
            List<string> expired = new List<string>();
            foreach (var pair in entries)
                if (nowSeconds >= pair.Value.ExpiresAtSeconds)
                    expired.Add(pair.Key);
            for (int i = 0; i < expired.Count; ++i)
                entries.Remove(expired[i]);
        }

        /// <summary>
        /// Throws for an empty key, a negative or non-finite time, a non-positive limit, or a
        /// non-positive window or refusal length.
        /// </summary>
        private static void Validate(
            string key, double nowSeconds, int limit,
            double windowSeconds, double refusalSeconds)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Rate-limit key is required.", nameof(key));
            if (double.IsNaN(nowSeconds) || double.IsInfinity(nowSeconds) || nowSeconds < 0.0)
                throw new ArgumentOutOfRangeException(nameof(nowSeconds));
            if (limit <= 0)
                throw new ArgumentOutOfRangeException(nameof(limit));
            if (windowSeconds <= 0.0 || refusalSeconds <= 0.0)
                throw new ArgumentOutOfRangeException(nameof(windowSeconds));
        }
    }

    [UpdateInGroup(typeof(PredictedSimulationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(CopyCommandBufferToInputSystemGroup))]
    [UpdateBefore(typeof(PredictedFixedStepSimulationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct PublicServerGameplayInputSecuritySystem : ISystem
    {
        /// <summary>
        /// Requiring the policy singleton keeps OnUpdate from running, and GetPolicy from throwing,
        /// before the policy exists.
        /// </summary>
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<PublicServerPolicyState>();
        }

        /// <summary>
        /// Rebuilds the query on every update. AI ships are excluded, and the world's elapsed time
        /// serves as the limiter clock.
        /// </summary>
        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;
            PublicServerPolicyState policy = GetPolicy(entityManager);
            using EntityQuery query = entityManager.CreateEntityQuery(
                ComponentType.ReadWrite<NetworkPlayerInput>(),
                ComponentType.ReadOnly<ShipTag>(),
                ComponentType.ReadOnly<ActorOwner>(),
                ComponentType.ReadOnly<AimTargetPosition>(),
                ComponentType.Exclude<AiShipTag>());
            using NativeArray<Entity> ships = query.ToEntityArray(Allocator.Temp);
            // Entities are copied into a temporary array first, so the component that Disconnect
            // adds to connection entities does not disturb this loop.
            for (int shipIndex = 0; shipIndex < ships.Length; ++shipIndex)
                ValidateShip(
                    entityManager,
                    policy,
                    ships[shipIndex],
                    state.WorldUnmanaged.Time.ElapsedTime);
        }

        /// <summary>
        /// Applies the checks in a fixed order, and the first one that fails ends the method.
        /// Identity is resolved before the finiteness check so the connection and telemetry fields
        /// are known when a non-finite input forces a disconnect.
        /// </summary>
        private static void ValidateShip(
            EntityManager entityManager,
            PublicServerPolicyState policy,
            Entity ship,
            double nowSeconds)
        {
            NetworkPlayerInput input = entityManager.GetComponentData<NetworkPlayerInput>(ship);
            bool hasFiniteMove = math.all(math.isfinite(input.Move));
            bool hasFiniteAim = math.all(math.isfinite(input.AimWorldPosition));
            bool hasValidIdentity = TryResolveIdentity(
                entityManager,
                ship,
                out bool expectedDisconnectTransition,
                out Entity connection,
                out FixedString64Bytes sourceFingerprint,
                out FixedString64Bytes inviteId);

            // Non-finite input disconnects at once, with no rate limit. Disconnect ignores a null
            // connection if identity lookup failed.
            if (!hasFiniteMove || !hasFiniteAim)
            {
                Neutralize(entityManager, ship, ref input);
                Disconnect(entityManager, connection);
                PublicServerSecurityResultUtility.Create(
                    entityManager,
                    PublicServerSecurityResultCode.GameplayNonFinite,
                    sourceFingerprint,
                    inviteId,
                    0,
                    0);
                return;
            }

            if (!hasValidIdentity)
            {
                Neutralize(entityManager, ship, ref input);
                // An expected disconnect transition only clears the input, so a session that is
                // closing produces no security telemetry.
                if (expectedDisconnectTransition)
                    return;
                RecordViolation(
                    entityManager,
                    policy,
                    connection,
                    sourceFingerprint,
                    inviteId,
                    nowSeconds,
                    PublicServerSecurityResultCode.GameplayLifecycleViolation);
                return;
            }

            // The tolerance allows for float rounding on unit-length input. For example, (0.7071,
            // 0.7071) gives about 0.99998 and passes, while (0.7072, 0.7072) gives about 1.00026
            // and is rejected.
            if (math.lengthsq(input.Move) > 1.0001f)
            {
                Neutralize(entityManager, ship, ref input);
                RecordViolation(
                    entityManager,
                    policy,
                    connection,
                    sourceFingerprint,
                    inviteId,
                    nowSeconds,
                    PublicServerSecurityResultCode.GameplayRangeViolation);
                return;
            }

            // Only fire-control toggles use the action budget; movement, aim and fire are not
            // rate-limited here.
            if (!input.ToggleFireControlMode.IsSet)
                return;

            // Keyed by invite id; a valid identity always has a non-empty invite id.
            PublicServerRateLimitDecision action = policy.GameplayActionLimiter.TryConsume(
                inviteId.ToString(),
                nowSeconds,
                policy.SecurityLimits.GameplayActionLimit,
                policy.SecurityLimits.GameplayActionWindowSeconds,
                policy.SecurityLimits.RefusalSeconds);
            if (action.IsAllowed)
                return;

            // Going over the action limit also puts the invite's violation key into refusal and
            // disconnects at once. The Deny result is not used.
            Neutralize(entityManager, ship, ref input);
            policy.GameplayViolationLimiter.Deny(
                inviteId.ToString(),
                nowSeconds,
                policy.SecurityLimits.GameplayViolationLimit,
                policy.SecurityLimits.RefusalSeconds);
            Disconnect(entityManager, connection);
            PublicServerSecurityResultUtility.Create(
                entityManager,
                PublicServerSecurityResultCode.GameplayFrequencyViolation,
                sourceFingerprint,
                inviteId,
                action.ObservedCount,
                action.Limit);
        }

        /// <summary>
        /// Sends one violation to telemetry. A connection is disconnected only when it has no
        /// invite id or its violation budget is used up; otherwise only the result is recorded.
        /// </summary>
        private static void RecordViolation(
            EntityManager entityManager,
            PublicServerPolicyState policy,
            Entity connection,
            FixedString64Bytes sourceFingerprint,
            FixedString64Bytes inviteId,
            double nowSeconds,
            PublicServerSecurityResultCode code)
        {
            // With no invite id there is no limiter key, and TryConsume would throw on an empty
            // key, so this case disconnects immediately.
            if (inviteId.Length == 0)
            {
                Disconnect(entityManager, connection);
                PublicServerSecurityResultUtility.Create(entityManager, code, sourceFingerprint, default, 0, 0);
                return;
            }

            PublicServerRateLimitDecision violation = policy.GameplayViolationLimiter.TryConsume(
                inviteId.ToString(),
                nowSeconds,
                policy.SecurityLimits.GameplayViolationLimit,
                policy.SecurityLimits.GameplayViolationWindowSeconds,
                policy.SecurityLimits.RefusalSeconds);
            if (!violation.IsAllowed)
            {
                Disconnect(entityManager, connection);
                code = PublicServerSecurityResultCode.GameplayViolationRateLimited;
            }
            PublicServerSecurityResultUtility.Create(
                entityManager,
                code,
                sourceFingerprint,
                inviteId,
                violation.ObservedCount,
                violation.Limit);
        }

        /// <summary>
        /// Returns true only when the ship, actor, connection and invite all point to each other.
        /// The flag marks failures that come from a session closing rather than from forged links.
        /// </summary>
        private static bool TryResolveIdentity(
            EntityManager entityManager,
            Entity ship,
            out bool isExpectedDisconnectTransition,
            out Entity connection,
            out FixedString64Bytes sourceFingerprint,
            out FixedString64Bytes inviteId)
        {
            isExpectedDisconnectTransition = false;
            connection = Entity.Null;
            sourceFingerprint = default;
            inviteId = default;
            if (!entityManager.HasComponent<ActorOwner>(ship))
                return false;
            Entity actor = entityManager.GetComponentData<ActorOwner>(ship).Value;
            if (actor == Entity.Null || !entityManager.Exists(actor) ||
                !entityManager.HasComponent<PlayerSessionConnection>(actor) ||
                !entityManager.HasComponent<PlayerSessionState>(actor))
                return false;
            PlayerSessionPresence presence = entityManager.GetComponentData<PlayerSessionState>(actor).Value;
            // After a client transport disconnect, NetCode can run one more
            // fixed step before destroying the cross-linked connection/ship
            // bundle. Treat that expected link loss as an idle transition
            // rather than generating false forged-input telemetry.
            if (presence == PlayerSessionPresence.DisconnectedGrace)
            {
                isExpectedDisconnectTransition = true;
                return false;
            }
            connection = entityManager.GetComponentData<PlayerSessionConnection>(actor).Value;
            if (connection == Entity.Null || !entityManager.Exists(connection) ||
                !entityManager.HasComponent<NetworkId>(connection))
            {
                // A connection that has gone or lost its NetworkId while the session is not in
                // grace is also treated as a teardown, not as a violation.
                isExpectedDisconnectTransition = true;
                return false;
            }
            // The fingerprint and invite id are filled in before the final check, so a failed
            // result still carries them for telemetry.
            if (entityManager.HasComponent<PublicServerSourceIdentity>(connection))
                sourceFingerprint =
                    entityManager.GetComponentData<PublicServerSourceIdentity>(connection).Fingerprint;
            if (entityManager.HasComponent<PublicServerInviteBinding>(actor))
                inviteId = entityManager.GetComponentData<PublicServerInviteBinding>(actor).InviteId;
            // Each link must hold: the session is Active, the actor's ship is this ship, the
            // connection's command target is this ship, the ghost owner matches the connection's
            // NetworkId, and the connection's invite id equals the actor's.
            if (presence == PlayerSessionPresence.Active &&
                entityManager.HasComponent<PlayerSessionShip>(actor) &&
                entityManager.GetComponentData<PlayerSessionShip>(actor).Value == ship &&
                entityManager.HasComponent<CommandTarget>(connection) &&
                entityManager.GetComponentData<CommandTarget>(connection).targetEntity == ship &&
                entityManager.HasComponent<GhostOwner>(ship) &&
                entityManager.GetComponentData<GhostOwner>(ship).NetworkId ==
                    entityManager.GetComponentData<NetworkId>(connection).Value &&
                entityManager.HasComponent<PublicServerSourceIdentity>(connection) &&
                entityManager.HasComponent<PublicServerInviteBinding>(connection) &&
                inviteId.Length > 0)
            {
                PublicServerInviteBinding connectionBinding =
                    entityManager.GetComponentData<PublicServerInviteBinding>(connection);
                return connectionBinding.InviteId.Equals(inviteId);
            }
            return false;
        }

        /// <summary>
        /// Clears move, fire and the toggle, and sets aim to the ship's current aim target so the
        /// aim does not jump. The result is written back to the ship.
        /// </summary>
        private static void Neutralize(
            EntityManager entityManager,
            Entity ship,
            ref NetworkPlayerInput input)
        {
            input.Move = default;
            // Reads AimTargetPosition from the ship; the system's query guarantees every validated
            // ship has it.
            input.AimWorldPosition =
                entityManager.GetComponentData<AimTargetPosition>(ship).Value;
            input.Fire = false;
            input.ToggleFireControlMode = default;
            entityManager.SetComponentData(ship, input);
        }

        /// <summary>
        /// Can be called more than once: a null or destroyed connection is skipped, and the
        /// disconnect request is added only once.
        /// </summary>
        private static void Disconnect(EntityManager entityManager, Entity connection)
        {
            if (connection != Entity.Null && entityManager.Exists(connection) &&
                !entityManager.HasComponent<NetworkStreamRequestDisconnect>(connection))
                entityManager.AddComponentData(connection, new NetworkStreamRequestDisconnect());
        }

        /// <summary>
        /// GetSingletonEntity throws unless exactly one entity has the policy component.
        /// </summary>
        private static PublicServerPolicyState GetPolicy(EntityManager entityManager)
        {
            using EntityQuery query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PublicServerPolicyState>());
            return entityManager.GetComponentData<PublicServerPolicyState>(
                query.GetSingletonEntity());
        }
    }
}
