/*
 * Fades its own Light2D in standalone use, or hands the effect over to a shared pool once
 * configured. Standalone, each enable lights the light at its authored intensity, and Update fades
 * it quadratically over duration, then disables it. After Configure, the local light is disabled,
 * Update and OnEnable do nothing, and play and stop requests are forwarded to the pool using the
 * handle it returned.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace EVTATOR
{
    /// <summary>
    /// Коротко поднимает интенсивность компонента Light 2D в автономных сценах
    /// и регистрирует источник в общий пул WeaponVfxLightPool внутри геймплейной сцены.
    /// </summary>
    [RequireComponent(typeof(Light2D))]
    public sealed class WeaponVfxLightPulse : MonoBehaviour
    {
        [SerializeField, Min(0.01f), Tooltip("Время затухания света попадания, секунды.")]
        private float duration = 0.2f;

        private Light2D targetLight;
        private WeaponVfxLightPool lightPool;
        private float peakIntensity;
        private float elapsed;
        /// <summary>
        /// -1 means not registered. Configure ignores later calls once a valid handle exists.
        /// </summary>
        private int poolHandle = -1;

        internal void Configure(WeaponVfxLightPool pool)
        {
            if (pool == null || poolHandle >= 0)
            {
                return;
            }

            // The light is cached first so peakIntensity holds the light's authored intensity
            // before the light is disabled and cloned. If Register fails, the handle stays -1 and
            // the pooled calls stay no-ops.
            EnsureLightCached();
            lightPool = pool;
            targetLight.enabled = false;
            poolHandle = pool.Register(this, targetLight);
        }

        internal void PlayPooled()
        {
            if (lightPool != null && poolHandle >= 0)
            {
                lightPool.Play(poolHandle, transform, peakIntensity, duration);
            }
        }

        internal void StopPooled()
        {
            if (lightPool != null && poolHandle >= 0)
            {
                lightPool.Stop(poolHandle);
            }
        }

        private void Awake()
        {
            EnsureLightCached();
        }

        private void OnEnable()
        {
            // Resetting elapsed restarts the standalone fade each time the component is enabled
            // again.
            elapsed = 0f;
            if (lightPool != null)
            {
                return;
            }

            if (targetLight != null)
            {
                targetLight.enabled = true;
                targetLight.intensity = peakIntensity;
            }
        }

        private void OnDisable()
        {
            // Stopping on disable darkens the pooled copy at once instead of leaving it to finish
            // fading.
            StopPooled();
        }

        private void Update()
        {
            if (lightPool != null)
            {
                return;
            }

            if (elapsed >= duration)
            {
                return;
            }

            // For example, with duration 0.2 and elapsed 0.05, normalized is 0.75 and the
            // intensity is 0.5625 × peak.
            elapsed = Mathf.Min(elapsed + Time.deltaTime, duration);
            if (elapsed >= duration)
            {
                targetLight.intensity = 0f;
                targetLight.enabled = false;
                return;
            }

            float normalized = 1f - elapsed / duration;
            targetLight.intensity = peakIntensity * normalized * normalized;
        }

        private void EnsureLightCached()
        {
            if (targetLight != null)
            {
                return;
            }

            targetLight = GetComponent<Light2D>();
            // The peak is read only once, on first caching, so later changes to the light's
            // intensity do not change it.
            peakIntensity = targetLight.intensity;
        }
    }
}
