/*
 * Drives a ship's engine sound and its child exhaust effects from per-frame thrust. Initialize
 * copies tuning values, collects every EngineExhaust under this object and marks the view ready.
 * UpdateFeedback passes raw thrust to each exhaust, then separately smooths linear and angular
 * engine demand and turns it into volume and pitch on the audio handle. Shutdown resets the
 * exhausts, stops the sound and clears the smoothed demand, so the view can be initialized again.
 * It also runs from OnDestroy and at the start of Initialize.
 */
using UnityEngine;

namespace EVTATOR
{
    public sealed class ShipEngineFeedbackView : MonoBehaviour
    {
        private AudioDirector? audioDirector;
        private EngineExhaust[] exhausts = System.Array.Empty<EngineExhaust>();
        private AnimationCurve? engineThrustCurve;
        private AnimationCurve? exhaustThrustCurve;
        /// <summary>
        /// Handle of the engine sound this view drives; once it is Invalid, audio updates are
        /// skipped.
        /// </summary>
        private AudioPlaybackHandle engineAudio = AudioPlaybackHandle.Invalid;
        private float engineIdleVolume;
        private float engineTurnMaximumVolume;
        private float engineIdlePitch;
        private float engineMaximumPitch;
        private float engineAttackSeconds;
        private float engineReleaseSeconds;
        private float exhaustAttackSeconds;
        private float exhaustReleaseSeconds;
        /// <summary>
        /// Smoothed demand carried between frames as the state for SmoothDemand; Shutdown zeroes it
        /// so a re-initialized engine starts from idle.
        /// </summary>
        private float linearEngineDemand;
        private float angularEngineDemand;
        private bool initialized;

        public void Initialize(
            AudioDirector? director,
            AudioPlaybackHandle audioHandle,
            ShipMovementTuningDefinition? tuning)
        {
            // Clears any earlier binding first, so a second Initialize stops the previous sound
            // and resets the exhausts before taking the new handle.
            Shutdown();
            audioDirector = director;
            engineAudio = audioHandle;

            // Without tuning, the handle passed in is stopped and dropped and initialized stays
            // false, so later UpdateFeedback calls do nothing.
            if (tuning == null)
            {
                if (audioDirector != null)
                {
                    audioDirector.Stop(engineAudio);
                }
                engineAudio = AudioPlaybackHandle.Invalid;
                Debug.LogError("ShipEngineFeedbackView requires ship movement tuning.", this);
                return;
            }

            engineIdleVolume = tuning.EngineIdleVolume;
            engineTurnMaximumVolume = tuning.EngineTurnMaximumVolume;
            engineIdlePitch = tuning.EngineIdlePitch;
            engineMaximumPitch = tuning.EngineMaximumPitch;
            engineAttackSeconds = tuning.EngineAttackSeconds;
            engineReleaseSeconds = tuning.EngineReleaseSeconds;
            engineThrustCurve = tuning.EngineThrustCurve;
            exhaustAttackSeconds = tuning.ExhaustAttackSeconds;
            exhaustReleaseSeconds = tuning.ExhaustReleaseSeconds;
            exhaustThrustCurve = tuning.ExhaustThrustCurve;

            // The true argument includes inactive children, so exhausts on disabled objects are
            // still initialized and driven.
            exhausts = GetComponentsInChildren<EngineExhaust>(true);
            for (int index = 0; index < exhausts.Length; index++)
            {
                exhausts[index].Initialize();
            }

            initialized = true;
            // Pushes idle volume and pitch straight away, before the first thrust update arrives.
            ApplyAudioParameters(0f, 0f);
        }

        public void UpdateFeedback(in ShipThrustState thrustState, float deltaSeconds)
        {
            if (!initialized)
            {
                return;
            }

            // Exhausts get the unsmoothed thrust plus their own attack and release times and
            // smooth it themselves.
            for (int index = 0; index < exhausts.Length; index++)
            {
                exhausts[index].UpdateIntensity(
                    thrustState.Linear,
                    thrustState.Angular,
                    exhaustAttackSeconds,
                    exhaustReleaseSeconds,
                    exhaustThrustCurve,
                    deltaSeconds);
            }

            float targetLinearDemand = ShipEngineFeedbackMath.GetLinearDemand(thrustState.Linear);
            // Separate attack and release times let demand rise and fall at different rates; the
            // smoothed value, not the target, drives the audio.
            linearEngineDemand = ShipEngineFeedbackMath.SmoothDemand(
                linearEngineDemand,
                targetLinearDemand,
                engineAttackSeconds,
                engineReleaseSeconds,
                deltaSeconds);

            float targetAngularDemand = ShipEngineFeedbackMath.GetAngularDemand(thrustState.Angular);
            angularEngineDemand = ShipEngineFeedbackMath.SmoothDemand(
                angularEngineDemand,
                targetAngularDemand,
                engineAttackSeconds,
                engineReleaseSeconds,
                deltaSeconds);

            ApplyAudioParameters(linearEngineDemand, angularEngineDemand);
        }

        public void Shutdown()
        {
            if (!initialized)
            {
                return;
            }

            for (int index = 0; index < exhausts.Length; index++)
            {
                exhausts[index].ResetIntensity();
            }

            if (audioDirector != null)
            {
                audioDirector.Stop(engineAudio);
            }

            engineAudio = AudioPlaybackHandle.Invalid;
            linearEngineDemand = 0f;
            angularEngineDemand = 0f;
            initialized = false;
        }

        private void ApplyAudioParameters(float linearDemand, float angularDemand)
        {
            // Does nothing when no director was given or the handle was cleared by Shutdown or a
            // failed Initialize.
            if (audioDirector == null || !engineAudio.IsValid)
            {
                return;
            }

            float shapedLinearDemand = ShapeEngineDemand(linearDemand);
            float shapedAngularDemand = ShapeEngineDemand(angularDemand);
            ShipEngineFeedbackMath.GetAudioParameters(
                shapedLinearDemand,
                shapedAngularDemand,
                engineIdleVolume,
                engineTurnMaximumVolume,
                engineIdlePitch,
                engineMaximumPitch,
                out float volume,
                out float pitch);

            audioDirector.SetPlaybackParameters(engineAudio, volume, pitch);
        }

        /// <summary>
        /// Maps demand through the tuning curve and clamps the result to 0..1, so even an
        /// overshooting curve hands GetAudioParameters a value in range; with no curve the demand
        /// passes through unchanged.
        /// </summary>
        private float ShapeEngineDemand(float demand)
        {
            if (engineThrustCurve == null)
            {
                return demand;
            }

            return Mathf.Clamp01(engineThrustCurve.Evaluate(demand));
        }

        /// <summary>
        /// Stops the engine sound and resets the exhausts when the object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            Shutdown();
        }
    }
}
