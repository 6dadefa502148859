/*
 * Server system that runs after DeathSystem and turns each player-ship destruction event in the
 * singleton DestructionEvent buffer into a respawn wait on the owning session, keeping the session
 * entity alive. A first pass credits enemy kills to the killer's match statistics. A second pass
 * matches each destroyed ship to the session whose PlayerSessionShip still points at it, fills
 * PlayerDeathEventState, clears the ship link and arms a respawn with the configured player
 * prefab. Sessions without a live NetworkId connection go to DisconnectedGrace instead of
 * Respawning.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Converts ship destruction into credential-session downtime without destroying the session.
    /// Reconnect intentionally consumes a fresh player prefab to reset ship level/upgrades.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(DeathSystem))]
    [UpdateBefore(typeof(PlayerResourceRewardSystem))]
    public partial struct PlayerSessionDeathSystem : ISystem
    {
        /// <summary>
        /// Fixed reveal time in seconds that comes before the configured respawn delay; it is added
        /// both to the tick durations and to the elapsed-time respawn deadline.
        /// </summary>
        private const double RevealDelaySeconds = 3d;

        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CombatEventStreamTag>();
            state.RequireForUpdate<GameplayBalanceConfig>();
            state.RequireForUpdate<NetworkPlayerSpawnerConfig>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var destructions = SystemAPI.GetSingletonBuffer<DestructionEvent>();
            // Negative configured delays are clamped to zero.
            var respawnDelay = math.max(0f, SystemAPI.GetSingleton<GameplayBalanceConfig>().RespawnDelaySeconds);
            // Falls back to 60 ticks per second when no ClientServerTickRate singleton exists or
            // its rate is not positive.
            var tickRate = 60;
            if (SystemAPI.TryGetSingleton<ClientServerTickRate>(out var tickRateConfig) &&
                tickRateConfig.SimulationTickRate > 0)
                tickRate = tickRateConfig.SimulationTickRate;
            // Stays 0 when no valid server tick is known, so the death presentation then records
            // StartedAtTick as 0.
            var currentTick = 0u;
            if (SystemAPI.TryGetSingleton<NetworkTime>(out var networkTime) && networkTime.ServerTick.IsValid)
                currentTick = networkTime.ServerTick.SerializedData;
            // At 60 ticks per second, 3 s gives 180 reveal ticks; with a 2.5 s respawn delay the
            // total below is 180 + ceil(150) = 330 ticks.
            var revealTicks = (uint)math.ceil(RevealDelaySeconds * tickRate);
            var durationTicks = revealTicks + (uint)math.max(
                0,
                (int)math.ceil(respawnDelay * tickRate));
            // Elapsed-time deadline that PlayerSessionRespawnSystem compares against; for example,
            // at 100 s with a 2 s delay the ship may respawn from 105 s.
            var respawnAt = state.WorldUnmanaged.Time.ElapsedTime + RevealDelaySeconds + respawnDelay;
            var manager = state.EntityManager;
            var shipPrefab = SystemAPI.GetSingleton<NetworkPlayerSpawnerConfig>().PlayerPrefab;
            // Capacity is at least 1 so an empty event buffer still gives a valid set; the set
            // holds destroyed entities already credited this update.
            var processed = new NativeParallelHashSet<Entity>(math.max(1, destructions.Length), Allocator.Temp);
            try
            {
                for (var index = 0; index < destructions.Length; index++)
                {
                    var destruction = destructions[index];
                    // Add returns false for an entity seen earlier in the buffer, so duplicate
                    // events for one ship credit at most one kill.
                    if (destruction.TargetKind != DestructionTargetKind.Player ||
                        !processed.Add(destruction.DestroyedEntity))
                        continue;
                    RegisterEnemyKill(manager, in destruction);
                }

                // One death event produces one session downtime transition. This also prevents
                // repeated destruction handling from extending the local respawn deadline.
                for (var index = 0; index < destructions.Length; index++)
                {
                    var destruction = destructions[index];
                    var ship = destruction.DestroyedEntity;
                    if (destruction.TargetKind != DestructionTargetKind.Player || ship == Entity.Null ||
                        !manager.Exists(ship) || !manager.HasComponent<ActorOwner>(ship))
                        continue;

                    // ActorOwner on a player ship names its session entity.
                    var candidate = manager.GetComponentData<ActorOwner>(ship).Value;
                    // Skips ships whose owner is gone or whose session links to a different ship
                    // or to none; the link is cleared below, so a repeated event for the same ship
                    // fails here.
                    if (candidate == Entity.Null || !manager.Exists(candidate) ||
                        !manager.HasComponent<PlayerSessionShip>(candidate) ||
                        manager.GetComponentData<PlayerSessionShip>(candidate).Value != ship)
                        continue;

                    UpdateDeathPresentation(
                        manager,
                        candidate,
                        ship,
                        destruction.SourceOwner,
                        currentTick,
                        revealTicks,
                        durationTicks);
                    manager.SetComponentData(candidate, new PlayerSessionShip { Value = Entity.Null });
                    // A session with no live NetworkId connection becomes DisconnectedGrace, and the respawn
                    // system ignores it.
                    var connection = manager.GetComponentData<PlayerSessionConnection>(candidate).Value;
                    var connected = connection != Entity.Null && manager.Exists(connection) &&
                                    manager.HasComponent<NetworkId>(connection);
                    manager.SetComponentData(candidate, new PlayerSessionState
                    {
                        Value = connected ? PlayerSessionPresence.Respawning : PlayerSessionPresence.DisconnectedGrace
                    });

                    // PlayerSessionRespawnSystem acts only while RespawnRequested is nonzero, so
                    // clearing it here drops any earlier request and the session waits for a new
                    // one.
                    var spawnState = manager.GetComponentData<PlayerSessionSpawnState>(candidate);
                    spawnState.ShipPrefab = shipPrefab;
                    spawnState.RespawnAt = respawnAt;
                    spawnState.RespawnPending = 1;
                    spawnState.RespawnRequested = 0;
                    manager.SetComponentData(candidate, spawnState);

                    // Detaches the connection's command target only when it still points at the
                    // dead ship; a target that points elsewhere is left as it is.
                    if (connection != Entity.Null && manager.Exists(connection) &&
                        manager.HasComponent<CommandTarget>(connection) &&
                        manager.GetComponentData<CommandTarget>(connection).targetEntity == ship)
                        manager.SetComponentData(connection, new CommandTarget { targetEntity = Entity.Null });
                }
            }
            finally
            {
                // Runs even if a step above throws, so the temporary set is always released.
                processed.Dispose();
            }
        }

        /// <summary>
        /// Writes a death snapshot into the session's PlayerDeathEventState; sessions without that
        /// component skip it but still get the rest of the death handling in OnUpdate.
        /// </summary>
        private static void UpdateDeathPresentation(
            EntityManager entityManager,
            Entity session,
            Entity ship,
            Entity source,
            uint startedAtTick,
            uint revealDurationTicks,
            uint durationTicks)
        {
            if (!entityManager.HasComponent<PlayerDeathEventState>(session))
                return;

            var death = entityManager.GetComponentData<PlayerDeathEventState>(session);
            // Wraps from uint.MaxValue to 1, skipping 0, so every death changes the sequence
            // value.
            death.Sequence = death.Sequence == uint.MaxValue ? 1u : death.Sequence + 1u;
            // Killer fields are reset first so a death with no resolvable killer does not keep
            // showing the previous killer.
            death.SourceName = default;
            death.HasSource = 0;
            // These values belong to the moments before annihilation.
            death.Level = entityManager.HasComponent<PlayerLevelState>(session)
                ? entityManager.GetComponentData<PlayerLevelState>(session).Level
                : 0;
            var historical = entityManager.HasComponent<PlayerSessionMatchStatistics>(session)
                ? entityManager.GetComponentData<PlayerSessionMatchStatistics>(session)
                : default;
            // Negative resources are clamped to 0 before the comparison below.
            var resources = entityManager.HasComponent<ActorResources>(session)
                ? math.max(0, entityManager.GetComponentData<ActorResources>(session).Value)
                : 0;
            // For example, a recorded peak of 400 and a current balance of 250 report 400, while a
            // current balance of 500 reports 500.
            death.PeakResources = math.max(historical.PeakResources, resources);
            death.DestroyedEnemyShips = historical.DestroyedEnemyShips;
            // Read from the destroyed ship rather than the session, and left at default when the
            // ship has no record.
            death.WeaponDefinitionId = entityManager.HasComponent<LastDamageWeaponDefinitionId>(ship)
                ? entityManager.GetComponentData<LastDamageWeaponDefinitionId>(ship).Value
                : default;
            death.StartedAtTick = startedAtTick;
            death.RevealDurationTicks = revealDurationTicks;
            death.DurationTicks = durationTicks;

            var killer = ShipDestructionNotificationSystem.ResolveSession(entityManager, source);
            // A killer that resolves to the victim's own session counts as no source, as does one
            // that TryGetIdentity gives no identity for.
            if (killer != Entity.Null && killer != session &&
                ShipDestructionNotificationSystem.TryGetIdentity(
                    entityManager,
                    killer,
                    out var name,
                    out _))
            {
                death.SourceName = name;
                death.HasSource = 1;
            }
            entityManager.SetComponentData(session, death);
        }

        /// <summary>
        /// Adds one to the killer session's DestroyedEnemyShips when the victim ship's owner and
        /// the event source resolve to two different sessions on different nonzero teams, and the
        /// killer has match statistics.
        /// </summary>
        internal static void RegisterEnemyKill(EntityManager entityManager, in DestructionEvent destruction)
        {
            if (destruction.DestroyedEntity == Entity.Null ||
                !entityManager.Exists(destruction.DestroyedEntity) ||
                !entityManager.HasComponent<ActorOwner>(destruction.DestroyedEntity))
                return;
            var victim = ShipDestructionNotificationSystem.ResolveSession(
                entityManager,
                entityManager.GetComponentData<ActorOwner>(destruction.DestroyedEntity).Value);
            var killer = ShipDestructionNotificationSystem.ResolveSession(
                entityManager,
                destruction.SourceOwner);
            if (victim == Entity.Null || killer == Entity.Null || victim == killer ||
                !entityManager.HasComponent<TeamId>(victim) ||
                !entityManager.HasComponent<TeamId>(killer) ||
                !entityManager.HasComponent<PlayerSessionMatchStatistics>(killer))
                return;
            var victimTeam = entityManager.GetComponentData<TeamId>(victim).Value;
            var killerTeam = entityManager.GetComponentData<TeamId>(killer).Value;
            // A team value of 0 on either side, or matching teams, counts no kill.
            if (victimTeam == 0 || killerTeam == 0 || victimTeam == killerTeam)
                return;
            var statistics = entityManager.GetComponentData<PlayerSessionMatchStatistics>(killer);
            // Saturates at int.MaxValue instead of overflowing.
            if (statistics.DestroyedEnemyShips < int.MaxValue)
                statistics.DestroyedEnemyShips++;
            entityManager.SetComponentData(killer, statistics);
        }
    }
}
