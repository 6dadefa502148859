/*
 * Turns client ECS state and event buffers into hit, destruction, warp and collision effects and
 * sounds, once per LateUpdate. Start checks that the world is a client world and that all
 * referenced assets are set, then builds the queries. If no in-game connection exists, LateUpdate
 * clears the tracking state; otherwise it runs warp, debris, destruction, collision and target
 * passes in a fixed order. Locally predicted projectile impacts arrive through a static event and
 * are registered in predictedImpactTracker, so later server-side hits on the same target or shot
 * are not shown twice. Ordinary hits share one active-effect budget, and destruction effects
 * ignore it.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;
using Color = UnityEngine.Color;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Transform = UnityEngine.Transform;

namespace EVTATOR
{
    /// <summary>
    /// Order 100 makes this component's LateUpdate run after scripts at the default order 0.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public sealed class PresentationVfxPresenter : MonoBehaviour
    {
        /// <summary>
        /// The count compared against this is activeEffects plus the team pool's active count, so
        /// pooled and instantiated hit effects share one budget.
        /// </summary>
        [SerializeField, Min(1)]
        [Tooltip("Максимальное число одновременно активных обычных hit-VFX в сцене; VFX уничтожения имеют приоритет и не ограничиваются этим бюджетом.")]
        private int maxActiveEffects = 4096;

        /// <summary>
        /// Start disables the component when this is null; it supplies ship, asteroid and weapon
        /// definitions and the game field assets.
        /// </summary>
        [SerializeField]
        private GameBalanceCatalog catalog;
        /// <summary>
        /// Also applies to collision crumbs: a server collision event for a ghost pair arriving
        /// within this many seconds of a predicted one is skipped.
        /// </summary>
        [SerializeField, Min(0f)]
        [Tooltip("Время в секундах, пока серверный hit-VFX подавляется после уже показанного локального predicted impact.")]
        private float predictedImpactSuppressionSeconds = 1.5f;
        [SerializeField]
        [Tooltip("Scene-scoped audio director для hit и destruction sounds.")]
        private AudioDirector audioDirector;
        /// <summary>
        /// When no palette exists for a team, warp views fall back to a cyan palette and hit
        /// effects are instantiated unpooled.
        /// </summary>
        [SerializeField]
        [Tooltip("Командная палитра для заранее окрашенных hit-VFX.")]
        private TeamPresentationDefinition teamPresentation;

        /// <summary>
        /// Holds instances from SpawnEffectInstance; entries that Unity has destroyed compare equal
        /// to null and are pruned at the start of each LateUpdate.
        /// </summary>
        private readonly List<GameObject> activeEffects = new();
        /// <summary>
        /// Game time (Time.time) of the last predicted collision with particles, keyed by
        /// CollisionPairKey; the whole map is cleared once it passes 256 entries.
        /// </summary>
        private readonly Dictionary<ulong, float> predictedCollisionTimes = new();
        /// <summary>
        /// Unscaled time of the last camera impulse and collision sound per ghost pair, used for a
        /// 0.25 second dedup window.
        /// </summary>
        private readonly Dictionary<ulong, float> collisionImpulseTimes = new();
        private readonly ClientPresentationVfxTracker tracker = new();
        private readonly ClientPredictedImpactTracker predictedImpactTracker = new();
        /// <summary>
        /// One live warp view per ship entity, replaced when the ship's warp StartedAtTick changes.
        /// </summary>
        private readonly Dictionary<Entity, WarpEffect> warpEffects = new();
        /// <summary>
        /// StartedAtTick of the warp whose sound has already played per ship, so each warp plays
        /// its cue at most once.
        /// </summary>
        private readonly Dictionary<Entity, uint> observedWarpAudio = new();
        /// <summary>
        /// Rebuilt on each UpdateWarpEffects call; ships missing from it lose their warp view in
        /// the stale pass.
        /// </summary>
        private readonly HashSet<Entity> observedWarpEntities = new();
        /// <summary>
        /// Scratch list so keys can be removed after enumerating warpEffects rather than during it.
        /// </summary>
        private readonly List<Entity> staleWarpEntities = new();
        /// <summary>
        /// Last seen DebrisHitState.Sequence per debris entity; a change triggers one hit effect.
        /// </summary>
        private readonly Dictionary<Entity, uint> debrisHitSequences = new();
        private readonly HashSet<Entity> observedDebris = new();
        private readonly List<Entity> staleDebris = new();
        private World world;
        private EntityManager entityManager;
        private EntityQuery asteroidTargetQuery;
        private EntityQuery shipTargetQuery;
        private EntityQuery inGameConnectionQuery;
        private EntityQuery warpQuery;
        private EntityQuery debrisHitQuery;
        private TeamVfxPool teamVfxPool;
        private ParticleSystem collisionCrumbs;
        /// <summary>
        /// Set only after every query exists; it gates the impact event handler and query disposal
        /// in OnDestroy.
        /// </summary>
        private bool queriesCreated;

        /// <summary>
        /// Subscribing here means impacts can arrive before Start has run; the handler's
        /// queriesCreated check ignores them until setup is complete.
        /// </summary>
        private void OnEnable()
        {
            PredictedProjectileImpactEvents.Published += HandlePredictedProjectileImpact;
        }

        private void OnDisable()
        {
            PredictedProjectileImpactEvents.Published -= HandlePredictedProjectileImpact;
        }

        /// <summary>
        /// DestroyAt stays 0 while the warp is in Travel; afterwards it holds the unscaled time at
        /// which the stale pass removes the view.
        /// </summary>
        private sealed class WarpEffect
        {
            public WarpEffect(WarpEntryVfxView view, uint startedAtTick)
            {
                View = view;
                StartedAtTick = startedAtTick;
            }

            public WarpEntryVfxView View { get; }
            public uint StartedAtTick { get; }
            public float DestroyAt { get; set; }
        }

        /// <summary>
        /// Any failed check logs an error and sets enabled to false, which stops LateUpdate and
        /// also triggers OnDisable to unsubscribe the impact event. A valid world that is not a
        /// client world is disabled without logging.
        /// </summary>
        private void Start()
        {
            world = World.DefaultGameObjectInjectionWorld;
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                if (world == null || !world.IsCreated)
                {
                    Debug.LogError("PresentationVfxPresenter requires the default ECS World.", this);
                }
                enabled = false;
                return;
            }
            if (catalog == null)
            {
                Debug.LogError("PresentationVfxPresenter requires a GameBalanceCatalog.", this);
                enabled = false;
                return;
            }
            if (audioDirector == null)
            {
                Debug.LogError("PresentationVfxPresenter requires an AudioDirector.", this);
                enabled = false;
                return;
            }
            if (teamPresentation == null)
            {
                Debug.LogError("PresentationVfxPresenter requires a team presentation definition.", this);
                enabled = false;
                return;
            }

            entityManager = world.EntityManager;
            // Crumb creation reads catalog.GameField, so it must come after the catalog null
            // check.
            CreateCollisionCrumbs();
            teamVfxPool = new TeamVfxPool(transform);
            asteroidTargetQuery = CreateAsteroidTargetQuery(entityManager);
            shipTargetQuery = CreateShipTargetQuery(entityManager);
            inGameConnectionQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkStreamInGame>());
            warpQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ShipTag>(),
                ComponentType.ReadOnly<WarpEntryState>(),
                ComponentType.ReadOnly<TeamId>(),
                ComponentType.ReadOnly<Unity.Transforms.LocalTransform>());
            debrisHitQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NeutralDebrisTag>(),
                ComponentType.ReadOnly<DebrisHitState>());
            queriesCreated = true;
        }
        private void LateUpdate()
        {
            // Runs before the world check so that destroyed instances are pruned even after the
            // world is gone.
            RemoveDestroyedEffects();
            if (world == null || !world.IsCreated) return;
            // With no in-game connection entity, all dedup timestamps and observed targets are
            // dropped, so nothing from an earlier session can suppress or trigger effects later.
            if (inGameConnectionQuery.IsEmptyIgnoreFilter)
            {
                tracker.Reset();
                predictedImpactTracker.Reset();
                predictedCollisionTimes.Clear();
                collisionImpulseTimes.Clear();
                return;
            }

            // Debris and target observation both consult predictedImpactTracker, which the impact
            // event may have updated since the previous frame.
            tracker.BeginFrame();
            UpdateWarpEffects();
            UpdateDebrisHits();
            UpdateDestructionEffects();
            UpdateCollisionCrumbs();
            ObserveTargets(asteroidTargetQuery, DestructionTargetKind.Asteroid);
            ObserveTargets(shipTargetQuery, DestructionTargetKind.Player);
        }

        /// <summary>
        /// The shared component filter keeps only asteroids in physics world index 0; the ship
        /// query has no such filter.
        /// </summary>
        internal static EntityQuery CreateAsteroidTargetQuery(EntityManager manager)
        {
            EntityQuery query = manager.CreateEntityQuery(
                ComponentType.ReadOnly<AsteroidTag>(),
                ComponentType.ReadOnly<Health>(),
                ComponentType.ReadOnly<GameplayDefinitionId>(),
                ComponentType.ReadOnly<LastDamageHitPosition>(),
                ComponentType.ReadOnly<LastDamageTeamId>(),
                ComponentType.ReadOnly<Unity.Transforms.LocalTransform>(),
                ComponentType.ReadOnly<PhysicsWorldIndex>());
            query.SetSharedComponentFilter(new PhysicsWorldIndex(0));
            return query;
        }

        internal static EntityQuery CreateShipTargetQuery(EntityManager manager)
        {
            return manager.CreateEntityQuery(
                ComponentType.ReadOnly<ShipTag>(),
                ComponentType.ReadOnly<Health>(),
                ComponentType.ReadOnly<GameplayDefinitionId>(),
                ComponentType.ReadOnly<LastDamageHitPosition>(),
                ComponentType.ReadOnly<LastDamageTeamId>(),
                ComponentType.ReadOnly<Unity.Transforms.LocalTransform>());
        }

        /// <summary>
        /// Feeds each target's position, health and definition id to the tracker and spawns a
        /// weapon hit effect at the last damage hit position only when ObserveTarget returns true.
        /// </summary>
        private void ObserveTargets(EntityQuery query, DestructionTargetKind targetKind)
        {
            using NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < entities.Length; i++)
            {
                Entity entity = entities[i];
                var transform = entityManager.GetComponentData<Unity.Transforms.LocalTransform>(entity);
                var health = entityManager.GetComponentData<Health>(entity);
                FixedString64Bytes definitionId = entityManager.GetComponentData<GameplayDefinitionId>(entity).Value;
                if (!tracker.ObserveTarget(entity, targetKind, transform.Position, health.Current, definitionId))
                {
                    continue;
                }

                float3 hitPosition = entityManager.GetComponentData<LastDamageHitPosition>(entity).Value;
                SpawnWeaponHitEffect(entity, hitPosition);
            }
        }

        /// <summary>
        /// Consumes the destruction event buffer on the connection entity and clears it at the end,
        /// so each event plays once. Events whose kind or definition id the catalog does not
        /// resolve are dropped without an effect.
        /// </summary>
        private void UpdateDestructionEffects()
        {
            if (!EntityQuerySelection.TryGetSingleEntity(inGameConnectionQuery, out Entity connection) ||
                !entityManager.HasBuffer<ClientDestructionVfxEvent>(connection))
            {
                return;
            }

            var items = entityManager.GetBuffer<ClientDestructionVfxEvent>(connection);
            for (int i = 0; i < items.Length; i++)
            {
                ClientDestructionVfxEvent item = items[i];
                string id = item.DefinitionId.ToString();
                if (item.TargetKind == DestructionTargetKind.Player && catalog.TryGetShip(id, out ShipDefinition ship))
                {
                    // The critical phase uses the catalog-wide prefab and cue, while the final
                    // phase uses the ship's own assets and also shakes the camera.
                    if (item.Phase == DestructionVfxPhase.ShipCritical)
                    {
                        SpawnDestructionEffect(catalog.ShipCriticalVfxPrefab, item.Position, item.CollisionRadius);
                        audioDirector.PlayOneShot(catalog.ShipCriticalAudioCue, item.Position, GetPositionEmitterId(item.Position));
                    }
                    else
                    {
                        CameraFollow2D.Current?.PlayShipExplosionImpulse(item.Position, item.CollisionRadius);
                        SpawnDestructionEffect(ship.DestructionVfxPrefab, item.Position, item.CollisionRadius);
                        audioDirector.PlayOneShot(ship.DestructionAudioCue, item.Position, GetPositionEmitterId(item.Position));
                    }
                }
                else if (item.TargetKind == DestructionTargetKind.Asteroid && catalog.TryGetAsteroid(id, out AsteroidDefinition asteroid))
                {
                    // Asteroid destructions are also published as replay signals with team value
                    // 0.
                    var replay = new PresentationReplayVfxSignal(
                        PresentationReplayVfxKind.AsteroidDestruction,
                        id,
                        0,
                        new Vector3(item.Position.x, item.Position.y, item.Position.z),
                        Quaternion.identity);
                    PresentationReplayVfxEvents.Publish(replay);
                    SpawnDestructionEffect(asteroid.DestructionVfxPrefab, item.Position, item.CollisionRadius);
                    audioDirector.PlayOneShot(asteroid.DestructionAudioCue, item.Position, GetPositionEmitterId(item.Position));
                }
            }
            items.Clear();
        }

        /// <summary>
        /// Builds one looping world-space particle system with emission and shape disabled, so it
        /// only shows particles pushed in by EmitCollisionCrumbs, at most 2048 at once. If the
        /// field or its material is missing, collisionCrumbs stays null and crumb emission is
        /// skipped.
        /// </summary>
        private void CreateCollisionCrumbs()
        {
            GameFieldDefinition field = catalog.GameField;
            if (field == null || field.CollisionCrumbMaterial == null) return;

            GameObject crumbObject = new GameObject("Collision Crumbs");
            crumbObject.transform.SetParent(transform, false);
            collisionCrumbs = crumbObject.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = collisionCrumbs.main;
            main.playOnAwake = false;
            main.loop = true;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 2048;
            main.startLifetime = 0.7f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.035f);
            main.startSpeed = 0f;
            main.startColor = field.CollisionCrumbColor;
            ParticleSystem.EmissionModule emission = collisionCrumbs.emission;
            emission.enabled = false;
            ParticleSystem.ShapeModule shape = collisionCrumbs.shape;
            shape.enabled = false;
            crumbObject.GetComponent<ParticleSystemRenderer>().sharedMaterial = field.CollisionCrumbMaterial;
            collisionCrumbs.Play();
        }

        /// <summary>
        /// Predicted events drive camera shake, collision sound and crumbs. Server events only ever
        /// produce crumbs, and they are skipped when a predicted event for the same pair came
        /// recently.
        /// </summary>
        private void UpdateCollisionCrumbs()
        {
            if (!EntityQuerySelection.TryGetSingleEntity(inGameConnectionQuery, out Entity connection) ||
                !entityManager.HasBuffer<ClientCollisionVfxEvent>(connection))
            {
                return;
            }
            // Waits for scheduled jobs that use this buffer before the main thread reads and
            // clears it.
            entityManager.CompleteDependencyBeforeRW<ClientCollisionVfxEvent>();
            var items = entityManager.GetBuffer<ClientCollisionVfxEvent>(connection);
            for (int i = 0; i < items.Length; i++)
            {
                ClientCollisionVfxEvent item = items[i];
                ulong pairKey = CollisionPairKey(item.FirstGhostId, item.SecondGhostId);
                if (item.Predicted)
                {
                    if (item.Impact > 0f)
                    {
                        // A pair key of 0 has no identity, so such events always shake and play
                        // sound. Example: a pair that impulsed 0.1 seconds ago is silent, and
                        // after 0.3 seconds it plays again.
                        bool recentImpulse = pairKey != 0UL &&
                            collisionImpulseTimes.TryGetValue(pairKey, out float impulseTime) &&
                            Time.unscaledTime - impulseTime < 0.25f;
                        if (!recentImpulse)
                        {
                            CameraFollow2D.Current?.PlayCollisionImpulse(item.Impact);
                            audioDirector.PlayCollision(item.Impact);
                            if (pairKey != 0UL)
                            {
                                // Clearing the entire map when it passes 256 keys bounds memory at
                                // the cost of losing recent dedup history.
                                if (collisionImpulseTimes.Count > 256) collisionImpulseTimes.Clear();
                                collisionImpulseTimes[pairKey] = Time.unscaledTime;
                            }
                        }
                    }
                    // Only predicted events that emit particles arm suppression for the matching
                    // server event.
                    if (pairKey != 0UL && item.ParticleCount > 0)
                    {
                        if (predictedCollisionTimes.Count > 256) predictedCollisionTimes.Clear();
                        predictedCollisionTimes[pairKey] = Time.time;
                    }
                }
                else if (pairKey != 0UL &&
                         predictedCollisionTimes.TryGetValue(pairKey, out float time) &&
                         Time.time - time < predictedImpactSuppressionSeconds)
                {
                    continue;
                }
                if (collisionCrumbs != null && item.ParticleCount > 0) EmitCollisionCrumbs(item);
            }
            items.Clear();
        }

        /// <summary>
        /// Builds an order-independent key from two ghost ids, or 0 when either id is not positive.
        /// Example: (7, 3) gives low 3 and high 7, so (3 &lt;&lt; 32) | 7 = 12884901895, the same
        /// as for (3, 7).
        /// </summary>
        private static ulong CollisionPairKey(int first, int second)
        {
            if (first <= 0 || second <= 0) return 0UL;

            int low = math.min(first, second);
            uint high = (uint)math.max(first, second);
            return ((ulong)(uint)low << 32) | high;
        }

        /// <summary>
        /// Spreads up to 32 particles evenly along the tangent of the impact, drifting apart
        /// sideways and pushed along the normal. Example: count 4 gives alongImpact of -0.75,
        /// -0.25, 0.25 and 0.75. The normal speed cycles through 0.1, 0.14 and 0.18.
        /// </summary>
        private void EmitCollisionCrumbs(ClientCollisionVfxEvent item)
        {
            Vector3 impactNormal = new Vector3(item.Normal.x, item.Normal.y, 0f).normalized;
            Vector3 tangent = new Vector3(-impactNormal.y, impactNormal.x, 0f);
            int count = math.min((int)item.ParticleCount, 32);
            for (int i = 0; i < count; i++)
            {
                float alongImpact = ((i + 0.5f) / count) * 2f - 1f;
                var emit = new ParticleSystem.EmitParams
                {
                    position = new Vector3(item.Position.x, item.Position.y, item.Position.z) + tangent * (alongImpact * 0.02f),
                    velocity = tangent * (alongImpact * 0.35f) + impactNormal * (0.1f + 0.04f * (i % 3)),
                    startSize = 0.025f + 0.01f * (i % 3),
                    startLifetime = 0.55f + 0.1f * (i % 4)
                };
                collisionCrumbs.Emit(emit, 1);
            }
        }

        /// <summary>
        /// Keeps one warp view per ship that has an active warp entry, drives its progress each
        /// frame, and removes views for ships no longer observed or past their scheduled destroy
        /// time.
        /// </summary>
        private void UpdateWarpEffects()
        {
            observedWarpEntities.Clear();
            if (catalog.GameField == null || catalog.GameField.WarpEntryVfxPrefab == null) return;
            using NativeArray<Entity> warpEntities = warpQuery.ToEntityArray(Allocator.Temp);
            for (int index = 0; index < warpEntities.Length; index++)
            {
                Entity ship = warpEntities[index];
                // Terminal ships are left out of observedWarpEntities, so the stale pass removes
                // their view.
                if (entityManager.HasComponent<ShipTerminalState>(ship) &&
                    entityManager.IsComponentEnabled<ShipTerminalState>(ship))
                {
                    continue;
                }

                WarpEntryState arrival = entityManager.GetComponentData<WarpEntryState>(ship);
                // A duration of 0 means no warp; such ships are also treated as unobserved.
                if (arrival.DurationTicks == 0) continue;
                observedWarpEntities.Add(ship);
                bool isLocal = entityManager.HasComponent<GhostOwnerIsLocal>(ship) &&
                               entityManager.IsComponentEnabled<GhostOwnerIsLocal>(ship);
                var shipTransform = PhysicsPresentationTransform.Read(entityManager, ship);
                ClientWarpPresentationController.TryEvaluate(
                    ship,
                    arrival,
                    isLocal,
                    shipTransform.Position.xy,
                    out ClientWarpPresentationSnapshot presentation);
                // Ships in phase None stay observed, so an existing view is kept but not updated.
                if (presentation.Phase == ClientWarpPresentationPhase.None) continue;
                // A different StartedAtTick means a new warp has begun, so the old view is
                // destroyed before a new one may be created.
                if (warpEffects.TryGetValue(ship, out WarpEffect existing) &&
                    existing.StartedAtTick != arrival.StartedAtTick)
                {
                    if (existing.View != null) Destroy(existing.View.gameObject);
                    warpEffects.Remove(ship);
                    existing = null;
                }

                // Views are only created in the Travel phase; a warp first seen in a later phase
                // gets no view.
                if (existing == null && presentation.Phase == ClientWarpPresentationPhase.Travel)
                {
                    GameObject view = Instantiate(catalog.GameField.WarpEntryVfxPrefab, transform);
                    ClientSceneFlowController.AttachArenaVisual(view);
                    WarpEntryVfxView script = view.GetComponent<WarpEntryVfxView>();
                    TeamId team = entityManager.GetComponentData<TeamId>(ship);
                    TeamVisualPalette palette = teamPresentation.TryGetPalette(team, out TeamVisualPalette readPalette)
                        ? readPalette
                        : TeamVisualPalette.FromTeamColor(Color.cyan);
                    script.Initialize(arrival.StartPosition, arrival.EndPosition, palette);
                    existing = new WarpEffect(script, arrival.StartedAtTick);
                    warpEffects.Add(ship, existing);
                    PlayWarpAudio(ship, arrival, 0f);
                }

                if (existing != null)
                {
                    existing.View.SetProgressAtPosition(presentation.TravelProgress, presentation.Position);
                    // Once the phase leaves Travel, destruction is scheduled 0.8 seconds later,
                    // and only the first time.
                    if (presentation.Phase != ClientWarpPresentationPhase.Travel &&
                        existing.DestroyAt <= 0f)
                    {
                        existing.DestroyAt = Time.unscaledTime + 0.8f;
                    }
                }
            }

            staleWarpEntities.Clear();
            foreach (var pair in warpEffects)
            {
                if (!observedWarpEntities.Contains(pair.Key) ||
                    pair.Value.DestroyAt > 0f && Time.unscaledTime >= pair.Value.DestroyAt)
                {
                    if (pair.Value.View != null) Destroy(pair.Value.View.gameObject);
                    staleWarpEntities.Add(pair.Key);
                }
            }
            for (int index = 0; index < staleWarpEntities.Count; index++)
                warpEffects.Remove(staleWarpEntities[index]);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this returns when the cue already played for
        /// this StartedAtTick, when progress is past 0.2, or when no cue is set. The local player's
        /// ship plays the cue for the listener, and other ships play it at the warp end position.
        /// </summary>
        private void PlayWarpAudio(Entity ship, in WarpEntryState arrival, float progress)
        {
            if (observedWarpAudio.TryGetValue(ship, out uint startedAtTick) &&
                startedAtTick == arrival.StartedAtTick ||
                progress > 0.2f ||
                catalog.GameField.WarpEntryAudioCue == null) return;
            observedWarpAudio[ship] = arrival.StartedAtTick;
            bool isLocal = entityManager.HasComponent<GhostOwnerIsLocal>(ship) &&
                           entityManager.IsComponentEnabled<GhostOwnerIsLocal>(ship);
            if (isLocal)
                audioDirector.PlayOneShotForListener(
                    catalog.GameField.WarpEntryAudioCue,
                    ship.GetHashCode());
            else
                audioDirector.PlayOneShot(catalog.GameField.WarpEntryAudioCue,
                    new float3(arrival.EndPosition, 0f), ship.GetHashCode());
        }

        /// <summary>
        /// Targets without a recorded weapon id get no effect. A positive ShotNetworkId matches
        /// predictions by exact shot, and otherwise by weapon and team, within the suppression
        /// window.
        /// </summary>
        private void SpawnWeaponHitEffect(Entity target, float3 position)
        {
            if (!entityManager.HasComponent<LastDamageWeaponDefinitionId>(target)) return;

            FixedString64Bytes weaponId = entityManager.GetComponentData<LastDamageWeaponDefinitionId>(target).Value;
            byte teamId = entityManager.GetComponentData<LastDamageTeamId>(target).Value;
            LastDamageHitPosition hitPosition = entityManager.GetComponentData<LastDamageHitPosition>(target);
            bool duplicatesPredictedImpact = hitPosition.ShotNetworkId > 0
                ? predictedImpactTracker.ShouldSuppressShot(target, hitPosition.ShotNetworkId,
                    hitPosition.ShotMountIndex, hitPosition.ShotSequence,
                    Time.unscaledTimeAsDouble)
                : predictedImpactTracker.ShouldSuppress(target,
                    weaponId, teamId, Time.unscaledTimeAsDouble);
            if (duplicatesPredictedImpact)
                return;
            SpawnWeaponHitEffect(weaponId.ToString(), teamId, position, target.GetHashCode());
        }

        /// <summary>
        /// Registers the prediction under the same keying rule that the server-hit paths use, then
        /// shows the hit at once.
        /// </summary>
        private void HandlePredictedProjectileImpact(PredictedProjectileImpactSignal impact)
        {
            if (!queriesCreated || world == null || !world.IsCreated) return;
            if (impact.Shot.NetworkId > 0)
            {
                predictedImpactTracker.RegisterShot(
                    impact.Target, impact.Shot.NetworkId, impact.Shot.MountIndex,
                    impact.Shot.Sequence, Time.unscaledTimeAsDouble,
                    predictedImpactSuppressionSeconds);
            }
            else
            {
                predictedImpactTracker.Register(
                    impact.Target, impact.WeaponDefinitionId, impact.TeamId,
                    Time.unscaledTimeAsDouble, predictedImpactSuppressionSeconds);
            }
            SpawnWeaponHitEffect(impact.WeaponDefinitionId.ToString(), impact.TeamId, impact.Position,
                impact.Target.GetHashCode());
        }

        /// <summary>
        /// The hit sound plays even when the policy rejects the transient visual. The replay signal
        /// is published before the budget check in SpawnTeamEffect, so it is sent even when no
        /// effect spawns.
        /// </summary>
        private void SpawnWeaponHitEffect(string weaponId, byte teamId, float3 position, int emitterId)
        {
            if (!catalog.TryGetWeapon(weaponId, out WeaponDefinition weapon) || weapon.FireEffect == null) return;

            audioDirector.PlayHitOneShot(weapon.FireEffect.HitAudioCue, position, emitterId);
            if (!ClientPresentationVfxPolicy.ShouldSpawnTransientHitEffect(weapon.FireEffect)) return;

            var team = new TeamId { Value = teamId };
            var replay = new PresentationReplayVfxSignal(
                PresentationReplayVfxKind.Hit,
                weaponId,
                team.Value,
                new Vector3(position.x, position.y, position.z),
                Quaternion.identity);
            PresentationReplayVfxEvents.Publish(replay);
            SpawnTeamEffect(weapon.FireEffect.HitVfxPrefab, team, position);
        }



        /// <summary>
        /// Spawns one hit effect whenever a debris entity's hit sequence changes to a nonzero
        /// value. A new entity starts from a default of 0, so a nonzero sequence fires on first
        /// sight. Example: a stored value of 4 and a current value of 5 fires, and 5 again does
        /// nothing. Entities that have left the query are then forgotten.
        /// </summary>
        private void UpdateDebrisHits()
        {
            observedDebris.Clear();
            using NativeArray<Entity> debris = debrisHitQuery.ToEntityArray(Allocator.Temp);
            for (int index = 0; index < debris.Length; index++)
            {
                Entity entity = debris[index];
                observedDebris.Add(entity);
                DebrisHitState hit = entityManager.GetComponentData<DebrisHitState>(entity);
                debrisHitSequences.TryGetValue(entity, out uint earlierSequence);
                debrisHitSequences[entity] = hit.Sequence;
                if (hit.Sequence != 0 && hit.Sequence != earlierSequence)
                {
                    bool duplicatesPredictedImpact = hit.ShotNetworkId > 0
                        ? predictedImpactTracker.ShouldSuppressShot(entity, hit.ShotNetworkId,
                            hit.ShotMountIndex, hit.ShotSequence,
                            Time.unscaledTimeAsDouble)
                        : predictedImpactTracker.ShouldSuppress(entity,
                            hit.WeaponDefinitionId, hit.TeamId, Time.unscaledTimeAsDouble);
                    if (!duplicatesPredictedImpact)
                        SpawnWeaponHitEffect(hit.WeaponDefinitionId.ToString(), hit.TeamId, hit.Position, entity.GetHashCode());
                }
            }
            staleDebris.Clear();
            foreach (Entity entity in debrisHitSequences.Keys)
            {
                if (!observedDebris.Contains(entity)) staleDebris.Add(entity);
            }
            for (int index = 0; index < staleDebris.Count; index++)
                debrisHitSequences.Remove(staleDebris[index]);
        }

        /// <summary>
        /// Quantizes x and y to tenths and ignores z, so nearby positions share an id. Example:
        /// (1.23, -0.5) gives x 12 and y -5, and 4764 ^ -5 = -4761.
        /// </summary>
        private static int GetPositionEmitterId(float3 position)
        {
            int x = Mathf.RoundToInt(position.x * 10f);
            int y = Mathf.RoundToInt(position.y * 10f);
            return (x * 397) ^ y;
        }

        private void SpawnEffect(GameObject prefab, float3 position)
        {
            SpawnEffect(prefab, position, 0f);
        }

        /// <summary>
        /// Effects skipped by the budget are not queued; they are simply not shown.
        /// </summary>
        private void SpawnEffect(GameObject prefab, float3 position, float collisionRadius)
        {
            if (prefab == null || GetActiveEffectCount() >= maxActiveEffects) return;
            SpawnEffectInstance(prefab, position, collisionRadius);
        }

        /// <summary>
        /// Destruction effects skip the budget check and always spawn when a prefab is given.
        /// </summary>
        private void SpawnDestructionEffect(GameObject prefab, float3 position, float collisionRadius)
        {
            if (prefab == null) return;
            SpawnEffectInstance(prefab, position, collisionRadius);
        }

        /// <summary>
        /// A radius of 0, as passed for hit effects, leaves any DestructionVfxView uninitialized.
        /// </summary>
        private void SpawnEffectInstance(GameObject prefab, float3 position, float collisionRadius)
        {
            GameObject effect = Instantiate(prefab);
            ClientSceneFlowController.AttachArenaVisual(effect);
            PresentationTransform.ApplyWorldPosePreservingDepth(effect.transform, position, Quaternion.identity);
            if (collisionRadius > 0f && effect.TryGetComponent(out DestructionVfxView view))
                view.Initialize(collisionRadius);
            activeEffects.Add(effect);
        }

        /// <summary>
        /// Teams with a palette use the pool; others fall back to a tracked instantiate under the
        /// same budget.
        /// </summary>
        private void SpawnTeamEffect(GameObject prefab, TeamId team, float3 position)
        {
            if (prefab == null || GetActiveEffectCount() >= maxActiveEffects) return;
            if (teamPresentation.TryGetPalette(team, out TeamVisualPalette palette))
            {
                teamVfxPool.SpawnWorld(prefab, team, palette, position, quaternion.identity);
                return;
            }
            SpawnEffect(prefab, position);
        }

        private int GetActiveEffectCount() => activeEffects.Count + (teamVfxPool?.ActiveCount ?? 0);

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
        /// </summary>
        private void RemoveDestroyedEffects()
        {
            for (int index = activeEffects.Count - 1; index >= 0; index--)
            {
                if (activeEffects[index] == null)
                    activeEffects.RemoveAt(index);
            }
        }

        /// <summary>
        /// Queries belong to the world's EntityManager, so they are disposed only while that world
        /// still exists and only if Start created them.
        /// </summary>
        private void OnDestroy()
        {
            for (int i = 0; i < activeEffects.Count; i++)
            {
                if (activeEffects[i] != null)
                    Destroy(activeEffects[i]);
            }
            activeEffects.Clear();
            predictedCollisionTimes.Clear();
            collisionImpulseTimes.Clear();
            if (collisionCrumbs != null)
                Destroy(collisionCrumbs.gameObject);
            teamVfxPool?.Dispose();

            foreach (WarpEffect effect in warpEffects.Values)
            {
                if (effect.View != null)
                    Destroy(effect.View.gameObject);
            }
            warpEffects.Clear();
            debrisHitSequences.Clear();
            observedDebris.Clear();
            staleDebris.Clear();
            observedWarpAudio.Clear();
            teamVfxPool = null;
            tracker.Reset();
            predictedImpactTracker.Reset();
            if (queriesCreated && world != null && world.IsCreated)
            {
                asteroidTargetQuery.Dispose();
                shipTargetQuery.Dispose();
                inGameConnectionQuery.Dispose();
                warpQuery.Dispose();
                debrisHitQuery.Dispose();
            }
            queriesCreated = false;
        }
    }
}
