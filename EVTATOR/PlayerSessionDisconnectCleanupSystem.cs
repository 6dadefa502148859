/*
 * Server system that runs before player spawning and respawning and times out non-bot sessions
 * whose connection entity is missing or lacks NetworkId. The first update that sees such a session
 * starts a grace period: it detaches the connection, clears ghost ownership and ship input, and
 * marks the session DisconnectedGrace. When the grace expires, the ship and the session are
 * destroyed, and a CredentialExpiryTombstone for the active credential digest is left behind.
 * Expired tombstones are purged at the start of each update, and a pending team-change admission
 * postpones expiry.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Bounds abandoned credential-session downtime.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(ServerPlayerSpawnSystem))]
    [UpdateBefore(typeof(PlayerSessionRespawnSystem))]
    public partial struct PlayerSessionDisconnectCleanupSystem : ISystem
    {
        /// <summary>
        /// Tombstone lifetime, counted from the update that removes the session: 300 s, or five
        /// minutes.
        /// </summary>
        private const double CredentialReservationSeconds = 300d;

        private EntityQuery sessionsQuery;
        private EntityQuery tombstonesQuery;
        private EntityQuery pendingAdmissionsQuery;

        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<GameplayBalanceConfig>();
            // Prefabs and bot sessions are excluded, so only live non-bot sessions with all five
            // session components are timed out.
            sessionsQuery = state.GetEntityQuery(
                ComponentType.ReadWrite<PlayerSessionId>(),
                ComponentType.ReadWrite<PlayerSessionState>(),
                ComponentType.ReadWrite<PlayerSessionShip>(),
                ComponentType.ReadWrite<PlayerSessionConnection>(),
                ComponentType.ReadWrite<PlayerSessionGracePeriod>(),
                ComponentType.Exclude<Prefab>(),
                ComponentType.Exclude<BotSessionTag>());

            tombstonesQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<CredentialExpiryTombstone>());
            pendingAdmissionsQuery = state.GetEntityQuery(ComponentType.ReadOnly<PendingCredentialAdmission>());
        }

        public void OnUpdate(ref SystemState state)
        {
            var manager = state.EntityManager;
            var now = state.WorldUnmanaged.Time.ElapsedTime;
            // Negative configured grace is clamped to zero.
            var grace = math.max(0f, SystemAPI.GetSingleton<GameplayBalanceConfig>().ReconnectGraceSeconds);
            CleanupExpiredTombstones(manager, tombstonesQuery, now);
            var sessions = sessionsQuery.ToEntityArray(Allocator.Temp);
            try
            {
                for (var index = 0; index < sessions.Length; index++)
                {
                    var session = sessions[index];
                    var connection = manager.GetComponentData<PlayerSessionConnection>(session).Value;
                    // A session counts as connected only while its connection entity exists and
                    // still has NetworkId; connected sessions are skipped here, and this system
                    // does not clear their grace state.
                    var connected = connection != Entity.Null && manager.Exists(connection) &&
                                    manager.HasComponent<NetworkId>(connection);
                    if (connected)
                        continue;

                    var expiresAt = now + grace;
                    var previousGrace = manager.GetComponentData<PlayerSessionGracePeriod>(session);
                    // Grace begins only once per session, and the re-read picks up the expiry
                    // BeginGrace wrote. With a grace of 0 the session expires on this same update,
                    // because now is not less than now.
                    if (previousGrace.IsActive == 0)
                    {
                        BeginGrace(manager, session, connection, expiresAt);
                        previousGrace = manager.GetComponentData<PlayerSessionGracePeriod>(session);
                    }

                    if (now < previousGrace.ExpiresAt)
                        continue;

                    // A pending team change pushes expiry at least one second out, to be checked
                    // on a later update; for example, a grace of 0 at now = 50 gives 51.
                    if (HasPendingTeamChange(manager, pendingAdmissionsQuery, session))
                    {
                        previousGrace.ExpiresAt = now + math.max(1d, grace);
                        manager.SetComponentData(session, previousGrace);
                        continue;
                    }

                    var ship = manager.GetComponentData<PlayerSessionShip>(session).Value;
                    if (ship != Entity.Null && manager.Exists(ship))
                        manager.DestroyEntity(ship);

                    if (manager.HasComponent<PlayerCredentialState>(session))
                    {
                        var digest = manager.GetComponentData<PlayerCredentialState>(session).ActiveDigest;
                        // An empty digest leaves no tombstone.
                        if (!digest.IsEmpty)
                        {
                            var tombstone = manager.CreateEntity(typeof(CredentialExpiryTombstone));
                            manager.SetComponentData(tombstone, new CredentialExpiryTombstone
                            {
                                Digest = digest,
                                ExpiresAt = now + CredentialReservationSeconds
                            });
                        }
                    }

                    // The ship was destroyed just before, so no ship outlives its session here.
                    manager.DestroyEntity(session);
                }
            }
            finally
            {
                sessions.Dispose();
            }
        }

        private static void CleanupExpiredTombstones(
            EntityManager entityManager,
            EntityQuery query,
            double now)
        {
            // Removes tombstones whose ExpiresAt is at or before now.
            using var tombstones = query.ToEntityArray(Allocator.Temp);
            for (var index = 0; index < tombstones.Length; index++)
            {
                if (entityManager.GetComponentData<CredentialExpiryTombstone>(tombstones[index]).ExpiresAt <= now)
                    entityManager.DestroyEntity(tombstones[index]);
            }
        }

        private static bool HasPendingTeamChange(
            EntityManager entityManager,
            EntityQuery query,
            Entity session)
        {
            // Copies every pending admission on each call, so the cost grows with the number of
            // expired sessions times the number of admissions.
            using var admissions = query.ToComponentDataArray<PendingCredentialAdmission>(Allocator.Temp);
            for (var index = 0; index < admissions.Length; index++)
            {
                if (admissions[index].IsTeamChange != 0 &&
                    admissions[index].ExistingSession == session)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Puts a session into grace. It clears the old connection's CommandTarget, drops the
        /// connection link, records the expiry, sets DisconnectedGrace, and resets ghost ownership
        /// to default on the session and, if the ship exists, on the ship before resetting the
        /// ship's input.
        /// </summary>
        private static void BeginGrace(
            EntityManager entityManager,
            Entity session,
            Entity previousConnection,
            double expiresAt)
        {
            if (previousConnection != Entity.Null && entityManager.Exists(previousConnection) &&
                entityManager.HasComponent<CommandTarget>(previousConnection))
                entityManager.SetComponentData(previousConnection, new CommandTarget
                {
                    targetEntity = Entity.Null
                });

            entityManager.SetComponentData(session, new PlayerSessionConnection { Value = Entity.Null });
            entityManager.SetComponentData(session, new PlayerSessionGracePeriod
            {
                ExpiresAt = expiresAt,
                IsActive = 1
            });
            entityManager.SetComponentData(session, new PlayerSessionState { Value = PlayerSessionPresence.DisconnectedGrace });
            if (entityManager.HasComponent<GhostOwner>(session))
                entityManager.SetComponentData(session, new GhostOwner());

            var ship = entityManager.GetComponentData<PlayerSessionShip>(session).Value;
            // A session with no live ship needs no ship-side reset.
            if (ship == Entity.Null || !entityManager.Exists(ship))
                return;
            if (entityManager.HasComponent<GhostOwner>(ship))
                entityManager.SetComponentData(ship, new GhostOwner());
            PlayerShipInputUtility.Reset(entityManager, ship);
        }
    }
}
