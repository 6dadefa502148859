/*
 * Drives one thruster's particle effects from the ship's thrust. Initialize runs once, lazily from
 * UpdateIntensity and ResetIntensity. It picks the layered mode when settings and all three
 * particle systems are assigned, otherwise a legacy mode on this GameObject's ParticleSystem;
 * failing both, it logs an error and stays inactive. In layered mode each update takes per-layer
 * targets from EngineExhaustVfxMath and eases each layer toward its target. ParticleLayerState
 * then scales the authored values captured at start. Legacy mode eases one value and scales
 * emission only.
 */
using Unity.Mathematics;
using UnityEngine;

namespace EVTATOR
{
    public sealed class EngineExhaust : MonoBehaviour
    {
        [SerializeField, Tooltip("Общие клиентские настройки силы и масштабирования слоёв выхлопа.")]
        private EngineExhaustVfxSettings settings;
        [SerializeField, Tooltip("Направления движения и поворота, при которых работает этот выхлоп.")]
        private EngineExhaustRole roles = EngineExhaustRole.Forward;
        [SerializeField, Tooltip("Нейтральный светлый слой горячего ядра.")]
        private ParticleSystem coreParticles;
        [SerializeField, Tooltip("Командно окрашенная плазменная оболочка.")]
        private ParticleSystem plumeParticles;
        [SerializeField, Tooltip("Нейтральные искры, появляющиеся только при сильной основной тяге.")]
        private ParticleSystem sparkParticles;

        /// <summary>
        /// These are mutable structs held in fields, so Apply updates their cached last intensity
        /// in place; a copy in a local would lose that cache.
        /// </summary>
        private ParticleLayerState coreLayer;
        private ParticleLayerState plumeLayer;
        private ParticleLayerState sparkLayer;
        private ParticleLayerState legacyLayer;
        /// <summary>
        /// Snapshot of the settings' weights and thresholds, taken once in Initialize, so later
        /// asset edits do not reach it. The multiplier ranges, by contrast, are read from settings
        /// on every apply.
        /// </summary>
        private EngineExhaustVfxTuning tuning;
        /// <summary>
        /// Eased intensities, carried from frame to frame.
        /// </summary>
        private float coreIntensity;
        private float plumeIntensity;
        private float sparkIntensity;
        private float legacyIntensity;
        /// <summary>
        /// Inputs of the last computed target. lastTarget is reused while all of them match.
        /// </summary>
        private EngineExhaustRole lastRoles;
        private float2 lastLinearThrust;
        private float lastAngularThrust;
        private AnimationCurve lastThrustCurve;
        private EngineExhaustLayerDemand lastTarget;
        private bool hasLastTarget;
        private bool initialized;
        private bool configured;
        private bool usesLayeredVfx;

        public EngineExhaustRole Roles => roles;

        public void Initialize()
        {
            // Marked before configuring, so a failed setup is not retried and its error is logged
            // once.
            if (initialized) return;
            initialized = true;

            if (settings != null && coreParticles != null && plumeParticles != null && sparkParticles != null)
            {
                tuning = settings.CreateRuntimeTuning();
                coreLayer = new ParticleLayerState(coreParticles);
                plumeLayer = new ParticleLayerState(plumeParticles);
                sparkLayer = new ParticleLayerState(sparkParticles);
                usesLayeredVfx = true;
                configured = true;
                // Zero is applied at once so the exhaust starts silent, not at its authored rates.
                ApplyLayers(0f, 0f, 0f);
                return;
            }

            // Fallback when the layered setup is incomplete: the ParticleSystem on this same
            // GameObject.
            if (TryGetComponent(out ParticleSystem legacyParticles))
            {
                legacyLayer = new ParticleLayerState(legacyParticles);
                configured = true;
                legacyLayer.ApplyLegacy(0f);
                return;
            }
            Debug.LogError("EngineExhaust has neither a configured layered VFX nor a legacy ParticleSystem.", this);
        }

        public void UpdateIntensity(float2 linearThrust, float angularThrust, float attackSeconds,
            float releaseSeconds, AnimationCurve thrustCurve, float deltaSeconds)
        {
            Initialize();
            if (!configured) return;
            if (!usesLayeredVfx)
            {
                UpdateLegacyIntensity(linearThrust, angularThrust, attackSeconds, releaseSeconds,
                    thrustCurve, deltaSeconds);
                return;
            }
            // The target is recomputed only when the roles, thrust or curve change. The tuning is
            // not compared, since it is fixed after Initialize.
            if (!hasLastTarget || lastRoles != roles || !math.all(lastLinearThrust == linearThrust)
                || lastAngularThrust != angularThrust || lastThrustCurve != thrustCurve)
            {
                lastTarget = EngineExhaustVfxMath.GetLayerDemand(
                    roles, linearThrust, angularThrust, tuning, thrustCurve);
                lastRoles = roles;
                lastLinearThrust = linearThrust;
                lastAngularThrust = angularThrust;
                lastThrustCurve = thrustCurve;
                hasLastTarget = true;
            }
            EngineExhaustLayerDemand target = lastTarget;
            // Each layer eases toward its own target with the same attack and release times.
            coreIntensity = ShipEngineFeedbackMath.SmoothDemand(
                coreIntensity, target.Core, attackSeconds, releaseSeconds, deltaSeconds);
            plumeIntensity = ShipEngineFeedbackMath.SmoothDemand(
                plumeIntensity, target.Plume, attackSeconds, releaseSeconds, deltaSeconds);
            sparkIntensity = ShipEngineFeedbackMath.SmoothDemand(
                sparkIntensity, target.Sparks, attackSeconds, releaseSeconds, deltaSeconds);
            ApplyLayers(coreIntensity, plumeIntensity, sparkIntensity);
        }

