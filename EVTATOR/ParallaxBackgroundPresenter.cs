/*
 * Positions background layers relative to a camera in LateUpdate, with execution order 200. The
 * backdrop and starfield sprites are pinned to the camera at their starting depth and are scaled
 * to cover the viewport whenever the aspect changes; the starfield shows motion by passing a
 * scaled camera offset to its shader. The planet and the additional layers move from their
 * starting positions by a fraction of the camera's travel since Awake. Initialize captures all
 * starting positions once, so any later moves to these transforms are overwritten every frame.
 */
using System;
using UnityEngine;

namespace EVTATOR
{
    [DefaultExecutionOrder(200)]
    public sealed class ParallaxBackgroundPresenter : MonoBehaviour
    {
        private static readonly int ParallaxOffsetId = Shader.PropertyToID("_ParallaxOffset");

        [Serializable]
        private struct ParallaxLayer
        {
            [SerializeField]
            [Tooltip("Корневой Transform группы, которая смещается относительно движения камеры.")]
            private Transform layerTransform;

            [SerializeField]
            [Range(0f, 1f)]
            [Tooltip("Доля движения камеры: 0 — слой остаётся в мире, 1 — полностью следует за камерой.")]
            private float followFactor;

            public readonly Transform Transform => layerTransform;
            public readonly float FollowFactor => followFactor;
        }

        [SerializeField]
        [Tooltip("Камера, относительно которой рассчитывается параллакс. Если не задана, используется Main Camera.")]
        private Transform targetCamera;

        [SerializeField]
        [Tooltip("SpriteRenderer самого дальнего общего фона, который заполняет экран.")]
        private SpriteRenderer backdropRenderer;

        [SerializeField]
        [Tooltip("SpriteRenderer звёздного слоя, который заполняет экран и смещает shader-паттерн.")]
        private SpriteRenderer starfieldRenderer;

        [SerializeField]
        [Tooltip("Transform планеты, сохраняемый отдельно для совместимости с существующей настройкой сцены.")]
        private Transform planet;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Множитель смещения shader-паттерна звёзд относительно движения камеры.")]
        private float starfieldScrollFactor = 0.18f;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Доля движения камеры, с которой следует слой планеты.")]
        private float planetFollowFactor = 0.92f;

        [SerializeField]
        [Tooltip("Дополнительные группы Nebula и пыли в порядке от дальних к ближним.")]
        private ParallaxLayer[] additionalLayers = Array.Empty<ParallaxLayer>();

        [SerializeField]
        [Min(1f)]
        [Tooltip("Запас размера полноэкранных слоёв относительно viewport, где 1 означает без запаса.")]
        private float viewportPadding = 1.05f;

        private Camera targetCameraComponent;
        private Vector3 initialCameraPosition;
        private Vector3 initialPlanetPosition;
        /// <summary>
        /// Sized from additionalLayers in Initialize and indexed in step with it.
        /// </summary>
        private Vector3[] initialAdditionalLayerPositions;
        private MaterialPropertyBlock starfieldProperties;
        /// <summary>
        /// -1 matches no real aspect; the first fit is forced anyway during Initialize.
        /// </summary>
        private float fittedAspect = -1f;
        /// <summary>
        /// Z distance from the camera to each screen sprite at Awake. It is reapplied every frame,
        /// so the layer keeps that depth as the camera moves.
        /// </summary>
        private float backdropCameraDepth;
        private float starfieldCameraDepth;

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Falls back to Camera.main only once, here. If neither camera exists, targetCamera
            // stays null and UpdatePresentation returns at once every frame.
            if (targetCamera == null && Camera.main != null)
                targetCamera = Camera.main.transform;

            targetCameraComponent = targetCamera != null
                ? targetCamera.GetComponent<Camera>()
                : null;
            // Baseline for cameraDelta: every parallax offset is measured from where the camera
            // stood at Awake.
            initialCameraPosition = targetCamera != null ? targetCamera.position : Vector3.zero;

            // Depths are measured while the sprites still sit at their scene positions, before
            // UpdateScreenLayerPosition moves them.
            backdropCameraDepth = CalculateCameraDepth(backdropRenderer);
            starfieldCameraDepth = CalculateCameraDepth(starfieldRenderer);

            initialPlanetPosition = planet != null ? planet.position : Vector3.zero;
            initialAdditionalLayerPositions = new Vector3[additionalLayers.Length];
            for (var index = 0; index < additionalLayers.Length; index++)
            {
                var transform = additionalLayers[index].Transform;
                initialAdditionalLayerPositions[index] = transform != null ? transform.position : Vector3.zero;
            }

            starfieldProperties = new MaterialPropertyBlock();

            // In Simple draw mode the drawn size is the sprite bounds times localScale, which is
            // what FitScreenLayer sets.
            ConfigureScreenLayer(backdropRenderer);
            ConfigureScreenLayer(starfieldRenderer);

            UpdateScreenLayerPosition(backdropRenderer, backdropCameraDepth);
            UpdateScreenLayerPosition(starfieldRenderer, starfieldCameraDepth);
            // force skips the cached-aspect check, so both layers are fitted at least once.
            FitScreenLayersIfNeeded(true);
            UpdatePresentation();
        }

        private void LateUpdate()
        {
            UpdatePresentation();
        }

        private void ConfigureScreenLayer(SpriteRenderer spriteRenderer)
        {
            if (spriteRenderer != null)
                spriteRenderer.drawMode = SpriteDrawMode.Simple;
        }

