/*
 * Reloads the invite allowlist on the server while it runs, without a restart. Every half second
 * of world time it checks a reload marker file. When the marker's write time has changed and its
 * text is a generation number above the current allowlist generation, it reads the allowlist file
 * and prepares a candidate. It applies the candidate only if the candidate's generation equals the
 * marker's. After applying, it removes or disconnects entities whose invite id was dropped, then
 * deletes the marker as an acknowledgement. The attributes order it first in simulation, after
 * network receive and before the invite gate system.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(NetworkReceiveSystemGroup))]
    [UpdateBefore(typeof(PublicServerInviteGateSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct PublicServerAllowlistReloadSystem : ISystem
    {
        /// <summary>
        /// Write time of the marker last acted on. It is zero at start, so the first marker seen is
        /// processed.
        /// </summary>
        private long _lastMarkerWriteUtcTicks;
        /// <summary>
        /// World elapsed seconds before which OnUpdate returns at once. It starts at zero, so the
        /// first update polls.
        /// </summary>
        private double _nextPollAt;

        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<PublicServerPolicyState>();
        }

        public void OnUpdate(ref SystemState state)
        {
            if (state.WorldUnmanaged.Time.ElapsedTime < _nextPollAt) { return; }
            // Throttles polling to every half second. For example, a poll at 10.2 s sets the next
            // one to 10.7 s.
            _nextPollAt = state.WorldUnmanaged.Time.ElapsedTime + 0.5d;
            var entityManager = state.EntityManager;
            var policy = GetPolicy(entityManager);
            if (!File.Exists(policy.ReloadMarkerPath)) { return; }
            long writeTicks;
            // An I/O or permission error skips this poll. The stored ticks are unchanged, so the
            // next poll tries again.
            try { writeTicks = File.GetLastWriteTimeUtc(policy.ReloadMarkerPath).Ticks; }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException) { return; }
            if (writeTicks == _lastMarkerWriteUtcTicks) { return; }
            // Recorded before the content is read. A marker that fails to parse or carries an old
            // generation is not reread until the file is written again.
            _lastMarkerWriteUtcTicks = writeTicks;
            string markerText;
            // The marker may hold at most 64 bytes. NumberStyles.None allows only digits, so
            // surrounding whitespace is trimmed first. The generation must be strictly greater:
            // with the current generation at 7, a marker of "7" is ignored and "8" proceeds.
            if (!PublicServerExternalFile.TryReadUtf8(policy.ReloadMarkerPath, 64, "reload marker", out markerText, out _) ||
                !long.TryParse(markerText.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var generation) ||
                generation <= policy.Allowlist.Generation)
            { return; }
            // Stays None when the file read fails or only the generation check fails, so the log
            // shows None in those cases.
            var reloadError = InviteAllowlistParseError.None;
            if (!PublicServerExternalFile.TryReadUtf8(policy.AllowlistPath, InviteAllowlistParseLimits.Default.MaximumBytes, "allowlist",
                    out var allowlistText, out _) ||
                !InviteAllowlistPolicy.TryPrepareCandidate(policy.Allowlist, Encoding.UTF8.GetBytes(allowlistText),
                    InviteAllowlistParseLimits.Default, out var candidate, out reloadError) ||
                candidate.Generation != generation)
            {
                Debug.LogError($"config_reload_failed: {reloadError}");
                return;
            }
            // The old snapshot is kept so revoked ids can be found by comparing it with the
            // candidate.
            var previous = policy.Allowlist;
            policy.Allowlist = InviteAllowlistPolicy.ApplyPrepared(previous, candidate);
            RemoveRevokedChains(entityManager, previous, candidate);
            // The marker is deleted only after a successful apply. If deletion fails, the stale
            // generation check stops the same marker from being applied again.
            try { File.Delete(policy.ReloadMarkerPath); }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            { Debug.LogError("config_reload_ack_failed"); }
        }

        /// <summary>
        /// Entities whose invite id was on the previous list and is missing from the new one are
        /// handled this way: session entities are destroyed along with their live ship, and
        /// connections are asked to disconnect once. Ids that were never listed (open access)
        /// stay.
        /// </summary>
        private static void RemoveRevokedChains(EntityManager entityManager, InviteAllowlistSnapshot previous, InviteAllowlistSnapshot allowlist)
        {
            using var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<PublicServerInviteBinding>());
            // Entity handles are copied into an array first, so destroying entities inside the
            // loop does not disturb the iteration.
            using var entities = query.ToEntityArray(Allocator.Temp);
            for (var index = 0; index < entities.Length; index++)
            {
                var entity = entities[index];
                var binding = entityManager.GetComponentData<PublicServerInviteBinding>(entity);
                var inviteId = binding.InviteId.ToString();
                if (allowlist.Contains(inviteId) || !previous.Contains(inviteId)) { continue; }
                if (entityManager.HasComponent<PlayerSessionId>(entity))
                {
                    if (entityManager.HasComponent<PlayerSessionShip>(entity))
                    {
                        var ship = entityManager.GetComponentData<PlayerSessionShip>(entity).Value;
                        // The ship is destroyed while the session entity still exists to read its
                        // link from.
                        if (ship != Entity.Null && entityManager.Exists(ship)) { entityManager.DestroyEntity(ship); }
                    }
                    entityManager.DestroyEntity(entity);
                }
                else if (entityManager.HasComponent<NetworkStreamConnection>(entity) && !entityManager.HasComponent<NetworkStreamRequestDisconnect>(entity))
                { entityManager.AddComponentData(entity, new NetworkStreamRequestDisconnect()); }
            }
        }

        /// <summary>
        /// GetSingletonEntity throws unless exactly one policy entity exists. RequireForUpdate in
        /// OnCreate keeps OnUpdate from running with none.
        /// </summary>
        private static PublicServerPolicyState GetPolicy(EntityManager entityManager)
        {
            using var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<PublicServerPolicyState>());
            return entityManager.GetComponentData<PublicServerPolicyState>(query.GetSingletonEntity());
        }
    }
}
