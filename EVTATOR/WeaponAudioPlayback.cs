/*
 * Holds the per-slot snapshot that AudioDirector hands to its admission policy, plus small pure
 * rules for weapon audio. A one-shot cue plays once per shot, while a loop or start-loop-stop cue
 * runs only while fire counts as held.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Built from a voice slot on every admission check; inactive slots carry a cue id of 0 and a
    /// priority of 0.
    /// </summary>
    public readonly struct AudioVoiceState
    {
        public AudioVoiceState(
            bool active,
            int cueId,
            int emitterId,
            int priority,
            float distanceSquared,
            double startedAt)
        {
            Active = active;
            CueId = cueId;
            EmitterId = emitterId;
            Priority = priority;
            DistanceSquared = distanceSquared;
            StartedAt = startedAt;
        }

        public bool Active { get; }
        public int CueId { get; }
        public int EmitterId { get; }
        public int Priority { get; }
        public float DistanceSquared { get; }
        public double StartedAt { get; }
    }

    // Separates play-once weapon audio from entity-owned sustained audio.
    public static class WeaponAudioPlaybackPolicy
    {
        public static bool ShouldPlayPerShot(AudioCueDefinition cue)
        {
            return cue != null && cue.PlaybackKind == AudioPlaybackKind.OneShot;
        }

        public static bool ShouldRunSustained(AudioCueDefinition cue, bool fireHeld)
        {
            // A one-shot cue never runs sustained, and no cue does while fire is released.
            if (!fireHeld || cue == null) return false;
            return cue.PlaybackKind == AudioPlaybackKind.Loop ||
                cue.PlaybackKind == AudioPlaybackKind.StartLoopStop;
        }

        // Local input may be fresher than the ship's last replicated state.
        public static bool ResolveFireHeld(
            bool hasOwnerFireInput,
            bool ownerFireInput,
            bool hasContinuousState,
            bool continuousFiring)
        {
            // Either replicated continuous firing or local owner input is enough to count fire as
            // held.
            return (hasContinuousState && continuousFiring) ||
                (hasOwnerFireInput && ownerFireInput);
        }
    }
}