        private void UpdatePresentation()
        {
            if (targetCamera == null)
                return;

            UpdateScreenLayerPosition(backdropRenderer, backdropCameraDepth);
            UpdateScreenLayerPosition(starfieldRenderer, starfieldCameraDepth);
            // Refits only when the camera aspect differs from the last fitted value, e.g. after a
            // window resize.
            FitScreenLayersIfNeeded(false);

            // Only the x and y of this delta are used below, so camera motion along z produces no
            // parallax.
            var cameraDelta = targetCamera.position - initialCameraPosition;
            UpdateStarfield(cameraDelta);
            UpdatePlanet(cameraDelta);
            UpdateAdditionalLayers(cameraDelta);
        }

        private float CalculateCameraDepth(SpriteRenderer spriteRenderer)
        {
            if (spriteRenderer == null || targetCamera == null)
                return 0f;

            return spriteRenderer.transform.position.z - targetCamera.position.z;
        }

        private void UpdateScreenLayerPosition(SpriteRenderer spriteRenderer, float cameraDepth)
        {
            if (spriteRenderer == null || targetCamera == null)
                return;

            // Centers the layer on the camera in x and y every frame, so it never scrolls off
            // screen. Any apparent starfield motion comes only from the shader offset.
            spriteRenderer.transform.position = new Vector3(
                targetCamera.position.x,
                targetCamera.position.y,
                targetCamera.position.z + cameraDepth);
        }

        private void FitScreenLayersIfNeeded(bool force)
        {
            if (targetCameraComponent == null)
                return;

            var currentAspect = targetCameraComponent.aspect;
            if (!force && Mathf.Approximately(fittedAspect, currentAspect))
                return;

            fittedAspect = currentAspect;
            FitScreenLayer(backdropRenderer);
            FitScreenLayer(starfieldRenderer);
        }

        private void FitScreenLayer(SpriteRenderer spriteRenderer)
        {
            if (spriteRenderer == null || spriteRenderer.sprite == null || targetCameraComponent == null)
                return;

            var spriteTransform = spriteRenderer.transform;
            // An orthographic view is 2 * orthographicSize high and that times aspect wide; e.g.
            // size 5 at 16:9 gives about 17.8 x 10. A perspective view passes the distance to the
            // sprite plane, the field of view and the aspect to CameraProjectionMath.
            var viewportSize = targetCameraComponent.orthographic
                ? new Vector2(
                    targetCameraComponent.orthographicSize * 2f * targetCameraComponent.aspect,
                    targetCameraComponent.orthographicSize * 2f)
                : CameraProjectionMath.CalculateViewportSize(
                    Mathf.Abs(spriteTransform.position.z - targetCamera.position.z),
                    targetCameraComponent.fieldOfView,
                    targetCameraComponent.aspect);
            var spriteSize = (Vector2)spriteRenderer.sprite.bounds.size;
            // The larger ratio wins, so the sprite covers both axes and overflows the other.
            // Example: a 20x10 sprite on a 17.8x10 view takes max(0.89, 1) = 1, then 1.05 after
            // padding.
            var scale = Mathf.Max(viewportSize.x / Mathf.Max(0.01f, spriteSize.x),
                viewportSize.y / Mathf.Max(0.01f, spriteSize.y));
            scale *= viewportPadding;

            // Dividing by the parent's lossy scale makes the world size equal scale times the
            // sprite size under any parent scaling. Absolute values ignore mirroring, and the
            // 0.0001 floor guards against a parent scaled to zero.
            var parent = spriteTransform.parent;
            var parentScale = parent != null ? parent.lossyScale : Vector3.one;
            spriteTransform.localScale = new Vector3(
                scale / Mathf.Max(0.0001f, Mathf.Abs(parentScale.x)),
                scale / Mathf.Max(0.0001f, Mathf.Abs(parentScale.y)),
                1f);
        }

        private void UpdateStarfield(Vector3 cameraDelta)
        {
            if (starfieldRenderer == null)
                return;

            // Reads the current block first, so other properties already on the renderer survive
            // when the offset is written back.
            starfieldRenderer.GetPropertyBlock(starfieldProperties);
            starfieldProperties.SetVector(
                ParallaxOffsetId,
                new Vector4(cameraDelta.x * starfieldScrollFactor,
                    cameraDelta.y * starfieldScrollFactor,
                    0f,
                    0f));
            starfieldRenderer.SetPropertyBlock(starfieldProperties);
        }

        private void UpdatePlanet(Vector3 cameraDelta)
        {
            if (planet == null)
                return;

            // Rebuilt from the stored start each frame rather than added to the current position,
            // so offsets never accumulate; z keeps its starting value. With factor 0.92 the planet
            // drifts across the screen by only 8% of the camera's travel.
            var overriddenPosition = initialPlanetPosition;
            overriddenPosition.x += cameraDelta.x * planetFollowFactor;
            overriddenPosition.y += cameraDelta.y * planetFollowFactor;
            planet.position = overriddenPosition;
        }

        private void UpdateAdditionalLayers(Vector3 cameraDelta)
        {
            // Same scheme as the planet, using each layer's own factor. Null entries are skipped
            // but keep their index slot in the stored positions.
            for (var index = 0; index < additionalLayers.Length; index++)
            {
                var transform = additionalLayers[index].Transform;
                if (transform == null)
                    continue;

                var overriddenPosition = initialAdditionalLayerPositions[index];
                overriddenPosition.x += cameraDelta.x * additionalLayers[index].FollowFactor;
                overriddenPosition.y += cameraDelta.y * additionalLayers[index].FollowFactor;
                transform.position = overriddenPosition;
            }
        }
    }
}
