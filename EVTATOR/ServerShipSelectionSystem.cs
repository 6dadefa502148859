/*
 * Handles ship change requests on the server. For each ShipSelectionRpc received, the system reads
 * the ship tree from the NetworkPlayerSpawnerConfig entity: the variants, the parent to child
 * edges and the tier levels. TryReplaceShip checks the request against the session's current ship
 * and level, and swaps the ship through ServerCommandShipHandler.SetHumanShip when allowed. The
 * sending connection is then answered with a ShipSelectionResultRpc carrying the result code, the
 * ship id the session now has and the id that was asked for. The request entity is destroyed after
 * its answer is queued.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(ServerPlayerSpawnSystem))]
    public partial struct ServerShipSelectionSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<NetworkPlayerSpawnerConfig>();
            // These three buffer types are required as well, so an update only runs once the ship
            // tree data exists.
            state.RequireForUpdate<ShipPrefabVariant>();
            state.RequireForUpdate<ShipUpgradeEdge>();
            state.RequireForUpdate<ShipUpgradeLevel>();
        }

        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;

            // All buffers, including the player upgrade definitions, come from this one spawner
            // config entity.
            var configEntity = SystemAPI.GetSingletonEntity<NetworkPlayerSpawnerConfig>();
            DynamicBuffer<ShipPrefabVariant> variants = entityManager.GetBuffer<ShipPrefabVariant>(configEntity);
            DynamicBuffer<ShipUpgradeEdge> edges = entityManager.GetBuffer<ShipUpgradeEdge>(configEntity);
            DynamicBuffer<ShipUpgradeLevel> levels = entityManager.GetBuffer<ShipUpgradeLevel>(configEntity);
            DynamicBuffer<PlayerUpgradeConfig> playerUpgrades = entityManager.GetBuffer<PlayerUpgradeConfig>(configEntity);

            var requestQuery = SystemAPI.QueryBuilder()
                .WithAll<ShipSelectionRpc, ReceiveRpcCommandRequest>()
                .Build();

            using NativeArray<Entity> requestEntities = requestQuery.ToEntityArray(Allocator.Temp);
            for (int requestIndex = 0; requestIndex < requestEntities.Length; requestIndex++)
            {
                Entity requestEntity = requestEntities[requestIndex];
                // All four buffers are fetched again on each pass because the previous pass's ship
                // swap and DestroyEntity are structural changes, and those invalidate buffer
                // handles taken before them.
                variants = entityManager.GetBuffer<ShipPrefabVariant>(configEntity);
                edges = entityManager.GetBuffer<ShipUpgradeEdge>(configEntity);
                levels = entityManager.GetBuffer<ShipUpgradeLevel>(configEntity);
                playerUpgrades = entityManager.GetBuffer<PlayerUpgradeConfig>(configEntity);
                ShipSelectionRpc request = entityManager.GetComponentData<ShipSelectionRpc>(requestEntity);
                Entity connection = entityManager.GetComponentData<ReceiveRpcCommandRequest>(requestEntity).SourceConnection;

                ShipSelectionResultCode code = TryReplaceShip(
                    entityManager,
                    variants,
                    edges,
                    levels,
                    playerUpgrades,
                    connection,
                    request.ExpectedCurrentDefinitionId,
                    request.RequestedDefinitionId,
                    out FixedString64Bytes currentDefinitionId);

                // An answer is sent for every outcome, stale and refused requests included, as
                // long as the connection still exists.
                SendResult(entityManager, connection, code, currentDefinitionId, request.RequestedDefinitionId);
                entityManager.DestroyEntity(requestEntity);
            }
        }

        /// <summary>
        /// Swaps the ship of the connection's session for the requested child of its current ship.
        /// A request made against another current ship than the session flies, or from a session
        /// without a live ship, is stale; a ship that is no child of the current one is an invalid
        /// branch; a child whose tier needs a higher level than the session's is refused. Asking
        /// for the current ship is accepted without a swap. Level and upgrades carry over.
        /// </summary>
        private static ShipSelectionResultCode TryReplaceShip(
            EntityManager entityManager,
            DynamicBuffer<ShipPrefabVariant> variants,
            DynamicBuffer<ShipUpgradeEdge> edges,
            DynamicBuffer<ShipUpgradeLevel> levels,
            DynamicBuffer<PlayerUpgradeConfig> playerUpgrades,
            Entity connection,
            FixedString64Bytes expectedCurrentDefinitionId,
            FixedString64Bytes requestedDefinitionId,
            out FixedString64Bytes currentDefinitionId)
        {
            // The out value must be set before any return; when the connection, session or ship
            // can't be found, the answer carries the default id.
            currentDefinitionId = default;
            if (connection == Entity.Null || !entityManager.Exists(connection) ||
                !entityManager.HasComponent<PlayerSessionBinding>(connection))
                return ShipSelectionResultCode.StaleRequest;

            Entity session = entityManager.GetComponentData<PlayerSessionBinding>(connection).Value;
            if (session == Entity.Null || !entityManager.Exists(session) ||
                !entityManager.HasComponent<PlayerSessionShip>(session) ||
                !entityManager.HasComponent<PlayerLevelState>(session))
                return ShipSelectionResultCode.StaleRequest;

            Entity ship = entityManager.GetComponentData<PlayerSessionShip>(session).Value;
            if (ship == Entity.Null || !entityManager.Exists(ship) ||
                !entityManager.HasComponent<GameplayDefinitionId>(ship))
                return ShipSelectionResultCode.StaleRequest;

            currentDefinitionId = entityManager.GetComponentData<GameplayDefinitionId>(ship).Value;
            // A client that asked against ship A while the server already has the session in ship
            // B gets StaleRequest, with B reported back as the current id.
            if (!currentDefinitionId.Equals(expectedCurrentDefinitionId))
                return ShipSelectionResultCode.StaleRequest;
            // Asking for the current ship returns before the edge, tier and level checks.
            if (requestedDefinitionId.Equals(currentDefinitionId))
                return ShipSelectionResultCode.Accepted;

            bool isChild = false;
            // This linear scan stops on the first matching edge. For edges A to B and A to C, with
            // current A and requested C, the first edge fails and the second sets isChild.
            for (int index = 0; index < edges.Length && !isChild; index++)
                isChild = edges[index].ParentDefinitionId.Equals(currentDefinitionId) &&
                          edges[index].ChildDefinitionId.Equals(requestedDefinitionId);
            // Not being a child, failing to resolve a variant and tier level, and having a prefab
            // that is null or destroyed all report the same InvalidBranch code.
            if (!isChild ||
                !ServerCommandShipHandler.TryResolveVariant(variants, levels, requestedDefinitionId, out ShipPrefabVariant variant, out int requiredLevel) ||
                variant.Prefab == Entity.Null ||
                !entityManager.Exists(variant.Prefab))
                return ShipSelectionResultCode.InvalidBranch;

            // A session whose level equals requiredLevel passes; for requiredLevel 3, level 2 is
            // refused and level 3 is accepted.
            if (entityManager.GetComponentData<PlayerLevelState>(session).Level < requiredLevel)
                return ShipSelectionResultCode.InsufficientLevel;

            // The buffers handed in are read only before the swap; the swap itself reads the
            // upgrade definitions from the spawner config entity again after its structural changes.
            using (EntityQuery configQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkPlayerSpawnerConfig>()))
            {
                ServerCommandShipHandler.SetHumanShip(
                    entityManager,
                    new ServerCommandTarget(session, session, Entity.Null, ship, false),
                    variant,
                    configQuery.GetSingletonEntity());
            }

            // After the swap the answer reports the requested id as the current one.
            currentDefinitionId = requestedDefinitionId;
            return ShipSelectionResultCode.Accepted;
        }

        private static void SendResult(
            EntityManager entityManager,
            Entity connection,
            ShipSelectionResultCode code,
            FixedString64Bytes currentDefinitionId,
            FixedString64Bytes requestedDefinitionId)
        {
            // With the connection gone there is nowhere to send, so no answer entity is created.
            if (connection == Entity.Null || !entityManager.Exists(connection))
                return;

            // NetCode picks up an entity that holds both the RPC payload and a
            // SendRpcCommandRequest and sends it, here only to the requesting connection.
            Entity answer = entityManager.CreateEntity(
                typeof(ShipSelectionResultRpc),
                typeof(SendRpcCommandRequest));

            entityManager.SetComponentData(answer, new ShipSelectionResultRpc
            {
                Code = code,
                CurrentDefinitionId = currentDefinitionId,
                RequestedDefinitionId = requestedDefinitionId
            });
            entityManager.SetComponentData(answer, new SendRpcCommandRequest { TargetConnection = connection });
        }
    }
}
