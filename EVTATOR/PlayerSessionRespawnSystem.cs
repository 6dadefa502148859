/*
 * Server system that runs after death, upgrade reset and initial spawn handling and spawns a new
 * ship for each due Respawning session. A session qualifies when its respawn is pending and
 * requested, its prefab exists and its connection still has a CommandTarget. The ship is
 * instantiated from the stored prefab, given the session's GhostOwner, TeamId, ActorOwner and
 * upgrade ranks, and placed by warp entry: it starts outside the field and flies to a random point
 * near a base chosen for the team. The session then links to the ship, returns to Active, clears
 * its spawn state and retargets the connection's commands.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Spawns one replacement ship after a command-capable session remains connected.
    /// The source prefab intentionally supplies fresh level and upgrade components.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PlayerSessionDeathSystem))]
    [UpdateAfter(typeof(PlayerUpgradeDeathResetSystem))]
    [UpdateAfter(typeof(ServerPlayerSpawnSystem))]
    public partial struct PlayerSessionRespawnSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<GameFieldConfig>();
            state.RequireForUpdate<PlayerUpgradeConfig>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var manager = state.EntityManager;
            var catalog = SystemAPI.GetSingletonBuffer<PlayerUpgradeConfig>();
            var configEntity = SystemAPI.GetSingletonEntity<GameFieldConfig>();
            var field = manager.GetComponentData<GameFieldConfig>(configEntity);
            // Copied to a temporary array that the outer finally disposes; with no base points
            // nothing spawns this update, and sessions keep waiting.
            var bases = manager.GetBuffer<BaseSpawnPoint>(configEntity).ToNativeArray(Allocator.Temp);
            var selectedBase = default(BaseSpawnPoint);
            try
            {
                if (bases.Length == 0)
                    return;

                var query = SystemAPI.QueryBuilder()
                    .WithAll<PlayerSessionState, PlayerSessionShip, PlayerSessionConnection,
                        PlayerSessionSpawnState, GhostOwner, TeamId>()
                    .Build();
                var sessions = query.ToEntityArray(Allocator.Temp);
                try
                {
                    var now = state.WorldUnmanaged.Time.ElapsedTime;
                    var tick = SystemAPI.TryGetSingleton<NetworkTime>(out var networkTime) ? networkTime.ServerTick : NetworkTick.Invalid;
                    // Falls back to 60 ticks per second when the tick-rate singleton is absent or
                    // not positive.
                    var tickRate = SystemAPI.TryGetSingleton<ClientServerTickRate>(out var rate) && rate.SimulationTickRate > 0 ? rate.SimulationTickRate : 60;
                    for (var index = 0; index < sessions.Length; index++)
                    {
                        var session = sessions[index];
                        var sessionState = manager.GetComponentData<PlayerSessionState>(session);
                        var spawn = manager.GetComponentData<PlayerSessionSpawnState>(session);
                        // Every condition must hold; a session that fails any of them is left
                        // unchanged and is retried on a later update.
                        if (sessionState.Value != PlayerSessionPresence.Respawning ||
                            spawn.RespawnPending == 0 || spawn.RespawnRequested == 0 || now < spawn.RespawnAt ||
                            spawn.ShipPrefab == Entity.Null || !manager.Exists(spawn.ShipPrefab))
                            continue;

                        var connection = manager.GetComponentData<PlayerSessionConnection>(session).Value;
                        if (connection == Entity.Null || !manager.Exists(connection) ||
                            !manager.HasComponent<CommandTarget>(connection))
                            continue;

                        var team = manager.GetComponentData<TeamId>(session);
                        // A team with no matching base is skipped this update without using up any
                        // random state.
                        if (!TeamAdmissionPolicy.TrySelectBaseForTeam(bases, team, out selectedBase))
                            continue;
                        var ship = manager.Instantiate(spawn.ShipPrefab);
                        var owner = manager.GetComponentData<GhostOwner>(session);
                        manager.SetComponentData(ship, owner);
                        manager.SetComponentData(ship, team);
                        // Adds ActorOwner when the prefab lacks it, so PlayerSessionDeathSystem
                        // can find this session from the ship later.
                        PlayerSessionShipOwnerUtility.Assign(manager, ship, session);
                        PlayerUpgradeApplication.ApplyToShip(
                            manager,
                            ship,
                            manager.GetBuffer<PlayerUpgradeRank>(session),
                            SystemAPI.GetSingletonBuffer<PlayerUpgradeConfig>());

                        // A replacement hull receives the authenticated session's retained rank/stat
                        // data immediately.

                        var random = new Random(field.BaseRandomState == 0 ? 1u : field.BaseRandomState);
                        // The random generator is seeded from the persisted field state, with 0
                        // replaced by 1 because Unity.Mathematics.Random does not accept a zero
                        // state. The advanced state is written back, so each later spawn gets a
                        // different point.
                        var angle = random.NextFloat(0f, math.PI * 2f);
                        // The square root of a uniform draw spreads points evenly over the disc's
                        // area; for example, a draw of 0.25 lands at half the scatter radius.
                        var distance = math.sqrt(random.NextFloat()) * field.BaseSpawnScatterRadius;
                        field.BaseRandomState = random.state;
                        var transform = manager.GetComponentData<LocalTransform>(ship);
                        transform.Position = new float3(selectedBase.Position +
                                                        new float2(math.cos(angle), math.sin(angle)) * distance, 0);
                        manager.SetComponentData(ship, transform);
                        // The replacement arrives by warp, as a first spawn does: from outside the field
                        // to the scattered point, suppressed until WarpEntryMovementSystem lands it.
                        var end = transform.Position.xy;
                        // The landing point is chosen first; the warp start is then computed from
                        // the base position, field size and outside distance, and the ship faces
                        // from start to end.
                        var start = WarpEntryMath.CalculateStartPosition(selectedBase.Position, field.FieldSize, field.WarpEntryOutsideDistance);
                        // Duration is at least 0.01 s; for example, 1.5 s at 60 ticks per second
                        // gives DurationTicks of 90, and any duration gives at least 1 tick.
                        var duration = math.max(0.01f, field.WarpEntryDuration);
                        transform.Position = new float3(start, 0);
                        transform.Rotation = WarpEntryMath.CalculateFacingRotation(start, end, transform.Rotation);
                        manager.SetComponentData(ship, transform);
                        // An invalid server tick is recorded as tick 1, not 0.
                        manager.SetComponentData(ship, new WarpEntryState
                        {
                            StartPosition = start,
                            EndPosition = end,
                            StartedAt = (float)now,
                            Duration = duration,
                            StartedAtTick = tick.IsValid ? tick.SerializedData : 1u,
                            DurationTicks = (uint)math.max(1, (int)math.ceil(duration * tickRate)),
                        });
                        // The prefab must carry the enableable GameplaySuppressed component, since
                        // SetComponentEnabled needs it present.
                        manager.SetComponentEnabled<GameplaySuppressed>(ship, true);
                        manager.SetComponentData(session, new PlayerSessionShip { Value = ship });
                        sessionState.Value = PlayerSessionPresence.Active;
                        manager.SetComponentData(session, sessionState);
                        spawn.RespawnAt = 0;
                        spawn.RespawnPending = 0;
                        spawn.RespawnRequested = 0;
                        manager.SetComponentData(session, spawn);
                        // From here on, commands from the connection drive the new ship.
                        manager.SetComponentData(connection, new CommandTarget { targetEntity = ship });
                    }
                    // Written once after the loop so the random state advanced by every spawn this
                    // update persists.
                    manager.SetComponentData(configEntity, field);
                }
                finally
                {
                    sessions.Dispose();
                }
            }
            finally
            {
                bases.Dispose();
            }
        }
    }

    /// <summary>
    /// Sets a ship's ActorOwner to the given session, adding the component when the ship does not
    /// have it.
    /// </summary>
    internal static class PlayerSessionShipOwnerUtility
    {
        public static void Assign(EntityManager entityManager, Entity ship, Entity session)
        {
            var owner = new ActorOwner { Value = session };
            if (entityManager.HasComponent<ActorOwner>(ship))
                entityManager.SetComponentData(ship, owner);
            else
                entityManager.AddComponentData(ship, owner);
        }
    }
}
