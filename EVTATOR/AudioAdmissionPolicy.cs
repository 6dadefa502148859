/*
 * Decides whether a new audio cue request may take a voice slot, and which one. Select first
 * rejects malformed, out-of-range or still-cooling-down requests. It then makes one pass over the
 * first voiceCount voices, counting the active voices that play the same cue and, among those, the
 * ones on the same emitter, while remembering the first inactive slot. If the per-emitter or
 * per-cue limit is reached, or no slot is free, it picks an eviction candidate within that limited
 * scope. It accepts only when the overflow policy allows replacement and the request outranks that
 * candidate. Every rejection goes through Reject, so a refused request always reports index -1.
 */
namespace EVTATOR
{
    public static class AudioAdmissionPolicy
    {
        /// <summary>
        /// Index reported by every rejection; it also marks "not found" in FindEvictionCandidate
        /// and "no free slot yet" in the counting pass.
        /// </summary>
        private const int RejectedVoiceIndex = -1;
        /// <summary>
        /// Scope codes record which limit was hit, and so which active voices FindEvictionCandidate
        /// may pick from.
        /// </summary>
        private const int ScopeCueEmitter = 1;
        private const int ScopeCue = 2;
        private const int ScopeGlobal = 3;

        public static AudioAdmissionDecision Select(
            in AudioAdmissionRequest request,
            AudioVoiceState[] voices,
            int voiceCount)
        {
            // voiceCount bounds how much of the array is considered, so it may be smaller than
            // voices.Length but never larger.
            if (!IsRequestValid(request) || voices == null || voiceCount < 0 ||
                voiceCount > voices.Length)
            {
                return Reject();
            }

            // A distance exactly equal to the maximum is still admitted.
            if (request.DistanceSquared > request.MaxDistanceSquared)
            {
                return Reject();
            }

            // A zero cooldown skips this check. Example: Now 10.0, LastAcceptedAt 9.8 and cooldown
            // 0.5 give 0.2 < 0.5, so the request is refused.
            if (request.CooldownSeconds > 0f &&
                request.Now - request.LastAcceptedAt < request.CooldownSeconds)
            {
                return Reject();
            }

            int cueCount = 0;
            int emitterCueCount = 0;
            int freeVoiceIndex = RejectedVoiceIndex;

            // Only the first inactive slot is kept, so free voices are filled lowest index first.
            // Inactive voices never count toward either limit, even when their cue matches.
            for (int i = 0; i < voiceCount; i++)
            {
                AudioVoiceState voice = voices[i];
                if (!voice.Active)
                {
                    if (freeVoiceIndex < 0)
                    {
                        freeVoiceIndex = i;
                    }

                    continue;
                }

                if (voice.CueId != request.CueId)
                {
                    continue;
                }

                cueCount++;
                if (voice.EmitterId == request.EmitterId)
                {
                    emitterCueCount++;
                }
            }

            int limitedScope = 0;
            // The emitter limit is tested before the cue limit, so when both are reached eviction
            // stays within this cue on this emitter. A free slot is used only when neither limit
            // is reached; reaching a limit forces the eviction path even if free slots exist.
            if (emitterCueCount >= request.MaxPerEmitter)
            {
                limitedScope = ScopeCueEmitter;
            }
            else if (cueCount >= request.MaxConcurrent)
            {
                limitedScope = ScopeCue;
            }
            else
            {
                if (freeVoiceIndex >= 0)
                {
                    return new AudioAdmissionDecision(true, freeVoiceIndex, false);
                }

                limitedScope = ScopeGlobal;
            }

            // Any policy other than ReplaceLowerPriority turns every over-limit case into a
            // rejection.
            if (request.OverflowPolicy != AudioCueOverflowPolicy.ReplaceLowerPriority)
            {
                return Reject();
            }

            // In the two cue scopes at least one matching voice exists, because the count reached
            // a limit of at least 1. In the global scope a voiceCount of 0 leaves no candidate,
            // hence the check below.
            int candidateIndex = FindEvictionCandidate(request, voices, voiceCount, limitedScope);
            if (candidateIndex < 0)
            {
                return Reject();
            }

            AudioVoiceState candidate = voices[candidateIndex];
            // Only the weakest voice in scope is compared; if the request cannot beat it, no other
            // voice is tried.
            if (!CanReplace(request, candidate))
            {
                return Reject();
            }

            return new AudioAdmissionDecision(true, candidateIndex, true);
        }

