/*
 * Each tick, every player-ship destruction event becomes a notification RPC queued for each
 * connection that has a network id and is in game. OnUpdate copies the event buffer and builds one
 * notification per event through TryBuildNotification. It then creates one send-request entity per
 * connection. ResolveSession follows owner links (bot session link, actor, weapon or projectile
 * owner) for at most four steps to reach the entity holding a player name and session id, and
 * TryGetIdentity relies on it. Events whose victim has no identity are dropped. A missing or
 * self-inflicted killer leaves the notification without killer fields.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    // Sends a destruction RPC to every in-game connection, independent of interest, so reconnect, late join, and
    // relevancy changes cannot suppress a victim or kill summary.
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(DeathSystem))]
    [UpdateBefore(typeof(PlayerSessionDeathSystem))]
    public partial struct ShipDestructionNotificationSystem : ISystem
    {
        /// <summary>
        /// The query is built once and needs both NetworkId and NetworkStreamInGame, so connections
        /// not yet in game get no notification.
        /// </summary>
        private EntityQuery connectionsQuery;

        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CombatEventStreamTag>();
            connectionsQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<NetworkId>(),
                ComponentType.ReadOnly<NetworkStreamInGame>());
        }

        public void OnUpdate(ref SystemState state)
        {
            DynamicBuffer<DestructionEvent> eventBuffer =
                SystemAPI.GetSingletonBuffer<DestructionEvent>();
            // Returning early avoids the temporary allocations on ticks with no destructions.
            if (eventBuffer.IsEmpty)
            {
                return;
            }

            // Copied, since the request entities created below invalidate the buffer.
            using NativeArray<DestructionEvent> events = eventBuffer.ToNativeArray(Allocator.Temp);

            // Request entities are created directly through EntityManager, which is a structural
            // change right away, so the events must be read from the copy and not from the buffer.
            EntityManager entityManager = state.EntityManager;
            using NativeArray<Entity> connections =
                connectionsQuery.ToEntityArray(Allocator.Temp);
            // Every event that passes yields one request per connection. For example, 3 valid
            // events and 5 in-game connections give 15 request entities.
            for (int eventIndex = 0; eventIndex < events.Length; eventIndex++)
            {
                DestructionEvent destruction = events[eventIndex];
                if (!TryBuildNotification(entityManager, in destruction, out ShipDestructionNotificationV2Rpc notification))
                {
                    continue;
                }

                for (int connectionIndex = 0; connectionIndex < connections.Length; connectionIndex++)
                {
                    CreateNotificationRequest(entityManager, in notification, connections[connectionIndex]);
                }
            }
        }

        private static void CreateNotificationRequest(
            EntityManager entityManager,
            in ShipDestructionNotificationV2Rpc notification,
            Entity targetConnection)
        {
            // Setting TargetConnection sends this RPC only to that connection, and one entity is
            // made per recipient.
            Entity request = entityManager.CreateEntity(typeof(ShipDestructionNotificationV2Rpc), typeof(SendRpcCommandRequest));
            entityManager.SetComponentData(request, notification);
            entityManager.SetComponentData(request, new SendRpcCommandRequest
            {
                TargetConnection = targetConnection
            });
        }

        private static bool TryBuildNotification(
            EntityManager entityManager,
            in DestructionEvent destruction,
            out ShipDestructionNotificationV2Rpc notification)
        {
            notification = default;
            // A notification needs a player-kind target that is not null, still exists, and has an
            // ActorOwner to lead to its session.
            if (destruction.TargetKind != DestructionTargetKind.Player ||
                destruction.DestroyedEntity == Entity.Null ||
                !entityManager.Exists(destruction.DestroyedEntity) ||
                !entityManager.HasComponent<ActorOwner>(destruction.DestroyedEntity))
            {
                return false;
            }

            Entity victimOwner = entityManager.GetComponentData<ActorOwner>(destruction.DestroyedEntity).Value;
            // The victim's session is found through the ship's owner. TryGetIdentity resolves it
            // again, and that second lookup returns at once because the entity already carries a
            // name and id.
            Entity victimSession = ResolveSession(entityManager, victimOwner);
            if (victimSession == Entity.Null || !TryGetIdentity(
                    entityManager,
                    victimSession,
                    out FixedString64Bytes victimName,
                    out uint victimSessionId))
            {
                return false;
            }

            notification.VictimName = victimName;
            notification.VictimSessionId = victimSessionId;
            notification.VictimTeamId = GetTeamId(entityManager, victimSession);
            notification.VictimShipDefinitionId =
                GetShipDefinitionId(entityManager, destruction.DestroyedEntity);
            Entity killerSession = ResolveSession(entityManager, destruction.SourceOwner);
            // Killing yourself, or a killer with no resolvable named session, leaves HasKiller at
            // 0 and the killer fields at the defaults set at the start.
            if (killerSession != Entity.Null && killerSession != victimSession &&
                TryGetIdentity(
                    entityManager,
                    killerSession,
                    out FixedString64Bytes killerName,
                    out uint killerSessionId))
            {
                notification.KillerName = killerName;
                notification.KillerSessionId = killerSessionId;
                notification.KillerTeamId = GetTeamId(entityManager, killerSession);
                // The killer's ship is the session's current PlayerSessionShip, and its id is
                // empty when the session has no ship or that ship lacks a definition id.
                notification.KillerShipDefinitionId = GetSessionShipDefinitionId(entityManager, killerSession);
                notification.HasKiller = 1;
            }
            return true;
        }

        /// <summary>
        /// Returns 0 when the session is null, no longer exists, or has no TeamId.
        /// </summary>
        private static byte GetTeamId(EntityManager entityManager, Entity session)
        {
            return session != Entity.Null && entityManager.Exists(session) && entityManager.HasComponent<TeamId>(session)
                ? entityManager.GetComponentData<TeamId>(session).Value
                : (byte)0;
        }

        private static FixedString64Bytes GetSessionShipDefinitionId(EntityManager entityManager, Entity session)
        {
            if (session == Entity.Null || !entityManager.Exists(session) ||
                !entityManager.HasComponent<PlayerSessionShip>(session))
            {
                return default;
            }

            return GetShipDefinitionId(
                entityManager,
                entityManager.GetComponentData<PlayerSessionShip>(session).Value);
        }

        private static FixedString64Bytes GetShipDefinitionId(EntityManager entityManager, Entity ship)
        {
            return ship != Entity.Null && entityManager.Exists(ship) && entityManager.HasComponent<GameplayDefinitionId>(ship)
                ? entityManager.GetComponentData<GameplayDefinitionId>(ship).Value
                : default;
        }

        internal static Entity ResolveSession(EntityManager entityManager, Entity owner)
        {
            // A chain A to B to C to a session is accepted, since the session is checked on the
            // fourth pass. With one more link, the loop ends and returns Entity.Null.
            for (int pass = 0; pass < 4; pass++)
            {
                if (owner == Entity.Null || !entityManager.Exists(owner))
                {
                    return Entity.Null;
                }

                if (entityManager.HasComponent<PlayerName>(owner) &&
                    entityManager.HasComponent<PlayerSessionId>(owner))
                {
                    return owner;
                }

                // If none of the four link components is present, next stays null and the next
                // pass returns Entity.Null.
                Entity next = Entity.Null;
                // The first matching link wins in this order, so an entity with both
                // BotSessionLink and ActorOwner follows the bot link.
                if (entityManager.HasComponent<BotSessionLink>(owner))
                {
                    next = entityManager.GetComponentData<BotSessionLink>(owner).Session;
                }
                else if (entityManager.HasComponent<ActorOwner>(owner))
                {
                    next = entityManager.GetComponentData<ActorOwner>(owner).Value;
                }
                else if (entityManager.HasComponent<WeaponOwner>(owner))
                {
                    next = entityManager.GetComponentData<WeaponOwner>(owner).Value;
                }
                else if (entityManager.HasComponent<ProjectileSourceOwner>(owner))
                {
                    next = entityManager.GetComponentData<ProjectileSourceOwner>(owner).Value;
                }

                // This catches an entity that links to itself. Longer cycles end when the pass
                // limit runs out.
                if (next == owner)
                {
                    return Entity.Null;
                }
                owner = next;
            }
            return Entity.Null;
        }

        internal static bool TryGetIdentity(
            EntityManager entityManager,
            Entity owner,
            out FixedString64Bytes playerName,
            out uint sessionId)
        {
            playerName = default;
            sessionId = 0;
            Entity session = ResolveSession(entityManager, owner);
            if (session == Entity.Null)
            {
                return false;
            }

            // ResolveSession only returns entities that have both PlayerName and PlayerSessionId,
            // so these reads find their components.
            PlayerName name = entityManager.GetComponentData<PlayerName>(session);
            // A session whose name is unassigned or empty counts as having no identity. This drops
            // the event when it is the victim's session and leaves out the killer when it is the
            // killer's.
            if (name.IsAssigned == 0 || name.Value.Length == 0)
            {
                return false;
            }

            playerName = name.Value;
            sessionId = entityManager.GetComponentData<PlayerSessionId>(session).Value;
            return true;
        }
    }
}
