/*
 * Raises a session's level by setting its ActorResources to the threshold for the target level,
 * then recomputes PlayerLevelState from that value. Progress is read from and written to
 * target.Owner. For bots the same value is copied onto the session entity as well.
 * SynchronizeLevel is public, so other code can recompute the level and unspent points after
 * resources change.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public static class ServerCommandProgressionHandler
    {
        public static void AdvanceLevel(
            EntityManager entityManager,
            Entity request,
            in ServerCommandLevelPayload payload,
            in LevelProgressionConfig progression,
            double completedAt)
        {
            // Zero and negative level counts are rejected before the target is resolved.
            if (payload.Levels <= 0)
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.InvalidArgument,
                    completedAt,
                    "Level count must be positive.");
                return;
            }

            if (!ServerCommandTargetResolver.TryResolve(entityManager, payload.TargetSessionId, out var target) ||
                !entityManager.HasComponent<ActorResources>(target.Owner))
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.NotFound,
                    completedAt,
                    "Session or authoritative progress owner was not found.");
                return;
            }

            var resources = entityManager.GetComponentData<ActorResources>(target.Owner);
            var currentLevel = progression.CalculateLevel(resources.Value);
            // The target level is capped at MaximumLevel, and a negative maximum counts as 0. With
            // current level 8, Levels 5 and maximum 10, the target is 10. At current level 10 the
            // target stays 10 and the check below rejects the command.
            var targetLevel = math.min(
                math.max(0, progression.MaximumLevel),
                currentLevel + payload.Levels);
            if (targetLevel <= currentLevel)
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.AlreadyAtMaximumLevel,
                    completedAt,
                    "Session is already at maximum level.");
                return;
            }

            // Resources are replaced with the exact threshold for the target level, not increased
            // by a difference.
            resources.Value = LevelProgressionMath.CalculateThreshold(
                targetLevel,
                progression.MaximumLevel,
                progression.FirstLevelCost,
                progression.GrowthFactor,
                progression.RoundingStep);
            entityManager.SetComponentData(target.Owner, resources);
            SynchronizeLevel(entityManager, target.Owner, resources.Value, progression);

            if (target.IsBot)
            {
                // For bots the session entity is written as well. Only Owner was checked for
                // ActorResources, so the bot session must already carry that component.
                entityManager.SetComponentData(target.Session, resources);
                SynchronizeLevel(entityManager, target.Session, resources.Value, progression);
            }

            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Session {payload.TargetSessionId} advanced to level {targetLevel}.");
        }

        public static void SynchronizeLevel(
            EntityManager entityManager,
            Entity owner,
            int resources,
            in LevelProgressionConfig progression)
        {
            // Entities without PlayerLevelState are left unchanged.
            if (!entityManager.HasComponent<PlayerLevelState>(owner))
            {
                return;
            }

            var data = entityManager.GetComponentData<PlayerLevelState>(owner);
            data.Level = progression.CalculateLevel(resources);
            // Spent points come from the upgrade rank buffer and count as 0 when there is no
            // buffer. Unspent points are the level minus spent points, floored at 0, so level 5
            // with 7 spent gives 0.
            var spent = entityManager.HasBuffer<PlayerUpgradeRank>(owner)
                ? PlayerUpgradeRules.CountSpentPoints(entityManager.GetBuffer<PlayerUpgradeRank>(owner))
                : 0;
            data.UnspentPoints = math.max(0, data.Level - spent);
            entityManager.SetComponentData(owner, data);
        }
    }
}
