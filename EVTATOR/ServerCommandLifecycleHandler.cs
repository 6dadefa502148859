/*
 * Carries out administrative lifecycle commands on a session: kill, respawn, disconnect and evict.
 * Each command resolves the target by session id through ServerCommandTargetResolver and checks
 * that it is in the needed state. It then changes components and records Succeed or Reject on the
 * request entity. Kill destroys nothing itself; it only sets the ship's health to zero. Disconnect
 * and Evict ask Netcode to close the connection by adding NetworkStreamRequestDisconnect to the
 * connection entity. Evict also destroys a human's entities directly, while bots go through
 * ServerCommandBotPopulationHandler so the team's desired bot count drops with them.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public static class ServerCommandLifecycleHandler
    {
        public static void Kill(
            EntityManager entityManager,
            Entity request,
            in ServerCommandSessionPayload payload,
            double completedAt)
        {
            // Needs a resolved session with an existing ship that has a Health component. Any
            // missing piece gives the same InvalidState rejection.
            if (!TryGetLiveShip(entityManager, payload.TargetSessionId, out var target, out var ship) ||
                !entityManager.HasComponent<Health>(ship))
            {
                RejectInvalidState(entityManager, request, completedAt, "Session has no live damageable ship.");
                return;
            }

            var health = entityManager.GetComponentData<Health>(ship);
            health.Current = 0f;
            entityManager.SetComponentData(ship, health);
            // The recorded damage source is reset to its default value. The presence check is
            // needed because SetComponentData fails on an entity that lacks the component.
            if (entityManager.HasComponent<LastDamageSourceOwner>(ship))
            {
                entityManager.SetComponentData(ship, default(LastDamageSourceOwner));
            }

            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Session {payload.TargetSessionId} queued for normal death.");
        }

        public static void Respawn(
            EntityManager entityManager,
            Entity request,
            in ServerCommandSessionPayload payload,
            double completedAt)
        {
            if (!ServerCommandTargetResolver.TryResolve(entityManager, payload.TargetSessionId, out var target))
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.NotFound,
                    completedAt,
                    "Session was not found.");
                return;
            }

            if (target.IsBot)
            {
                // A bot must already have a respawn pending. Its respawn time is then pulled in to
                // the command's completion time instead of the time set earlier.
                var agent = entityManager.GetComponentData<AiAgent>(target.Agent);
                if (agent.RespawnPending == 0)
                {
                    RejectInvalidState(entityManager, request, completedAt, "Bot is not waiting for respawn.");
                    return;
                }

                agent.RespawnAt = completedAt;
                entityManager.SetComponentData(target.Agent, agent);
            }
            else
            {
                var state = entityManager.GetComponentData<PlayerSessionState>(target.Session);
                var spawn = entityManager.GetComponentData<PlayerSessionSpawnState>(target.Session);
                // A human session qualifies only when it is marked DisconnectedGrace and has a respawn
                // pending.
                if (state.Value != PlayerSessionPresence.DisconnectedGrace || spawn.RespawnPending == 0)
                {
                    RejectInvalidState(entityManager, request, completedAt, "Session is not waiting for respawn.");
                    return;
                }

                // A human session gets the same time change and also has RespawnRequested set,
                // which bots do not get.
                spawn.RespawnAt = completedAt;
                spawn.RespawnRequested = 1;
                entityManager.SetComponentData(target.Session, spawn);
            }

            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Session {payload.TargetSessionId} respawn timer advanced.");
        }

        public static void Disconnect(
            EntityManager entityManager,
            Entity request,
            in ServerCommandSessionPayload payload,
            double completedAt)
        {
            if (!ServerCommandTargetResolver.TryResolve(entityManager, payload.TargetSessionId, out var target))
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.NotFound,
                    completedAt,
                    "Session was not found.");
                return;
            }

            // Bots and human sessions without a connection component are both rejected here with
            // the same message.
            if (target.IsBot || !entityManager.HasComponent<PlayerSessionConnection>(target.Session))
            {
                RejectInvalidState(entityManager, request, completedAt, "Bot sessions do not have a transport connection.");
                return;
            }

            var connection = entityManager.GetComponentData<PlayerSessionConnection>(target.Session).Value;
            // The stored connection may be Entity.Null or may point to an entity that no longer
            // exists, such as an already closed connection.
            if (connection == Entity.Null || !entityManager.Exists(connection))
            {
                RejectInvalidState(entityManager, request, completedAt, "Session has no live connection.");
                return;
            }

            // The check means repeated disconnect commands add the request tag only once.
            if (!entityManager.HasComponent<NetworkStreamRequestDisconnect>(connection))
            {
                entityManager.AddComponent<NetworkStreamRequestDisconnect>(connection);
            }

            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Session {payload.TargetSessionId} transport disconnect requested.");
        }

        public static void Evict(
            EntityManager entityManager,
            Entity request,
            in ServerCommandSessionPayload payload,
            Entity aiConfigEntity,
            double completedAt)
        {
            if (!ServerCommandTargetResolver.TryResolve(entityManager, payload.TargetSessionId, out var target))
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.NotFound,
                    completedAt,
                    "Session was not found.");
                return;
            }

            // Bots leave through RemoveResolvedBot, so the team's desired count falls by one along
            // with the destroyed agent.
            if (target.IsBot)
            {
                ServerCommandBotPopulationHandler.RemoveResolvedBot(entityManager, target, aiConfigEntity);
            }
            else
            {
                // A human's connection is closed only if it is still live. This branch never
                // touches Health, so nothing goes down the death path.
                if (entityManager.HasComponent<PlayerSessionConnection>(target.Session))
                {
                    var connection = entityManager.GetComponentData<PlayerSessionConnection>(target.Session).Value;
                    if (connection != Entity.Null &&
                        entityManager.Exists(connection) &&
                        !entityManager.HasComponent<NetworkStreamRequestDisconnect>(connection))
                    {
                        entityManager.AddComponent<NetworkStreamRequestDisconnect>(connection);
                    }
                }

                if (target.Ship != Entity.Null && entityManager.Exists(target.Ship))
                {
                    entityManager.DestroyEntity(target.Ship);
                }

                // The session entity is destroyed last, after its ship.
                entityManager.DestroyEntity(target.Session);
            }

            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Session {payload.TargetSessionId} evicted without death consequences.");
        }

        /// <summary>
        /// Succeeds only when the session resolves and its ship entity exists. On every false path
        /// ship is Entity.Null, while target may still hold whatever the resolver wrote.
        /// </summary>
        private static bool TryGetLiveShip(
            EntityManager entityManager,
            uint sessionId,
            out ServerCommandTarget target,
            out Entity ship)
        {
            ship = Entity.Null;
            if (!ServerCommandTargetResolver.TryResolve(entityManager, sessionId, out target) ||
                target.Ship == Entity.Null ||
                !entityManager.Exists(target.Ship))
            {
                return false;
            }

            ship = target.Ship;
            return true;
        }

        /// <summary>
        /// Every state-based rejection in this class goes through here with code InvalidState.
        /// </summary>
        private static void RejectInvalidState(
            EntityManager entityManager,
            Entity request,
            double completedAt,
            string message)
        {
            ServerCommandResultUtility.Reject(
                entityManager,
                request,
                ServerCommandCode.InvalidState,
                completedAt,
                message);
        }
    }
}
