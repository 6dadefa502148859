/*
 * Server-only system that creates an AI ship population once, then on every later update
 * reconciles bot counts per team and respawns destroyed bot ships. While PopulationSpawned is zero
 * it spawns ShipsPerTeam bots at every base point, optionally giving each a player session whose
 * id comes from the same allocator as human sessions, then sets the flag so later updates take the
 * reconcile path. Reconciliation counts humans and bots per team, destroys surplus bots and
 * creates missing ones. Lifecycle handling reads destruction events to schedule respawns, then
 * spawns due ships at each agent's home. Every change goes straight through the EntityManager, so
 * entities exist or vanish immediately in call order.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(BaseSpawnerSystem))]
    [UpdateAfter(typeof(ServerPlayerSpawnSystem))]
    [UpdateAfter(typeof(DeathSystem))]
    [UpdateBefore(typeof(PlayerResourceRewardSystem))]
    public partial struct AiAgentPopulationSystem : ISystem
    {
        /// <summary>
        /// Built once in OnCreate; ReconcilePopulation reuses these queries instead of rebuilding
        /// them each frame.
        /// </summary>
        private EntityQuery fieldQuery;
        private EntityQuery spawnerQuery;
        /// <summary>
        /// Prefab and BotSessionTag entities are excluded, so only human sessions count toward a
        /// team's human total.
        /// </summary>
        private EntityQuery humanSessionQuery;
        /// <summary>
        /// Requires BotSessionLink, so agents spawned without a session never appear here and are
        /// neither counted nor destroyed by reconciliation.
        /// </summary>
        private EntityQuery botAgentQuery;

        public void OnCreate(ref SystemState state)
        {
            // The system stays idle until all three singletons exist; UpdateLifecycle fetches the
            // PlayerUpgradeConfig singleton when respawning.
            state.RequireForUpdate<AiShipAgentConfig>();
            state.RequireForUpdate<GameFieldConfig>();
            state.RequireForUpdate<PlayerUpgradeConfig>();
            fieldQuery = state.GetEntityQuery(ComponentType.ReadOnly<GameFieldConfig>(), ComponentType.ReadOnly<BaseSpawnPoint>());
            spawnerQuery = state.GetEntityQuery(
                ComponentType.ReadOnly<NetworkPlayerSpawnerConfig>(),
                ComponentType.ReadWrite<PlayerSessionIdAllocator>());
            humanSessionQuery = state.GetEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadOnly<PlayerSessionId>(),
                    ComponentType.ReadOnly<PlayerSessionState>(),
                    ComponentType.ReadOnly<TeamId>()
                },
                None = new[]
                {
                    ComponentType.ReadOnly<Prefab>(),
                    ComponentType.ReadOnly<BotSessionTag>()
                }
            });
            botAgentQuery = state.GetEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadOnly<AiAgent>(),
                    ComponentType.ReadOnly<BotSessionLink>(),
                    ComponentType.ReadOnly<TeamId>()
                },
                None = new[] { ComponentType.ReadOnly<Prefab>() }
            });
        }

        public void OnUpdate(ref SystemState state)
        {
            // The config singleton doubles as per-world state: PopulationSpawned is written back
            // to it to switch between initial spawn and ongoing upkeep.
            var configEntity = SystemAPI.GetSingletonEntity<AiShipAgentConfig>();
            var config = SystemAPI.GetComponent<AiShipAgentConfig>(configEntity);
            // After the first pass, every update reconciles counts first and then handles deaths
            // and respawns.
            if (config.PopulationSpawned != 0)
            {
                ReconcilePopulation(ref state, configEntity, in config);
                UpdateLifecycle(ref state, in config);
                return;
            }
            // An unusable config still sets the flag, so the initial spawn is never retried; later
            // updates go to ReconcilePopulation, which applies its own checks.
            if (config.ShipsPerTeam <= 0 || config.ShipPrefab == Entity.Null || !state.EntityManager.Exists(config.ShipPrefab))
            {
                config.PopulationSpawned = 1;
                SystemAPI.SetComponent(configEntity, config);
                return;
            }

            var fieldEntity = SystemAPI.GetSingletonEntity<GameFieldConfig>();
            using var bases = SystemAPI.GetBuffer<BaseSpawnPoint>(fieldEntity).ToNativeArray(Allocator.Temp);
            // With no base points there is nowhere to place ships, so the pass is marked done with
            // no bots.
            if (bases.Length == 0)
            {
                config.PopulationSpawned = 1;
                SystemAPI.SetComponent(configEntity, config);
                return;
            }

            var entityManager = state.EntityManager;
            var spawnerConfigEntity = SystemAPI.HasSingleton<NetworkPlayerSpawnerConfig>()
                ? SystemAPI.GetSingletonEntity<NetworkPlayerSpawnerConfig>()
                : Entity.Null;
            var sessionPrefab = SystemAPI.HasSingleton<NetworkPlayerSpawnerConfig>()
                ? SystemAPI.GetSingleton<NetworkPlayerSpawnerConfig>().PlayerSessionPrefab
                : Entity.Null;
            var nicknames = SystemAPI.HasBuffer<BotNicknameEntry>(configEntity)
                ? SystemAPI.GetBuffer<BotNicknameEntry>(configEntity)
                : default;
            // Sessions are created only when every dependency is present: a live session prefab, a
            // non-empty nickname buffer, and a spawner entity carrying the id allocator. Otherwise
            // bots spawn without sessions and without BotSessionLink.
            var createSessions = sessionPrefab != Entity.Null
                && entityManager.Exists(sessionPrefab)
                && entityManager.HasBuffer<BotNicknameEntry>(configEntity)
                && nicknames.Length > 0
                && spawnerConfigEntity != Entity.Null
                && entityManager.HasComponent<PlayerSessionIdAllocator>(spawnerConfigEntity);
            // One random base seed per run; Unity.Mathematics.Random rejects a zero seed, which
            // NormalizeSeed maps to 1.
            var baseSeed = NormalizeSeed((uint)UnityEngine.Random.Range(1, int.MaxValue));
            // Stable ids count up across all bases in creation order: two bases with ShipsPerTeam
            // 3 yield ids 1 through 6.
            var nextStableId = 1u;
            FixedString32Bytes[] nicknameValues = null;
            // Nicknames are copied out before any entity is created, because instantiation is a
            // structural change that invalidates DynamicBuffer handles.
            if (createSessions)
            {
                var count = nicknames.Length;
                nicknameValues = new FixedString32Bytes[count];
                for (var nicknameIndex = 0; nicknameIndex < count; nicknameIndex++)
                    nicknameValues[nicknameIndex] = nicknames[nicknameIndex].Value;
            }

            for (var baseIndex = 0; baseIndex < bases.Length; baseIndex++)
            {
                var basePoint = bases[baseIndex];
                for (var slot = 0; slot < config.ShipsPerTeam; slot++)
                {
                    // Each bot's seed hashes the run seed, the team value and slot + 1, so equal
                    // slots on different teams get different personalities; a zero hash becomes 1.
                    var seed = NormalizeSeed(math.hash(new uint3(
                        baseSeed,
                        (uint)basePoint.Team.Value,
                        (uint)(slot + 1))));
                    CreateFreshBot(entityManager, config, basePoint, slot, seed, nextStableId++,
                        createSessions, spawnerConfigEntity, sessionPrefab, nicknameValues);
                }
            }

            // The flag is stored only after all bots exist, and lifecycle handling runs in this
            // same update.
            config.PopulationSpawned = 1;
            SystemAPI.SetComponent(configEntity, config);
            UpdateLifecycle(ref state, in config);
        }

        /// <summary>
        /// Bot sessions use the shared human session counter.
        /// </summary>
        private static uint MintBotSessionId(Entity configEntity, EntityManager entityManager)
        {
            // NextValue 0 is treated as 1. The returned value is stored incremented, wrapping from
            // uint.MaxValue back to 1, so 0 is never handed out: NextValue 0 returns 1 and stores
            // 2.
            var allocator = entityManager.GetComponentData<PlayerSessionIdAllocator>(configEntity);
            var value = allocator.NextValue == 0 ? 1u : allocator.NextValue;
            allocator.NextValue = value == uint.MaxValue ? 1u : value + 1u;
            entityManager.SetComponentData(configEntity, allocator);
            return value;
        }

        private static void CreateBotSession(EntityManager entityManager, Entity sessionPrefab,
            FixedString32Bytes[] nicknames, Entity agent, Entity ship, TeamId team, uint sessionId)
        {
            // UnityEngine.Random.Range with ints excludes the upper bound, so the index stays
            // inside the array; the pick is independent of the character seed, so bots may share a
            // name. Callers pass a non-empty array.
            var index = nicknames.Length > 1 ? UnityEngine.Random.Range(0, nicknames.Length) : 0;
            var nickname = nicknames[index];
            // Every field the session carries is overwritten, so prefab defaults for these
            // components do not leak into bot sessions.
            var session = entityManager.Instantiate(sessionPrefab);
            // Owner id -1 together with a Null connection leaves the session attached to no client
            // connection.
            entityManager.SetComponentData(session, new GhostOwner { NetworkId = -1 });
            entityManager.SetComponentData(session, new PlayerSessionId { Value = sessionId });
            // The 32-byte nickname is widened into the 64-byte name field and flagged as assigned.
            entityManager.SetComponentData(session, new PlayerName { Value = new FixedString64Bytes(nickname), IsAssigned = 1 });
            entityManager.SetComponentData(session, new PlayerSessionState { Value = PlayerSessionPresence.Active });
            entityManager.SetComponentData(session, new PlayerSessionShip { Value = ship });
            entityManager.SetComponentData(session, new PlayerSessionConnection { Value = Entity.Null });
            entityManager.SetComponentData(session, new PlayerSessionSpawnState());
            entityManager.SetComponentData(session, new PlayerGroupKey());
            entityManager.SetComponentData(session, new PlayerCredentialState());
            entityManager.SetComponentData(session, new PlayerSessionGracePeriod());
            entityManager.SetComponentData(session, team);
            entityManager.SetComponentData(session, new ActorResources { Value = 0 });
            // BotSessionTag keeps this session out of humanSessionQuery; the BotSessionLink on the
            // agent puts the agent into botAgentQuery and lets DestroyBot find the session later.
            entityManager.AddComponent<BotSessionTag>(session);
            entityManager.AddComponentData(agent, new BotSessionLink { Session = session });
        }

        private static uint NormalizeSeed(uint seed)
        {
            // Maps the single value 0 to 1 and returns every other seed unchanged.
            return seed == 0 ? 1u : seed;
        }

        private static void CreateFreshBot(EntityManager entityManager, in AiShipAgentConfig config, in BaseSpawnPoint basePoint,
            int slot, uint seed, uint stableId, bool createSession, Entity spawnerConfigEntity, Entity sessionPrefab,
            FixedString32Bytes[] nicknames)
        {
            // The generator is seeded from the caller's seed, so the same seed and config ranges
            // give the same personality.
            var random = new Unity.Mathematics.Random(seed);
            var character = new AiAgentCharacter
            {
                // Populate the complete personality once from the configured ranges. After this point the
                // per-ship ranges have no authority over the bot.
                PursuitPersistence = random.NextFloat(config.PursuitPersistenceRange.x, config.PursuitPersistenceRange.y),
                AimErrorRadians = math.radians(random.NextFloat(config.AimErrorDegreesRange.x, config.AimErrorDegreesRange.y)),
                OrbitDirection = random.NextBool() ? 1f : -1f,
                OrbitalBias = random.NextFloat(config.OrbitalBiasRange.x, config.OrbitalBiasRange.y),
                WanderPhase = random.NextFloat(0f, math.PI * 2f),
                RetreatHealthFraction = random.NextFloat(config.RetreatHealthFractionRange.x, config.RetreatHealthFractionRange.y),
                WanderCenterSeeking = random.NextFloat(config.WanderCenterSeekingRange.x,
                    config.WanderCenterSeekingRange.y)
            };
            // Spawn offset spirals out by slot: the angle is WanderPhase + slot * 2.39996323 and
            // the radius is 2 + 0.75 * slot, so slot 0 sits 2 units from base and slot 4 sits 5
            // units. Reconciliation starts slots at the current bot count, so new bots continue
            // outward.
            var angle = character.WanderPhase + slot * 2.39996323f;
            var offset = new float2(math.cos(angle), math.sin(angle)) * (2f + slot * 0.75f);

            // The agent is separate from its ship; it keeps brain, resources, level and upgrade
            // ranks, and outlives ship deaths.
            var agent = entityManager.CreateEntity(
                typeof(AiAgent), typeof(AiAgentCharacter), typeof(AiAgentHome), typeof(AiShipBrainState),
                typeof(ActorResources), typeof(TeamId), typeof(PlayerLevelState), typeof(PlayerUpgradeRank));
            // The agent is created first because the ship's ActorOwner must point at it.
            var ship = SpawnShip(entityManager, config.ShipPrefab, config.ShipDefinitionId, agent,
                basePoint.Team, basePoint.Position + offset);
            // Starting prefab and definition are saved next to the current ones so a respawn can
            // revert any ship override.
            entityManager.SetComponentData(agent, new AiAgent
            {
                Ship = ship,
                ShipPrefab = config.ShipPrefab,
                StartingShipPrefab = config.ShipPrefab,
                ShipDefinitionId = config.ShipDefinitionId,
                StartingShipDefinitionId = config.ShipDefinitionId,
                StableId = stableId,
                CharacterSeed = seed,
                ProgressionRandomState = NormalizeSeed(math.hash(new uint2(seed, 0x9E3779B9u)))
            });
            entityManager.SetComponentData(agent, character);
            entityManager.SetComponentData(agent, new AiAgentHome { Position = basePoint.Position });
            // New bots start mining, with their first wander target set to their own spawn
            // position.
            entityManager.SetComponentData(agent, new AiShipBrainState
            {
                Goal = AiShipGoal.Mine,
                // Initialize a wander destination immediately.
                WanderTarget = basePoint.Position + offset,
                HasWanderTarget = 1
            });
            entityManager.SetComponentData(agent, new ActorResources());
            entityManager.SetComponentData(agent, basePoint.Team);

            // Without a session the agent gets no BotSessionLink, so reconciliation never sees it.
            if (!createSession)
                return;
            var sessionId = MintBotSessionId(spawnerConfigEntity, entityManager);
            CreateBotSession(entityManager, sessionPrefab, nicknames, agent, ship, basePoint.Team, sessionId);
        }

        /// <summary>
        /// Runtime population writes originate from the server command queue, but destroying/recreating the
        /// same AI actors is server-only simulation state mutation. Keep it in this server system rather than
        /// exposing shared command receivers to mutate ship/agent/session entities.
        /// </summary>
        private void ReconcilePopulation(ref SystemState state, Entity configEntity, in AiShipAgentConfig config)
        {
            // For each base it compares live bots against a desired count, destroys surplus bots
            // and creates missing ones, all through direct EntityManager calls.
            var entityManager = state.EntityManager;
            // Reconciliation always creates sessions, so it needs a non-empty nickname pool as
            // well as a valid ship prefab; otherwise nothing changes this frame.
            if (config.ShipsPerTeam < 0 || config.ShipPrefab == Entity.Null || !entityManager.Exists(config.ShipPrefab)
                || !entityManager.HasBuffer<BotNicknameEntry>(configEntity)
                || entityManager.GetBuffer<BotNicknameEntry>(configEntity).Length == 0)
                return;
            // Both the field singleton and the spawner singleton must exist before
            // GetSingletonEntity is called on them below.
            if (fieldQuery.IsEmpty || spawnerQuery.IsEmpty)
                return;

            var spawnerConfigEntity = spawnerQuery.GetSingletonEntity();
            var sessionPrefab = entityManager.GetComponentData<NetworkPlayerSpawnerConfig>(spawnerConfigEntity).PlayerSessionPrefab;
            if (sessionPrefab == Entity.Null || !entityManager.Exists(sessionPrefab))
                return;

            var fieldEntity = fieldQuery.GetSingletonEntity();
            using var bases = entityManager.GetBuffer<BaseSpawnPoint>(fieldEntity).ToNativeArray(Allocator.Temp);
            using var humanSessions = humanSessionQuery.ToEntityArray(Allocator.Temp);
            using var bots = botAgentQuery.ToEntityArray(Allocator.Temp);
            // New stable ids continue past the largest live one: existing ids 1, 2 and 5 give 6.
            // An id of uint.MaxValue contributes 1 instead of overflowing.
            var nextStableId = 1u;
            for (var index = 0; index < bots.Length; index++)
            {
                var stableId = entityManager.GetComponentData<AiAgent>(bots[index]).StableId;
                nextStableId = math.max(nextStableId, stableId == uint.MaxValue ? 1u : stableId + 1u);
            }

            // Materialize the nickname pool only when creating a missing bot.
            FixedString32Bytes[] nicknameValues = null;

            for (var baseIndex = 0; baseIndex < bases.Length; baseIndex++)
            {
                var basePoint = bases[baseIndex];
                var humanCount = 0;
                // Every human session on this team counts, whatever its presence state.
                for (var sessionIndex = 0; sessionIndex < humanSessions.Length; sessionIndex++)
                {
                    if (entityManager.GetComponentData<TeamId>(humanSessions[sessionIndex]).Value == basePoint.Team.Value)
                        humanCount++;
                }

                var botCount = CountBots(entityManager, bots, basePoint.Team);
                // The default target fills the team up to ShipsPerTeam: 4 per team with 1 human
                // gives 3 bots, and 5 humans gives 0.
                var desiredCount = math.max(0, config.ShipsPerTeam - humanCount);
                // A matching BotDesiredPopulation entry replaces the computed count outright, so
                // the human count no longer affects this team.
                if (entityManager.HasBuffer<BotDesiredPopulation>(configEntity)
                    && ServerCommandBotPopulationHandler.TryGetDesiredCount(entityManager.GetBuffer<BotDesiredPopulation>(configEntity),
                        basePoint.Team, out var customDesiredCount))
                {
                    desiredCount = customDesiredCount;
                }

                // Surplus bots are removed from the end of the snapshot. The Exists check skips
                // entries already destroyed earlier in this call, and other teams are skipped.
                for (var index = bots.Length - 1; index >= 0 && botCount > desiredCount; index--)
                {
                    var agent = bots[index];
                    if (!entityManager.Exists(agent) || entityManager.GetComponentData<TeamId>(agent).Value != basePoint.Team.Value)
                        continue;
                    DestroyBot(entityManager, agent);
                    botCount--;
                }

                if (botCount >= desiredCount)
                    continue;
                // The nickname array is built at most once per call, before the first structural
                // change, because buffer handles go stale after entity creation.
                if (nicknameValues == null)
                {
                    var nicknames = entityManager.GetBuffer<BotNicknameEntry>(configEntity);
                    nicknameValues = new FixedString32Bytes[nicknames.Length];
                    for (var nicknameIndex = 0; nicknameIndex < nicknames.Length; nicknameIndex++)
                        nicknameValues[nicknameIndex] = nicknames[nicknameIndex].Value;
                }

                // Slots start at the current bot count, so new bots get the next spiral positions
                // instead of overlapping surviving ones.
                for (var slot = botCount; slot < desiredCount; slot++)
                {
                    // The seed mixes a fresh random value with team and stable id, so reconciled
                    // bots are not reproducible across runs.
                    var seed = NormalizeSeed(math.hash(new uint3((uint)UnityEngine.Random.Range(1, int.MaxValue),
                        (uint)basePoint.Team.Value, nextStableId)));
                    CreateFreshBot(entityManager, in config, in basePoint, slot, seed, nextStableId++,
                        createSession: true, spawnerConfigEntity, sessionPrefab, nicknameValues);
                }
            }
        }

        private static int CountBots(EntityManager entityManager, NativeArray<Entity> bots, TeamId team)
        {
            // Counts snapshot entries that still exist and belong to the given team.
            var result = 0;
            for (var index = 0; index < bots.Length; index++)
            {
                var agent = bots[index];
                if (entityManager.Exists(agent) && entityManager.GetComponentData<TeamId>(agent).Value == team.Value)
                    result++;
            }
            return result;
        }

        internal static void DestroyBot(EntityManager entityManager, Entity agentEntity)
        {
            // Both references are read before anything is destroyed. The agent must carry
            // BotSessionLink, since GetComponentData fails on a missing component.
            var agent = entityManager.GetComponentData<AiAgent>(agentEntity);
            var session = entityManager.GetComponentData<BotSessionLink>(agentEntity).Session;
            if (agent.Ship != Entity.Null && entityManager.Exists(agent.Ship))
                entityManager.DestroyEntity(agent.Ship);
            if (session != Entity.Null && entityManager.Exists(session))
                entityManager.DestroyEntity(session);
            // The agent goes last; ship and session are skipped when Null or already gone.
            entityManager.DestroyEntity(agentEntity);
        }

        internal static Entity SpawnShip(EntityManager entityManager, Entity shipPrefab, FixedString64Bytes shipDefinitionId,
            Entity agent, TeamId team, float2 position)
        {
            // SetOrAdd writes each component whether or not the prefab already carries it, so the
            // same path serves any ship prefab.
            var ship = entityManager.Instantiate(shipPrefab);
            SetOrAdd(entityManager, ship, new ActorOwner { Value = agent });
            SetOrAdd(entityManager, ship, team);
            SetOrAdd(entityManager, ship, new GameplayDefinitionId { Value = shipDefinitionId });
            SetOrAdd(entityManager, ship, new GhostOwner { NetworkId = -1 });
            SetOrAdd(entityManager, ship, new AiShipIntent());
            SetOrAdd(entityManager, ship, new AiShipFacingIntent());
            SetOrAdd(entityManager, ship, new PreferredTarget());
            if (!entityManager.HasComponent<AiShipTag>(ship))
                entityManager.AddComponent<AiShipTag>(ship);

            var transform = entityManager.GetComponentData<LocalTransform>(ship);
            // Only X and Y are replaced; the prefab's Z and rotation are kept.
            transform.Position = new float3(position, transform.Position.z);
            entityManager.SetComponentData(ship, transform);
            return ship;
        }

        private void UpdateLifecycle(ref SystemState state, in AiShipAgentConfig config)
        {
            // Two phases run in order: destruction events mark agents for respawn, then every due
            // agent gets a new ship. With zero delay both happen in the same call.
            var entityManager = state.EntityManager;
            // Destruction events come from a single stream entity; GetSingletonEntity below
            // expects exactly one.
            var destructionQuery = SystemAPI.QueryBuilder().WithAll<CombatEventStreamTag, DestructionEvent>().Build();
            var elapsed = state.WorldUnmanaged.Time.ElapsedTime;
            if (!destructionQuery.IsEmptyIgnoreFilter)
            {
                // Events are copied first because RemoveComponent in the loop is a structural
                // change that would invalidate the buffer.
                using var events = entityManager.GetBuffer<DestructionEvent>(
                    destructionQuery.GetSingletonEntity()).ToNativeArray(Allocator.Temp);
                for (var index = 0; index < events.Length; index++)
                {
                    var evt = events[index];
                    var destroyed = evt.DestroyedEntity;
                    // Only player-kind destructions of AI ships that still exist and carry an
                    // owner are handled, since the owner is read from the destroyed entity.
                    if (evt.TargetKind != DestructionTargetKind.Player || destroyed == Entity.Null ||
                        !entityManager.Exists(destroyed) || !entityManager.HasComponent<AiShipTag>(destroyed) ||
                        !entityManager.HasComponent<ActorOwner>(destroyed))
                        continue;
                    var agent = entityManager.GetComponentData<ActorOwner>(destroyed).Value;
                    if (agent == Entity.Null || !entityManager.Exists(agent) || !entityManager.HasComponent<AiAgent>(agent))
                        continue;
                    var brain = entityManager.GetComponentData<AiAgent>(agent);
                    // Only the agent's current ship triggers a respawn; once Ship is reset to
                    // Null, a repeat event for the same ship is ignored.
                    if (brain.Ship != destroyed)
                        continue;

                    brain.Ship = Entity.Null;
                    brain.ShipPrefab = brain.StartingShipPrefab;
                    brain.ShipDefinitionId = brain.StartingShipDefinitionId;
                    // Elapsed 100 with a 5 second delay gives RespawnAt 105; a negative delay
                    // clamps to 0.
                    brain.RespawnAt = elapsed + math.max(0f, config.RespawnDelaySeconds);
                    brain.RespawnPending = 1;
                    entityManager.SetComponentData(agent, brain);
                    if (entityManager.HasComponent<AiAgentShipOverride>(agent))
                        entityManager.RemoveComponent<AiAgentShipOverride>(agent);
                    ResetBrain(entityManager, agent);
                }
            }

            // Covers every agent with a home, including bots spawned without sessions.
            var query = SystemAPI.QueryBuilder()
                .WithAll<AiAgent, AiAgentHome, TeamId>()
                .Build();
            using var agents = query.ToEntityArray(Allocator.Temp);
            for (var index = 0; index < agents.Length; index++)
            {
                var agent = agents[index];
                var brain = entityManager.GetComponentData<AiAgent>(agent);
                // A pending agent whose prefab is missing stays pending and is checked again each
                // update.
                if (brain.RespawnPending == 0 || elapsed < brain.RespawnAt ||
                    brain.ShipPrefab == Entity.Null || !entityManager.Exists(brain.ShipPrefab))
                    continue;

                var home = entityManager.GetComponentData<AiAgentHome>(agent);
                var team = entityManager.GetComponentData<TeamId>(agent);
                // Respawns land exactly on the home position, without the initial spawn's spiral
                // offset.
                brain.Ship = SpawnShip(entityManager, brain.ShipPrefab, brain.ShipDefinitionId, agent, team, home.Position);
                var upgradeConfigEntity = SystemAPI.GetSingletonEntity<PlayerUpgradeConfig>();
                // Upgrade ranks kept on the agent are reapplied, so the fresh ship keeps earned
                // upgrades.
                PlayerUpgradeApplication.ApplyToShip(entityManager, brain.Ship,
                    entityManager.GetBuffer<PlayerUpgradeRank>(agent),
                    entityManager.GetBuffer<PlayerUpgradeConfig>(upgradeConfigEntity));
                brain.RespawnAt = 0;
                brain.RespawnPending = 0;
                entityManager.SetComponentData(agent, brain);
                // The brain is reset both at death and at respawn, so targets chosen while waiting
                // do not carry over.
                ResetBrain(entityManager, agent);
            }
        }

        internal static void ResetBrain(EntityManager entityManager, Entity agent)
        {
            // Agents without brain state are left untouched.
            if (!entityManager.HasComponent<AiShipBrainState>(agent))
                return;
            var brain = entityManager.GetComponentData<AiShipBrainState>(agent);
            brain.Goal = AiShipGoal.Mine;
            brain.Target = Entity.Null;
            brain.SuppressedTarget = Entity.Null;
            brain.SuppressedUntil = 0;
            brain.MiningWanderDistanceRemaining = 0;
            brain.MiningWanderProgressPosition = float2.zero;
            // The previous WanderTarget value stays stored but is flagged absent.
            brain.HasWanderTarget = 0;
            entityManager.SetComponentData(agent, brain);
        }

        private static void SetOrAdd<T>(EntityManager entityManager, Entity entity, T value) where T : unmanaged, IComponentData
        {
            // Overwrites the component when present, otherwise adds it with the given value.
            if (entityManager.HasComponent<T>(entity))
                entityManager.SetComponentData(entity, value);
            else
                entityManager.AddComponentData(entity, value);
        }
    }
}
