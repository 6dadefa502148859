/*
 * Drives a perspective Cinemachine gameplay camera that follows a target Transform, pans toward
 * the cursor, zooms, and shakes from mixed impulses. Awake registers the single static Current and
 * sets up the projection. InitializeProjection keeps retrying on later calls until the rig
 * references are present. Each LateUpdate, running on unscaled time, checks once whether pointer
 * input may be read. It then smooths the viewport half-height and the cursor pan, turns both into
 * the CinemachineFollow offset, and finally samples the impulse mixer into the shake extension.
 * The camera sits at a negative z whose distance comes from the half-height and the vertical FOV.
 * Gameplay code starts shakes through the Play methods, and the warp impulses keep mixer handles
 * so they can be stopped.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using EVTATOR.UI;

namespace EVTATOR
{
    [DefaultExecutionOrder(100)]
    [RequireComponent(typeof(Camera))]
    /// <summary>
    /// Перспективная Cinemachine-камера боя и Hub.
    /// Она следует за локальным кораблём, смещается курсором и читает размеры корабля.
    /// Gameplay-подсистемы получают только типизированную презентационную команду и визуальный event.
    /// </summary>
    public sealed class CameraFollow2D : MonoBehaviour
    {
        /// <summary>
        /// Used when no presentationDefinition is assigned.
        /// </summary>
        private const float DefaultVerticalFieldOfView = 40f;
        /// <summary>
        /// The ship's view half-height before SetViewHalfHeight is called; it is the base that the
        /// zoom factors scale.
        /// </summary>
        private const float DefaultShipViewHalfHeight = 10f;

        [SerializeField]
        [Tooltip("Редактируемые параметры перспективной gameplay-камеры и camera impulses.")]
        private CameraPresentationDefinition presentationDefinition;

        [SerializeField]
        [Tooltip("Cinemachine gameplay-камера, конкурирующая с Timeline-камерами по priority.")]
        private CinemachineCamera gameplayCamera;

        [SerializeField]
        [Tooltip("World-space Cinemachine Follow, который не наследует вращение корабля.")]
        private CinemachineFollow positionControl;

        [SerializeField]
        [Tooltip("Cinemachine extension, применяющий смешанный camera shake.")]
        private CinemachineCameraShakeExtension shakeExtension;

        [SerializeField]
        [Tooltip("Текущая presentation-цель локального корабля или корабля Hub.")]
        private Transform target;

        [SerializeField]
        [Tooltip("Постоянное мировое смещение gameplay-камеры относительно цели.")]
        private Vector2 offset = Vector2.zero;

        private readonly CameraImpulseMixer impulseMixer = new CameraImpulseMixer();
        private float verticalFieldOfView;
        private float shipViewHalfHeight = DefaultShipViewHalfHeight;
        /// <summary>
        /// A negative value means use the definition's ImpulseStrength. SetImpulseStrength stores a
        /// value in 0..1 that overrides it until ResetImpulseStrength restores -1.
        /// </summary>
        private float runtimeImpulseStrength = -1f;
        private Camera targetCamera;
        /// <summary>
        /// The smoothed half-height of the visible area; it sets the camera distance and bounds the
        /// pan.
        /// </summary>
        private float currentViewportHalfHeight;
        private float viewportVelocity;
        private Vector2 currentPan;
        private Vector2 panVelocity;
        /// <summary>
        /// Set only after the rig has been fully wired, so calls made before the Cinemachine
        /// components exist still finish the setup later.
        /// </summary>
        private bool projectionInitialized;
        private bool followSmoothingSuppressed;
        private bool cinematicTakeover;
        /// <summary>
        /// Handles returned by the mixer; 0 means none, since the mixer never hands out 0.
        /// </summary>
        private int warpStartHandle;
        private int warpRumbleHandle;
        private int warpExitHandle;

        /// <summary>Активная gameplay-камера.</summary>
        public static CameraFollow2D Current { get; private set; }

        /// <summary>Текущая половина высоты fixed-FOV viewport корабля.</summary>
        internal float CurrentViewportHalfHeight => currentViewportHalfHeight;

        /// <summary>Текущее сглаженное курсорное смещение.</summary>
        internal Vector2 CurrentPan => currentPan;

        /// <summary>Количество активных camera impulses.</summary>
        internal int ActiveImpulseCount => impulseMixer.ActiveCount;

        private void Awake()
        {
            // A second controller disables itself and leaves Current pointing at the first one.
            if (Current != null && Current != this)
            {
                Debug.LogError("Only one gameplay camera controller may be active.", this);
                enabled = false;
                return;
            }

            Current = this;
            SetImpulseStrength(ClientGameSettings.Shake);
            InitializeProjection();
        }

        /// <summary>Привязывает bootstrapped Cinemachine rig сразу после создания компонентов.</summary>
        internal void InitializeRig(
            CinemachineCamera virtualCamera,
            CinemachineFollow follow,
            CinemachineCameraShakeExtension cameraShake)
        {
            gameplayCamera = virtualCamera;
            positionControl = follow;
            shakeExtension = cameraShake;
            // Clearing the flag forces the new rig to receive the lens, follow target, damping and
            // offset.
            projectionInitialized = false;
            InitializeProjection();
        }

        /// <summary>
        /// Синхронизирует контракт Camera Brain/Virtual Camera из presentation-definition.
        /// Камера переводится в перспективную проекцию с вертикальным FOV.
        /// </summary>
        internal void InitializeProjection()
        {
            if (projectionInitialized)
            {
                return;
            }

            targetCamera = GetComponent<Camera>();
            verticalFieldOfView = presentationDefinition != null
                ? presentationDefinition.VerticalFieldOfView
                : DefaultVerticalFieldOfView;
            // The start value is taken straight from the target, so the first frames do not zoom
            // in from zero.
            currentViewportHalfHeight = ResolveTargetViewportHalfHeight();
            targetCamera.orthographic = false;
            targetCamera.fieldOfView = verticalFieldOfView;

            // The Unity Camera is switched to perspective even without a rig, but the flag stays
            // false so a later call completes the Cinemachine part.
            if (gameplayCamera == null || positionControl == null || shakeExtension == null)
            {
                return;
            }

            LensSettings lens = gameplayCamera.Lens;
            lens.FieldOfView = verticalFieldOfView;
            gameplayCamera.Lens = lens;
            gameplayCamera.Follow = target;
            ApplyFollowDamping();
            ApplyRigOffset();
            projectionInitialized = true;
        }

        /// <summary>Устанавливает презентационную цель Cinemachine без touching сетевой ECS.</summary>
        public void SetTarget(Transform newTarget)
        {
            target = newTarget;
            if (gameplayCamera != null && gameplayCamera.Follow != newTarget)
            {
                gameplayCamera.Follow = newTarget;
            }
            // Zeroing the pan velocity keeps SmoothDamp from carrying momentum over from the
            // previous target.
            panVelocity = Vector2.zero;
        }

        /// <summary>Мгновенно устанавливает позицию Cinemachine rig.</summary>
        public void SnapToPosition(Vector2 worldPosition)
        {
            InitializeProjection();
            if (gameplayCamera == null)
            {
                return;
            }

            // The distance at which the vertical FOV spans the current half-height; with identity
            // rotation the camera looks along +z at the plane from -distance.
            float distance = CameraProjectionMath.CalculateCameraDistance(
                Mathf.Max(0.01f, currentViewportHalfHeight),
                verticalFieldOfView);
            gameplayCamera.ForceCameraPosition(
                new Vector3(worldPosition.x, worldPosition.y, -distance),
                Quaternion.identity);
        }

        /// <summary>Подавляет сглаживание локального следования.</summary>
        public void SetFollowSmoothingSuppressed(bool suppressed)
        {
            if (followSmoothingSuppressed == suppressed)
            {
                return;
            }

            followSmoothingSuppressed = suppressed;
            panVelocity = Vector2.zero;
            ApplyFollowDamping();
        }

        /// <summary>Устанавливает полувысоту обзора корабля.</summary>
        public void SetViewHalfHeight(float value)
        {
            InitializeProjection();
            float clamped = Mathf.Max(0.01f, value);
            // Only the base value changes here; UpdateViewDistance eases the viewport toward the
            // new size over the following frames.
            if (!Mathf.Approximately(shipViewHalfHeight, clamped))
            {
                shipViewHalfHeight = clamped;
            }
        }

        /// <summary>Включает или выключает перехват камеры катсценой.</summary>
        public void SetCinematicTakeover(bool active)
        {
            // While active, CanReadGameplayPointer returns false, so the pan eases back to zero
            // and collision impulses are skipped.
            cinematicTakeover = active;
            panVelocity = Vector2.zero;
        }

        /// <summary>Применяет пользовательский множитель к gameplay-shake без выхода за пределы диапазона.</summary>
        public void SetImpulseStrength(float strength)
        {
            // Clamp01 maps 1.5 to 1 and -0.2 to 0, so the override is never negative and always
            // replaces the definition value.
            runtimeImpulseStrength = Mathf.Clamp01(strength);
        }

        /// <summary>Возвращает множитель shake к значению из presentation-definition.</summary>
        public void ResetImpulseStrength()
        {
            runtimeImpulseStrength = -1f;
        }

        /// <summary>Запускает impulse начала warp и непрерывный rumble.</summary>
        public void PlayWarpStartImpulse()
        {
            // CancelWarpImpulse zeroes warpRumbleHandle, so the rumble is started afresh on every
            // call whenever a definition exists.
            CancelWarpImpulse();
            warpStartHandle = PlayImpulse(presentationDefinition != null ? presentationDefinition.WarpStartImpulse : null, 1f, false);
            if (warpRumbleHandle == 0 && presentationDefinition != null)
            {
                // A continuous impulse never expires in the mixer and lasts until
                // CancelWarpImpulse stops it, which PlayWarpExitImpulse also calls.
                warpRumbleHandle = PlayImpulse(presentationDefinition.WarpRumbleImpulse, 1f, true);
            }
        }

        /// <summary>Запускает impulse выхода из warp.</summary>
        public void PlayWarpExitImpulse()
        {
            CancelWarpImpulse();
            warpExitHandle = PlayImpulse(presentationDefinition != null ? presentationDefinition.WarpExitImpulse : null, 1f, false);
        }

        /// <summary>Останавливает все warp impulses.</summary>
        public void CancelWarpImpulse()
        {
            if (warpStartHandle != 0)
            {
                impulseMixer.Stop(warpStartHandle);
            }

            if (warpRumbleHandle != 0)
            {
                impulseMixer.Stop(warpRumbleHandle);
            }

            if (warpExitHandle != 0)
            {
                impulseMixer.Stop(warpExitHandle);
            }

            // The handles are zeroed even when a one-shot has already expired or its slot was
            // reused; Stop then just finds no match.
            warpStartHandle = 0;
            warpRumbleHandle = 0;
            warpExitHandle = 0;
        }

        /// <summary>Создаёт camera impulse взрыва корабля с ослаблением по расстоянию.</summary>
        public void PlayShipExplosionImpulse(Vector3 worldPosition, float collisionRadius)
        {
            if (presentationDefinition == null || target == null)
            {
                return;
            }

            // Vector2.Distance drops z, so only the planar gap to the ship matters.
            float distance = Vector2.Distance(target.position, worldPosition);
            float attenuation = GameplayCameraMath.ResolveDistanceAttenuation(
                distance,
                presentationDefinition.ShipExplosionMaximumDistance);
            // Zero attenuation, at or beyond the maximum distance, starts no impulse at all.
            if (attenuation <= 0f)
            {
                return;
            }

            float radiusScale = GameplayCameraMath.ResolveRadiusScale(
                collisionRadius,
                presentationDefinition.ShipExplosionReferenceRadius,
                presentationDefinition.ShipExplosionMinimumScale,
                presentationDefinition.ShipExplosionMaximumScale);
            // The strength is the product of the two factors; for example attenuation 0.5 and
            // radius scale 1.2 play the profile at 0.6.
            PlayImpulse(presentationDefinition.ShipExplosionImpulse, attenuation * radiusScale, false);
        }

        /// <summary>Создаёт collision impulse по силе удара.</summary>
        public void PlayCollisionImpulse(float impact)
        {
            // Unlike explosion impulses, collision impulses are suppressed during a cinematic
            // takeover.
            if (presentationDefinition == null || target == null || cinematicTakeover)
            {
                return;
            }

            float strength = GameplayCameraMath.ResolveCollisionImpulseStrength(
                impact,
                presentationDefinition.CollisionMinimumImpact,
                presentationDefinition.CollisionFullImpact,
                presentationDefinition.CollisionImpactExponent);
            PlayImpulse(presentationDefinition.CollisionImpulse, strength, false);
        }

        private void LateUpdate()
        {
            // Evaluated once so that zoom and pan see the same input gate in a frame.
            bool canReadGameplayPointer = CanReadGameplayPointer();
            // Zoom runs before the pan, so the pan limits use this frame's viewport half-height;
            // unscaled time keeps the camera moving while timeScale is 0.
            UpdateViewDistance(Time.unscaledDeltaTime, canReadGameplayPointer);
            UpdatePosition(Time.unscaledDeltaTime, canReadGameplayPointer);
            UpdateImpulse();
        }

        /// <summary>Обновляет курсорное смещение Cinemachine rig.</summary>
        internal void UpdatePosition(float deltaTime)
        {
            UpdatePosition(deltaTime, CanReadGameplayPointer());
        }

        private void UpdatePosition(float deltaTime, bool canReadGameplayPointer)
        {
            InitializeProjection();

            // When the pointer cannot be read, the target stays zero, so any existing pan eases
            // back to center.
            Vector2 targetPan = Vector2.zero;
            if (canReadGameplayPointer)
            {
                // The cursor is first turned into a shaped input with a dead zone and response
                // exponent, then into a world offset limited by the ship edge margin for the
                // current viewport and aspect.
                targetPan = GameplayCameraMath.ResolvePanOffset(
                    GameplayCameraMath.ResolveCursorInput(
                        ClientInputActions.Aim.ReadValue<Vector2>(),
                        new Vector2(Screen.width, Screen.height),
                        presentationDefinition != null ? presentationDefinition.PanDeadZone : 0.15f,
                        presentationDefinition != null ? presentationDefinition.PanResponseExponent : 1.5f,
                        presentationDefinition != null ? presentationDefinition.PanFullResponseDistance : 0.5f),
                    shipViewHalfHeight,
                    currentViewportHalfHeight,
                    targetCamera != null ? targetCamera.aspect : 1f,
                    presentationDefinition != null ? presentationDefinition.ShipScreenEdgeMargin : 0.15f,
                    presentationDefinition != null ? presentationDefinition.PanEdgeSoftness : 0.25f);
            }

            float panSmoothTime = presentationDefinition != null ? presentationDefinition.PanSmoothTime : 0.18f;
            float panMaximumSpeed = presentationDefinition != null ? presentationDefinition.PanMaximumSpeed : 80f;
            // A smooth time of 0 or less snaps straight to the target pan.
            currentPan = panSmoothTime > 0f
                ? Vector2.SmoothDamp(
                    currentPan,
                    targetPan,
                    ref panVelocity,
                    panSmoothTime,
                    panMaximumSpeed,
                    Mathf.Max(0f, deltaTime))
                : targetPan;
            ApplyRigOffset();
        }

        /// <summary>
        /// Применяет шаг зума и сглаживает половину высоты viewport.
        /// </summary>
        internal void UpdateViewDistance(float deltaTime)
        {
            UpdateViewDistance(deltaTime, CanReadGameplayPointer());
        }

        private void UpdateViewDistance(float deltaTime, bool canReadGameplayPointer)
        {
            InitializeProjection();

            if (canReadGameplayPointer)
            {
                // Only the sign of the scroll is used, so each frame with any wheel input moves
                // NormalizedZoom by exactly one zoomStep, for example ±0.08 with the fallback.
                float zoomInput = ClientInputActions.Zoom.ReadValue<Vector2>().y;
                if (!Mathf.Approximately(zoomInput, 0f))
                {
                    float zoomStep = presentationDefinition != null ? presentationDefinition.ZoomStep : 0.08f;
                    // The zoom level is kept in GameplayCameraSessionState rather than in this
                    // component.
                    GameplayCameraSessionState.NormalizedZoom += Mathf.Sign(zoomInput) * zoomStep;
                }
            }

            float targetHalfHeight = ResolveTargetViewportHalfHeight();
            float zoomSmoothTime = presentationDefinition != null ? presentationDefinition.ZoomSmoothTime : 0.2f;
            // The speed is unlimited, so only the smooth time bounds how fast the zoom settles; a
            // smooth time of 0 snaps.
            currentViewportHalfHeight = zoomSmoothTime > 0f
                ? Mathf.SmoothDamp(
                    currentViewportHalfHeight,
                    targetHalfHeight,
                    ref viewportVelocity,
                    zoomSmoothTime,
                    float.PositiveInfinity,
                    Mathf.Max(0f, deltaTime))
                : targetHalfHeight;
            ApplyRigOffset();
        }

        private float ResolveTargetViewportHalfHeight()
        {
            // The normalized zoom picks a factor between the minimum and maximum viewport factors,
            // 0.4 and 0.7 without a definition, applied to the ship half-height.
            return GameplayCameraMath.ResolveViewportHalfHeight(
                shipViewHalfHeight,
                GameplayCameraSessionState.NormalizedZoom,
                presentationDefinition != null ? presentationDefinition.MinimumViewportFactor : 0.4f,
                presentationDefinition != null ? presentationDefinition.MaximumViewportFactor : 0.7f);
        }

        private bool CanReadGameplayPointer()
        {
            // Having no target, blocked or rebinding input, suppressed smoothing, or a cinematic
            // takeover each disables pointer-driven pan and zoom.
            if (target == null || ClientInputActions.GameplayBlocked || ClientInputActions.IsRebinding || followSmoothingSuppressed || cinematicTakeover)
            {
                return false;
            }

            if (ClientSceneFlowController.Current != null && ClientSceneFlowController.Current.InputBlocked)
            {
                return false;
            }

            // A pointer over UI blocks pan and zoom; with no EventSystem the pointer is always
            // readable.
            return EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject();
        }

        private void ApplyFollowDamping()
        {
            if (positionControl == null)
            {
                return;
            }

            Unity.Cinemachine.TargetTracking.TrackerSettings settings = positionControl.TrackerSettings;
            // World-space binding keeps the offset from turning with the ship.
            settings.BindingMode = Unity.Cinemachine.TargetTracking.BindingMode.WorldSpace;
            // Suppressed smoothing sets damping to zero, so the camera locks onto the target with
            // no lag.
            float damping = followSmoothingSuppressed
                ? 0f
                : presentationDefinition != null ? presentationDefinition.FollowDamping : 0.75f;
            settings.PositionDamping = Vector3.one * damping;
            positionControl.TrackerSettings = settings;
        }

        private void ApplyRigOffset()
        {
            if (positionControl == null)
            {
                return;
            }

            float distance = CameraProjectionMath.CalculateCameraDistance(
                Mathf.Max(0.01f, currentViewportHalfHeight),
                verticalFieldOfView);
            Vector3 followOffset = new Vector3(
                offset.x + currentPan.x,
                offset.y + currentPan.y,
                -distance);

            // The offset is written only when it changes.
            if (positionControl.FollowOffset != followOffset)
            {
                positionControl.FollowOffset = followOffset;
            }
        }

        private int PlayImpulse(CameraImpulseProfile profile, float strength, bool continuous)
        {
            // Returning 0 means no impulse was started, which matches the meaning of 0 in the warp
            // handle fields.
            if (profile == null || strength <= 0f)
            {
                return 0;
            }

            // ToSettings clamps the profile values before they reach the mixer.
            return impulseMixer.Play(profile.ToSettings(), strength, Time.unscaledTime, continuous);
        }

        private void UpdateImpulse()
        {
            if (shakeExtension == null)
            {
                return;
            }

            CameraImpulseSample sample = impulseMixer.Evaluate(
                Time.unscaledTime,
                runtimeImpulseStrength >= 0f ? runtimeImpulseStrength : (presentationDefinition != null ? presentationDefinition.ImpulseStrength : 1f),
                presentationDefinition != null ? presentationDefinition.MaximumImpulsePosition : 0f,
                presentationDefinition != null ? presentationDefinition.MaximumImpulseRotation : 0f);
            shakeExtension.SetSample(in sample);
        }

        private void OnDestroy()
        {
            // Pending impulses are dropped, and Current is released only if it still points at
            // this instance.
            impulseMixer.Clear();

            if (Current == this)
            {
                Current = null;
            }
        }
    }
}
