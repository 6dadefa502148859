/*
 * Applies player upgrade purchases on the server. Each UpgradeRpc received from a client is traced
 * from its source connection to the bound session. The session's level state and upgrade ranks
 * then go to PlayerUpgradeRules.TrySpend, together with the upgrade definitions from the
 * PlayerUpgradeConfig singleton. On success the new state is stored and the session's ranks are
 * applied to its ship. Every request entity is destroyed after handling, whether or not the spend
 * went through, so a refused request is dropped with no reply.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PlayerLevelSystem))]
    public partial struct ServerPlayerUpgradeSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // Without a PlayerUpgradeConfig buffer the system does not update, so the singleton
            // lookup in OnUpdate has an entity to find.
            state.RequireForUpdate<PlayerUpgradeConfig>();
        }

        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;

            Entity configEntity = SystemAPI.GetSingletonEntity<PlayerUpgradeConfig>();
            DynamicBuffer<PlayerUpgradeConfig> definitions = entityManager.GetBuffer<PlayerUpgradeConfig>(configEntity);

            using NativeArray<Entity> requestEntities = SystemAPI.QueryBuilder()
                .WithAll<UpgradeRpc, ReceiveRpcCommandRequest>()
                .Build()
                .ToEntityArray(Allocator.Temp);

            for (int requestIndex = 0; requestIndex < requestEntities.Length; requestIndex++)
            {
                Entity requestEntity = requestEntities[requestIndex];
                Entity connection = entityManager.GetComponentData<ReceiveRpcCommandRequest>(requestEntity).SourceConnection;
                FixedString64Bytes upgradeId = entityManager.GetComponentData<UpgradeRpc>(requestEntity).UpgradeId;
                // The buffer is fetched again on each pass because DestroyEntity at the end of the
                // previous pass is a structural change, and that invalidates buffer handles taken
                // before it.
                definitions = entityManager.GetBuffer<PlayerUpgradeConfig>(configEntity);
                TryApplyRequest(entityManager, connection, upgradeId, definitions);
                entityManager.DestroyEntity(requestEntity);
            }
        }

        private static void TryApplyRequest(
            EntityManager entityManager,
            Entity connection,
            FixedString64Bytes upgradeId,
            DynamicBuffer<PlayerUpgradeConfig> definitions)
        {
            // Requests from connections that are gone, or that are not bound to a session, are
            // ignored.
            if (connection == Entity.Null || !entityManager.Exists(connection) || !entityManager.HasComponent<PlayerSessionBinding>(connection))
            {
                return;
            }

            Entity sessionEntity = entityManager.GetComponentData<PlayerSessionBinding>(connection).Value;
            if (sessionEntity == Entity.Null || !entityManager.Exists(sessionEntity)
                || !entityManager.HasComponent<PlayerLevelState>(sessionEntity)
                || !entityManager.HasComponent<PlayerUpgradeRank>(sessionEntity))
            {
                return;
            }

            // state is a copy, so a successful TrySpend changes nothing on the session until it is
            // written back below; a refused spend leaves the session's level state untouched.
            PlayerLevelState state = entityManager.GetComponentData<PlayerLevelState>(sessionEntity);
            DynamicBuffer<PlayerUpgradeRank> ranks = entityManager.GetBuffer<PlayerUpgradeRank>(sessionEntity);

            if (!PlayerUpgradeRules.TrySpend(ref state, ranks, definitions, upgradeId))
            {
                return;
            }

            entityManager.SetComponentData(sessionEntity, state);

            // A session without a ship keeps the spend; only the ship update is skipped.
            if (!entityManager.HasComponent<PlayerSessionShip>(sessionEntity))
            {
                return;
            }

            Entity shipEntity = entityManager.GetComponentData<PlayerSessionShip>(sessionEntity).Value;
            PlayerUpgradeApplication.ApplyToShip(entityManager, shipEntity, ranks, definitions);
        }
    }
}
