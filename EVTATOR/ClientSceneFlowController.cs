/*
 * Coordinates the client's single follow camera and the visibility of the hub and arena
 * presentation scenes. Start loads the hub scene additively, shows the hub, then loads the arena
 * scene; Update keeps polling until the client ECS world (and the server world, if present) hold a
 * ShipMovementGlobalConfig. RevealArena and ReturnToHub both run the SwitchPresentation coroutine,
 * which blocks input, may play the hub ship's departure, and runs the warp transition with a
 * callback that calls ApplyPresentation. Scene roots and the hub camera target register themselves
 * here, and other code reads the shared state through the static Current instance.
 */
using System.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Owns the client's persistent camera and the presentation handoff between hub and arena.
    /// The arena scene remains loaded between visits while its renderers stay hidden.
    /// </summary>
    [DefaultExecutionOrder(-500)]
    [DisallowMultipleComponent]
    public sealed class ClientSceneFlowController : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Устойчивая ссылка на client-only сцену хаба.")]
        private ClientSceneReference hubScene = new();
        [SerializeField]
        [Tooltip("Устойчивая ссылка на сцену сетевой арены.")]
        private ClientSceneReference arenaScene = new();

        [SerializeField]
        [Tooltip("Параметры локального хаба и перехода между presentation-сценами.")]
        private ClientStartHubDefinition definition;
        [SerializeField]
        [Tooltip("Единственная постоянная follow-камера клиента.")]
        private CameraFollow2D cameraFollow;
        [SerializeField]
        [Tooltip("Transform сетевого локального корабля, на который переключается камера арены.")]
        private Transform arenaCameraTarget;
        [SerializeField]
        [Tooltip("Полноэкранная световая фаза, скрывающая смену сцен и camera target.")]
        private ClientWarpTransition warpTransition;
        [SerializeField]
        [Tooltip("Постоянный audio director ClientRoot, используемый локальным кораблём хаба.")]
        private AudioDirector audioDirector;
        [SerializeField]
        [Tooltip("Базовая Arena-композиция параллакса из ClientRoot, скрываемая во время показа Hub.")]
        private GameObject arenaParallaxBackground;
        [SerializeField]
        [Tooltip("Корень динамических render-объектов Arena, скрываемый до закрывающей фазы варпа.")]
        private ArenaDynamicPresentationRoot arenaDynamicPresentationRoot;

        /// <summary>
        /// Filled by RegisterSceneRoot and cleared by UnregisterSceneRoot, so either may be null
        /// and every use is null-conditional.
        /// </summary>
        private ClientPresentationSceneRoot hubRoot;
        private ClientPresentationSceneRoot arenaRoot;
        /// <summary>
        /// Set by RegisterHubCameraTarget; hubShip is the HubShipController on that same transform,
        /// or null.
        /// </summary>
        private Transform hubCameraTarget;
        private HubShipController hubShip;

        /// <summary>
        /// Both scene loads in Start OR their failure into this flag, so a failed hub load also
        /// keeps the arena from becoming ready.
        /// </summary>
        private bool arenaLoadFailed;
        private bool arenaReady;
        private bool arenaActive;
        /// <summary>
        /// Incremented on each hub-to-arena reveal and wrapped from uint.MaxValue back to 1, so 0
        /// only appears before the first reveal.
        /// </summary>
        private uint arenaRevealSequence;
        /// <summary>
        /// Unscaled time of the latest arena reveal; reset to -1 whenever the hub is shown.
        /// </summary>
        private float arenaRevealStartedAt = -1f;
        /// <summary>
        /// True while SwitchPresentation runs; new reveals are ignored and return requests are
        /// deferred during that time.
        /// </summary>
        private bool inputBlocked;
        /// <summary>
        /// A return request that arrived while a switch was running; SwitchPresentation reads it
        /// after departure, inside the transition callback, and after the transition.
        /// </summary>
        private bool returnToHubRequested;
        /// <summary>
        /// The pending arrival mode for the next reveal, moved into
        /// arenaArrivalUsesAuthoritativeEndpoint when the arena becomes visible.
        /// </summary>
        private bool nextArenaRevealUsesAuthoritativeArrival;
        private bool arenaArrivalUsesAuthoritativeEndpoint;

        public static ClientSceneFlowController Current { get; private set; }

        /// <summary>
        /// Returns true with no controller. Otherwise it derives the exit delay from the reveal
        /// duration and the configured fraction, defaulting to 0.55 s and 0.15 when there is no
        /// definition. It then lets the policy compare the unscaled seconds since the reveal
        /// against that delay, taking arena visibility into account.
        /// </summary>
        public static bool IsArenaWarpExitReady()
        {
            if (Current == null)
            {
                return true;
            }

            float configuredFraction = Current.definition != null ? Current.definition.WarpExitDelayFraction : 0.15f;
            float flashRevealSeconds = Current.definition != null ? Current.definition.WarpRevealSeconds : 0.55f;
            float delay = ClientSceneFlowPolicy.CalculateWarpExitDelayFromFlashReveal(flashRevealSeconds, configuredFraction);
            return ClientSceneFlowPolicy.CanStartWarpExit(
                Current.arenaActive,
                Time.unscaledTime - Current.arenaRevealStartedAt,
                delay);
        }

        public uint ArenaRevealSequence => arenaRevealSequence;
        /// <summary>
        /// While the arena is visible this reports the mode captured at reveal time; while hidden
        /// it reports what the next reveal will use.
        /// </summary>
        public bool ArenaArrivalUsesAuthoritativeEndpoint =>
            arenaActive ? arenaArrivalUsesAuthoritativeEndpoint : nextArenaRevealUsesAuthoritativeArrival;
        public bool ArenaReady => arenaReady;
        public bool ArenaActive => arenaActive;
        public bool ArenaLoadFailed => arenaLoadFailed;
        /// <summary>
        /// Input also counts as blocked while the warp transition is running, even when no switch
        /// is in progress.
        /// </summary>
        public bool InputBlocked => inputBlocked || (warpTransition != null && warpTransition.IsRunning);
        public ClientStartHubDefinition Definition => definition;
        public CameraFollow2D CameraFollow => cameraFollow;
        public AudioDirector AudioDirector => audioDirector;

        /// <summary>
        /// A second instance logs an error and disables itself without taking Current. Missing
        /// camera references fall back to components on Camera.main.
        /// </summary>
        private void Awake()
        {
            if (Current != null && Current != this)
            {
                Debug.LogError("Only one ClientSceneFlowController may be active.", this);
                enabled = false;
                return;
            }

            Current = this;

            if (cameraFollow == null)
            {
                cameraFollow = Camera.main != null ? Camera.main.GetComponent<CameraFollow2D>() : null;
            }

            if (warpTransition == null)
            {
                warpTransition = Camera.main != null ? Camera.main.GetComponent<ClientWarpTransition>() : null;
            }

            // Serialized dynamic Arena objects remain hidden until Arena is shown.
            arenaDynamicPresentationRoot?.SetVisible(false);
            if (arenaParallaxBackground != null)
            {
                arenaParallaxBackground.SetActive(false);
            }
        }

        /// <summary>
        /// The hub is shown as soon as its scene is loaded, before the arena load starts. If the
        /// worlds are not ready yet at that point, Update keeps polling.
        /// </summary>
        private IEnumerator Start()
        {
            yield return LoadSceneIfNeeded(hubScene, failed => arenaLoadFailed |= failed);
            ApplyHubPresentation();

            yield return LoadSceneIfNeeded(arenaScene, failed => arenaLoadFailed |= failed);
            arenaReady = !arenaLoadFailed && AreArenaWorldsReady();
        }

        private void Update()
        {
            // Polling stops once the arena is ready or a load has failed, so a failed load leaves
            // the arena never ready.
            if (!arenaReady && !arenaLoadFailed && arenaScene.IsLoaded)
            {
                arenaReady = AreArenaWorldsReady();
            }
        }

        public bool CanBeginAdmission() => ClientSceneFlowPolicy.CanBeginAdmission(ArenaReady, arenaLoadFailed);

        /// <summary>
        /// Does nothing when there is no controller or no dynamic presentation root.
        /// </summary>
        public static void AttachArenaVisual(GameObject visual)
        {
            Current?.arenaDynamicPresentationRoot?.Attach(visual);
        }

        public static bool TryGetArenaCameraTargetPosition(out Vector2 position)
        {
            if (Current != null && Current.arenaCameraTarget != null)
            {
                position = Current.arenaCameraTarget.position;
                return true;
            }

            position = default;
            return false;
        }

        /// <summary>
        /// Any kind other than Hub is treated as the arena. A newly registered root replaces the
        /// previous one of its kind and takes the visibility of the current state, so a root
        /// registering late still matches what is shown.
        /// </summary>
        public void RegisterSceneRoot(ClientPresentationSceneRoot root)
        {
            if (root == null)
            {
                return;
            }

            if (root.Kind == ClientPresentationSceneKind.Hub)
            {
                hubRoot = root;
                root.SetPresentationVisible(!arenaActive);
                return;
            }

            arenaRoot = root;
            root.SetPresentationVisible(arenaActive);
        }

        /// <summary>
        /// Clears a slot only when it holds this exact root, so a late unregister of an old root
        /// does not drop a newer one.
        /// </summary>
        public void UnregisterSceneRoot(ClientPresentationSceneRoot root)
        {
            if (hubRoot == root)
            {
                hubRoot = null;
            }

            if (arenaRoot == root)
            {
                arenaRoot = null;
            }
        }

        /// <summary>
        /// A null target clears hubShip as well. The camera is retargeted and snapped only while
        /// the hub is shown, so registering during the arena does not steal the camera.
        /// </summary>
        public void RegisterHubCameraTarget(Transform target)
        {
            hubCameraTarget = target;
            hubShip = target != null ? target.GetComponent<HubShipController>() : null;

            if (!arenaActive && cameraFollow != null && target != null)
            {
                cameraFollow.SetTarget(target);
                cameraFollow.SnapToPosition(target.position);
            }
        }

        /// <summary>
        /// Ignored while the arena is shown, during a switch, or without an arena target or a
        /// transition. Otherwise it clears any stale return request before starting.
        /// </summary>
        public void RevealArena()
        {
            if (arenaActive || inputBlocked || arenaCameraTarget == null || warpTransition == null)
            {
                return;
            }

            returnToHubRequested = false;
            StartCoroutine(SwitchPresentation(showArena: true));
        }

        public void PrepareArenaReveal(bool resumeExistingSession)
        {
            // Only a hidden arena takes the flag for its next reveal; a visible arena keeps its current arrival mode.
            if (!arenaActive)
            {
                nextArenaRevealUsesAuthoritativeArrival = resumeExistingSession;
            }
        }

        /// <summary>
        /// During a switch the request is only recorded. Without an active arena or the pieces
        /// needed for a transition, the hub is applied at once with no warp.
        /// </summary>
        public void ReturnToHub()
        {
            if (inputBlocked)
            {
                returnToHubRequested = true;
                return;
            }

            if (!arenaActive || hubRoot == null || hubCameraTarget == null || warpTransition == null)
            {
                ApplyHubPresentation();
                return;
            }

            StartCoroutine(SwitchPresentation(showArena: false));
        }

        /// <summary>
        /// Steps, in order: block input, play the hub ship's departure when revealing, run the
        /// cover and reveal transition with the presentation swap in its callback, then honour any
        /// return request that arrived late.
        /// </summary>
        private IEnumerator SwitchPresentation(bool showArena)
        {
            inputBlocked = true;

            if (showArena && hubShip != null && definition != null)
            {
                Vector2 warpDirection = ResolveArenaWarpDirection();
                yield return hubShip.PlayWarpDeparture(
                    warpDirection,
                    definition.PlayerWarpAlignmentSeconds,
                    definition.PlayerWarpDepartureSeconds,
                    definition.WarpTravelDistance);

                // A close request during departure cancels showing Arena and keeps the Hub presentation,
                // without changing networked session state.
                if (returnToHubRequested)
                {
                    hubShip.ResetPresentationAfterWarp();
                    inputBlocked = false;
                    returnToHubRequested = false;
                    yield break;
                }
            }

            // These fallbacks match those used by IsArenaWarpExitReady, so the exit delay follows
            // the same reveal duration.
            float cover = definition != null ? definition.WarpCoverSeconds : 0.35f;
            float reveal = definition != null ? definition.WarpRevealSeconds : 0.55f;
            yield return warpTransition.Play(cover, reveal, () =>
            {
                // A return request raised during the cover phase can still turn a reveal into
                // showing the hub.
                bool showArenaAfterTransition = ClientSceneFlowPolicy.ShouldShowArenaAfterTransition(showArena, returnToHubRequested);
                if (showArena && !showArenaAfterTransition)
                {
                    // The departure pose is reset because Arena will not be shown, before Hub
                    // binds the camera to the ship.
                    hubShip?.ResetPresentationAfterWarp();
                }
                ApplyPresentation(showArenaAfterTransition);
            });

            // A request that came after the arena was already made visible runs a full switch back
            // to the hub. The nested run sets inputBlocked again and clears it at its end, so
            // input stays blocked until the hub is shown.
            if (showArena && returnToHubRequested && arenaActive)
            {
                returnToHubRequested = false;
                yield return SwitchPresentation(showArena: false);
                yield break;
            }

            returnToHubRequested = false;
            inputBlocked = false;
        }

        /// <summary>
        /// Uses the replicated warp direction from the arena ship's presenter when it has one, then
        /// the arena target's up vector, then world up.
        /// </summary>
        private Vector2 ResolveArenaWarpDirection()
        {
            PlayerShipPresenter arenaPresenter = arenaCameraTarget != null
                ? arenaCameraTarget.GetComponent<PlayerShipPresenter>()
                : null;
            if (arenaPresenter != null
                && arenaPresenter.TryGetWarpTravelDirection(out Vector2 replicatedDirection))
            {
                return replicatedDirection;
            }

            return arenaCameraTarget != null
                ? (Vector2)arenaCameraTarget.up
                : Vector2.up;
        }

        /// <summary>
        /// Only a real hub-to-arena change captures the arrival mode, bumps the sequence and stamps
        /// the time. Showing the arena again while it is already active changes none of them, and
        /// showing the hub clears all of them.
        /// </summary>
        private void ApplyPresentation(bool showArena)
        {
            // Capture the authoritative flag before Arena becomes visible.
            if (showArena && !arenaActive)
            {
                arenaArrivalUsesAuthoritativeEndpoint = nextArenaRevealUsesAuthoritativeArrival;
                nextArenaRevealUsesAuthoritativeArrival = false;
                // With the sequence at 4294967295 the next reveal stores 1; with the sequence at 7
                // it stores 8.
                arenaRevealSequence = arenaRevealSequence == uint.MaxValue ? 1u : arenaRevealSequence + 1u;
                arenaRevealStartedAt = Time.unscaledTime;
            }
            else if (!showArena)
            {
                arenaRevealStartedAt = -1f;
                arenaArrivalUsesAuthoritativeEndpoint = false;
                nextArenaRevealUsesAuthoritativeArrival = false;
            }

            arenaActive = showArena;
            hubRoot?.SetPresentationVisible(!showArena);
            arenaRoot?.SetPresentationVisible(showArena);
            if (showArena)
            {
                // Returns the hub ship from its departure pose once the hub is hidden.
                hubShip?.ResetPresentationAfterWarp();
            }
            if (arenaParallaxBackground != null)
            {
                arenaParallaxBackground.SetActive(showArena);
            }
            arenaDynamicPresentationRoot?.SetVisible(showArena);

            // The arena ship's presenter can supply a separate camera target, which then takes the
            // place of the ship's own transform.
            Transform target = showArena ? arenaCameraTarget : hubCameraTarget;
            PlayerShipPresenter arenaPresenter = showArena && target != null ? target.GetComponent<PlayerShipPresenter>() : null;
            if (arenaPresenter != null)
            {
                target = arenaPresenter.PresentationCameraTarget;
            }

            if (cameraFollow != null && target != null)
            {
                if (showArena)
                {
                    // The presenter may supply a warp start position for the camera; without one
                    // the camera starts at the target's current position.
                    Vector2 startPosition = arenaPresenter != null && arenaPresenter.TryGetWarpCameraStartPosition(out Vector2 warpStart)
                        ? warpStart
                        : (Vector2)target.position;
                    BindCameraForArenaWarp(cameraFollow, target, startPosition);
                }
                else
                {
                    // Arena binding suppresses follow smoothing, so the hub path turns it back on
                    // before snapping.
                    cameraFollow.SetFollowSmoothingSuppressed(false);
                    cameraFollow.SetTarget(target);
                    cameraFollow.SnapToPosition(target.position);
                }
            }
        }

        /// <summary>
        /// The target is moved to the start point, keeping its z, before binding. Following
        /// therefore begins where the snap places the camera, and suppressed smoothing prevents any
        /// drift from a previous position.
        /// </summary>
        internal static void BindCameraForArenaWarp(CameraFollow2D follow, Transform target, Vector2 startPosition)
        {
            // Move the concrete target first, then bind it.
            target.position = new Vector3(startPosition.x, startPosition.y, target.position.z);
            follow.SetTarget(target);
            follow.SetFollowSmoothingSuppressed(true);
            follow.SnapToPosition(startPosition);
        }

        private void ApplyHubPresentation() => ApplyPresentation(false);

        /// <summary>
        /// Reports success for a scene that is already loaded. A null reference, or an exception
        /// thrown while starting the load, leaves the operation null and reports failure. After the
        /// operation finishes, success depends on whether the scene is now loaded.
        /// </summary>
        private static IEnumerator LoadSceneIfNeeded(ClientSceneReference sceneReference, System.Action<bool> onCompleted)
        {
            if (sceneReference != null && sceneReference.IsLoaded)
            {
                onCompleted(false);
                yield break;
            }

            AsyncOperation loadOperation = null;
            try
            {
                loadOperation = sceneReference?.LoadAdditive();
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }

            if (loadOperation == null)
            {
                onCompleted(true);
                yield break;
            }

            yield return loadOperation;
            onCompleted(!sceneReference.IsLoaded);
        }

        private static bool AreArenaWorldsReady()
        {
            // The client world is required to hold the movement config.
            if (!HasMovementConfiguration(ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameClient)))
            {
                return false;
            }

            World serverWorld = ClientNetworkConnectionUtility.FindWorld(WorldFlags.GameServer);
            // A missing server world counts as ready, so only a client without a local server
            // still passes; an existing server world must also hold the config.
            return serverWorld == null || HasMovementConfiguration(serverWorld);
        }

        private static bool HasMovementConfiguration(World world)
        {
            if (world == null || !world.IsCreated)
            {
                return false;
            }

            // The query is disposed in the finally block whether or not the emptiness check
            // throws.
            var query = world.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<ShipMovementGlobalConfig>());
            try
            {
                return !query.IsEmpty;
            }
            finally
            {
                query.Dispose();
            }
        }

        private void OnDestroy()
        {
            // Only the registered instance clears Current, so destroying a disabled duplicate
            // leaves the active controller in place.
            if (Current == this)
            {
                Current = null;
            }
        }
    }
}
