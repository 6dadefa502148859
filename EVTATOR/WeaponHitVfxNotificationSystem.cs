/*
 * Runs on the server after projectile collisions and turns each entry in the singleton HitEvent
 * buffer into a WeaponHitVfxRpc sent to every in-game connection. Each message carries the hit
 * position plus the projectile's definition id, team, ghost id and shot identity. Any field whose
 * component the projectile lacks falls back to zero or default. The system updates only once a
 * CombatEventStreamTag exists.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Tells every in-game client where this tick's projectile hits landed, so hit effects play for
    /// shots the client did not predict. The shot fields let a client skip its own predicted hits.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(ProjectileCollisionSystem))]
    public partial struct WeaponHitVfxNotificationSystem : ISystem
    {
        private EntityQuery connections;

        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CombatEventStreamTag>();
            // Only connections that have a NetworkId and are marked in game receive hit messages.
            connections = state.GetEntityQuery(ComponentType.ReadOnly<NetworkId>(), ComponentType.ReadOnly<NetworkStreamInGame>());
        }

        public void OnUpdate(ref SystemState state)
        {
            // Pending jobs must finish before the buffer is read and before CreateEntity makes
            // structural changes.
            state.Dependency.Complete();
            DynamicBuffer<HitEvent> hits = SystemAPI.GetSingletonBuffer<HitEvent>(true);
            // With no hits or no listeners there is nothing to send.
            if (hits.IsEmpty || connections.IsEmpty)
                return;
            EntityManager manager = state.EntityManager;
            using NativeArray<HitEvent> events = hits.ToNativeArray(Allocator.Temp);
            using NativeArray<Entity> clients = connections.ToEntityArray(Allocator.Temp);
            for (int e = 0; e < events.Length; e++)
            {
                Entity projectile = events[e].Projectile;
                // A hit whose projectile entity is already gone is dropped and produces no
                // message.
                if (!manager.Exists(projectile))
                    continue;
                // Without ManualProjectileState, the three shot fields are all zero.
                ManualProjectileState shot = manager.HasComponent<ManualProjectileState>(projectile)
                    ? manager.GetComponentData<ManualProjectileState>(projectile)
                    : default;
                var rpc = new WeaponHitVfxRpc
                {
                    WeaponDefinitionId = manager.HasComponent<GameplayDefinitionId>(projectile)
                        ? manager.GetComponentData<GameplayDefinitionId>(projectile).Value
                        : default,
                    Position = events[e].Position,
                    TeamId = manager.HasComponent<TeamId>(projectile) ? manager.GetComponentData<TeamId>(projectile).Value : (byte)0,
                    SourceGhostId = manager.HasComponent<GhostInstance>(projectile)
                        ? manager.GetComponentData<GhostInstance>(projectile).ghostId
                        : 0,
                    ShotNetworkId = shot.NetworkId,
                    ShotMountIndex = shot.MountIndex,
                    ShotSequence = shot.Sequence
                };
                // One request entity per hit per client; for example, 3 hits and 4 clients create
                // 12 requests.
                for (int c = 0; c < clients.Length; c++)
                {
                    Entity request = manager.CreateEntity(typeof(WeaponHitVfxRpc), typeof(SendRpcCommandRequest));
                    manager.SetComponentData(request, rpc);
                    manager.SetComponentData(request, new SendRpcCommandRequest { TargetConnection = clients[c] });
                }
            }
        }
    }
}
