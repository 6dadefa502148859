/*
 * Plays client-side game sound through a fixed pool of reusable voices, each a pair of
 * AudioSources on one GameObject: a main source and a transition source for a scheduled loop or
 * stop clip. Every play request goes through TryAdmit, which snapshots all slots and lets
 * AudioAdmissionPolicy choose one, clearing its occupant when the decision says it was evicted.
 * ConfigureVoice then fills the slot and stamps it with a fresh generation. Loops return an
 * AudioPlaybackHandle of slot index plus generation, so later calls are ignored once the slot is
 * reused. Each LateUpdate moves the listener to the local ship and advances voice states.
 */
using System.Collections.Generic;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Audio;

namespace EVTATOR
{
    /// <summary>
    /// The listener lives on this GameObject. Every admission distance and every listener-relative
    /// cue therefore uses this transform's position, which UpdateListenerPosition keeps on the
    /// local ship.
    /// </summary>
    [RequireComponent(typeof(AudioListener))]
    [DefaultExecutionOrder(90)]
    public sealed class AudioDirector : MonoBehaviour
    {
        /// <summary>
        /// Upper clamp for runtime volume and pitch multipliers in SetPlaybackParameters. For
        /// example, a requested 1.5 becomes 1.2 and a negative value becomes 0.
        /// </summary>
        public const float MaximumRuntimeParameterMultiplier = 1.2f;

        [SerializeField]
        [Tooltip("Глобальная конфигурация звука и максимальное число одновременно занятых голосов.")]
        private GameAudioDefinition configuration;

        /// <summary>
        /// Last accepted time in unscaled seconds, keyed by GetCooldownKey. Entries are written
        /// only when TryAdmit accepts a request and are removed only by the Clear in OnDestroy.
        /// </summary>
        private readonly Dictionary<long, double> lastAcceptedTimes = new Dictionary<long, double>(128);
        /// <summary>
        /// Emitter id reserved for the background cue. It gives the cue its own cooldown key and
        /// keeps it apart from emitter 0, which UI, collision and default calls use.
        /// </summary>
        private const int BackgroundEmitterId = int.MinValue;
        /// <summary>
        /// Pool slots. admissionVoices is a scratch array of the same length, refilled on every
        /// TryAdmit call, so both arrays must always be sized together.
        /// </summary>
        private VoiceSlot[] voices = new VoiceSlot[0];
        private AudioVoiceState[] admissionVoices = new AudioVoiceState[0];
        private GameObject voicePoolRoot;
        private World world;
        private EntityManager entityManager;
        private EntityQuery localShipQuery;
        /// <summary>
        /// Guards disposal in OnDestroy, because the query exists only if Start got past its early
        /// returns.
        /// </summary>
        private bool queryCreated;
        /// <summary>
        /// Incremented on every one-shot request that reaches clip selection, even when admission
        /// then rejects it.
        /// </summary>
        private int clipSequence;
        /// <summary>
        /// Starts at 1 because a generation of 0 marks an invalid handle.
        /// </summary>
        private uint nextGeneration = 1U;
        private AudioPlaybackHandle backgroundAudio = AudioPlaybackHandle.Invalid;

        public GameAudioDefinition Configuration
        {
            get
            {
                return configuration;
            }
        }

        private void Start()
        {
            world = World.DefaultGameObjectInjectionWorld;
            // Only client worlds get sound. On any other world, or with no configuration, the
            // component disables itself and the pool stays empty, so TryAdmit rejects every later
            // play call.
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                enabled = false;
                return;
            }
            if (configuration == null)
            {
                Debug.LogError("AudioDirector requires a GameAudioDefinition.", this);
                enabled = false;
                return;
            }

