/*
 * Handles server commands that change how many bots each team should have, along with commands
 * that remove single bots. The per-team targets live in a BotDesiredPopulation buffer on a config
 * entity, and SetDesiredCount creates that buffer the first time it is needed. SetCount and Remove
 * check the payload or target first. They then write the new target and record Succeed or Reject
 * on the request entity. RemoveResolvedBot and PreserveTeamChange derive new targets from the
 * stored entry, or from a live count of AI agents on the team when no entry exists.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public static class ServerCommandBotPopulationHandler
    {
        public static void SetCount(
            EntityManager entityManager,
            Entity request,
            in ServerCommandBotCountPayload payload,
            Entity configEntity,
            double completedAt)
        {
            // Team ids outside 1..4 are rejected, and so are negative counts. A count of 0 is
            // valid and sets a target of no bots, so team 0, team 5 or a count of -1 all fail
            // here.
            if (payload.TeamId is < 1 or > 4 || payload.Count < 0)
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.InvalidArgument,
                    completedAt,
                    "Team must be 1..4 and bot count cannot be negative.");
                return;
            }

            SetDesiredCount(entityManager, configEntity, new TeamId { Value = payload.TeamId }, payload.Count);
            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Team {payload.TeamId} desired bot count set to {payload.Count}.");
        }

        public static void Remove(
            EntityManager entityManager,
            Entity request,
            in ServerCommandSessionPayload payload,
            Entity configEntity,
            double completedAt)
        {
            // A session that resolves but belongs to a human is reported as NotFound, the same as
            // a missing session.
            if (!ServerCommandTargetResolver.TryResolve(entityManager, payload.TargetSessionId, out var target) ||
                !target.IsBot)
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.NotFound,
                    completedAt,
                    "Bot session was not found.");
                return;
            }

            RemoveResolvedBot(entityManager, target, configEntity);
            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Bot session {payload.TargetSessionId} removed.");
        }

        public static void RemoveResolvedBot(
            EntityManager entityManager,
            in ServerCommandTarget target,
            Entity configEntity)
        {
            // The new target comes from the live bot count, not the stored one. CountBots runs
            // before DestroyBot, so the bot being removed is still counted. Three live bots on the
            // team give a target of 2, and zero live bots give 0 through the clamp.
            var team = entityManager.GetComponentData<TeamId>(target.Session);
            var current = CountBots(entityManager, team);
            var desired = math.max(0, current - 1);
            SetDesiredCount(entityManager, configEntity, team, desired);
            AiAgentPopulationSystem.DestroyBot(entityManager, target.Agent);
        }

        /// <summary>
        /// Returns the first entry whose team matches and clamps a stored negative count to 0, so
        /// -2 reads as 0. When no entry exists it returns false with count 0, which lets callers
        /// fall back to a live count.
        /// </summary>
        public static bool TryGetDesiredCount(
            DynamicBuffer<BotDesiredPopulation> desired,
            TeamId team,
            out int count)
        {
            for (var i = 0; i < desired.Length; i++)
            {
                if (desired[i].Team.Value == team.Value)
                {
                    count = math.max(0, desired[i].Count);
                    return true;
                }
            }

            count = 0;
            return false;
        }

        public static void PreserveTeamChange(
            EntityManager entityManager,
            Entity configEntity,
            TeamId sourceTeam,
            TeamId destinationTeam)
        {
            var desired = entityManager.HasBuffer<BotDesiredPopulation>(configEntity)
                ? entityManager.GetBuffer<BotDesiredPopulation>(configEntity)
                : entityManager.AddBuffer<BotDesiredPopulation>(configEntity);
            // Each side uses its stored target if there is one and otherwise its live bot count.
            // With source stored at 3 and no destination entry but 1 live bot there, the source
            // becomes 2 and the destination becomes 2.
            var sourceDesired = TryGetDesiredCount(desired, sourceTeam, out var configuredSource)
                ? configuredSource
                : CountBots(entityManager, sourceTeam);
            var destinationDesired = TryGetDesiredCount(desired, destinationTeam, out var configuredDestination)
                ? configuredDestination
                : CountBots(entityManager, destinationTeam);

            // Only the source side is clamped at 0. The destination always grows by one.
            SetDesiredCount(entityManager, configEntity, sourceTeam, math.max(0, sourceDesired - 1));
            SetDesiredCount(entityManager, configEntity, destinationTeam, destinationDesired + 1);
        }

        /// <summary>
        /// Overwrites the first matching entry in place and appends only when the team has none. As
        /// long as entries are added only here, each team keeps a single entry.
        /// </summary>
        private static void SetDesiredCount(
            EntityManager entityManager,
            Entity configEntity,
            TeamId team,
            int count)
        {
            var desired = entityManager.HasBuffer<BotDesiredPopulation>(configEntity)
                ? entityManager.GetBuffer<BotDesiredPopulation>(configEntity)
                : entityManager.AddBuffer<BotDesiredPopulation>(configEntity);
            for (var i = 0; i < desired.Length; i++)
            {
                if (desired[i].Team.Value == team.Value)
                {
                    desired[i] = new BotDesiredPopulation { Team = team, Count = count };
                    return;
                }
            }

            desired.Add(new BotDesiredPopulation { Team = team, Count = count });
        }

        private static int CountBots(EntityManager entityManager, TeamId team)
        {
            // Prefab entities are excluded so template agents are not counted. The team filter is
            // applied by hand, by reading each entity's TeamId.
            using var query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<AiAgent>(),
                ComponentType.ReadOnly<TeamId>(),
                ComponentType.Exclude<Prefab>());
            // The Temp array is disposed by the using declaration when the method returns.
            using var entities = query.ToEntityArray(Unity.Collections.Allocator.Temp);
            var count = 0;
            for (var i = 0; i < entities.Length; i++)
            {
                if (entityManager.GetComponentData<TeamId>(entities[i]).Value == team.Value)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
