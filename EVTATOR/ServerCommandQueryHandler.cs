/*
 * Answers read-only server command queries by writing results onto the request entity, then
 * marking that request succeeded or rejected through ServerCommandResultUtility. Execute picks a
 * Fill method by command kind. Each Fill method adds its own row buffer to the request, queries
 * non-prefab session or base entities, builds rows, and orders them with an in-place insertion
 * sort. It then reports the row count in the success message. CreatePlayerRow is shared by the
 * player and bot listings, so both report the same fields with the same defaults.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    public static class ServerCommandQueryHandler
    {
        /// <summary>
        /// Dispatches on kind. A kind with no case here falls through the switch, so the request
        /// gets no rows, no status component and no success or rejection from this method.
        /// </summary>
        public static void Execute(EntityManager entityManager, Entity request, ServerCommandKind kind, double completedAt)
        {
            switch (kind)
            {
                case ServerCommandKind.PlayersList:
                    // A filter of 0 lists every session, with no NotFound case.
                    FillPlayers(entityManager, request, 0U, completedAt);
                    break;
                // PlayerGet reuses the list path with a session filter. A missing payload is
                // rejected as InvalidArgument, not NotFound.
                case ServerCommandKind.PlayerGet:
                    if (!entityManager.HasComponent<ServerCommandSessionPayload>(request))
                    {
                        RejectPayload(entityManager, request, completedAt);
                        break;
                    }

                    FillPlayers(
                        entityManager,
                        request,
                        entityManager.GetComponentData<ServerCommandSessionPayload>(request).TargetSessionId,
                        completedAt);
                    break;
                case ServerCommandKind.BotsList:
                    // Bot rows need a resolvable AI target, so this list can be shorter than the
                    // bot entries in PlayersList.
                    FillBots(entityManager, request, completedAt);
                    break;
                case ServerCommandKind.TeamsList:
                    // Team rows are aggregates built from sessions that carry a TeamId; this is
                    // not a per-session list.
                    FillTeams(entityManager, request, completedAt);
                    break;
                case ServerCommandKind.WorldSnapshot:
                    // Bases and session ships share one row type, told apart by Kind.
                    FillWorld(entityManager, request, completedAt);
                    break;
                case ServerCommandKind.ServerStatus:
                    // This is the only kind here that writes a single
                    // ServerCommandServerStatusData component instead of a row buffer.
                    FillServerStatus(entityManager, request, completedAt);
                    break;
            }
        }

        /// <summary>
        /// A filterSessionId of 0 means no filter, so the buffer holds every live session. Any
        /// other value keeps only that session, and an empty result becomes NotFound. A
        /// target session id of 0 in PlayerGet therefore behaves like PlayersList.
        /// </summary>
        private static void FillPlayers(
            EntityManager entityManager,
            Entity request,
            uint filterSessionId,
            double completedAt)
        {
            // AddBuffer adds the rows buffer to the request even on rejection, so a rejected
            // PlayerGet still carries an empty row buffer.
            var rows = entityManager.AddBuffer<ServerCommandPlayerRow>(request);
            using EntityQuery query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerSessionId>(),
                ComponentType.ReadOnly<PlayerSessionShip>(),
                ComponentType.Exclude<Prefab>());
            using NativeArray<Entity> sessions = query.ToEntityArray(Allocator.Temp);
            // Rows are appended in query order and only put into session-id order after the loop.
            for (int i = 0; i < sessions.Length; i++)
            {
                Entity session = sessions[i];
                uint sessionId = entityManager.GetComponentData<PlayerSessionId>(session).Value;
                // With filter 5 and sessions 3, 5 and 9, only session 5 produces a row; with
                // filter 0 all three do.
                if (filterSessionId != 0U && sessionId != filterSessionId)
                {
                    continue;
                }

                rows.Add(CreatePlayerRow(entityManager, session, sessionId));
            }
            // Sorting by ascending SessionId makes the output order follow session ids, not the
            // order the query returned entities in.
            SortPlayers(rows);
            // Only a filtered request can end as NotFound. An unfiltered list with no sessions
            // still succeeds with "Players: 0.".
            if (filterSessionId != 0U && rows.Length == 0)
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.NotFound,
                    completedAt,
                    "Session was not found.");
                return;
            }

            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Players: {rows.Length}.");
        }

        /// <summary>
        /// Builds one player row, filling each optional component with a default when it is absent.
        /// Presence falls back to DisconnectedGrace, not to the enum's zero value.
        /// </summary>
        private static ServerCommandPlayerRow CreatePlayerRow(
            EntityManager entityManager,
            Entity session,
            uint sessionId)
        {
            // For bots, resources and level are read from the resolved owner rather than from the
            // session. If the bot's target does not resolve, both fall back to the session entity
            // itself.
            bool isBot = entityManager.HasComponent<BotSessionTag>(session);
            Entity resourceOwner = session;
            if (isBot &&
                ServerCommandTargetResolver.TryResolve(entityManager, sessionId, out ServerCommandTarget target))
            {
                resourceOwner = target.Owner;
            }

            // Both callers' queries require PlayerSessionShip, so it is read without a presence
            // check. The ship it points to may still be Null or destroyed, which the
            // ShipDefinitionId test below handles.
            Entity ship = entityManager.GetComponentData<PlayerSessionShip>(session).Value;
            // Absent components give default values: an empty name and definition id, team 0, and
            // 0 resources and level. Presence is the exception: it falls back to a named state,
            // not to zero.
            return new ServerCommandPlayerRow
            {
                SessionId = sessionId,
                Name = entityManager.HasComponent<PlayerName>(session)
                    ? entityManager.GetComponentData<PlayerName>(session).Value
                    : default,
                ShipDefinitionId = ship != Entity.Null &&
                                   entityManager.Exists(ship) &&
                                   entityManager.HasComponent<GameplayDefinitionId>(ship)
                    ? entityManager.GetComponentData<GameplayDefinitionId>(ship).Value
                    : default,
                Presence = entityManager.HasComponent<PlayerSessionState>(session)
                    ? entityManager.GetComponentData<PlayerSessionState>(session).Value
                    : PlayerSessionPresence.DisconnectedGrace,
                TeamId = entityManager.HasComponent<TeamId>(session)
                    ? entityManager.GetComponentData<TeamId>(session).Value
                    : (byte)0,
                IsBot = isBot ? (byte)1 : (byte)0,
                Resources = entityManager.HasComponent<ActorResources>(resourceOwner)
                    ? entityManager.GetComponentData<ActorResources>(resourceOwner).Value
                    : 0,
                Level = entityManager.HasComponent<PlayerLevelState>(resourceOwner)
                    ? entityManager.GetComponentData<PlayerLevelState>(resourceOwner).Level
                    : 0
            };
        }

        /// <summary>
        /// Lists bot sessions whose target resolves. A bot that fails TryResolve is skipped, not
        /// rejected, so "Bots: n." counts only resolvable bots.
        /// </summary>
        private static void FillBots(EntityManager entityManager, Entity request, double completedAt)
        {
            var rows = entityManager.AddBuffer<ServerCommandBotRow>(request);
            using EntityQuery query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerSessionId>(),
                ComponentType.ReadOnly<PlayerSessionShip>(),
                ComponentType.ReadOnly<BotSessionTag>(),
                ComponentType.Exclude<Prefab>());
            using NativeArray<Entity> sessions = query.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < sessions.Length; i++)
            {
                Entity session = sessions[i];
                uint sessionId = entityManager.GetComponentData<PlayerSessionId>(session).Value;
                // The resolved target supplies the agent entity whose AiAgent.StableId goes into
                // the row. GetComponentData on that agent assumes it carries AiAgent.
                if (!ServerCommandTargetResolver.TryResolve(entityManager, sessionId, out ServerCommandTarget target))
                {
                    continue;
                }

                // Reusing the player row makes every shared field match the PlayersList row for
                // the same session, defaults included.
                ServerCommandPlayerRow player = CreatePlayerRow(entityManager, session, sessionId);
                rows.Add(new ServerCommandBotRow
                {
                    SessionId = sessionId,
                    AgentStableId = entityManager.GetComponentData<AiAgent>(target.Agent).StableId,
                    Name = player.Name,
                    ShipDefinitionId = player.ShipDefinitionId,
                    Presence = player.Presence,
                    TeamId = player.TeamId,
                    Resources = player.Resources,
                    Level = player.Level
                });
            }
            // Ascending session-id order, the same as PlayersList.
            SortBots(rows);
            // This succeeds even with zero rows; there is no NotFound case for bots.
            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Bots: {rows.Length}.");
        }

        /// <summary>
        /// Sums sessions into at most four team rows, one for each team id from 1 to 4. Each row
        /// counts humans and bots separately and totals their resources as score.
        /// </summary>
        private static void FillTeams(EntityManager entityManager, Entity request, double completedAt)
        {
            var rows = entityManager.AddBuffer<ServerCommandTeamRow>(request);
            int human = 0;
            int red = 0;
            int blue = 0;
            int green = 0;
            int humanBots = 0;
            int redBots = 0;
            int blueBots = 0;
            int greenBots = 0;
            long humanScore = 0L;
            long redScore = 0L;
            long blueScore = 0L;
            long greenScore = 0L;
            using EntityQuery query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerSessionId>(),
                ComponentType.ReadOnly<PlayerSessionShip>(),
                ComponentType.ReadOnly<TeamId>(),
                ComponentType.Exclude<Prefab>());
            using NativeArray<Entity> sessions = query.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < sessions.Length; i++)
            {
                Entity session = sessions[i];
                byte team = entityManager.GetComponentData<TeamId>(session).Value;
                bool isBot = entityManager.HasComponent<BotSessionTag>(session);
                // Unlike CreatePlayerRow, this reads ActorResources from the session entity
                // itself, for bots as well as humans.
                int resources = entityManager.HasComponent<ActorResources>(session)
                    ? entityManager.GetComponentData<ActorResources>(session).Value
                    : 0;
                // Team ids outside 1 to 4 match no case, so the session adds to no count or score.
                switch (team)
                {
                    case 1:
                        if (isBot) { humanBots++; }
                        else { human++; }
                        // Scores are summed into a long, so adding many int resource values cannot
                        // overflow the total.
                        humanScore += resources;
                        break;
                    case 2:
                        if (isBot) { redBots++; }
                        else { red++; }
                        redScore += resources;
                        break;
                    case 3:
                        if (isBot) { blueBots++; }
                        else { blue++; }
                        blueScore += resources;
                        break;
                    case 4:
                        if (isBot) { greenBots++; }
                        else { green++; }
                        greenScore += resources;
                        break;
                }
            }
            // Rows are added in fixed team order 1, 2, 3, 4, so no sort is needed afterwards.
            AddTeam(rows, 1, human, humanBots, humanScore);
            AddTeam(rows, 2, red, redBots, redScore);
            AddTeam(rows, 3, blue, blueBots, blueScore);
            AddTeam(rows, 4, green, greenBots, greenScore);
            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Teams: {rows.Length}.");
        }

        /// <summary>
        /// Skips a team with no humans and no bots, so "Teams: n." reports only occupied teams. A
        /// team with members and a score of 0 is still listed.
        /// </summary>
        private static void AddTeam(
            DynamicBuffer<ServerCommandTeamRow> rows,
            byte team,
            int humans,
            int bots,
            long score)
        {
            if (humans == 0 && bots == 0)
            {
                return;
            }

            rows.Add(new ServerCommandTeamRow
            {
                TeamId = team,
                HumanCount = humans,
                BotCount = bots,
                Score = score
            });
        }

        /// <summary>
        /// Lists every team base followed by every session that has a live, positioned ship. Each
        /// row carries a 2D position and health, and the rows are sorted before the success
        /// message.
        /// </summary>
        private static void FillWorld(EntityManager entityManager, Entity request, double completedAt)
        {
            var rows = entityManager.AddBuffer<ServerCommandWorldRow>(request);
            // This query and its array are disposed at the end of this block, before the session
            // query below is created.
            using (EntityQuery query = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<BaseTag>(),
                       ComponentType.ReadOnly<TeamId>(),
                       ComponentType.ReadOnly<LocalTransform>(),
                       ComponentType.Exclude<Prefab>()))
            using (NativeArray<Entity> bases = query.ToEntityArray(Allocator.Temp))
            {
                for (int i = 0; i < bases.Length; i++)
                {
                    Entity entity = bases[i];
                    // A base without Health reports 0 current and 0 maximum health, because the
                    // default struct is zero.
                    Health health = entityManager.HasComponent<Health>(entity)
                        ? entityManager.GetComponentData<Health>(entity)
                        : default;
                    rows.Add(new ServerCommandWorldRow
                    {
                        Kind = ServerCommandWorldObjectKind.Base,
                        Name = new FixedString64Bytes("Team Base"),
                        TeamId = entityManager.GetComponentData<TeamId>(entity).Value,
                        Position = entityManager.GetComponentData<LocalTransform>(entity).Position.xy,
                        CurrentHealth = health.Current,
                        MaximumHealth = health.Maximum
                    });
                }
            }

            using EntityQuery sessions = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerSessionId>(),
                ComponentType.ReadOnly<PlayerSessionShip>(),
                ComponentType.Exclude<Prefab>());
            using NativeArray<Entity> sessionEntities = sessions.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < sessionEntities.Length; i++)
            {
                Entity session = sessionEntities[i];
                Entity ship = entityManager.GetComponentData<PlayerSessionShip>(session).Value;
                // A session whose ship is Null, destroyed or without LocalTransform produces no
                // row here, although PlayersList would still list it.
                if (ship == Entity.Null ||
                    !entityManager.Exists(ship) ||
                    !entityManager.HasComponent<LocalTransform>(ship))
                {
                    continue;
                }

                Health health = entityManager.HasComponent<Health>(ship)
                    ? entityManager.GetComponentData<Health>(ship)
                    : default;
                rows.Add(new ServerCommandWorldRow
                {
                    Kind = ServerCommandWorldObjectKind.SessionShip,
                    SessionId = entityManager.GetComponentData<PlayerSessionId>(session).Value,
                    Name = entityManager.HasComponent<PlayerName>(session)
                        ? entityManager.GetComponentData<PlayerName>(session).Value
                        : default,
                    ShipDefinitionId = entityManager.HasComponent<GameplayDefinitionId>(ship)
                        ? entityManager.GetComponentData<GameplayDefinitionId>(ship).Value
                        : default,
                    TeamId = entityManager.HasComponent<TeamId>(session)
                        ? entityManager.GetComponentData<TeamId>(session).Value
                        : (byte)0,
                    IsBot = entityManager.HasComponent<BotSessionTag>(session) ? (byte)1 : (byte)0,
                    Position = entityManager.GetComponentData<LocalTransform>(ship).Position.xy,
                    Velocity = entityManager.HasComponent<PhysicsVelocity>(ship)
                        ? entityManager.GetComponentData<PhysicsVelocity>(ship).Linear.xy
                        : float2.zero,
                    CurrentHealth = health.Current,
                    MaximumHealth = health.Maximum
                });
            }

            // Orders rows by Kind, then bases by team id and ships by session id (see ComesAfter).
            SortWorld(rows);
            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"World objects: {rows.Length}.");
        }

        /// <summary>
        /// Builds a single status snapshot as a component on the request. The counts come from
        /// three separate queries, for connections, sessions and the tick rate singleton.
        /// </summary>
        private static void FillServerStatus(EntityManager entityManager, Entity request, double completedAt)
        {
            int connections;
            using (EntityQuery networkIds = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<NetworkId>(),
                       ComponentType.Exclude<Prefab>()))
            {
                // Counts non-prefab entities carrying NetworkId as connections, without loading
                // the entities.
                connections = networkIds.CalculateEntityCount();
            }

            int sessionCount;
            int botCount;
            int activeShips = 0;
            using (EntityQuery sessions = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<PlayerSessionId>(),
                       ComponentType.ReadOnly<PlayerSessionShip>(),
                       ComponentType.Exclude<Prefab>()))
            using (NativeArray<Entity> entities = sessions.ToEntityArray(Allocator.Temp))
            {
                // Every non-prefab session counts, bots included, so sessionCount is always at
                // least botCount.
                sessionCount = entities.Length;
                botCount = 0;
                for (int i = 0; i < entities.Length; i++)
                {
                    Entity session = entities[i];
                    if (entityManager.HasComponent<BotSessionTag>(session))
                    {
                        botCount++;
                    }

                    Entity ship = entityManager.GetComponentData<PlayerSessionShip>(session).Value;
                    // A ship counts as active whenever its entity still exists, whatever its
                    // health or position.
                    if (ship != Entity.Null && entityManager.Exists(ship))
                    {
                        activeShips++;
                    }
                }
            }

            // The value falls back to 60 when no ClientServerTickRate entity exists, or when its
            // SimulationTickRate is 0 or negative.
            int tickRate = 60;
            using (EntityQuery tickRates = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<ClientServerTickRate>()))
            {
                if (!tickRates.IsEmptyIgnoreFilter)
                {
                    // GetSingleton requires exactly one matching entity; more than one would
                    // throw.
                    int value = tickRates.GetSingleton<ClientServerTickRate>().SimulationTickRate;
                    if (value > 0)
                    {
                        tickRate = value;
                    }
                }
            }

            byte dedicated = 0;
            // ElapsedSeconds reuses completedAt, so it carries the same time value the result is
            // stamped with.
            entityManager.AddComponentData(request, new ServerCommandServerStatusData
            {
                WorldName = new FixedString64Bytes(entityManager.World.Name),
                IsDedicated = dedicated,
                ElapsedSeconds = completedAt,
                SimulationTickRate = tickRate,
                ConnectionCount = connections,
                SessionCount = sessionCount,
                ActiveShipCount = activeShips,
                BotCount = botCount
            });
            ServerCommandResultUtility.Succeed(entityManager, request, completedAt, "Server status captured.");
        }

        /// <summary>
        /// Insertion sort by ascending SessionId, in place in the buffer. The strict &gt; keeps
        /// equal ids in their original order. For ids 7, 3, 5: i=1 shifts 7 right and puts 3 at
        /// index 0; i=2 shifts 7 right and puts 5 at index 1, giving 3, 5, 7.
        /// </summary>
        private static void SortPlayers(DynamicBuffer<ServerCommandPlayerRow> rows)
        {
            for (int i = 1; i < rows.Length; i++)
            {
                ServerCommandPlayerRow row = rows[i];
                int j = i - 1;
                while (j >= 0 && rows[j].SessionId > row.SessionId)
                {
                    rows[j + 1] = rows[j];
                    j--;
                }
                rows[j + 1] = row;
            }
        }

        /// <summary>
        /// This is the same insertion sort as SortPlayers, over bot rows, by ascending SessionId.
        /// </summary>
        private static void SortBots(DynamicBuffer<ServerCommandBotRow> rows)
        {
            for (int i = 1; i < rows.Length; i++)
            {
                ServerCommandBotRow row = rows[i];
                int j = i - 1;
                while (j >= 0 && rows[j].SessionId > row.SessionId)
                {
                    rows[j + 1] = rows[j];
                    j--;
                }
                rows[j + 1] = row;
            }
        }

        /// <summary>
        /// Insertion sort that shifts a row right while ComesAfter says it belongs after the row
        /// being placed.
        /// </summary>
        private static void SortWorld(DynamicBuffer<ServerCommandWorldRow> rows)
        {
            for (int i = 1; i < rows.Length; i++)
            {
                ServerCommandWorldRow row = rows[i];
                int j = i - 1;
                while (j >= 0 && ComesAfter(rows[j], row))
                {
                    rows[j + 1] = rows[j];
                    j--;
                }
                rows[j + 1] = row;
            }
        }

        /// <summary>
        /// Returns true when left must follow right. Rows compare first by Kind's underlying value,
        /// then by TeamId for bases and by SessionId for ships. Equal keys return false, so the
        /// sort leaves such rows in their existing order.
        /// </summary>
        private static bool ComesAfter(
            in ServerCommandWorldRow left,
            in ServerCommandWorldRow right)
        {
            if (left.Kind != right.Kind)
            {
                return left.Kind > right.Kind;
            }

            // Kinds are equal at this point, so this checks whether both rows are bases. Two ships
            // fall through to the session-id comparison.
            if (left.Kind == ServerCommandWorldObjectKind.Base)
            {
                return left.TeamId > right.TeamId;
            }

            return left.SessionId > right.SessionId;
        }

        /// <summary>
        /// Shared rejection for a kind whose required payload component is absent from the request.
        /// </summary>
        private static void RejectPayload(EntityManager entityManager, Entity request, double completedAt)
        {
            ServerCommandResultUtility.Reject(
                entityManager,
                request,
                ServerCommandCode.InvalidArgument,
                completedAt,
                "Required payload is missing.");
        }
    }
}
