/*
 * Presents the local player's ship from the client ECS world and keeps the follow camera on it.
 * Start checks for a client world and the required serialized references, disabling itself on any
 * failure, then builds the ship and connection queries. Update reads new ship-selection results so
 * binding prefers the expected definition, and primes the camera once per ship for a warp arrival.
 * LateUpdate binds the ship, builds its view, filters the physics pose through a stabilizer (more
 * strongly for a few frames after a nearby asteroid is destroyed), resolves the warp arrival
 * position, then moves itself, the view and the camera. When no ship is bound, the view is
 * released and all smoothing state is reset.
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
    [DefaultExecutionOrder(-100)]
    public sealed partial class PlayerShipPresenter : MonoBehaviour
    {
        /// <summary>
        /// Warp progress up to which ShouldPrimeCamera still reports true: a progress of 0.15 gives
        /// true, 0.25 gives false.
        /// </summary>
        private const float MaxInitialWarpObservationProgress = 0.2f;
        /// <summary>
        /// Frame counts loaded when an asteroid is destroyed near the ship; LateUpdate counts each
        /// down by one per frame, so the stabilizer gets the outlier-hold flag for 12 frames and
        /// correction smoothing for 36.
        /// </summary>
        private const int AsteroidDestructionOutlierHoldFrames = 12;
        private const int AsteroidDestructionCorrectionSmoothingFrames = 36;

        [SerializeField] private GameBalanceCatalog catalog;
        [Tooltip("Scene-scoped audio director для двигателя локального корабля.")]
        [SerializeField] private AudioDirector audioDirector;
        [Tooltip("Follow-камера, которая получает размер обзора текущего корпуса локального игрока.")]
        [SerializeField] private CameraFollow2D cameraFollow;

        private World world;
        private EntityManager entityManager;
        private Entity shipEntity = Entity.Null;
        /// <summary>
        /// Ship for which camera priming already ran, so the snap happens at most once per bound
        /// ship.
        /// </summary>
        private Entity cameraPrimedShip = Entity.Null;
        private EntityQuery shipQuery;
        private EntityQuery connectionQuery;
        private PresentationRendererVisibility rendererVisibility;
        private GameObject view;
        private FixedString64Bytes viewDefinitionId;
        private FixedStringDefinitionCache<ShipDefinition> definitionCache;
        /// <summary>
        /// Marks viewDefinitionId as holding a value; it is set even when the definition has no
        /// prefab, so an unknown definition is not looked up again every frame until the id
        /// changes.
        /// </summary>
        private bool hasViewDefinitionId;
        /// <summary>
        /// Filled only from accepted selection results and passed to LocalShipSelection.TrySelect
        /// to steer which local ship is bound.
        /// </summary>
        private FixedString64Bytes expectedDefinitionId;
        /// <summary>
        /// Sequence of the last selection result read, so each result is handled once; a sequence
        /// of 0 is ignored.
        /// </summary>
        private uint lastSelectionSequence;
        private ShipEngineFeedbackView engineFeedback;
        private LocalShipPresentationStabilizer presentationStabilizer;
        private int presentationOutlierHoldFrames;
        private int presentationCorrectionSmoothingFrames;
        /// <summary>
        /// Set only after both queries exist, so binding and query disposal never touch uncreated
        /// queries when Start returned early.
        /// </summary>
        private bool shipQueryCreated;

        /// <summary>
        /// Falls back to the presenter's own transform while no view exists.
        /// </summary>
        internal Transform PresentationCameraTarget =>
            view != null ? view.transform : transform;

        private void Start()
        {
            rendererVisibility = new PresentationRendererVisibility(gameObject);
            // The presenter object's own renderers, captured here, are hidden for its whole
            // lifetime.
            rendererVisibility.SetVisible(false);

            world = World.DefaultGameObjectInjectionWorld;
            // A non-client world disables the presenter; the error is logged only when the world
            // is missing or not created.
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                if (world == null || !world.IsCreated)
                {
                    Debug.LogError("PlayerShipPresenter requires the default ECS World.", this);
                }
                enabled = false;
                return;
            }

            if (catalog == null)
            {
                Debug.LogError("PlayerShipPresenter requires a GameBalanceCatalog.", this);
                enabled = false;
                return;
            }
            definitionCache = new FixedStringDefinitionCache<ShipDefinition>(ResolveDefinition);

            if (audioDirector == null)
            {
                Debug.LogError("PlayerShipPresenter requires an AudioDirector.", this);
                enabled = false;
                return;
            }
            if (cameraFollow == null)
            {
                Debug.LogError("PlayerShipPresenter requires a CameraFollow2D.", this);
                enabled = false;
                return;
            }

            entityManager = world.EntityManager;
            // A ship missing any one of these seven components is not matched, so it cannot be
            // bound.
            shipQuery = entityManager.CreateEntityQuery(new ComponentType[]
            {
                ComponentType.ReadOnly<ShipTag>(),
                ComponentType.ReadOnly<GhostOwnerIsLocal>(),
                ComponentType.ReadOnly<GameplayDefinitionId>(),
                ComponentType.ReadOnly<ShipViewSize>(),
                ComponentType.ReadOnly<ShipThrustState>(),
                ComponentType.ReadOnly<WarpEntryState>(),
                ComponentType.ReadOnly<LocalTransform>()
            });
            connectionQuery = entityManager.CreateEntityQuery(new ComponentType[]
            {
                ComponentType.ReadOnly<NetworkId>(),
                ComponentType.ReadOnly<NetworkStreamInGame>()
            });
            shipQueryCreated = true;
        }

        private void LateUpdate()
        {
            if (!TryBindShip())
            {
                // With no ship, camera smoothing suppression, the stabilizer and both guard
                // countdowns are reset and the view destroyed, so the next ship starts from a
                // clean state.
                cameraFollow.SetFollowSmoothingSuppressed(false);
                presentationStabilizer.Reset();
                presentationOutlierHoldFrames = 0;
                presentationCorrectionSmoothingFrames = 0;
                ReleaseView();
                return;
            }
            // Also run here so the camera snap happens on the first frame a ship is bound, even if
            // Update did not bind it first.
            PrimeCameraForInitialWarp();

            FixedString64Bytes definitionId =
                entityManager.GetComponentData<GameplayDefinitionId>(shipEntity).Value;
            EnsureView(definitionId);

            // This local shadows Component.transform, which is why the presenter's own transform
            // is reached through base.transform further down.
            LocalTransform transform = PhysicsPresentationTransform.Read(entityManager, shipEntity);
            // A ship without CollisionRadius is treated as radius 1 for the asteroid guard and the
            // stabilizer.
            float shipRadius = entityManager.HasComponent<CollisionRadius>(shipEntity)
                ? entityManager.GetComponentData<CollisionRadius>(shipEntity).Value
                : 1f;
            // Checked before filtering so a destruction seen this frame already affects this
            // frame's filter.
            ObserveNearbyAsteroidDestruction(transform.Position, shipRadius);
            float3 observedVelocity = entityManager.HasComponent<PhysicsVelocity>(shipEntity)
                ? entityManager.GetComponentData<PhysicsVelocity>(shipEntity).Linear
                : float3.zero;
            // Counters are read before being decremented, so a value of 12 set this frame yields
            // 12 frames with the flag on, for values 12 down to 1.
            int outlierHold = presentationOutlierHoldFrames;
            int correctionSmoothing = presentationCorrectionSmoothingFrames;
            // Uses unscaled time, so stabilization is independent of Time.timeScale, unlike the
            // engine feedback below.
            transform = presentationStabilizer.Filter(
                transform,
                observedVelocity,
                Time.unscaledDeltaTime,
                shipRadius,
                outlierHold > 0,
                correctionSmoothing > 0);
            if (presentationOutlierHoldFrames > 0)
            {
                presentationOutlierHoldFrames--;
            }
            if (presentationCorrectionSmoothingFrames > 0)
            {
                presentationCorrectionSmoothingFrames--;
            }
            WarpEntryState arrival =
                entityManager.GetComponentData<WarpEntryState>(shipEntity);
            ClientWarpPresentationSnapshot warp;
            // Warp arrival is evaluated only while ShipTerminalState is absent or disabled; a
            // terminal ship drops its warp cache and is shown as a completed warp at the filtered
            // position.
            if (!(entityManager.HasComponent<ShipTerminalState>(shipEntity) &&
                  entityManager.IsComponentEnabled<ShipTerminalState>(shipEntity)))
            {
                ClientWarpPresentationController.TryEvaluate(
                    shipEntity,
                    arrival,
                    true,
                    transform.Position.xy,
                    out warp);
            }
            else
            {
                ClientWarpPresentationController.Forget(shipEntity);
                warp = new ClientWarpPresentationSnapshot(
                    ClientWarpPresentationPhase.Complete,
                    transform.Position.xy,
                    1f);
            }
            // X and Y come from the warp snapshot, Z from the filtered pose, so warp never changes
            // depth.
            Vector3 worldPosition = new Vector3(
                warp.Position.x,
                warp.Position.y,
                transform.Position.z);
            // Camera smoothing is suppressed exactly while the warp snapshot blocks gameplay.
            cameraFollow.SetFollowSmoothingSuppressed(warp.BlocksGameplay);

            ShipViewSize viewSize = entityManager.GetComponentData<ShipViewSize>(shipEntity);
            cameraFollow.SetViewHalfHeight(viewSize.Value);

            base.transform.SetPositionAndRotation(worldPosition, transform.Rotation);

            // The view is null when the definition is unknown or has no prefab; then only the
            // presenter moves and no engine feedback runs.
            if (view != null)
            {
                PresentationTransform.ApplyWorldPosePreservingDepth(
                    view.transform,
                    worldPosition,
                    transform.Rotation);
                ShipThrustState thrust =
                    entityManager.GetComponentData<ShipThrustState>(shipEntity);
                engineFeedback.UpdateFeedback(thrust, Time.deltaTime);
            }
        }

        private void Update()
        {
            // Selection results are read before binding so an accepted selection steers binding in
            // the same frame.
            ObserveShipSelectionResult();
            if (TryBindShip())
            {
                PrimeCameraForInitialWarp();
            }
        }

        private void PrimeCameraForInitialWarp()
        {
            // While a scene flow controller reports the arena inactive, priming is deferred
            // without marking the ship, so it is retried later; with no controller, priming
            // proceeds.
            if (cameraPrimedShip == shipEntity ||
                (ClientSceneFlowController.Current != null &&
                 !ClientSceneFlowController.Current.ArenaActive))
            {
                return;
            }

            WarpEntryState arrival =
                entityManager.GetComponentData<WarpEntryState>(shipEntity);
            // A ship with no warp is marked primed without moving the camera.
            if (arrival.DurationTicks == 0u)
            {
                cameraPrimedShip = shipEntity;
                return;
            }

            // The ship is marked primed even when no start position is available, so there is no
            // retry.
            if (TryGetWarpCameraStartPosition(out Vector2 start))
            {
                cameraFollow.SnapToPosition(start);
            }
            cameraPrimedShip = shipEntity;
        }

        internal static bool ShouldPrimeCamera(
            in WarpEntryState arrival,
            NetworkTick serverTick)
        {
            return arrival.DurationTicks > 0u &&
                WarpEntryMath.GetProgress(in arrival, serverTick) <=
                    MaxInitialWarpObservationProgress;
        }

        /// <summary>
        /// True for the whole warp, from start until progress reaches 1, whereas ShouldPrimeCamera
        /// only covers the first 20 percent.
        /// </summary>
        internal static bool ShouldSuppressCameraSmoothing(
            in WarpEntryState arrival,
            NetworkTick serverTick)
        {
            return arrival.DurationTicks > 0u &&
                   WarpEntryMath.GetProgress(in arrival, serverTick) < 1f;
        }

        /// <summary>
        /// Returns false without a live bound ship or for a zero-length warp; otherwise resolves
        /// the route from the stored endpoints and the current physics position and returns only
        /// its start point.
        /// </summary>
        internal bool TryGetWarpCameraStartPosition(out Vector2 startPosition)
        {
            startPosition = default;
            if (shipEntity == Entity.Null ||
                world == null ||
                !world.IsCreated ||
                !entityManager.Exists(shipEntity))
            {
                return false;
            }

            WarpEntryState arrival =
                entityManager.GetComponentData<WarpEntryState>(shipEntity);
            if (arrival.DurationTicks == 0u)
            {
                return false;
            }

            LocalTransform transform =
                PhysicsPresentationTransform.Read(entityManager, shipEntity);
            // Passed to ResolveRoute as whether the stored endpoints are authoritative; false
            // whenever no scene flow controller exists.
            bool endpointsResolved =
                ClientSceneFlowController.Current != null &&
                ClientSceneFlowController.Current.ArenaArrivalUsesAuthoritativeEndpoint;
            ClientWarpPresentationMath.ResolveRoute(
                arrival.StartPosition,
                arrival.EndPosition,
                transform.Position.xy,
                endpointsResolved,
                out startPosition,
                out _);
            return true;
        }

        /// <summary>
        /// Writes a direction on every path that reaches ResolveDirection, with the presenter's own
        /// up vector as fallback, but returns true only when the arrival has a nonzero duration.
        /// </summary>
        public bool TryGetWarpTravelDirection(out Vector2 direction)
        {
            direction = Vector2.up;
            if (shipEntity == Entity.Null ||
                world == null ||
                !world.IsCreated ||
                !entityManager.Exists(shipEntity))
            {
                return false;
            }

            WarpEntryState arrival =
                entityManager.GetComponentData<WarpEntryState>(shipEntity);
            direction = WarpPresentationMath.ResolveDirection(
                arrival.StartPosition,
                arrival.EndPosition,
                transform.up);
            return arrival.DurationTicks != 0u;
        }

        /// <summary>
        /// Binds the local ship, preferring the one carrying the expected definition after a ship
        /// selection. A change of ship drops the old ship's view and warp cache, so the next view
        /// is built for the new entity.
        /// </summary>
        private bool TryBindShip()
        {
            Entity selected = Entity.Null;
            bool bound = shipQueryCreated &&
                world != null &&
                world.IsCreated &&
                LocalShipSelection.TrySelect(
                    entityManager,
                    shipQuery,
                    shipEntity,
                    expectedDefinitionId,
                    out selected);
            // Also runs when binding fails and selected stays Entity.Null, so losing the ship
            // forgets its warp state and destroys its view.
            if (selected != shipEntity)
            {
                ClientWarpPresentationController.Forget(shipEntity);
                ReleaseView();
                presentationStabilizer.Reset();
                shipEntity = selected;
            }
            return bound;
        }

        /// <summary>
        /// Builds the ship's view from its definition prefab, placed at the current pose at once,
        /// and rebuilds it only when the definition changes. An unknown definition leaves no view.
        /// </summary>
        private void EnsureView(FixedString64Bytes definitionId)
        {
            if (hasViewDefinitionId && viewDefinitionId.Equals(definitionId))
            {
                return;
            }

            // The old view is released before the lookup, so switching to a definition without a
            // prefab leaves no view.
            ReleaseView();
            viewDefinitionId = definitionId;
            hasViewDefinitionId = true;
            if (!definitionCache.TryGet(definitionId, out ShipDefinition definition) ||
                definition.Prefab == null)
            {
                return;
            }

            // Read before instantiation so the view appears at the ship's pose on its first frame
            // instead of at the prefab's origin.
            LocalTransform pose = PhysicsPresentationTransform.Read(entityManager, shipEntity);
            view = Instantiate(definition.Prefab);
            ClientSceneFlowController.AttachArenaVisual(view);
            view.name = definition.name + " Local Presentation";
            ShipPresentationView.Prepare(view, shipEntity);
            PresentationTransform.ApplyWorldPosePreservingDepth(
                view.transform,
                pose.Position,
                pose.Rotation);

            // Without an engine cue the feedback component still runs with an invalid audio
            // handle.
            AudioPlaybackHandle audioHandle = AudioPlaybackHandle.Invalid;
            if (definition.EngineAudioCue != null)
            {
                audioHandle = audioDirector.StartLoop(
                    definition.EngineAudioCue,
                    pose.Position,
                    shipEntity.GetHashCode(),
                    view.transform);
            }

            engineFeedback = view.AddComponent<ShipEngineFeedbackView>();
            engineFeedback.Initialize(
                audioDirector,
                audioHandle,
                catalog.MovementTuning);
        }

        /// <summary>
        /// Factory for the definition cache; an id missing from the catalog resolves to null, which
        /// EnsureView treats as no view.
        /// </summary>
        private ShipDefinition ResolveDefinition(string stableId)
        {
            return catalog.TryGetShip(stableId, out ShipDefinition definition)
                ? definition
                : null;
        }

        /// <summary>
        /// Finds an asteroid destruction event close enough to the ship to arm the stabilizer
        /// guards; events are only read, not removed.
        /// </summary>
        private void ObserveNearbyAsteroidDestruction(
            float3 shipPosition,
            float shipRadius)
        {
            if (!EntityQuerySelection.TryGetSingleEntity(
                    connectionQuery,
                    out Entity connection) ||
                !entityManager.HasBuffer<ClientDestructionVfxEvent>(connection))
            {
                return;
            }

            DynamicBuffer<ClientDestructionVfxEvent> events =
                entityManager.GetBuffer<ClientDestructionVfxEvent>(
                    connection,
                    isReadOnly: false);
            for (int eventIndex = 0; eventIndex < events.Length; eventIndex++)
            {
                ClientDestructionVfxEvent destruction = events[eventIndex];
                if (destruction.TargetKind != DestructionTargetKind.Asteroid)
                {
                    continue;
                }

                // Guard distance is the two radii plus 1, negatives clamped to 0, but never below
                // 3; ship 1 and asteroid 0.5 give 2.5, raised to 3, while ship 2 and asteroid 4
                // give 7.
                float guardDistance = math.max(
                    3f,
                    math.max(0f, shipRadius) +
                    math.max(0f, destruction.CollisionRadius) +
                    1f);
                // Compares squared 3D distances to avoid a square root.
                if (math.distancesq(shipPosition, destruction.Position) >
                    guardDistance * guardDistance)
                {
                    continue;
                }

                // The first qualifying event reloads both countdowns to full and stops the scan,
                // so guards keep being extended on every frame such an event is present.
                presentationOutlierHoldFrames = AsteroidDestructionOutlierHoldFrames;
                presentationCorrectionSmoothingFrames =
                    AsteroidDestructionCorrectionSmoothingFrames;
                return;
            }
        }

        private void ObserveShipSelectionResult()
        {
            if (!shipQueryCreated ||
                !EntityQuerySelection.TryGetSingleEntity(
                    connectionQuery,
                    out Entity connection) ||
                !entityManager.HasComponent<ClientShipSelectionState>(connection))
            {
                return;
            }

            ClientShipSelectionState selection =
                entityManager.GetComponentData<ClientShipSelectionState>(connection);
            if (selection.Sequence == 0u || selection.Sequence == lastSelectionSequence)
            {
                return;
            }

            // Recorded before the code check, so rejected results are also consumed once and not
            // re-read.
            lastSelectionSequence = selection.Sequence;
            // Only accepted results (the server accepts the current ship too) with a definition id
            // change the expected ship.
            if (selection.Code == ShipSelectionResultCode.Accepted &&
                !selection.CurrentDefinitionId.IsEmpty)
            {
                expectedDefinitionId = selection.CurrentDefinitionId;
            }
        }

        private void ReleaseView()
        {
            // Shutdown runs explicitly before the view is destroyed, since the feedback component
            // lives on the view.
            if (engineFeedback != null)
            {
                engineFeedback.Shutdown();
            }
            engineFeedback = null;
            if (view != null)
            {
                Destroy(view);
            }
            view = null;
            viewDefinitionId = default;
            // Cleared so the next EnsureView builds a fresh view even for the same definition id.
            hasViewDefinitionId = false;
        }

        private void OnDestroy()
        {
            ClientWarpPresentationController.Forget(shipEntity);
            if (cameraFollow != null)
            {
                cameraFollow.SetFollowSmoothingSuppressed(false);
            }
            ReleaseView();
            definitionCache?.Clear();
            // Queries are disposed only if Start created them and the world still exists.
            if (shipQueryCreated && world != null && world.IsCreated)
            {
                shipQuery.Dispose();
                connectionQuery.Dispose();
            }
            shipQueryCreated = false;
            shipEntity = Entity.Null;
            cameraPrimedShip = Entity.Null;
            presentationStabilizer.Reset();
            presentationOutlierHoldFrames = 0;
            presentationCorrectionSmoothingFrames = 0;
        }
    }
}
