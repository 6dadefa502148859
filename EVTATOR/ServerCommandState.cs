/*
 * Server-side admin commands that resolve a session id to its entities, then change the session's
 * team or move its ship. TryResolve scans non-prefab sessions for the id, and for a bot session it
 * also finds the AI agent linked back to that session. The team and teleport handlers build on it.
 * Every path through each handler records exactly one outcome on the request entity, through
 * either ServerCommandResultUtility.Reject or Succeed.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Owner is the agent for a bot and the session itself for a human; Agent is Entity.Null for
    /// humans. Ship may be null or already destroyed, so callers check it before use.
    /// </summary>
    public readonly struct ServerCommandTarget
    {
        public ServerCommandTarget(Entity session, Entity owner, Entity agent, Entity ship, bool isBot)
        {
            Session = session;
            Owner = owner;
            Agent = agent;
            Ship = ship;
            IsBot = isBot;
        }

        public Entity Session { get; }
        public Entity Owner { get; }
        public Entity Agent { get; }
        public Entity Ship { get; }
        public bool IsBot { get; }
    }

    public static class ServerCommandTargetResolver
    {
        /// <summary>
        /// Returns false for id 0, for an id no session carries, or for a bot session with no
        /// linked agent. The scan is linear and the first matching session wins.
        /// </summary>
        public static bool TryResolve(EntityManager entityManager, uint sessionId, out ServerCommandTarget target)
        {
            target = default;
            if (sessionId == 0)
            {
                return false;
            }

            // Sessions lacking PlayerSessionShip do not match this query, so they resolve as not
            // found.
            using var query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerSessionId>(),
                ComponentType.ReadOnly<PlayerSessionShip>(),
                ComponentType.Exclude<Prefab>());
            using var sessions = query.ToEntityArray(Unity.Collections.Allocator.Temp);
            for (var index = 0; index < sessions.Length; index++)
            {
                var session = sessions[index];
                if (entityManager.GetComponentData<PlayerSessionId>(session).Value != sessionId)
                {
                    continue;
                }

                var ship = entityManager.GetComponentData<PlayerSessionShip>(session).Value;
                var isBot = entityManager.HasComponent<BotSessionTag>(session);
                var agent = isBot ? FindBotAgent(entityManager, session) : Entity.Null;
                // A bot session whose agent cannot be found is reported as unresolved rather than
                // returned half-filled.
                if (isBot && agent == Entity.Null)
                {
                    return false;
                }

                target = new ServerCommandTarget(session, isBot ? agent : session, agent, ship, isBot);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Linear scan over all agents, returning the first whose BotSessionLink points at the
        /// given session, or Entity.Null if none does.
        /// </summary>
        private static Entity FindBotAgent(EntityManager entityManager, Entity session)
        {
            using var query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<AiAgent>(),
                ComponentType.ReadOnly<BotSessionLink>(),
                ComponentType.Exclude<Prefab>());
            using var agents = query.ToEntityArray(Unity.Collections.Allocator.Temp);
            for (var index = 0; index < agents.Length; index++)
            {
                if (entityManager.GetComponentData<BotSessionLink>(agents[index]).Session == session)
                {
                    return agents[index];
                }
            }

            return Entity.Null;
        }
    }

    public static class ServerCommandTeamHandler
    {
        /// <summary>
        /// Steps run in this order: resolve the session, find the destination base, compare teams,
        /// check the bot configuration, then mutate. Every rejection happens before any component
        /// is written, so a rejected command leaves the session unchanged.
        /// </summary>
        public static void Execute(EntityManager entityManager, Entity request, in ServerCommandTeamPayload payload,
            Entity fieldEntity, Entity aiConfigEntity, double completedAt)
        {
            if (!ServerCommandTargetResolver.TryResolve(entityManager, payload.TargetSessionId, out var target))
            {
                ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.NotFound,
                    completedAt, "Session was not found.");
                return;
            }

            if (!TryFindBase(entityManager.GetBuffer<BaseSpawnPoint>(fieldEntity), payload.TeamId, out var destination))
            {
                ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.TeamBaseUnavailable,
                    completedAt, "Destination team does not have a configured base.");
                return;
            }

            var previousTeam = entityManager.GetComponentData<TeamId>(target.Session);
            var destinationTeam = destination.Team;
            // Moving a session into the team it already has succeeds without changes. For example,
            // team 2 to team 2 returns success even when the bot configuration is missing.
            if (previousTeam.Value == destinationTeam.Value)
            {
                ServerCommandResultUtility.Succeed(entityManager, request, completedAt,
                    $"Session {payload.TargetSessionId} is already in team {payload.TeamId}.");
                return;
            }

            if (target.IsBot && aiConfigEntity == Entity.Null)
            {
                ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.InternalError,
                    completedAt, "Bot population configuration is unavailable.");
                return;
            }

            if (target.IsBot)
            {
                // Called before the agent is touched, while previousTeam still holds the old
                // value.
                ServerCommandBotPopulationHandler.PreserveTeamChange(entityManager, aiConfigEntity,
                    previousTeam, destinationTeam);
                entityManager.SetComponentData(target.Agent, destinationTeam);
                if (entityManager.HasComponent<AiAgentHome>(target.Agent))
                {
                    // Only agents that already carry AiAgentHome get their home moved to the
                    // destination base position.
                    entityManager.SetComponentData(target.Agent, new AiAgentHome { Position = destination.Position });
                }
                // The agent's brain is reset right after its team and home change.
                AiAgentPopulationSystem.ResetBrain(entityManager, target.Agent);
            }
            else if (entityManager.HasComponent<PlayerGroupKey>(target.Session))
            {
                // Only humans with a PlayerGroupKey have it reset to its default value; bots skip
                // this branch.
                entityManager.SetComponentData(target.Session, default(PlayerGroupKey));
            }

            // The session's team is set for both bots and humans. The ship is updated only if it
            // exists and carries TeamId.
            entityManager.SetComponentData(target.Session, destinationTeam);
            if (target.Ship != Entity.Null && entityManager.Exists(target.Ship) && entityManager.HasComponent<TeamId>(target.Ship))
            {
                entityManager.SetComponentData(target.Ship, destinationTeam);
            }

            ServerCommandResultUtility.Succeed(entityManager, request, completedAt,
                $"Session {payload.TargetSessionId} moved from team {previousTeam.Value} " +
                $"to team {destinationTeam.Value}.");
        }

        /// <summary>
        /// Returns the first base in buffer order whose team matches teamId.
        /// </summary>
        private static bool TryFindBase(DynamicBuffer<BaseSpawnPoint> bases, byte teamId,
            out BaseSpawnPoint result)
        {
            for (var index = 0; index < bases.Length; index++)
            {
                if (bases[index].Team.Value == teamId)
                {
                    result = bases[index];
                    return true;
                }
            }

            result = default;
            return false;
        }
    }

    public static class ServerCommandTeleportHandler
    {
        /// <summary>
        /// Both sessions need a ship with LocalTransform. The source ship moves to the destination
        /// ship's x and y and keeps its own z. Any failure is reported as InternalError, including
        /// an unknown session id.
        /// </summary>
        public static void ToSession(EntityManager entityManager, Entity request, in ServerCommandTeleportPayload payload,
            double completedAt)
        {
            if (!TryGetActiveShip(entityManager, payload.TargetSessionId, out var source) ||
                !TryGetActiveShip(entityManager, payload.DestinationSessionId, out var destination) ||
                !entityManager.HasComponent<LocalTransform>(destination))
            {
                ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.InternalError,
                    completedAt, "Source or destination session has no active ship.");
                return;
            }

            var destinationPosition = entityManager.GetComponentData<LocalTransform>(destination).Position.xy;
            Teleport(entityManager, source, destinationPosition);
            ServerCommandResultUtility.Succeed(entityManager, request, completedAt,
                $"Session {payload.TargetSessionId} teleported to session {payload.DestinationSessionId}.");
        }

        public static void ToBase(EntityManager entityManager, Entity request, in ServerCommandSessionPayload payload,
            Entity fieldEntity, double completedAt)
        {
            // Unlike TryGetActiveShip, this does not require LocalTransform on the ship. It does
            // require TeamId on the session, because that team picks the base.
            if (!ServerCommandTargetResolver.TryResolve(entityManager, payload.TargetSessionId, out var target) ||
                target.Ship == Entity.Null || !entityManager.Exists(target.Ship) ||
                !entityManager.HasComponent<TeamId>(target.Session))
            {
                ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.InternalError,
                    completedAt, "Session has no active ship.");
                return;
            }

            var team = entityManager.GetComponentData<TeamId>(target.Session);
            var bases = entityManager.GetBuffer<BaseSpawnPoint>(fieldEntity);
            // Uses the first base whose team matches; TeamBaseUnavailable is returned only when no
            // base has this team.
            for (var index = 0; index < bases.Length; index++)
            {
                if (bases[index].Team.Value != team.Value)
                {
                    continue;
                }

                Teleport(entityManager, target.Ship, bases[index].Position);
                ServerCommandResultUtility.Succeed(entityManager, request, completedAt,
                    $"Session {payload.TargetSessionId} teleported to team {team.Value} base.");
                return;
            }

            ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.TeamBaseUnavailable,
                completedAt, "Team base was not found.");
        }

        public static void ToPosition(EntityManager entityManager, Entity request, in ServerCommandPositionPayload payload,
            double completedAt)
        {
            // NaN or infinity in either coordinate, such as (1, NaN), is rejected before the
            // session is looked up.
            if (!math.all(math.isfinite(payload.Position)))
            {
                ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.InvalidArgument,
                    completedAt, "Teleport position must contain finite coordinates.");
                return;
            }

            if (!TryGetActiveShip(entityManager, payload.TargetSessionId, out var ship))
            {
                ServerCommandResultUtility.Reject(entityManager, request, ServerCommandCode.InternalError,
                    completedAt, "Session has no active ship.");
                return;
            }

            Teleport(entityManager, ship, payload.Position);
            ServerCommandResultUtility.Succeed(entityManager, request, completedAt,
                $"Session {payload.TargetSessionId} teleported to ({payload.Position.x}, {payload.Position.y}).");
        }

        /// <summary>
        /// The assignment inside the last condition stores the ship only when every earlier check
        /// passed. Because target.Ship is already known to be non-null there, that final comparison
        /// is always true. On failure, ship stays Entity.Null.
        /// </summary>
        private static bool TryGetActiveShip(EntityManager entityManager, uint sessionId, out Entity ship)
        {
            ship = Entity.Null;
            return ServerCommandTargetResolver.TryResolve(entityManager, sessionId, out var target) &&
                target.Ship != Entity.Null && entityManager.Exists(target.Ship) &&
                entityManager.HasComponent<LocalTransform>(target.Ship) && (ship = target.Ship) != Entity.Null;
        }

        /// <summary>
        /// Moves the ship in the plane and keeps its z. For example, a ship at (5, 6, 1) sent to
        /// (10, -2) ends at (10, -2, 1). Velocity, movement input and thrust state are zeroed where
        /// present, so the ship arrives at rest rather than carrying its earlier motion, and its
        /// player input is reset last.
        /// </summary>
        private static void Teleport(EntityManager entityManager, Entity ship, float2 position)
        {
            var transform = entityManager.GetComponentData<LocalTransform>(ship);
            transform.Position = new float3(position, transform.Position.z);
            entityManager.SetComponentData(ship, transform);
            if (entityManager.HasComponent<Unity.Physics.PhysicsVelocity>(ship))
            {
                entityManager.SetComponentData(ship, default(Unity.Physics.PhysicsVelocity));
            }

            if (entityManager.HasComponent<ShipMovementInput>(ship))
            {
                entityManager.SetComponentData(ship, default(ShipMovementInput));
            }

            if (entityManager.HasComponent<ShipThrustState>(ship))
            {
                entityManager.SetComponentData(ship, default(ShipThrustState));
            }

            PlayerShipInputUtility.Reset(entityManager, ship);
        }
    }
}
