/*
 * Hands a pooled particle effect back to its pool through the callback given to Configure.
 * Configure caches every child ParticleSystem, including inactive ones, and derives a timeout from
 * them. Each OnEnable then resets the clock and restarts those cached systems. Update returns the
 * effect once a minimum lifetime has passed and either no particles are left alive or the timeout
 * is reached.
 */
using System;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Returns a pooled presentation effect once its particles have finished or its timeout has passed.</summary>
    public sealed class TeamVfxPoolReturn : MonoBehaviour
    {
        /// <summary>
        /// The minimum time before any return, and also the timeout floor for effects that have no
        /// particle systems.
        /// </summary>
        private const float StaticEffectLifetimeSeconds = .1f;
        private Action returnToPool;
        private ParticleSystem[] particles = Array.Empty<ParticleSystem>();
        private float elapsed;
        private float timeout;

        public void Configure(Action callback)
        {
            returnToPool = callback;
            particles = GetComponentsInChildren<ParticleSystem>(true);
            timeout = CalculateTimeout(particles);
        }

        private void OnEnable()
        {
            elapsed = 0f;
            RestartParticles();
        }

        private void Update()
        {
            Advance(Time.deltaTime);
        }

        private void OnDisable()
        {
            StopParticles();
        }

        private void Advance(float deltaTime)
        {
            // Negative deltas are ignored so elapsed never runs backwards.
            elapsed += Mathf.Max(0f, deltaTime);
            if (elapsed < StaticEffectLifetimeSeconds)
                return;
            // Reaching the timeout returns the effect even if a system still reports living
            // particles.
            if (elapsed < timeout && HasLivingParticles())
                return;
            returnToPool?.Invoke();
        }

        private bool HasLivingParticles()
        {
            for (var i = 0; i < particles.Length; i++)
            {
                if (particles[i] != null && particles[i].IsAlive(true))
                    return true;
            }
            return false;
        }

        private void RestartParticles()
        {
            for (var i = 0; i < particles.Length; i++)
            {
                var particle = particles[i];
                if (particle == null)
                    continue;
                // Clearing before Play makes a reused instance start without particles left over
                // from its previous use.
                particle.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                particle.Play(false);
            }
        }

        private void StopParticles()
        {
            for (var i = 0; i < particles.Length; i++)
                particles[i]?.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        private static float CalculateTimeout(ParticleSystem[] systems)
        {
            var result = StaticEffectLifetimeSeconds;
            for (var i = 0; i < systems.Length; i++)
            {
                var system = systems[i];
                if (system == null)
                    continue;
                var main = system.main;
                // The worst-case span of one system: delay 0.2 plus duration 1 plus lifetime 0.5
                // gives a 1.7 second timeout.
                var systemLifetime = main.startDelay.constantMax + main.duration + main.startLifetime.constantMax;
                result = Mathf.Max(result, systemLifetime);
            }
            return result;
        }
    }
}