        /// <summary>
        /// Zero or negative limits are refused here; otherwise a count of zero would already meet
        /// the limit and send every request down the eviction path. Ids and priority are not
        /// checked.
        /// </summary>
        private static bool IsRequestValid(in AudioAdmissionRequest request)
        {
            if (request.MaxConcurrent <= 0 || request.MaxPerEmitter <= 0)
            {
                return false;
            }

            if (request.DistanceSquared < 0f || request.MaxDistanceSquared < 0f ||
                request.CooldownSeconds < 0f)
            {
                return false;
            }

            if (float.IsNaN(request.DistanceSquared) || float.IsNaN(request.MaxDistanceSquared) ||
                float.IsNaN(request.CooldownSeconds))
            {
                return false;
            }

            if (float.IsInfinity(request.DistanceSquared) || float.IsInfinity(request.MaxDistanceSquared) ||
                float.IsInfinity(request.CooldownSeconds))
            {
                return false;
            }

            if (double.IsNaN(request.Now) || double.IsNaN(request.LastAcceptedAt))
            {
                return false;
            }

            return !double.IsInfinity(request.Now) && !double.IsInfinity(request.LastAcceptedAt);
        }

        private static int FindEvictionCandidate(
            in AudioAdmissionRequest request,
            AudioVoiceState[] voices,
            int voiceCount,
            int scope)
        {
            int candidateIndex = RejectedVoiceIndex;
            // A later voice replaces the current pick only when strictly better, so on a full tie
            // the lowest index wins.
            for (int i = 0; i < voiceCount; i++)
            {
                AudioVoiceState voice = voices[i];
                if (!voice.Active || !MatchesScope(request, voice, scope))
                {
                    continue;
                }

                if (candidateIndex < 0 || IsBetterEvictionCandidate(voice, voices[candidateIndex]))
                {
                    candidateIndex = i;
                }
            }

            return candidateIndex;
        }

        private static bool MatchesScope(in AudioAdmissionRequest request, in AudioVoiceState voice, int scope)
        {
            if (scope == ScopeGlobal)
            {
                return true;
            }

            if (voice.CueId != request.CueId)
            {
                return false;
            }

            if (scope == ScopeCue)
            {
                return true;
            }

            return voice.EmitterId == request.EmitterId;
        }

        /// <summary>
        /// Eviction order is lower priority first, then the farther voice, then the earlier start.
        /// Example: two priority-2 voices at distance squared 25 and 100 yield the one at 100.
        /// </summary>
        private static bool IsBetterEvictionCandidate(in AudioVoiceState candidate, in AudioVoiceState current)
        {
            if (candidate.Priority != current.Priority)
            {
                return candidate.Priority < current.Priority;
            }

            if (candidate.DistanceSquared != current.DistanceSquared)
            {
                return candidate.DistanceSquared > current.DistanceSquared;
            }

            return candidate.StartedAt < current.StartedAt;
        }

        /// <summary>
        /// The request wins on strictly higher priority; at equal priority it must be strictly
        /// closer, so an identical priority and distance is refused.
        /// </summary>
        private static bool CanReplace(in AudioAdmissionRequest request, in AudioVoiceState voice)
        {
            if (request.Priority != voice.Priority)
            {
                return request.Priority > voice.Priority;
            }

            return request.DistanceSquared < voice.DistanceSquared;
        }

        private static AudioAdmissionDecision Reject()
        {
            return new AudioAdmissionDecision(false, RejectedVoiceIndex, false);
        }
    }

    /// <summary>
    /// Input snapshot for Select. DistanceSquared is compared directly with MaxDistanceSquared, and
    /// Now minus LastAcceptedAt with CooldownSeconds, so each pair must share a unit.
    /// </summary>
    public readonly struct AudioAdmissionRequest
    {
        public AudioAdmissionRequest(
            int cueId,
            int emitterId,
            int priority,
            float distanceSquared,
            float maxDistanceSquared,
            double now,
            double lastAcceptedAt,
            float cooldownSeconds,
            int maxConcurrent,
            int maxPerEmitter,
            AudioCueOverflowPolicy overflowPolicy)
        {
            CueId = cueId;
            EmitterId = emitterId;
            Priority = priority;
            DistanceSquared = distanceSquared;
            MaxDistanceSquared = maxDistanceSquared;
            Now = now;
            LastAcceptedAt = lastAcceptedAt;
            CooldownSeconds = cooldownSeconds;
            MaxConcurrent = maxConcurrent;
            MaxPerEmitter = maxPerEmitter;
            OverflowPolicy = overflowPolicy;
        }

        public int CueId { get; }
        public int EmitterId { get; }
        public int Priority { get; }
        public float DistanceSquared { get; }
        public float MaxDistanceSquared { get; }
        public double Now { get; }
        public double LastAcceptedAt { get; }
        public float CooldownSeconds { get; }
        public int MaxConcurrent { get; }
        public int MaxPerEmitter { get; }
        public AudioCueOverflowPolicy OverflowPolicy { get; }
    }
}