            entityManager = world.EntityManager;
            // Matches the locally owned ship so UpdateListenerPosition can follow it.
            localShipQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ShipTag>(),
                ComponentType.ReadOnly<GhostOwnerIsLocal>(),
                ComponentType.ReadOnly<LocalTransform>());
            queryCreated = true;
            // The pool must exist before SetBackgroundCue, which needs a slot to be admitted.
            CreateVoicePool(configuration.MaxVoices);
            SetBackgroundCue(configuration.AmbienceCue);
        }

        private void LateUpdate()
        {
            // Once the world is gone, every voice is silenced on each frame rather than left
            // playing.
            if (world == null || !world.IsCreated)
            {
                StopAll();
                return;
            }

            UpdateListenerPosition();
            UpdateVoices();
        }

        public bool PlayOneShot(AudioCueDefinition cue, Vector3 position, int emitterId = 0)
        {
            return PlayOneShot(cue, position, emitterId, false);
        }

        public bool PlayOneShotForListener(AudioCueDefinition cue, int emitterId = 0)
        {
            return PlayOneShot(cue, transform.position, emitterId, true);
        }

        public bool PlayCollision(float impact)
        {
            if (configuration == null)
            {
                return false;
            }

            // The configuration turns the impact into a volume. A non-positive result plays
            // nothing and returns false, and a positive one replaces the cue's random volume
            // range.
            float volume = configuration.ResolveCollisionVolume(impact);
            return volume > 0.0f &&
                PlayOneShot(configuration.CollisionCue, transform.position, 0, true, false, volume);
        }

        public bool PlayWeaponOneShot(AudioCueDefinition cue, Vector3 position, int emitterId)
        {
            // Turns on overlap normalization, so repeated plays of the same cue from the same
            // emitter are scaled down together. PlayHitOneShot does the same.
            return PlayOneShot(cue, position, emitterId, false, true);
        }

        public bool PlayWeaponOneShotForListener(AudioCueDefinition cue, int emitterId)
        {
            return PlayOneShot(cue, transform.position, emitterId, true, true);
        }

        public bool PlayHitOneShot(AudioCueDefinition cue, Vector3 position, int emitterId)
        {
            return PlayOneShot(cue, position, emitterId, false, true);
        }

        private bool PlayOneShot(
            AudioCueDefinition cue,
            Vector3 position,
            int emitterId,
            bool listenerRelative,
            bool normalizeTransientOverlap = false,
            float? volumeOverride = null)
        {
            // Loop cues are refused here and must go through StartLoop.
            if (cue == null || cue.PlaybackKind != AudioPlaybackKind.OneShot)
            {
                return false;
            }

            AudioClip clip = cue.SelectOneShotClip(clipSequence++);
            int voiceIndex;
            if (clip == null || !TryAdmit(cue, position, emitterId, listenerRelative, out voiceIndex))
            {
                return false;
            }

            VoiceSlot voice = voices[voiceIndex];
            ConfigureVoice(voice, cue, position, emitterId, null, listenerRelative);
            // The random base volume, or the override, becomes the volume scale for
            // AudioSource.PlayOneShot. BaseVolume is reset to 1 so that Source.volume carries only
            // the multipliers and the overlap gain, which can still change while the clip plays.
            // For example, a base of 0.8 with an overlap gain of 0.5 gives Source.volume 0.5 and a
            // volume scale of 0.8.
            float volume = volumeOverride ?? voice.BaseVolume;
            voice.BaseVolume = 1.0f;
            ApplyPlaybackParameters(voice);
            voice.State = VoiceState.OneShot;
            voice.NormalizeTransientOverlap = normalizeTransientOverlap;
            voice.Source.clip = clip;
            voice.Source.loop = false;
            // The release time follows pitch: a 2 s clip at pitch 0.5 ends after 4 s. A pitch of 0
            // counts as 0.01, so the same clip would hold its slot for 200 s.
            voice.OneShotEndAt = voice.StartedAt + GetPlaybackDuration(clip, voice.Source.pitch);
            // Runs before playback, so the new voice and others sharing its cue and emitter start
            // at the reduced gain rather than playing one frame loud.
            UpdateTransientOverlapNormalization();
            voice.Source.PlayOneShot(clip, volume);
            return true;
        }
        public bool PlayPickup(Vector3 position, int emitterId)
        {
            return PlayOneShot(
                configuration != null ? configuration.PickupCue : null,
                position,
                emitterId);
        }

        public bool PlayUiConfirm()
        {
            return PlayOneShot(
                configuration != null ? configuration.UiConfirmCue : null,
                transform.position,
                0);
        }

        public bool PlayUiError()
        {
            return PlayOneShot(
                configuration != null ? configuration.UiErrorCue : null,
                transform.position,
                0);
        }

        public bool PlayUiClick()
        {
            return PlayOneShot(
                configuration != null ? configuration.UiClickCue : null,
                transform.position,
                0);
        }

        public bool PlayUiHover()
        {
            return PlayOneShot(
                configuration != null ? configuration.UiHoverCue : null,
                transform.position,
                0);
        }

        public AudioPlaybackHandle StartLoop(
            AudioCueDefinition cue,
            Vector3 position,
            int emitterId,
            Transform follow = null)
        {
            return StartLoop(cue, position, emitterId, follow, false);
        }

        public AudioPlaybackHandle StartLoopForListener(AudioCueDefinition cue, int emitterId)
        {
            return StartLoop(cue, transform.position, emitterId, null, true);
        }

        public AudioPlaybackHandle SetBackgroundCue(AudioCueDefinition cue)
        {
            // An unusable cue (not a loop kind, or no loop clip) returns Invalid and leaves the
            // current background playing. A null cue stops the background.
            if (cue != null)
            {
                bool loopCue = cue.PlaybackKind == AudioPlaybackKind.Loop ||
                    cue.PlaybackKind == AudioPlaybackKind.StartLoopStop;
                if (!loopCue || cue.LoopClip == null)
                {
                    return AudioPlaybackHandle.Invalid;
                }
            }

            // The old background is stopped before the new one asks for a slot.
            Stop(backgroundAudio);
            backgroundAudio = cue != null
                ? StartLoopForListener(cue, BackgroundEmitterId)
                : AudioPlaybackHandle.Invalid;
            return backgroundAudio;
        }

        public void StopBackgroundCue()
        {
            Stop(backgroundAudio);
            backgroundAudio = AudioPlaybackHandle.Invalid;
        }

        /// <summary>
        /// Accepts only Loop and StartLoopStop cues that have a loop clip. With a start clip,
        /// Source plays it now and TransitionSource is scheduled on the DSP clock to begin the
        /// loop; UpdateVoices later swaps the two. Otherwise Source loops the loop clip directly.
        /// </summary>
        private AudioPlaybackHandle StartLoop(
            AudioCueDefinition cue,
            Vector3 position,
            int emitterId,
            Transform follow,
            bool listenerRelative)
        {
            int voiceIndex;
            if (cue == null ||
                (cue.PlaybackKind != AudioPlaybackKind.Loop &&
                 cue.PlaybackKind != AudioPlaybackKind.StartLoopStop) ||
                cue.LoopClip == null ||
                !TryAdmit(cue, position, emitterId, listenerRelative, out voiceIndex))
            {
                return AudioPlaybackHandle.Invalid;
            }

            VoiceSlot voice = voices[voiceIndex];
            ConfigureVoice(voice, cue, position, emitterId, follow, listenerRelative);
            if (cue.PlaybackKind == AudioPlaybackKind.StartLoopStop && cue.StartClip != null)
            {
                voice.State = VoiceState.StartingLoop;
                voice.Source.clip = cue.StartClip;
                voice.Source.loop = false;
                voice.TransitionSource.clip = cue.LoopClip;
                voice.TransitionSource.loop = true;

                double startDuration = GetPlaybackDuration(cue.StartClip, voice.Source.pitch);
                // Pitch stretches the start duration first. For example, a 2 s start clip with
                // overlap 0.25 schedules the loop 1.5 s from now, so it overlaps the last 0.5 s of
                // the start clip.
                double overlap = AudioTransitionTiming.GetLoopStartDelay(
                    startDuration,
                    cue.TransitionOverlap);
                voice.TransitionAtDspTime = AudioSettings.dspTime + overlap;
                voice.TransitionSource.PlayScheduled(voice.TransitionAtDspTime);
            }
            else
            {
                voice.State = VoiceState.Looping;
                voice.Source.clip = cue.LoopClip;
                voice.Source.loop = true;
            }
            // Plays whichever clip Source now holds, either the start clip or the loop.
            voice.Source.Play();
            // The generation stamped by ConfigureVoice ties this handle to this one use of the
            // slot.
            return new AudioPlaybackHandle(voiceIndex, voice.Generation);
        }

        public void Stop(AudioPlaybackHandle handle)
        {
            // Stale or invalid handles are ignored. A StartLoopStop cue with a stop clip stays
            // active in the Stopping state until UpdateVoices sees its tail finish; every other
            // voice is released at once.
            if (!handle.IsValid || handle.VoiceIndex >= voices.Length ||
                !voices[handle.VoiceIndex].Active ||
                voices[handle.VoiceIndex].Generation != handle.Generation)
            {
                return;
            }

            VoiceSlot voice = voices[handle.VoiceIndex];
            if (voice.Source == null || voice.TransitionSource == null)
            {
                ReleaseVoice(voice);
                return;
            }

            if (voice.Cue.PlaybackKind == AudioPlaybackKind.StartLoopStop &&
                voice.Cue.StopClip != null)
            {
                // If the scheduled loop has already begun, it is swapped into Source first. The
                // check below then sees a looping Source, and TransitionSource is free for the
                // stop clip.
                PromoteScheduledLoopIfReady(voice);
                // Stopping TransitionSource also cancels a loop that was scheduled but not yet
                // due.
                voice.TransitionSource.Stop();
                voice.TransitionSource.clip = voice.Cue.StopClip;
                voice.TransitionSource.loop = false;
                voice.State = VoiceState.Stopping;
                // The position freezes where the emitter was when the sound was stopped.
                voice.Follow = null;
                voice.TransitionSource.Play();

                // The loop keeps playing under the stop clip for the stop clip's duration times
                // the overlap. For example, a 1 s stop clip with overlap 0.25 ends the loop 0.25 s
                // after the stop clip starts.
                if (voice.Source.isPlaying && voice.Source.loop)
                {
                    double stopDuration = GetPlaybackDuration(
                        voice.Cue.StopClip,
                        voice.TransitionSource.pitch);
                    double overlap = AudioTransitionTiming.GetLoopReleaseDelay(
                        stopDuration,
                        voice.Cue.TransitionOverlap);
                    voice.TransitionAtDspTime = AudioSettings.dspTime + overlap;
                    voice.Source.SetScheduledEndTime(voice.TransitionAtDspTime);
                }
                else
                {
                    // A start clip that is still playing, or a loop that is already silent, is cut
                    // immediately.
                    voice.Source.Stop();
                    voice.Source.clip = null;
                    voice.TransitionAtDspTime = 0.0;
                }
            }
            else
            {
                ReleaseVoice(voice);
            }
        }

        /// <summary>
        /// Detaches the voice from any follow target. Both sources share one GameObject, so moving
        /// Source's transform moves the transition source too.
        /// </summary>
        public bool SetPosition(AudioPlaybackHandle handle, Vector3 position)
        {
            if (!handle.IsValid || handle.VoiceIndex >= voices.Length ||
                !voices[handle.VoiceIndex].Active ||
                voices[handle.VoiceIndex].Generation != handle.Generation ||
                voices[handle.VoiceIndex].Source == null)
            {
                return false;
            }

            VoiceSlot voice = voices[handle.VoiceIndex];
            voice.Follow = null;
            voice.Source.transform.position = position;
            return true;
        }

        public bool SetPlaybackParameters(
            AudioPlaybackHandle handle,
            float volumeMultiplier,
            float pitchMultiplier)
        {
            VoiceSlot voice;
            // Non-finite multipliers are rejected outright. Finite ones are clamped to the range 0
            // to MaximumRuntimeParameterMultiplier and combined with the voice's random base
            // values.
            if (!TryGetVoice(handle, out voice) ||
                !IsFinite(volumeMultiplier) || !IsFinite(pitchMultiplier))
            {
                return false;
            }

            voice.VolumeMultiplier = Mathf.Clamp(
                volumeMultiplier, 0.0f, MaximumRuntimeParameterMultiplier);
            voice.PitchMultiplier = Mathf.Clamp(
                pitchMultiplier, 0.0f, MaximumRuntimeParameterMultiplier);
            ApplyPlaybackParameters(voice);
            return true;
        }

        /// <summary>
        /// Changes only the volume and reuses the voice's current pitch multiplier;
        /// SetPlaybackPitch does the reverse.
        /// </summary>
        public bool SetPlaybackVolume(AudioPlaybackHandle handle, float volumeMultiplier)
        {
            VoiceSlot voice;
            return TryGetVoice(handle, out voice) &&
                SetPlaybackParameters(handle, volumeMultiplier, voice.PitchMultiplier);
        }

        public bool SetPlaybackPitch(AudioPlaybackHandle handle, float pitchMultiplier)
        {
            VoiceSlot voice;
            return TryGetVoice(handle, out voice) &&
                SetPlaybackParameters(handle, voice.VolumeMultiplier, pitchMultiplier);
        }

        /// <summary>
        /// Releases every active voice of the emitter immediately, without stop clips. UI,
        /// collision and default calls all share emitter 0, so passing 0 stops all of them.
        /// </summary>
        public void StopEmitter(int emitterId)
        {
            for (int i = 0; i < voices.Length; i++)
            {
                if (voices[i].Active && voices[i].EmitterId == emitterId)
                {
                    ReleaseVoice(voices[i]);
                }
            }
        }

        /// <summary>
        /// Rebuilds missing sources, releases active voices left without a source or cue, copies
        /// every slot into admissionVoices and asks AudioAdmissionPolicy for a decision. On
        /// acceptance the chosen slot is cleared if it was evicted and the cooldown time is
        /// recorded. A rejection leaves the cooldown untouched.
        /// </summary>
        private bool TryAdmit(
            AudioCueDefinition cue,
            Vector3 position,
            int emitterId,
            bool listenerRelative,
            out int voiceIndex)
        {
            voiceIndex = -1;
            if (voices.Length == 0 || voicePoolRoot == null)
            {
                return false;
            }

            // Cooldowns use unscaled time, so pausing or slowing the game does not stretch them.
            double now = Time.unscaledTimeAsDouble;
            int cueId = cue.GetEntityId().GetHashCode();
            long cooldownKey = GetCooldownKey(cueId, emitterId);
            double lastAccepted;
            if (!lastAcceptedTimes.TryGetValue(cooldownKey, out lastAccepted))
            {
                // With no record, the previous acceptance is placed exactly one cooldown ago, so a
                // first request for this cue and emitter looks as if its cooldown has just run
                // out.
                lastAccepted = now - cue.CooldownSeconds;
            }

            // Listener-relative and non-spatial cues report a distance of 0 and a range of 0 to
            // the policy.
            bool cueIsSpatial = cue.IsSpatial && !listenerRelative;
            float cueDistanceSquared = cueIsSpatial
                ? (position - transform.position).sqrMagnitude
                : 0.0f;
            float maximumDistanceSquared = cueIsSpatial
                ? cue.MaxDistance * cue.MaxDistance
                : 0.0f;

            for (int i = 0; i < voices.Length; i++)
            {
                VoiceSlot current = voices[i];
                EnsureVoiceSource(i);
                if (current.Active &&
                    (current.Source == null || current.TransitionSource == null ||
                     current.Cue == null))
                {
                    ReleaseVoice(current);
                    current = voices[i];
                }

                // Distances are measured from the listener; idle or non-spatial slots report 0.
                float distanceSquared = current.Active && current.IsSpatial
                    ? (current.Source.transform.position - transform.position).sqrMagnitude
                    : 0.0f;
                admissionVoices[i] = new AudioVoiceState(
                    current.Active,
                    current.Active ? current.Cue.GetEntityId().GetHashCode() : 0,
                    current.EmitterId,
                    current.Active ? current.Cue.Priority : 0,
                    distanceSquared,
                    current.StartedAt);
            }

            AudioAdmissionRequest request = new AudioAdmissionRequest(
                cueId,
                emitterId,
                cue.Priority,
                cueDistanceSquared,
                maximumDistanceSquared,
                now,
                lastAccepted,
                cue.CooldownSeconds,
                cue.MaxConcurrent,
                cue.MaxPerEmitter,
                cue.OverflowPolicy);
            AudioAdmissionDecision decision = AudioAdmissionPolicy.Select(
                request,
                admissionVoices,
                admissionVoices.Length);
            if (!decision.Accepted)
            {
                return false;
            }

            voiceIndex = decision.VoiceIndex;
            // An evicted slot is cleared before ConfigureVoice reuses it, which stops whatever it
            // was playing.
            if (decision.Evicted)
            {
                ReleaseVoice(voices[voiceIndex]);
            }
            lastAcceptedTimes[cooldownKey] = now;
            return true;
        }

        /// <summary>
        /// The cue id fills the high 32 bits and the emitter id the low 32. Casting the emitter to
        /// uint stops a negative id from sign-extending over the cue bits. For example, cue 3 with
        /// emitter -1 gives 0x00000003FFFFFFFF.
        /// </summary>
        private static long GetCooldownKey(int cueId, int emitterId)
        {
            return (((long)cueId) << 32) ^ (uint)emitterId;
        }

        /// <summary>
        /// Marks the slot active, resets every per-use field and draws a random base volume and
        /// pitch from the cue's ranges. It then configures both sources the same way. The new
        /// generation invalidates handles to the slot's previous use.
        /// </summary>
        private void ConfigureVoice(
            VoiceSlot voice,
            AudioCueDefinition cue,
            Vector3 position,
            int emitterId,
            Transform follow,
            bool listenerRelative)
        {
            voice.Active = true;
            voice.Cue = cue;
            voice.EmitterId = emitterId;
            voice.Follow = follow;
            voice.StartedAt = Time.unscaledTimeAsDouble;
            voice.Generation = NextGeneration();
            voice.IsSpatial = cue.IsSpatial && !listenerRelative;
            voice.BaseVolume = Random.Range(cue.MinVolume, cue.MaxVolume);
            voice.BasePitch = Random.Range(cue.MinPitch, cue.MaxPitch);
            voice.VolumeMultiplier = 1.0f;
            voice.PitchMultiplier = 1.0f;
            voice.NormalizeTransientOverlap = false;
            voice.OverlapNormalizationGain = 1.0f;
            AudioSource source = voice.Source;
            // A follow target overrides the given position from the first frame.
            source.transform.position = follow != null ? follow.position : position;
            ConfigureSource(source, cue, listenerRelative);
            ConfigureSource(voice.TransitionSource, cue, listenerRelative);
            ApplyPlaybackParameters(voice);
        }

        private static void ConfigureSource(
            AudioSource source,
            AudioCueDefinition cue,
            bool listenerRelative)
        {
            source.outputAudioMixerGroup = cue.OutputMixerGroup;
            // A higher cue priority gives a lower AudioSource priority number, which Unity treats
            // as more important. For example, priority 100 maps to 1 and priority 40 maps to 154.
            source.priority = Mathf.Clamp(256 - Mathf.RoundToInt(cue.Priority * 2.55f), 1, 256);
            // Listener-relative voices are fully 2D regardless of the cue.
            source.spatialBlend = listenerRelative ? 0.0f : cue.SpatialBlend;
            source.rolloffMode = AudioRolloffMode.Logarithmic;
            source.minDistance = cue.MinDistance;
            source.maxDistance = cue.MaxDistance;
            source.dopplerLevel = 0.0f;
        }

        /// <summary>
        /// Volume is the product of base volume, runtime multiplier and overlap gain, clamped to
        /// 0..1; pitch is not clamped. The transition source mirrors both, so a scheduled loop or
        /// stop clip matches the main sound.
        /// </summary>
        private static void ApplyPlaybackParameters(VoiceSlot voice)
        {
            voice.Source.volume = Mathf.Clamp01(
                voice.BaseVolume * voice.VolumeMultiplier * voice.OverlapNormalizationGain);
            voice.Source.pitch = voice.BasePitch * voice.PitchMultiplier;
            if (voice.TransitionSource != null)
            {
                voice.TransitionSource.volume = voice.Source.volume;
                voice.TransitionSource.pitch = voice.Source.pitch;
            }
        }

        /// <summary>
        /// Applies the same stale-handle checks as Stop and SetPosition: index in range, slot
        /// active, generation equal and source present.
        /// </summary>
        private bool TryGetVoice(AudioPlaybackHandle handle, out VoiceSlot voice)
        {
            if (!handle.IsValid || handle.VoiceIndex >= voices.Length ||
                !voices[handle.VoiceIndex].Active ||
                voices[handle.VoiceIndex].Generation != handle.Generation ||
                voices[handle.VoiceIndex].Source == null)
            {
                voice = null;
                return false;
            }

            voice = voices[handle.VoiceIndex];
            return true;
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        /// <summary>
        /// Moves this GameObject, and with it the AudioListener, to the local ship's pose. When the
        /// query yields no single ship, the listener stays where it was.
        /// </summary>
        private void UpdateListenerPosition()
        {
            Entity shipEntity;
            if (!EntityQuerySelection.TryGetSingleEntity(localShipQuery, out shipEntity))
            {
                return;
            }

            LocalTransform shipTransform =
                entityManager.GetComponentData<LocalTransform>(shipEntity);
            transform.SetPositionAndRotation(shipTransform.Position, shipTransform.Rotation);
        }

        /// <summary>
        /// Moves each active voice at most one state step per frame, then recomputes the overlap
        /// gains.
        /// </summary>
        private void UpdateVoices()
        {
            for (int i = 0; i < voices.Length; i++)
            {
                VoiceSlot voice = voices[i];
                if (!voice.Active)
                {
                    continue;
                }
                if (voice.Source == null || voice.TransitionSource == null || voice.Cue == null)
                {
                    ReleaseVoice(voice);
                    continue;
                }
                if (voice.Follow != null)
                {
                    voice.Source.transform.position = voice.Follow.position;
                }
                if (voice.State == VoiceState.StartingLoop &&
                    AudioSettings.dspTime >= voice.TransitionAtDspTime)
                {
                    // The scheduled loop has started on the DSP clock, so the two sources swap
                    // roles.
                    PromoteScheduledLoop(voice);
                    continue;
                }
                // The old start clip has finished after promotion, and clearing it marks
                // TransitionSource as free.
                if (voice.State == VoiceState.Looping &&
                    voice.TransitionSource.clip != null &&
                    !voice.TransitionSource.isPlaying)
                {
                    voice.TransitionSource.clip = null;
                    continue;
                }
                // Both conditions are needed: the loop's scheduled end has passed and the stop
                // clip has finished.
                if (voice.State == VoiceState.Stopping &&
                    AudioSettings.dspTime >= voice.TransitionAtDspTime &&
                    !voice.TransitionSource.isPlaying)
                {
                    ReleaseVoice(voice);
                    continue;
                }
                // One-shots are released on a timer rather than by polling isPlaying, using the
                // end time computed from clip length and pitch.
                if (voice.State == VoiceState.OneShot &&
                    Time.unscaledTimeAsDouble >= voice.OneShotEndAt)
                {
                    ReleaseVoice(voice);
                }
            }
            UpdateTransientOverlapNormalization();
        }

        /// <summary>
        /// For each voice flagged for normalization, counts the active flagged voices with the same
        /// cue and emitter, itself included, and targets 1/sqrt(count), so four overlapping shots
        /// get 0.5 each. A lower target applies at once. A higher one is approached at 20 per
        /// unscaled second, so recovering from 0.5 to 1 takes 0.025 s.
        /// </summary>
        private void UpdateTransientOverlapNormalization()
        {
            for (int i = 0; i < voices.Length; i++)
            {
                VoiceSlot voice = voices[i];
                if (!voice.Active || !voice.NormalizeTransientOverlap)
                {
                    continue;
                }

                int overlappingVoices = 0;
                for (int j = 0; j < voices.Length; j++)
                {
                    VoiceSlot other = voices[j];
                    if (other.Active && other.NormalizeTransientOverlap &&
                        other.Cue == voice.Cue && other.EmitterId == voice.EmitterId)
                    {
                        overlappingVoices++;
                    }
                }

                float target = overlappingVoices > 1
                    ? 1.0f / Mathf.Sqrt(overlappingVoices)
                    : 1.0f;
                voice.OverlapNormalizationGain = target < voice.OverlapNormalizationGain
                    ? target
                    : Mathf.MoveTowards(
                        voice.OverlapNormalizationGain,
                        target,
                        Time.unscaledDeltaTime * 20.0f);
                ApplyPlaybackParameters(voice);
            }
        }

        /// <summary>
        /// Called once from Start. A voiceCount of 0 leaves the pool empty, and every admission
        /// then fails. The pool root is a separate parentless scene object that OnDestroy destroys.
        /// </summary>
        private void CreateVoicePool(int voiceCount)
        {
            voices = new VoiceSlot[voiceCount];
            admissionVoices = new AudioVoiceState[voiceCount];
            voicePoolRoot = new GameObject(name + " Voice Pool");
            for (int i = 0; i < voiceCount; i++)
            {
                // Slots start with no source; EnsureVoiceSource creates both.
                voices[i] = new VoiceSlot(null);
                EnsureVoiceSource(i);
            }
        }

        // If a pooled source was destroyed, recreate it here from a clean voice record.
        private bool EnsureVoiceSource(int voiceIndex)
        {
            VoiceSlot voice = voices[voiceIndex];
            if (voice.Source != null && voice.TransitionSource != null)
            {
                return true;
            }
            if (voicePoolRoot == null)
            {
                return false;
            }
            // A missing main source gets a new GameObject. The transition source is always added
            // to the main source's GameObject, so both share one transform.
            if (voice.Source == null)
            {
                ReleaseVoice(voice);
                GameObject sourceObject = new GameObject(
                    string.Format("Audio Voice {0}", voiceIndex + 1));
                sourceObject.transform.SetParent(voicePoolRoot.transform, false);
                voice.Source = CreateAudioSource(sourceObject);
            }
            voice.TransitionSource = CreateAudioSource(voice.Source.gameObject);
            return true;
        }

        /// <summary>
        /// playOnAwake is turned off so a new source stays silent until a voice uses it.
        /// </summary>
        private static AudioSource CreateAudioSource(GameObject owner)
        {
            AudioSource source = owner.AddComponent<AudioSource>();
            source.playOnAwake = false;
            return source;
        }

        private uint NextGeneration()
        {
            uint generation = nextGeneration++;
            if (nextGeneration == 0U)
            {
                // Wrapping skips zero: zero is the invalid-handle sentinel.
                nextGeneration = 1U;
            }
            return generation;
        }

        /// <summary>
        /// Releases every slot immediately and skips stop clips.
        /// </summary>
        private void StopAll()
        {
            for (int i = 0; i < voices.Length; i++)
            {
                ReleaseVoice(voices[i]);
            }
        }

        /// <summary>
        /// Stops both sources and resets the slot to the defaults ConfigureVoice starts from, but
        /// keeps Generation. An old handle then fails its Active check, and the next use of the
        /// slot gets a new generation.
        /// </summary>
        private static void ReleaseVoice(VoiceSlot voice)
        {
            if (voice.Source != null)
            {
                voice.Source.Stop();
                voice.Source.clip = null;
                voice.Source.loop = false;
            }
            if (voice.TransitionSource != null)
            {
                voice.TransitionSource.Stop();
                voice.TransitionSource.clip = null;
                voice.TransitionSource.loop = false;
            }
            voice.Active = false;
            voice.Cue = null;
            voice.EmitterId = 0;
            voice.Follow = null;
            voice.State = VoiceState.Inactive;
            voice.IsSpatial = false;
            voice.BaseVolume = 1.0f;
            voice.BasePitch = 1.0f;
            voice.VolumeMultiplier = 1.0f;
            voice.PitchMultiplier = 1.0f;
            voice.NormalizeTransientOverlap = false;
            voice.OverlapNormalizationGain = 1.0f;
            voice.OneShotEndAt = 0.0;
            voice.TransitionAtDspTime = 0.0;
        }

        private static void PromoteScheduledLoopIfReady(VoiceSlot voice)
        {
            if (voice.State == VoiceState.StartingLoop &&
                AudioSettings.dspTime >= voice.TransitionAtDspTime)
            {
                PromoteScheduledLoop(voice);
            }
        }

        /// <summary>
        /// Swaps Source and TransitionSource, so code that adjusts or stops the sound keeps
        /// addressing Source. The start-clip source stays in TransitionSource until UpdateVoices
        /// clears it.
        /// </summary>
        private static void PromoteScheduledLoop(VoiceSlot voice)
        {
            AudioSource completedStart = voice.Source;
            voice.Source = voice.TransitionSource;
            voice.TransitionSource = completedStart;
            voice.State = VoiceState.Looping;
            voice.TransitionAtDspTime = 0.0;
        }

        private static double GetPlaybackDuration(AudioClip clip, float pitch)
        {
            // Clip length divided by the magnitude of pitch. Pitch is floored at 0.01 so the
            // division never uses zero.
            return clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f);
        }

        private void OnDestroy()
        {
            // The background is stopped first so its handle is cleared. The query is disposed only
            // while its world still exists.
            StopBackgroundCue();
            StopAll();
            if (voicePoolRoot != null)
            {
                Destroy(voicePoolRoot);
            }
            if (queryCreated && world != null && world.IsCreated)
            {
                localShipQuery.Dispose();
            }
            queryCreated = false;
            lastAcceptedTimes.Clear();
        }

        /// <summary>
        /// A mutable reference type, so a change made through a local variable lands directly in
        /// the pool array.
        /// </summary>
        private sealed class VoiceSlot
        {
            public VoiceSlot(AudioSource source)
            {
                Source = source;
            }

            public AudioSource Source { get; set; }
            public AudioSource TransitionSource { get; set; }
            public bool Active { get; set; }
            public AudioCueDefinition Cue { get; set; }
            public int EmitterId { get; set; }
            public Transform Follow { get; set; }
            public double StartedAt { get; set; }
            public uint Generation { get; set; }
            public VoiceState State { get; set; }
            public bool IsSpatial { get; set; }
            public float BaseVolume { get; set; } = 1.0f;
            public float BasePitch { get; set; } = 1.0f;
            public float VolumeMultiplier { get; set; } = 1.0f;
            public float PitchMultiplier { get; set; } = 1.0f;
            public bool NormalizeTransientOverlap { get; set; }
            public float OverlapNormalizationGain { get; set; } = 1.0f;
            public double OneShotEndAt { get; set; }
            public double TransitionAtDspTime { get; set; }
        }

        /// <summary>
        /// OneShot is released at its end time, and StartingLoop becomes Looping when the scheduled
        /// loop starts. Stop moves a loop to Stopping when there is a stop clip. Every state ends
        /// in Inactive through ReleaseVoice.
        /// </summary>
        private enum VoiceState : byte
        {
            Inactive,
            OneShot,
            StartingLoop,
            Looping,
            Stopping
        }
    }

    /// <summary>
    /// Identifies one use of a pool slot. IsValid checks only the sentinel values; AudioDirector
    /// checks the upper index bound and the generation match against the pool.
    /// </summary>
    public readonly struct AudioPlaybackHandle
    {
        public AudioPlaybackHandle(int voiceIndex, uint generation)
        {
            VoiceIndex = voiceIndex;
            Generation = generation;
        }
        public int VoiceIndex { get; }
        public uint Generation { get; }
        public bool IsValid
        {
            get
            {
                return VoiceIndex >= 0 && Generation != 0U;
            }
        }
        public static AudioPlaybackHandle Invalid
        {
            get
            {
                return new AudioPlaybackHandle(-1, 0U);
            }
        }
    }

    public static class AudioTransitionTiming
    {
        // Returns the source delay after a shared DSP timestamp.
        public static double GetLoopStartDelay(double startDuration, float overlapFraction)
        {
            double duration = startDuration > 0.0 ? startDuration : 0.0;
            // Negative durations count as 0 and the overlap is clamped to 0..1. With overlap 1 the
            // loop starts at once; with overlap 0 it starts when the start clip ends.
            return duration * (1.0 - ClampOverlap(overlapFraction));
        }

        // With a zero tail, the loop ends exactly when the stop clip begins.
        public static double GetLoopReleaseDelay(double stopDuration, float overlapFraction)
        {
            double duration = stopDuration > 0.0 ? stopDuration : 0.0;
            // For example, a 0.8 s stop clip with overlap 0.5 keeps the loop playing for 0.4 s
            // after the stop clip starts.
            return duration * ClampOverlap(overlapFraction);
        }

        private static float ClampOverlap(float overlapFraction)
        {
            if (overlapFraction < 0.0f) return 0.0f;
            return overlapFraction > 1.0f ? 1.0f : overlapFraction;
        }
    }
}
