/*
 * Resolves the target session to the entity that owns its resources, then computes the new total
 * in 64-bit arithmetic. A negative total is rejected; otherwise the total is clamped to int range
 * and written. Levels are then kept in step when progression is configured, and bots get the same
 * value mirrored onto their session entity.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Handles PlayerResourcesSet and PlayerResourcesAdd. Any kind other than PlayerResourcesAdd is
    /// treated as a set.
    /// </summary>
    public static class ServerCommandResourceHandler
    {
        /// <summary>
        /// On success the owner always holds the new value. A bot's session also receives it.
        /// Rejections leave every entity unchanged.
        /// </summary>
        public static void Execute(
            EntityManager entityManager,
            Entity request,
            ServerCommandKind kind,
            in ServerCommandResourcePayload payload,
            bool hasProgression,
            in LevelProgressionConfig progression,
            double completedAt)
        {
            // The resolved owner must carry ActorResources. Without it the request is rejected as
            // NotFound.
            if (!ServerCommandTargetResolver.TryResolve(entityManager, payload.TargetSessionId, out ServerCommandTarget target) ||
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

            ActorResources resources = entityManager.GetComponentData<ActorResources>(target.Owner);
            // The add is done in long, so it cannot wrap: 2,000,000,000 + 500,000,000 gives
            // 2,500,000,000, and the clamp below then stores 2,147,483,647.
            long requested = kind == ServerCommandKind.PlayerResourcesAdd
                ? resources.Value + (long)payload.Value
                : payload.Value;
            // A negative result is rejected before any write. For example, 100 with an add of -150
            // gives -50, and the stored 100 stays as it was.
            if (requested < 0L)
            {
                ServerCommandResultUtility.Reject(
                    entityManager,
                    request,
                    ServerCommandCode.InvalidArgument,
                    completedAt,
                    "Resources cannot become negative.");
                return;
            }

            resources.Value = (int)math.min(int.MaxValue, requested);
            entityManager.SetComponentData(target.Owner, resources);
            // Level synchronisation runs only when a progression config was supplied; otherwise
            // only the raw value changes.
            if (hasProgression)
            {
                ServerCommandProgressionHandler.SynchronizeLevel(
                    entityManager,
                    target.Owner,
                    resources.Value,
                    in progression);
            }

            // For a bot the clamped value is also copied onto the session entity, which is where
            // FillTeams reads resources from.
            if (target.IsBot)
            {
                entityManager.SetComponentData(target.Session, resources);
                if (hasProgression)
                {
                    ServerCommandProgressionHandler.SynchronizeLevel(
                        entityManager,
                        target.Session,
                        resources.Value,
                        in progression);
                }
            }
            // The message says "set to" for both set and add, and reports the final clamped value.
            ServerCommandResultUtility.Succeed(
                entityManager,
                request,
                completedAt,
                $"Session {payload.TargetSessionId} resources set to {resources.Value}.");
        }
    }
}
