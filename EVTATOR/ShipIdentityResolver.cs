/*
 * Finds the display name of the player behind a ship entity by trying three links in order. It
 * first follows the ship's ActorOwner, then looks for a session whose PlayerSessionShip points at
 * the ship, then for a session with the same GhostOwner network id. Each step succeeds only if
 * TryReadName finds a non-empty PlayerName; otherwise the next step is tried.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public static class ShipIdentityResolver
    {
        public static bool TryResolve(
            EntityManager entityManager,
            Entity ship,
            NativeArray<Entity> sessions,
            out FixedString64Bytes playerName)
        {
            if (entityManager.HasComponent<ActorOwner>(ship))
            {
                Entity actor = entityManager.GetComponentData<ActorOwner>(ship).Value;
                if (TryReadName(entityManager, actor, out playerName))
                {
                    return true;
                }
            }

            for (int i = 0; i < sessions.Length; i++)
            {
                Entity session = sessions[i];
                if (entityManager.HasComponent<PlayerSessionShip>(session)
                    && entityManager.GetComponentData<PlayerSessionShip>(session).Value == ship
                    && TryReadName(entityManager, session, out playerName))
                {
                    return true;
                }
            }

            // Cross-world NetCode replay can expose the displayed owner only through ownership.
            if (entityManager.HasComponent<GhostOwner>(ship))
            {
                int ownerId = entityManager.GetComponentData<GhostOwner>(ship).NetworkId;
                // A network id of zero is not matched against sessions.
                if (ownerId != 0)
                {
                    for (int i = 0; i < sessions.Length; i++)
                    {
                        Entity session = sessions[i];
                        if (entityManager.HasComponent<GhostOwner>(session)
                            && entityManager.GetComponentData<GhostOwner>(session).NetworkId == ownerId
                            && TryReadName(entityManager, session, out playerName))
                        {
                            return true;
                        }
                    }
                }
            }

            // All three links failed, so the name is cleared before returning false.
            playerName = default;
            return false;
        }

        private static bool TryReadName(
            EntityManager entityManager,
            Entity session,
            out FixedString64Bytes playerName)
        {
            // Entity.Null, a destroyed entity, a missing PlayerName or an empty name all count as
            // not found, letting the caller fall through to its next lookup.
            if (session != Entity.Null
                && entityManager.Exists(session)
                && entityManager.HasComponent<PlayerName>(session))
            {
                playerName = entityManager.GetComponentData<PlayerName>(session).Value;
                return !playerName.IsEmpty;
            }

            playerName = default;
            return false;
        }
    }
}
