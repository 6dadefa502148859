/*
 * Queues a security result by creating a new entity that carries only a PublicServerSecurityResult
 * component. Omitted arguments leave the invite ID empty and both counts at zero. The log system
 * later reads these entities, writes them out and destroys them.
 */
using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    public static class PublicServerSecurityResultUtility
    {
        public static void Create(
            EntityManager entityManager,
            PublicServerSecurityResultCode code,
            FixedString64Bytes sourceFingerprint,
            FixedString64Bytes inviteId = default,
            int observedCount = 0,
            int limit = 0)
        {
            Entity entity = entityManager.CreateEntity(
                typeof(PublicServerSecurityResult));
            entityManager.SetComponentData(
                entity,
                new PublicServerSecurityResult
                {
                    Code = code,
                    SourceFingerprint = sourceFingerprint,
                    InviteId = inviteId,
                    ObservedCount = observedCount,
                    Limit = limit
                });
        }
    }
}
