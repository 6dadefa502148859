/*
 * Drives GameObject presentations for ECS ships that the local client does not own, and for
 * defense drones, reading their simulated pose each LateUpdate from the default client world. Each
 * entity gets one view, created the first time it is seen from a catalog prefab and tracked in a
 * dictionary with an engine feedback component and its own smoothing state. Views that were not
 * refreshed in the current frame are torn down. Remote player ships pass through
 * RemoteShipPoseSmoothing, a critically damped spring that follows the authoritative pose, while
 * warp curves and drones are applied directly. Start must succeed for LateUpdate to run, and
 * OnDestroy releases the views and the entity queries.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Детерминированно нормализует только переменный интервал LateUpdate.
    /// Remote server pose остаётся без фиксированного display-buffer delay.
    /// Jump/teleport, плохой frame time или extrapolation gap принудительно
    /// прилипают к полученной авторитетной позе без motion lag.
    /// </summary>
    public struct RemoteShipPoseSmoothing
    {
        /// <summary>
        /// Spring stiffness in 1/s. At 60 fps the per-frame decay factor is exp(-28/60) ≈ 0.63 for
        /// position and exp(-32/60) ≈ 0.59 for rotation.
        /// </summary>
        private const float PositionResponse = 28f;
        private const float RotationResponse = 32f;
        /// <summary>
        /// Frame times above 0.1 s, or not positive, are not integrated; Step snaps to the target
        /// instead.
        /// </summary>
        private const float MaximumFrameSeconds = 0.1f;
        /// <summary>
        /// Degrees: a target turn larger than this between two steps is treated as a teleport and
        /// resets the smoother.
        /// </summary>
        private const float MaximumRotationStep = 90f;
        /// <summary>
        /// Degrees the rendered angle may lead or trail the target after each step.
        /// </summary>
        private const float MaximumRotationError = 25f;

        /// <summary>
        /// Target pose from the previous Step. The spring state is measured relative to it, and its
        /// difference to the new target gives the estimated target velocity.
        /// </summary>
        private Vector2 previousTargetPosition;
        /// <summary>
        /// Rendered 2D position and its velocity, integrated by Step; only x and y are smoothed.
        /// </summary>
        private Vector2 position;
        private Vector2 velocity;
        private float previousTargetAngle;
        /// <summary>
        /// Rendered z angle in degrees and its angular velocity in degrees per second.
        /// </summary>
        private float angle;
        private float angularVelocity;
        /// <summary>
        /// Depth is copied from each target without smoothing.
        /// </summary>
        private float depth;
        /// <summary>
        /// False until the first Reset, so a default-constructed struct resets on its first Step.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Recombines the smoothed xy with the latest target depth.
        /// </summary>
        public Vector3 Position => new Vector3(position.x, position.y, depth);

        public Quaternion Rotation => Quaternion.Euler(0f, 0f, angle);

        /// <summary>
        /// Snaps the rendered pose onto the target and zeroes both velocities. eulerAngles.z yields
        /// an angle in [0, 360), and later math uses DeltaAngle, so the wrap does not matter.
        /// </summary>
        public void Reset(Vector3 targetPosition, Quaternion targetRotation)
        {
            previousTargetPosition = new Vector2(targetPosition.x, targetPosition.y);
            position = previousTargetPosition;
            velocity = Vector2.zero;
            previousTargetAngle = targetRotation.eulerAngles.z;
            angle = previousTargetAngle;
            angularVelocity = 0f;
            depth = targetPosition.z;
            initialized = true;
        }

        public void Step(
            Vector3 targetPosition,
            Quaternion targetRotation,
            float frameSeconds,
            float collisionRadius)
        {
            var target = new Vector2(targetPosition.x, targetPosition.y);
            var targetAngle = targetRotation.eulerAngles.z;
            // The teleport threshold grows with ship size but never drops below 1.5 units. A
            // radius of 2 gives 3 units, so a target jump of more than 3 units in one step resets.
            var resetDistance = math.max(1.5f, collisionRadius * 1.5f);

            // Each of these cases snaps instead of smoothing, so a jump, a turn of more than 90°,
            // an uninitialized state or an unusable frame time never produces trailing motion.
            if ((target - previousTargetPosition).sqrMagnitude > resetDistance * resetDistance ||
                Mathf.Abs(Mathf.DeltaAngle(previousTargetAngle, targetAngle)) > MaximumRotationStep ||
                !initialized ||
                frameSeconds <= 0f ||
                frameSeconds > MaximumFrameSeconds)
            {
                Reset(targetPosition, targetRotation);
                return;
            }

            // Target velocity is estimated from the last two targets. Working in a frame that
            // moves with the target lets the spring act only on the error.
            var targetVelocity = (target - previousTargetPosition) / frameSeconds;
            var offset = position - previousTargetPosition;
            var velocityError = velocity - targetVelocity;

            // Closed-form critically damped spring with w = PositionResponse. For offset x0,
            // relative velocity v0 and step t, the new offset is (x0 + (v0 + w·x0)·t)·e^(-w·t) and
            // the new relative velocity is (v0 - w·(v0 + w·x0)·t)·e^(-w·t). Example at 1/60 s with
            // x0 = 0.2 and v0 = 0: moveToEquilibrium ≈ 0.093, decay ≈ 0.63, new offset ≈ 0.184 and
            // relative velocity ≈ -1.64 units/s.
            var decay = Mathf.Exp(-PositionResponse * frameSeconds);
            var moveToEquilibrium = (velocityError + PositionResponse * offset) * frameSeconds;
            var frameOffset = (offset + moveToEquilibrium) * decay;
            // The offset was measured from the previous target, which advanced by targetVelocity·t
            // to become the new target, so adding the offset to the new target completes the
            // moving frame.
            var nextPosition = target + frameOffset;
            var nextVelocity = targetVelocity + (velocityError - PositionResponse * moveToEquilibrium) * decay;
            // Lag is capped at half the collision radius, and at least 0.5 units. Beyond the cap
            // the offset keeps its direction at that length, and the relative velocity is dropped
            // so the view moves with the target.
            var maximumLag = math.max(0.5f, collisionRadius * 0.5f);
            if (frameOffset.sqrMagnitude > maximumLag * maximumLag)
            {
                nextPosition = target + frameOffset.normalized * maximumLag;
                nextVelocity = targetVelocity;
            }

            position = nextPosition;
            velocity = nextVelocity;

            // Rotation uses the same spring with RotationResponse. DeltaAngle keeps both the
            // target turn and the current error in the signed range -180 to 180 degrees, so
            // crossing 0/360 does not read as a full turn.
            var targetAngularVelocity = Mathf.DeltaAngle(previousTargetAngle, targetAngle) / frameSeconds;
            var angleError = Mathf.DeltaAngle(previousTargetAngle, angle);
            var angularVelocityError = angularVelocity - targetAngularVelocity;

            // Тот же settling применяется к повороту, чтобы касания
            // и столкновения не оставляли отдельный скачок rendered orientation.
            var rotationDecay = Mathf.Exp(-RotationResponse * frameSeconds);
            var rotationMoveToEquilibrium = (angularVelocityError + RotationResponse * angleError) * frameSeconds;
            var frameError = (angleError + rotationMoveToEquilibrium) * rotationDecay;
            // Only the angle is clamped to ±25° around the target; the angular velocity keeps its
            // spring value.
            angle = targetAngle + Mathf.Clamp(frameError, -MaximumRotationError, MaximumRotationError);
            angularVelocity = targetAngularVelocity + (angularVelocityError - RotationResponse * rotationMoveToEquilibrium) * rotationDecay;

            // Stored last so the next Step measures velocity and offsets from this target.
            previousTargetPosition = target;
            previousTargetAngle = targetAngle;
            depth = targetPosition.z;
        }
    }

    /// <summary>
    /// Execution order 0 runs this LateUpdate before ResourcePickupPresenter, which uses 100.
    /// </summary>
    [DefaultExecutionOrder(0)]
    public sealed class RemoteShipPresenter : MonoBehaviour
    {
        /// <summary>
        /// Supplies ship definitions by id, the defense drone prefab through GameField, and
        /// MovementTuning for engine feedback.
        /// </summary>
        [SerializeField] private GameBalanceCatalog catalog;
        [Tooltip("Scene-scoped audio director для двигателей удалённых кораблей.")]
        [SerializeField] private AudioDirector audioDirector;

        /// <summary>
        /// One view per entity; this key set decides which entities currently have a presentation.
        /// </summary>
        private readonly Dictionary<Entity, ViewState> views = new Dictionary<Entity, ViewState>();
        private World world;
        private EntityManager entityManager;
        private EntityQuery ships;
        private EntityQuery defenseDrones;
        private GameObject defenseDronePrefab;
        private ShipDefinition defenseDroneMovementDefinition;
        /// <summary>
        /// Incremented once per LateUpdate. UpdateView stamps it on each view it touches, and a
        /// view with an older stamp is treated as gone.
        /// </summary>
        private int presentationFrame;
        /// <summary>
        /// Lets OnDestroy dispose the queries only when Start actually created them.
        /// </summary>
        private bool queryCreated;

        private void Start()
        {
            world = World.DefaultGameObjectInjectionWorld;
            // Outside a client world, or without a catalog or audio director, the component
            // disables itself, so LateUpdate never runs and the queries are never created.
            if (!NetworkWorldSelection.IsClientWorld(world) || catalog == null || audioDirector == null)
            {
                enabled = false;
                return;
            }

            entityManager = world.EntityManager;
            // Ships must carry owner, definition id, thrust, warp entry state and transform to be
            // found by this query at all.
            ships = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ShipTag>(),
                ComponentType.ReadOnly<Unity.NetCode.GhostOwner>(),
                ComponentType.ReadOnly<GameplayDefinitionId>(),
                ComponentType.ReadOnly<ShipThrustState>(),
                ComponentType.ReadOnly<WarpEntryState>(),
                ComponentType.ReadOnly<LocalTransform>());
            defenseDrones = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<DefenseDroneTag>(),
                ComponentType.ReadOnly<ShipThrustState>(),
                ComponentType.ReadOnly<LocalTransform>());
            // A missing GameField, prefab or DefenseDroneAuthoring leaves these null, which turns
            // off drone presentation in UpdateDefenseDrones.
            defenseDronePrefab = catalog.GameField != null ? catalog.GameField.DefenseDronePrefab : null;
            var droneAuthoring = defenseDronePrefab != null
                ? defenseDronePrefab.GetComponent<DefenseDroneAuthoring>()
                : null;
            defenseDroneMovementDefinition = droneAuthoring != null
                ? droneAuthoring.MovementDefinition
                : null;
            queryCreated = true;
        }

        private void LateUpdate()
        {
            if (world == null || !world.IsCreated)
            {
                return;
            }

            // The updates must run before the stale check, since only UpdateView refreshes
            // LastSeenFrame.
            presentationFrame++;
            UpdatePlayerShips();
            UpdateDefenseDrones();
            CollectStaleViews();
            // Stale views are removed in a second pass because the dictionary cannot change while
            // CollectStaleViews enumerates it. Each removal drops the entity's warp presentation
            // state, stops engine feedback and destroys the GameObject.
            foreach (var entity in staleEntities)
            {
                ClientWarpPresentationController.Forget(entity);
                var state = views[entity];
                state.EngineFeedback.Shutdown();
                Object.Destroy(state.View);
                views.Remove(entity);
            }
        }

        private void UpdatePlayerShips()
        {
            using var entities = ships.ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                // Skips the ship whose GhostOwnerIsLocal is present and enabled; a ghost with that
                // component disabled is treated as remote.
                if (!entityManager.HasComponent<GhostOwnerIsLocal>(entity) ||
                    !entityManager.IsComponentEnabled<GhostOwnerIsLocal>(entity))
                {
                    // When no view exists and creation fails (unknown definition or no prefab),
                    // the entity gets no view this frame and creation is retried next frame. The
                    // definition lookup itself is cached.
                    if (views.TryGetValue(entity, out var state) || TryCreatePlayerView(entity, out state))
                    {
                        UpdateView(entity, state, smoothRemoteShip: true);
                    }
                }
            }
        }

        private void UpdateDefenseDrones()
        {
            if (defenseDronePrefab == null || defenseDroneMovementDefinition == null)
            {
                return;
            }

            using var entities = defenseDrones.ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                if (!views.TryGetValue(entity, out var state))
                {
                    state = CreateView(entity, defenseDronePrefab, defenseDroneMovementDefinition, defenseDronePrefab.name);
                }
                // Drones skip pose smoothing and follow the simulated pose directly.
                UpdateView(entity, state, smoothRemoteShip: false);
            }
        }

        /// <summary>
        /// Resolves the ship's definition from its GameplayDefinitionId and builds a view from that
        /// definition's prefab. Returns false with a null state when either the definition or the
        /// prefab is missing.
        /// </summary>
        private bool TryCreatePlayerView(Entity entity, out ViewState state)
        {
            var definitionId = entityManager.GetComponentData<GameplayDefinitionId>(entity)
                .Value;
            if (!TryGetShipDefinition(definitionId, out var definition) || definition.Prefab == null)
            {
                state = null;
                return false;
            }

            state = CreateView(entity, definition.Prefab, definition, definition.name);
            return true;
        }

        /// <summary>
        /// Caches catalog lookups by id, including misses stored as null, so an unknown id queries
        /// the catalog only once.
        /// </summary>
        private readonly Dictionary<FixedString64Bytes, ShipDefinition> shipDefinitions = new Dictionary<FixedString64Bytes, ShipDefinition>();
        private bool TryGetShipDefinition(FixedString64Bytes definitionId, out ShipDefinition definition)
        {
            if (shipDefinitions.TryGetValue(definitionId, out definition))
            {
                return definition != null;
            }

            // The catalog result is cached whatever it is; the call's return value is ignored, and
            // definition alone decides success.
            catalog.TryGetShip(definitionId.ToString(), out definition);
            shipDefinitions.Add(definitionId, definition);
            return definition != null;
        }

        /// <summary>
        /// Builds and registers a view: it places a prefab instance at the entity's current pose,
        /// attaches engine feedback, and seeds the smoother so the first Step continues from this
        /// pose rather than resetting.
        /// </summary>
        private ViewState CreateView(
            Entity entity,
            GameObject prefab,
            ShipDefinition movementDefinition,
            string viewName)
        {
            var worldTransform = PhysicsPresentationTransform.Read(entityManager, entity);
            var presentation = Object.Instantiate(prefab);
            ClientSceneFlowController.AttachArenaVisual(presentation);
            presentation.name = viewName + " Remote Presentation";
            ShipPresentationView.Prepare(presentation, entity);

            PresentationTransform.ApplyWorldPosePreservingDepth(
                presentation.transform,
                worldTransform.Position,
                worldTransform.Rotation);

            // Without an EngineAudioCue the handle stays Invalid and is still handed to the
            // feedback view. With a cue, the loop is keyed by the entity's hash and parented to
            // the view's transform.
            var audioHandle = AudioPlaybackHandle.Invalid;
            if (movementDefinition.EngineAudioCue != null)
            {
                audioHandle = audioDirector.StartLoop(
                    movementDefinition.EngineAudioCue,
                    worldTransform.Position,
                    entity.GetHashCode(),
                    presentation.transform);
            }

            var engineFeedback = presentation.AddComponent<ShipEngineFeedbackView>();
            engineFeedback.Initialize(
                audioDirector,
                audioHandle,
                catalog.MovementTuning);
            var state = new ViewState(presentation, engineFeedback);
            state.PoseSmoothing.Reset(worldTransform.Position, worldTransform.Rotation);
            // Registering here lets both creation paths return a state that later frames find
            // through views.
            views.Add(entity, state);
            return state;
        }

        private void UpdateView(Entity entity, ViewState state, bool smoothRemoteShip)
        {
            // During an active warp only the xy position is replaced by the warp presentation; z
            // and rotation still come from the physics pose.
            var worldTransform = PhysicsPresentationTransform.Read(entityManager, entity);
            Vector3 position = worldTransform.Position;
            var warping = false;
            // Warp presentation is evaluated only while the entity has WarpEntryState and is not
            // in an enabled terminal state; otherwise the cached warp state for the entity is
            // forgotten.
            if (entityManager.HasComponent<WarpEntryState>(entity) &&
                (!entityManager.HasComponent<ShipTerminalState>(entity) ||
                 !entityManager.IsComponentEnabled<ShipTerminalState>(entity)))
            {
                var warpEntry = entityManager.GetComponentData<WarpEntryState>(entity);
                // warping is true only when evaluation succeeds and its phase has not reached
                // Complete.
                warping = ClientWarpPresentationController.TryEvaluate(
                    entity,
                    in warpEntry,
                    false,
                    worldTransform.Position.xy,
                    out var presentation) &&
                    presentation.Phase != ClientWarpPresentationPhase.Complete;
                position = new Vector3(presentation.Position.x, presentation.Position.y, worldTransform.Position.z);
            }
            else
            {
                ClientWarpPresentationController.Forget(entity);
            }

            Quaternion rotation = worldTransform.Rotation;
            if (smoothRemoteShip)
            {
                // Authored warp curve уже является детерминированным смещением.
                // Обычное spring-smoothing не накладывается на него, чтобы пользователь
                // не видел повторную интерполяцию в районе телепорта.
                if (warping || state.WasWarping)
                {
                    state.PoseSmoothing.Reset(position, rotation);
                }
                else
                {
                    // Entities without CollisionRadius use radius 1, which gives the minimum
                    // thresholds: 1.5 units for a reset and 0.5 units of lag.
                    var collisionRadius = entityManager.HasComponent<CollisionRadius>(entity)
                        ? entityManager.GetComponentData<CollisionRadius>(entity).Value
                        : 1f;
                    state.PoseSmoothing.Step(position, rotation, Time.deltaTime, collisionRadius);
                }
                position = state.PoseSmoothing.Position;
                rotation = state.PoseSmoothing.Rotation;
            }
            state.WasWarping = warping;

            PresentationTransform.ApplyWorldPosePreservingDepth(state.View.transform, position, rotation);
            var thrust = entityManager.GetComponentData<ShipThrustState>(entity);
            // Feedback receives the replicated thrust and the frame delta for drones and ships
            // alike.
            state.EngineFeedback.UpdateFeedback(thrust, Time.deltaTime);
            state.LastSeenFrame = presentationFrame;
        }

        private readonly List<Entity> staleEntities = new List<Entity>();
        private void CollectStaleViews()
        {
            staleEntities.Clear();
            foreach (var pair in views)
            {
                if (pair.Value.LastSeenFrame != presentationFrame)
                {
                    staleEntities.Add(pair.Key);
                }
            }
        }

        private void OnDestroy()
        {
            foreach (var state in views.Values)
            {
                state.EngineFeedback.Shutdown();
                // Views already destroyed elsewhere compare equal to null under Unity's overloaded
                // equality and are not destroyed again.
                if (state.View != null)
                {
                    Object.Destroy(state.View);
                }
            }
            views.Clear();
            shipDefinitions.Clear();

            // The queries belong to the world and are disposed only while it still exists.
            if (queryCreated && world != null && world.IsCreated)
            {
                ships.Dispose();
                defenseDrones.Dispose();
            }
            queryCreated = false;
        }

        /// <summary>
        /// Mutable per-entity record held by reference in views, so changes made through it persist
        /// without writing back to the dictionary.
        /// </summary>
        private sealed class ViewState
        {
            public ViewState(GameObject view, ShipEngineFeedbackView engineFeedback)
            {
                View = view;
                EngineFeedback = engineFeedback;
            }

            public GameObject View { get; }
            public ShipEngineFeedbackView EngineFeedback { get; }
            public int LastSeenFrame { get; set; }
            /// <summary>
            /// This must stay a field, not a property, so calls such as PoseSmoothing.Step mutate
            /// the stored struct. As a property they would act on a copy, and the smoothing state
            /// would never advance.
            /// </summary>
            public RemoteShipPoseSmoothing PoseSmoothing;
            public bool WasWarping;
        }
    }
}
