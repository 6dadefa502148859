/*
 * Draws pooled GameObjects for projectile entities in the client ECS world and shows locally fired
 * shots before their server ghost arrives. LateUpdate first advances the predicted visuals,
 * testing each step against the physics world and publishing an impact signal on a hit. It then
 * prunes stale bookkeeping and walks every projectile entity. Finished manual shots publish their
 * hit once and lose their visual; locally owned automatic shots are handed to a predicted visual
 * or suppressed; the rest get a visual placed at the entity transform. Visuals come from pools
 * keyed by prefab and team and go back through ReleaseVisual. Start must pass its checks, since it
 * creates the queries and otherwise disables the component.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    // Client-only presentation adapter that keeps simulation entities free from prefab references.
    [DefaultExecutionOrder(90)]
    public sealed class ProjectilePresenter : MonoBehaviour
    {
        /// <summary>
        /// Looked up with each projectile's definition id string to find its WeaponDefinition; only
        /// kinetic fire effects yield a projectile prefab.
        /// </summary>
        [SerializeField][Tooltip("Каталог игровых определений, по которому выбирается визуальный префаб снаряда.")] private GameBalanceCatalog catalog;
        /// <summary>
        /// The cap counts activeVisuals and predictedVisuals together; when it is reached new
        /// visuals are skipped, never evicted.
        /// </summary>
        [SerializeField][Min(1)][Tooltip("Максимальное число одновременно отображаемых снарядов, включая локально предсказанные.")] private int maxVisuals = 256;
        /// <summary>
        /// Supplies the palette each newly instantiated visual is configured with; a team with no
        /// palette gets no visual.
        /// </summary>
        [SerializeField][Tooltip("Командная палитра для заранее окрашенных projectile pools.")] private TeamPresentationDefinition teamPresentation;
        /// <summary>
        /// Passed to ClientProjectilePrediction.Create only for player-fired shots; server-driven
        /// predictions pass 0 because they start out confirmed.
        /// </summary>
        [SerializeField][Min(0.1f)][Tooltip("Время ожидания authoritative ghost для локально предсказанного снаряда в секундах.")] private float predictionConfirmationTimeout = 0.75f;

        private World world;
        private WeaponPresenter weaponPresenter;
        private EntityManager entityManager;
        private EntityQuery projectileQuery;
        private EntityQuery physicsWorldQuery;
        private EntityQuery interactionRulesQuery;
        private EntityQuery networkTimeQuery;
        private EntityQuery tickRateQuery;
        /// <summary>
        /// Visuals placed straight from ghost entity transforms, keyed by projectile entity.
        /// </summary>
        private readonly Dictionary<Entity, GameObject> activeVisuals = new();
        /// <summary>
        /// Confirmed predictions keyed by their authoritative entity; an entry here makes
        /// LateUpdate skip that entity so only one visual shows.
        /// </summary>
        private readonly Dictionary<Entity, PredictedProjectileVisual> predictedVisualsByEntity = new();
        /// <summary>
        /// Every live prediction, confirmed or not; UpdatePredictedVisuals walks it backwards so
        /// RemoveAt does not skip entries.
        /// </summary>
        private readonly List<PredictedProjectileVisual> predictedVisuals = new();
        /// <summary>
        /// Inactive visuals per prefab and team; the Stack reuses the most recently released
        /// instance first.
        /// </summary>
        private readonly Dictionary<TeamVfxPoolKey, Stack<GameObject>> pooledVisuals = new();
        /// <summary>
        /// Records the pool key of every visual this component instantiated; ReleaseVisual destroys
        /// any visual it cannot find here.
        /// </summary>
        private readonly Dictionary<GameObject, TeamVfxPoolKey> sourcePrefabs = new();
        /// <summary>
        /// Scratch list reused for two-phase removal, because a Dictionary or HashSet cannot be
        /// changed while it is being enumerated.
        /// </summary>
        private readonly List<Entity> staleEntities = new();
        /// <summary>
        /// Locally owned entities whose impact was already shown by a prediction; they get no
        /// visual until the entity is gone.
        /// </summary>
        private readonly HashSet<Entity> suppressedLocalProjectiles = new();
        private readonly List<Entity> staleSuppressedProjectiles = new();
        /// <summary>
        /// Manual projectiles whose terminal hit was already published, so each entity publishes it
        /// once even while it lingers for several frames.
        /// </summary>
        private readonly HashSet<Entity> observedManualHits = new();
        /// <summary>
        /// Set only after every query exists, so OnDestroy never disposes queries that Start never
        /// created.
        /// </summary>
        private bool projectileQueryCreated;

        /// <summary>
        /// A class rather than a struct, so the same instance held in predictedVisuals and
        /// predictedVisualsByEntity sees every change made through either.
        /// </summary>
        private sealed class PredictedProjectileVisual
        {
            /// <summary>
            /// True when built by TrySpawnServerDrivenAutomaticVisual; such entries are skipped by
            /// TryMatchPredictedVisual and publish their impact with Shot attached.
            /// </summary>
            public bool ServerDriven;
            public ManualProjectileState Shot;
            public GameObject Visual;
            public TeamId Team;
            public ClientProjectilePredictionState State;
            /// <summary>
            /// Set once a predicted hit was published and the visual released; an unconfirmed entry
            /// stays listed so a later matching ghost can be suppressed.
            /// </summary>
            public bool ImpactShown;
        }

        private void Start()
        {
            // Presentation runs only in a client world; elsewhere the component disables itself,
            // logging an error only when the world is missing or disposed.
            world = Unity.Entities.World.DefaultGameObjectInjectionWorld;
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                if (world == null || !world.IsCreated)
                {
                    Debug.LogError($"{nameof(ProjectilePresenter)} requires the default ECS World.", this);
                }
                enabled = false;
                return;
            }
            if (catalog == null)
            {
                Debug.LogError($"{nameof(ProjectilePresenter)} requires a {nameof(GameBalanceCatalog)}.", this);
                enabled = false;
                return;
            }
            if (teamPresentation == null)
            {
                Debug.LogError($"{nameof(ProjectilePresenter)} requires a team presentation definition.", this);
                enabled = false;
                return;
            }

            entityManager = world.EntityManager;
            // May be null, in which case TrySpawnServerDrivenAutomaticVisual always returns false
            // and no server-driven visuals are made.
            weaponPresenter = GetComponent<WeaponPresenter>();
            // An entity needs all four components to be visited; ReleaseStaleVisuals drops a
            // visual whose entity loses ProjectileTag, GameplayDefinitionId or LocalTransform.
            projectileQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ProjectileTag>(),
                ComponentType.ReadOnly<TeamId>(),
                ComponentType.ReadOnly<GameplayDefinitionId>(),
                ComponentType.ReadOnly<LocalTransform>());
            physicsWorldQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<PhysicsWorldSingleton>());
            interactionRulesQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<InteractionRulesConfig>());
            networkTimeQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkTime>());
            tickRateQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<ClientServerTickRate>());
            projectileQueryCreated = true;
        }

        private void LateUpdate()
        {
            // After the world is disposed every visual is released and the queries are left
            // untouched.
            if (world == null || !world.IsCreated)
            {
                ReleaseAllActiveVisuals();
                return;
            }

            // The physics and interaction-rules singletons may not exist yet; predicted hits are
            // tested only when both do, otherwise predictions just move on.
            bool hasPhysicsWorld = !physicsWorldQuery.IsEmptyIgnoreFilter;
            CollisionWorld collisionWorld = hasPhysicsWorld
                ? physicsWorldQuery.GetSingleton<PhysicsWorldSingleton>().CollisionWorld
                : default;
            // One Temp list shared by all predictions for broadphase body indices, disposed in
            // finally even if the update throws.
            var impactCandidates = new NativeList<int>(Allocator.Temp);
            bool hasInteractionRules = !interactionRulesQuery.IsEmptyIgnoreFilter;
            InteractionRulesConfig interactionRules = hasInteractionRules
                ? interactionRulesQuery.GetSingleton<InteractionRulesConfig>()
                : default;
            try
            {
                // Runs before the entity loop so impacts found this frame are already in
                // suppressedLocalProjectiles and predictedVisualsByEntity when entities are
                // checked.
                UpdatePredictedVisuals(
                    hasPhysicsWorld,
                    collisionWorld,
                    ref impactCandidates,
                    hasInteractionRules,
                    interactionRules);
            }
            finally
            {
                impactCandidates.Dispose();
            }

            ReleaseStaleVisuals();
            ReleaseStaleSuppressedProjectiles();

            // Seconds into the current partial tick: ServerTickFraction divided by
            // SimulationTickRate. For a fraction of 0.5 at 60 Hz that is about 0.0083 s, so a shot
            // at 30 units per second is pushed 0.25 units ahead; a fraction of 1 or more leaves 0.
            float tickFraction = 0f;
            if (!networkTimeQuery.IsEmptyIgnoreFilter && !tickRateQuery.IsEmptyIgnoreFilter)
            {
                NetworkTime networkTime = networkTimeQuery.GetSingleton<NetworkTime>();
                ClientServerTickRate tickRate = tickRateQuery.GetSingleton<ClientServerTickRate>();
                if (networkTime.ServerTickFraction < 1f && tickRate.SimulationTickRate > 0)
                {
                    tickFraction = math.max(0f, networkTime.ServerTickFraction) / tickRate.SimulationTickRate;
                }
            }

            // Forgets observed hits whose entity no longer exists, so the set does not keep
            // destroyed entities.
            staleEntities.Clear();
            foreach (Entity observedProjectile in observedManualHits)
            {
                if (!entityManager.Exists(observedProjectile))
                {
                    staleEntities.Add(observedProjectile);
                }
            }
            for (int staleIndex = 0; staleIndex < staleEntities.Count; staleIndex++)
            {
                observedManualHits.Remove(staleEntities[staleIndex]);
            }

            NativeArray<Entity> projectiles = projectileQuery.ToEntityArray(Allocator.Temp);
            try
            {
                for (int projectileIndex = 0; projectileIndex < projectiles.Length; projectileIndex++)
                {
                    Entity projectile = projectiles[projectileIndex];
                    // GhostOwnerIsLocal is enableable, so ownership needs the component both
                    // present and enabled.
                    bool ghostOwnerIsLocal = entityManager.HasComponent<GhostOwnerIsLocal>(projectile) &&
                        entityManager.IsComponentEnabled<GhostOwnerIsLocal>(projectile);
                    LocalTransform authoritativeTransform = entityManager.GetComponentData<LocalTransform>(projectile);
                    bool isManual = entityManager.HasComponent<ManualProjectileState>(projectile) &&
                        entityManager.GetComponentData<ManualProjectileState>(projectile).Enabled != 0;
                    // A finished manual shot is terminal: its hit may be published, its visual is
                    // dropped and nothing more is drawn for it.
                    if (isManual &&
                        entityManager.GetComponentData<ManualProjectileState>(projectile).Finished != 0)
                    {
                        ManualProjectileState terminalShot =
                            entityManager.GetComponentData<ManualProjectileState>(projectile);
                        // Only locally owned shots that struck a target publish, with impulse 0;
                        // observedManualHits.Add returns false on later frames and blocks repeats.
                        if (ghostOwnerIsLocal && terminalShot.HitTarget != Entity.Null && observedManualHits.Add(projectile))
                        {
                            var terminalImpact = new PredictedProjectileImpactSignal(
                                terminalShot.HitTarget,
                                entityManager.GetComponentData<GameplayDefinitionId>(projectile).Value,
                                entityManager.GetComponentData<TeamId>(projectile).Value,
                                terminalShot.HitPosition,
                                entityManager.GetComponentData<ProjectileVelocity>(projectile).Value,
                                0f,
                                terminalShot);
                            PredictedProjectileImpactEvents.Publish(terminalImpact);
                        }

                        if (activeVisuals.TryGetValue(projectile, out GameObject terminalVisual))
                        {
                            ReleaseVisual(terminalVisual);
                            activeVisuals.Remove(projectile);
                        }
                        continue;
                    }
                    // Locally owned automatic shots are drawn by a prediction instead. The checks
                    // run in order: already suppressed, already linked, a new server-driven
                    // visual, then a match to a player-fired prediction. If all fail, the entity
                    // falls through to an ordinary visual.
                    if (ghostOwnerIsLocal && !isManual &&
                        (suppressedLocalProjectiles.Contains(projectile) ||
                        predictedVisualsByEntity.ContainsKey(projectile) ||
                        TrySpawnServerDrivenAutomaticVisual(projectile, authoritativeTransform) ||
                        TryMatchPredictedVisual(projectile, authoritativeTransform)))
                    {
                        continue;
                    }

                    if (!activeVisuals.TryGetValue(projectile, out GameObject visual))
                    {
                        // At the cap the entity stays without a visual this frame and is tried
                        // again on the next.
                        if (activeVisuals.Count + predictedVisuals.Count >= maxVisuals)
                        {
                            continue;
                        }

                        // Null when the definition has no kinetic prefab or the team has no
                        // palette; the entity is then retried and skipped every frame.
                        visual = GetVisual(projectile);
                        if (visual == null)
                        {
                            continue;
                        }

                        activeVisuals.Add(projectile, visual);
                    }

                    // Only locally owned manual shots are extrapolated by tickFraction along their
                    // 2D velocity, with z left unchanged; all others use the entity transform as
                    // is.
                    LocalTransform presentationTransform = authoritativeTransform;
                    if (isManual && ghostOwnerIsLocal)
                    {
                        presentationTransform.Position += new float3(entityManager.GetComponentData<ProjectileVelocity>(projectile).Value * tickFraction, 0f);
                    }
                    PresentationTransform.ApplyWorldPosePreservingDepth(
                        visual.transform,
                        presentationTransform.Position,
                        presentationTransform.Rotation);
                }
            }
            finally
            {
                projectiles.Dispose();
            }
        }

        // Показывает локальный выстрел немедленно, не меняя его authoritative ProjectileLifetime.
        internal void SpawnLocalProjectile(
            Entity sourceWeapon,
            WeaponDefinition definition, float3 position, quaternion rotation, float speed, float lifetime, TeamId team)
        {
            // The lifetime feeds only the client prediction state, never the entity's
            // ProjectileLifetime.
            SpawnPredictedVisual(sourceWeapon, definition, position, rotation, speed, lifetime, team);
        }

        /// <summary>
        /// Starts an unconfirmed prediction at the given pose; it returns without a trace when the
        /// cap is reached, the team has no palette or the definition has no kinetic prefab.
        /// </summary>
        private void SpawnPredictedVisual(
            Entity sourceWeapon,
            WeaponDefinition definition, float3 position, quaternion rotation, float speed, float lifetime, TeamId team)
        {
            if (activeVisuals.Count + predictedVisuals.Count >= maxVisuals)
            {
                return;
            }

            // Flight direction is the rotation's local +Y projected to XY; a 90° turn about Z maps
            // it to (-1, 0), so speed 20 gives velocity (-20, 0). If the projection has zero
            // length it falls back to (0, 1).
            float2 direction = math.normalizesafe(math.mul(rotation, new float3(0f, 1f, 0f)).xy, new float2(0f, 1f));
            if (!teamPresentation.TryGetPalette(team, out TeamVisualPalette palette))
            {
                return;
            }
            GameObject visual = GetVisual(definition, team, palette);
            if (visual == null)
            {
                return;
            }

            predictedVisuals.Add(new PredictedProjectileVisual
            {
                Visual = visual,
                Team = team,
                State = ClientProjectilePrediction.Create(
                    position,
                    rotation,
                    direction * math.max(0f, speed),
                    lifetime,
                    predictionConfirmationTimeout,
                    definition.FireEffect is KineticFireEffectDefinition kineticEffect
                        ? kineticEffect.ProjectileCollisionRadius
                        : 0f,
                    sourceWeapon,
                    new FixedString64Bytes(definition.StableId))
            });
            // Places the visual at once so its first rendered frame is at the muzzle, not at
            // wherever the pooled object was left.
            SetVisualTransform(predictedVisuals[^1]);
        }

        private void UpdatePredictedVisuals(
            bool hasPhysicsWorld,
            in CollisionWorld collisionWorld,
            ref NativeList<int> impactCandidates,
            bool hasInteractionRules,
            in InteractionRulesConfig interactionRules)
        {
            for (int index = predictedVisuals.Count - 1; index >= 0; index--)
            {
                PredictedProjectileVisual predictedVisual = predictedVisuals[index];
                ClientProjectilePredictionState state = predictedVisual.State;
                ClientProjectilePredictionState previousState = state;
                // previousState keeps the pre-step position so the hit test sweeps the segment
                // just travelled; the struct is copied, advanced by ref and stored back.
                ClientProjectilePrediction.Advance(ref state, Time.deltaTime);
                predictedVisual.State = state;

                // The authoritative entity counts as alive only if it exists and is still a
                // projectile; ShouldRelease uses this below.
                bool authoritativeExists = state.AuthoritativeEntity != Entity.Null &&
                    entityManager.Exists(state.AuthoritativeEntity) &&
                    entityManager.HasComponent<ProjectileTag>(state.AuthoritativeEntity);
                PredictedProjectileImpactSignal impact = default;
                // At most one impact per prediction, thanks to ImpactShown.
                if (!predictedVisual.ImpactShown && hasPhysicsWorld && hasInteractionRules &&
                    TryFindPredictedImpact(
                        previousState,
                        state.Position,
                        predictedVisual.Team,
                        collisionWorld,
                        ref impactCandidates,
                        interactionRules,
                        out impact))
                {
                    // A confirmed prediction that hits unlinks its entity and suppresses it, so
                    // LateUpdate draws no ghost visual after the predicted impact.
                    if (state.AuthoritativeEntity != Entity.Null)
                    {
                        predictedVisualsByEntity.Remove(state.AuthoritativeEntity);
                        suppressedLocalProjectiles.Add(state.AuthoritativeEntity);
                    }
                    ReleaseVisual(predictedVisual.Visual);
                    predictedVisual.Visual = null;
                    predictedVisual.ImpactShown = true;
                    // Server-driven shots republish the hit with impulse 0 and their
                    // ManualProjectileState; player-fired ones keep the impulse from the catalog.
                    if (predictedVisual.ServerDriven)
                    {
                        var serverDrivenImpact = new PredictedProjectileImpactSignal(
                            impact.Target,
                            impact.WeaponDefinitionId,
                            impact.TeamId,
                            impact.Position,
                            impact.Direction,
                            0f,
                            predictedVisual.Shot);
                        PredictedProjectileImpactEvents.Publish(serverDrivenImpact);
                    }
                    else
                    {
                        PredictedProjectileImpactEvents.Publish(impact);
                    }

                    // Unconfirmed entries stay listed without a visual, so TryMatchPredictedVisual
                    // can still find them and suppress the arriving ghost.
                    if (state.AuthoritativeEntity != Entity.Null)
                    {
                        predictedVisuals.RemoveAt(index);
                    }
                    continue;
                }

                // The decision to retire a prediction is left to ShouldRelease, given its state
                // and whether the authoritative entity is alive.
                if (ClientProjectilePrediction.ShouldRelease(state, authoritativeExists))
                {
                    if (state.AuthoritativeEntity != Entity.Null)
                    {
                        predictedVisualsByEntity.Remove(state.AuthoritativeEntity);
                    }
                    predictedVisuals.RemoveAt(index);
                    // Visual may already be null after an impact; ReleaseVisual ignores null.
                    ReleaseVisual(predictedVisual.Visual);
                    continue;
                }

                // Entries that already hit have no visual to move.
                if (!predictedVisual.ImpactShown)
                {
                    SetVisualTransform(predictedVisual);
                }
            }
        }

        /// <summary>
        /// Sweeps the segment from state.Position to nextPosition and keeps the earliest hit among
        /// broadphase candidates, so the nearest valid target along the path wins.
        /// </summary>
        private bool TryFindPredictedImpact(
            in ClientProjectilePredictionState state,
            float3 nextPosition,
            TeamId projectileTeam,
            in CollisionWorld collisionWorld,
            ref NativeList<int> candidateBodyIndices,
            in InteractionRulesConfig interactionRules,
            out PredictedProjectileImpactSignal impact)
        {
            ClientProjectilePrediction.CollectBroadphaseCandidates(
                collisionWorld,
                state,
                nextPosition,
                ref candidateBodyIndices);
            Entity bestTarget = Entity.Null;
            float bestFraction = float.MaxValue;
            float3 bestPosition = default;

            for (int candidateIndex = 0; candidateIndex < candidateBodyIndices.Length; candidateIndex++)
            {
                int bodyIndex = candidateBodyIndices[candidateIndex];
                // Casting to uint rejects negative and too-large indices in one compare, since -1
                // becomes 4294967295.
                if ((uint)bodyIndex >= (uint)collisionWorld.Bodies.Length)
                {
                    continue;
                }

                Entity target = collisionWorld.Bodies[bodyIndex].Entity;
                // Skips bodies without a live entity or needed components, and targets whose
                // GameplaySuppressed is enabled.
                if (target == Entity.Null || !entityManager.Exists(target) ||
                    !entityManager.HasComponent<InteractionCategoryId>(target) ||
                    !entityManager.HasComponent<LocalTransform>(target) ||
                    !entityManager.HasComponent<PhysicsCollider>(target) ||
                    (entityManager.HasComponent<GameplaySuppressed>(target) &&
                    entityManager.IsComponentEnabled<GameplaySuppressed>(target)))
                {
                    continue;
                }

                bool destructible = entityManager.HasComponent<Health>(target);
                bool solidBlocker = entityManager.HasComponent<ProjectileBlockerTag>(target);
                // Only destructible targets with Health above 0 or projectile blockers can stop a
                // shot; a target at 0 health is passed through.
                if ((!destructible && !solidBlocker) ||
                    (destructible && entityManager.GetComponentData<Health>(target).Current <= 0f))
                {
                    continue;
                }

                InteractionCategory category =
                    entityManager.GetComponentData<InteractionCategoryId>(target).Value;
                // Targets without TeamId are treated as team 0 in the rule check.
                byte targetTeam = entityManager.HasComponent<TeamId>(target)
                    ? entityManager.GetComponentData<TeamId>(target).Value
                    : (byte)0;
                if (!ClientProjectilePrediction.CanImpactTarget(
                        interactionRules,
                        category,
                        projectileTeam.Value,
                        targetTeam,
                        destructible,
                        solidBlocker))
                {
                    continue;
                }

                LocalTransform transform = entityManager.GetComponentData<LocalTransform>(target);
                PhysicsCollider collider = entityManager.GetComponentData<PhysicsCollider>(target);
                // A strictly smaller fraction is needed, so on a tie the earlier candidate stays.
                if (ClientProjectilePrediction.TryCalculateImpact(
                        state, nextPosition, collider, transform, out float hitFraction) &&
                    hitFraction < bestFraction)
                {
                    bestTarget = target;
                    bestFraction = hitFraction;
                    // The hit point is interpolated along the step: from (0,0,0) to (10,0,0) with
                    // fraction 0.3 it is (3,0,0).
                    bestPosition = math.lerp(state.Position, nextPosition, hitFraction);
                }
            }

            // The signal carries the pre-step velocity and the catalog impulse; with no hit the
            // out value is default and the method returns false.
            impact = bestTarget == Entity.Null
                ? default
                : new PredictedProjectileImpactSignal(
                    bestTarget,
                    state.DefinitionId,
                    projectileTeam.Value,
                    bestPosition,
                    state.Velocity,
                    ResolvePredictedImpactImpulse(state.DefinitionId));
            return bestTarget != Entity.Null;
        }

        /// <summary>
        /// Returns 0 when the definition id is unknown or its fire effect is not kinetic.
        /// </summary>
        private float ResolvePredictedImpactImpulse(FixedString64Bytes definitionId)
        {
            return catalog.TryGetWeapon(definitionId.ToString(), out WeaponDefinition definition) &&
                definition.FireEffect is KineticFireEffectDefinition kinetic
                ? kinetic.ImpactImpulse
                : 0f;
        }

        /// <summary>
        /// For a locally owned automatic projectile, builds a prediction that starts at the local
        /// muzzle and is confirmed to the entity at once, so the shot appears to leave the shown
        /// gun; any ghost visual for the entity is then released.
        /// </summary>
        private bool TrySpawnServerDrivenAutomaticVisual(in Entity projectile, in LocalTransform authoritativeTransform)
        {
            if (weaponPresenter == null ||
                !entityManager.HasComponent<ManualProjectileState>(projectile) ||
                !entityManager.HasComponent<ProjectileSourceWeapon>(projectile) ||
                !entityManager.HasComponent<ProjectileVelocity>(projectile) ||
                !entityManager.HasComponent<ProjectileLifetime>(projectile))
            {
                return false;
            }

            ManualProjectileState shot = entityManager.GetComponentData<ManualProjectileState>(projectile);
            // Manual shots are drawn from their entity instead, and a NetworkId of 0 or less is
            // not taken on.
            if (shot.Enabled != 0 || shot.NetworkId <= 0)
            {
                return false;
            }

            ProjectileSourceWeapon sourceWeapon = entityManager.GetComponentData<ProjectileSourceWeapon>(projectile);
            // If WeaponPresenter cannot resolve the muzzle, the caller goes on to try matching a
            // player-fired prediction.
            if (!weaponPresenter.TryResolveSourceMuzzlePose(
                    sourceWeapon,
                    out Entity predictedSourceWeapon,
                    out _,
                    out float3 muzzlePosition,
                    out quaternion rotation))
            {
                return false;
            }
            // The cap is waived when the entity already holds an active visual, because that
            // visual is released below and swapped for the new one.
            if (activeVisuals.Count + predictedVisuals.Count >= maxVisuals &&
                !activeVisuals.ContainsKey(projectile))
            {
                return false;
            }

            GameObject visual = GetVisual(projectile);
            if (visual == null)
            {
                return false;
            }

            float2 velocity = entityManager.GetComponentData<ProjectileVelocity>(projectile).Value;
            float remainingLifetime = entityManager.GetComponentData<ProjectileLifetime>(projectile).Remaining;
            // Position comes from the local muzzle while rotation, velocity and remaining lifetime
            // come from the authoritative entity.
            var predictedVisual = new PredictedProjectileVisual
            {
                Visual = visual,
                Team = entityManager.GetComponentData<TeamId>(projectile),
                ServerDriven = true,
                Shot = shot,
                State = ClientProjectilePrediction.Create(
                    muzzlePosition,
                    authoritativeTransform.Rotation,
                    velocity,
                    math.max(0f, remainingLifetime),
                    0f,
                    entityManager.HasComponent<CollisionRadius>(projectile)
                        ? entityManager.GetComponentData<CollisionRadius>(projectile).Value
                        : 0f,
                    predictedSourceWeapon,
                    entityManager.GetComponentData<GameplayDefinitionId>(projectile).Value)
            };
            ClientProjectilePredictionState confirmedState = predictedVisual.State;
            // Confirms right away, which is why the confirmation timeout above is 0.
            ClientProjectilePrediction.Confirm(ref confirmedState, projectile, authoritativeTransform.Rotation);
            predictedVisual.State = confirmedState;
            predictedVisuals.Add(predictedVisual);
            // Dictionary.Add throws on a duplicate key; LateUpdate checks predictedVisualsByEntity
            // before calling here, which keeps the entity new.
            predictedVisualsByEntity.Add(projectile, predictedVisual);
            if (activeVisuals.TryGetValue(projectile, out GameObject activeVisual))
            {
                activeVisuals.Remove(projectile);
                ReleaseVisual(activeVisual);
            }
            SetVisualTransform(predictedVisual);
            return true;
        }

        /// <summary>
        /// Pairs a newly seen locally owned projectile with the player-fired prediction that has
        /// the lowest match score, so the prediction keeps drawing the shot and the ghost gets no
        /// visual of its own.
        /// </summary>
        private bool TryMatchPredictedVisual(in Entity projectile, in LocalTransform authoritativeTransform)
        {
            if (!entityManager.HasComponent<ProjectileSourceWeapon>(projectile) ||
                !entityManager.HasComponent<GameplayDefinitionId>(projectile))
            {
                return false;
            }

            ProjectileSourceWeapon sourceWeapon = entityManager.GetComponentData<ProjectileSourceWeapon>(projectile);
            // The source weapon is found through the owner's LinkedEntityGroup; if it cannot be
            // resolved no match is tried.
            if (!ProjectileSourceWeaponResolver.TryResolve(entityManager, sourceWeapon, out Entity weapon))
            {
                return false;
            }

            FixedString64Bytes definitionId = entityManager.GetComponentData<GameplayDefinitionId>(projectile).Value;
            int bestIndex = -1;
            float bestScore = float.MaxValue;
            for (int index = 0; index < predictedVisuals.Count; index++)
            {
                PredictedProjectileVisual candidate = predictedVisuals[index];
                if (candidate.ServerDriven)
                {
                    continue;
                }
                // Candidates that TryCalculateMatchScore rejects are skipped; a lower score wins
                // and ties keep the earlier entry.
                if (!ClientProjectilePrediction.TryCalculateMatchScore(
                    candidate.State,
                    authoritativeTransform.Position,
                    authoritativeTransform.Rotation,
                    weapon,
                    definitionId,
                    out float score) ||
                    score >= bestScore)
                {
                    continue;
                }

                bestIndex = index;
                bestScore = score;
            }

            if (bestIndex < 0)
            {
                return false;
            }

            PredictedProjectileVisual predictedVisual = predictedVisuals[bestIndex];
            ClientProjectilePredictionState confirmedState = predictedVisual.State;
            ClientProjectilePrediction.Confirm(ref confirmedState, projectile, authoritativeTransform.Rotation);
            predictedVisual.State = confirmedState;
            // If the prediction already showed its impact, the ghost is suppressed and the entry
            // dropped, so neither a second visual nor a second hit appears.
            if (predictedVisual.ImpactShown)
            {
                suppressedLocalProjectiles.Add(projectile);
                predictedVisuals.RemoveAt(bestIndex);
                if (activeVisuals.TryGetValue(projectile, out GameObject confirmedImpactVisual))
                {
                    activeVisuals.Remove(projectile);
                    ReleaseVisual(confirmedImpactVisual);
                }
                return true;
            }
            // Linking the entity makes LateUpdate skip it on later frames while the prediction
            // keeps drawing it.
            predictedVisualsByEntity.Add(projectile, predictedVisual);
            SetVisualTransform(predictedVisual);

            if (activeVisuals.TryGetValue(projectile, out GameObject authoritativeVisual))
            {
                activeVisuals.Remove(projectile);
                ReleaseVisual(authoritativeVisual);
            }
            return true;
        }

        /// <summary>
        /// Visual is null once an impact was shown, so nothing is moved then.
        /// </summary>
        private static void SetVisualTransform(PredictedProjectileVisual predictedVisual)
        {
            if (predictedVisual.Visual == null)
            {
                return;
            }

            ClientProjectilePredictionState state = predictedVisual.State;
            PresentationTransform.ApplyWorldPosePreservingDepth(
                predictedVisual.Visual.transform,
                state.Position,
                state.Rotation);
        }

        /// <summary>
        /// Drops the visual of any entity that was destroyed or no longer matches the projectile
        /// query, collecting keys first and removing after enumeration.
        /// </summary>
        private void ReleaseStaleVisuals()
        {
            staleEntities.Clear();
            foreach (KeyValuePair<Entity, GameObject> visual in activeVisuals)
            {
                if (!entityManager.Exists(visual.Key) ||
                    !entityManager.HasComponent<ProjectileTag>(visual.Key) ||
                    !entityManager.HasComponent<GameplayDefinitionId>(visual.Key) ||
                    !entityManager.HasComponent<LocalTransform>(visual.Key))
                {
                    staleEntities.Add(visual.Key);
                }
            }

            for (int index = 0; index < staleEntities.Count; index++)
            {
                Entity projectile = staleEntities[index];
                GameObject visual = activeVisuals[projectile];
                activeVisuals.Remove(projectile);
                ReleaseVisual(visual);
            }
        }

        /// <summary>
        /// Suppression ends once the entity is destroyed or stops being a projectile, so the set
        /// does not grow without bound.
        /// </summary>
        private void ReleaseStaleSuppressedProjectiles()
        {
            staleSuppressedProjectiles.Clear();
            foreach (Entity projectile in suppressedLocalProjectiles)
            {
                if (!entityManager.Exists(projectile) || !entityManager.HasComponent<ProjectileTag>(projectile))
                {
                    staleSuppressedProjectiles.Add(projectile);
                }
            }

            for (int index = 0; index < staleSuppressedProjectiles.Count; index++)
            {
                suppressedLocalProjectiles.Remove(staleSuppressedProjectiles[index]);
            }
        }

        /// <summary>
        /// Returns null when the definition id is not in the catalog or the team has no palette.
        /// </summary>
        private GameObject GetVisual(Entity projectile)
        {
            GameplayDefinitionId definitionId = entityManager.GetComponentData<GameplayDefinitionId>(projectile);
            string definitionKey = definitionId.Value.ToString();
            TeamId team = entityManager.GetComponentData<TeamId>(projectile);
            if (!catalog.TryGetWeapon(definitionKey, out WeaponDefinition definition) ||
                !teamPresentation.TryGetPalette(team, out TeamVisualPalette palette))
            {
                return null;
            }

            return GetVisual(definition, team, palette);
        }

        /// <summary>
        /// Only kinetic fire effects have a projectile prefab; any other effect yields no visual.
        /// </summary>
        private GameObject GetVisual(WeaponDefinition definition, TeamId team, TeamVisualPalette palette)
        {
            if (definition == null || definition.FireEffect is not KineticFireEffectDefinition kinetic)
            {
                return null;
            }

            return GetVisual(kinetic.ProjectilePrefab, team, palette);
        }

        /// <summary>
        /// The pool key pairs prefab and team, so a reused instance always carries the palette it
        /// was configured with at creation.
        /// </summary>
        private GameObject GetVisual(GameObject prefab, TeamId team, TeamVisualPalette palette)
        {
            if (prefab == null)
            {
                return null;
            }

            var poolKey = new TeamVfxPoolKey(prefab, team);
            if (!pooledVisuals.TryGetValue(poolKey, out Stack<GameObject> pool))
            {
                pool = new Stack<GameObject>();
                pooledVisuals.Add(poolKey, pool);
            }

            GameObject visual = null;
            // Skips pooled entries that compare equal to null, as Unity objects destroyed
            // elsewhere do.
            while (pool.Count > 0 && visual == null)
            {
                visual = pool.Pop();
            }

            if (visual == null)
            {
                // New instances are attached to the arena, renamed, given the team palette once,
                // and recorded in sourcePrefabs so they can return to this pool.
                visual = Instantiate(prefab);
                ClientSceneFlowController.AttachArenaVisual(visual);
                visual.name = prefab.name + " Presentation";
                TeamVfxBinding.Configure(visual, palette);
                sourcePrefabs.Add(visual, poolKey);
            }

            visual.SetActive(true);
            return visual;
        }

        /// <summary>
        /// Deactivates the visual and pools it when its key and pool are known; otherwise it is
        /// destroyed.
        /// </summary>
        private void ReleaseVisual(GameObject visual)
        {
            if (visual == null)
            {
                return;
            }

            visual.SetActive(false);
            // After OnDestroy clears both dictionaries every later release destroys the object
            // instead of pooling it.
            if (sourcePrefabs.TryGetValue(visual, out TeamVfxPoolKey source) && pooledVisuals.TryGetValue(source, out Stack<GameObject> pool))
            {
                pool.Push(visual);
            }
            else
            {
                Destroy(visual);
            }
        }

        /// <summary>
        /// Returns every drawn visual to its pool and clears all tracking state; the pools
        /// themselves are kept for reuse.
        /// </summary>
        private void ReleaseAllActiveVisuals()
        {
            foreach (GameObject visual in activeVisuals.Values)
            {
                ReleaseVisual(visual);
            }

            activeVisuals.Clear();
            for (int index = 0; index < predictedVisuals.Count; index++)
            {
                ReleaseVisual(predictedVisuals[index].Visual);
            }
            predictedVisuals.Clear();
            predictedVisualsByEntity.Clear();
            suppressedLocalProjectiles.Clear();
            staleSuppressedProjectiles.Clear();
            observedManualHits.Clear();
        }

        /// <summary>
        /// Disabling drops all tracking, so after re-enabling, live entities get fresh visuals on
        /// the next LateUpdate.
        /// </summary>
        private void OnDisable()
        {
            ReleaseAllActiveVisuals();
        }

        /// <summary>
        /// Pooled objects are destroyed here; queries are disposed only if Start created them and
        /// the world is still alive.
        /// </summary>
        private void OnDestroy()
        {
            ReleaseAllActiveVisuals();
            foreach (Stack<GameObject> pool in pooledVisuals.Values)
            {
                foreach (GameObject visual in pool)
                {
                    if (visual != null)
                    {
                        Destroy(visual);
                    }
                }
            }
            pooledVisuals.Clear();
            sourcePrefabs.Clear();

            if (projectileQueryCreated && world != null && world.IsCreated)
            {
                projectileQuery.Dispose();
                physicsWorldQuery.Dispose();
                interactionRulesQuery.Dispose();
                networkTimeQuery.Dispose();
                tickRateQuery.Dispose();
            }
            projectileQueryCreated = false;
        }
    }
}