        public void ResetIntensity()
        {
            Initialize();
            coreIntensity = 0f;
            plumeIntensity = 0f;
            sparkIntensity = 0f;
            // The stored intensities are zeroed even when unconfigured; particle systems are
            // touched only when configured.
            if (!configured) return;
            if (usesLayeredVfx) ApplyLayers(0f, 0f, 0f);
            else
            {
                legacyIntensity = 0f;
                legacyLayer.ApplyLegacy(0f);
            }
        }

        private void UpdateLegacyIntensity(float2 linearThrust, float angularThrust, float attackSeconds,
            float releaseSeconds, AnimationCurve thrustCurve, float deltaSeconds)
        {
            // The layered path shapes the target by the curve before easing. Legacy does the
            // reverse: it eases the raw role demand and shapes the result.
            float target = ShipEngineFeedbackMath.GetRoleDemand(roles, linearThrust, angularThrust);
            legacyIntensity = ShipEngineFeedbackMath.SmoothDemand(
                legacyIntensity, target, attackSeconds, releaseSeconds, deltaSeconds);
            legacyLayer.ApplyLegacy(Shape(legacyIntensity, thrustCurve));
        }

        private void ApplyLayers(float core, float plume, float sparks)
        {
            coreLayer.Apply(core, settings);
            plumeLayer.Apply(plume, settings);
            sparkLayer.Apply(sparks, settings);
        }

        private static float Shape(float intensity, AnimationCurve curve)
        {
            // With no curve the intensity is only clamped to 0..1.
            return curve == null ? Mathf.Clamp01(intensity) : Mathf.Clamp01(curve.Evaluate(intensity));
        }

        /// <summary>
        /// Captures a particle system's authored multipliers once, so every Apply scales from those
        /// originals rather than from the last applied values.
        /// </summary>
        private struct ParticleLayerState
        {
            private readonly ParticleSystem particles;
            private readonly float rateOverTime;
            private readonly float rateOverDistance;
            private readonly float lifetime;
            private readonly float size;
            private readonly float speed;
            private readonly float velocityX;
            private readonly float velocityY;
            private readonly float velocityZ;
            private float appliedIntensity;
            private bool hasApplied;

            public ParticleLayerState(ParticleSystem particles)
            {
                this.particles = particles;
                var emission = particles.emission;
                var main = particles.main;
                rateOverTime = emission.rateOverTimeMultiplier;
                rateOverDistance = emission.rateOverDistanceMultiplier;
                lifetime = main.startLifetimeMultiplier;
                size = main.startSizeMultiplier;
                speed = main.startSpeedMultiplier;
                var velocity = particles.velocityOverLifetime;
                velocityX = velocity.xMultiplier;
                velocityY = velocity.yMultiplier;
                velocityZ = velocity.zMultiplier;
                appliedIntensity = 0f;
                hasApplied = false;
            }

            public void Apply(float intensity, EngineExhaustVfxSettings settings)
            {
                intensity = Mathf.Clamp01(intensity);
                // Skips rewriting the modules when the clamped intensity exactly equals the last
                // one. hasApplied makes the first call always write, even for zero.
                if (hasApplied && appliedIntensity == intensity) return;
                appliedIntensity = intensity;
                hasApplied = true;
                var emission = particles.emission;
                emission.rateOverTimeMultiplier = rateOverTime * intensity;
                emission.rateOverDistanceMultiplier = rateOverDistance * intensity;
                var main = particles.main;
                // Each multiplier lerps across its settings range: a lifetime range of 0.55..1.2
                // at intensity 0.5 gives 0.875 times the authored lifetime.
                main.startLifetimeMultiplier = lifetime * Mathf.Lerp(
                    settings.LifetimeMultiplierRange.x,
                    settings.LifetimeMultiplierRange.y, intensity);
                main.startSizeMultiplier = size * Mathf.Lerp(
                    settings.SizeMultiplierRange.x,
                    settings.SizeMultiplierRange.y, intensity);
                main.startSpeedMultiplier = speed * Mathf.Lerp(
                    settings.SpeedMultiplierRange.x,
                    settings.SpeedMultiplierRange.y, intensity);
                // Velocity over lifetime follows the speed range as well.
                float velocityScale = Mathf.Lerp(
                    settings.SpeedMultiplierRange.x,
                    settings.SpeedMultiplierRange.y, intensity);
                var velocity = particles.velocityOverLifetime;
                velocity.xMultiplier = velocityX * velocityScale;
                velocity.yMultiplier = velocityY * velocityScale;
                velocity.zMultiplier = velocityZ * velocityScale;
            }

            /// <summary>
            /// Scales emission rates only; lifetime, size, speed and velocity keep their authored
            /// values.
            /// </summary>
            public void ApplyLegacy(float intensity)
            {
                intensity = Mathf.Clamp01(intensity);
                if (hasApplied && appliedIntensity == intensity) return;
                appliedIntensity = intensity;
                hasApplied = true;
                var emission = particles.emission;
                emission.rateOverTimeMultiplier = rateOverTime * intensity;
                emission.rateOverDistanceMultiplier = rateOverDistance * intensity;
            }
        }
    }

    /// <summary>
    /// Values from GetLayerDemand lie in 0..1, since each is a maximum of products of saturated
    /// terms starting from zero.
    /// </summary>
    public readonly struct EngineExhaustLayerDemand
    {
        public EngineExhaustLayerDemand(float core, float plume, float sparks)
        {
            Core = core;
            Plume = plume;
            Sparks = sparks;
        }

        public float Core { get; }
        public float Plume { get; }
        public float Sparks { get; }
    }
}
