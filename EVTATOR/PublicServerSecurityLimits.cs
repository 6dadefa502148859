/*
 * Holds twelve integer security limits in a read-only value that is fixed when it is built. Four
 * limits come paired with a window length in seconds: admission, failed invites, gameplay
 * violations and gameplay actions. The others cap the number of tracked sources and invites, set
 * the refusal length and limit security events per tick. No value is checked, so zero or negative
 * numbers are kept as given, and default(PublicServerSecurityLimits) has every limit at zero.
 */
namespace EVTATOR
{
    /// <summary>Immutable in-memory security limits.</summary>
    public readonly struct PublicServerSecurityLimits
    {
        /// <summary>
        /// All twelve parameters are int and are assigned by position, so two swapped arguments
        /// still compile and quietly mix up limits.
        /// </summary>
        public PublicServerSecurityLimits(int admissionLimit, int admissionWindowSeconds,
            int failedInviteLimit, int failedInviteWindowSeconds,
            int refusalSeconds, int maximumTrackedSources,
            int maximumTrackedInvites, int gameplayViolationLimit,
            int gameplayViolationWindowSeconds, int gameplayActionLimit,
            int gameplayActionWindowSeconds, int securityEventLimitPerTick)
        {
            AdmissionLimit = admissionLimit;
            AdmissionWindowSeconds = admissionWindowSeconds;
            FailedInviteLimit = failedInviteLimit;
            FailedInviteWindowSeconds = failedInviteWindowSeconds;
            RefusalSeconds = refusalSeconds;
            MaximumTrackedSources = maximumTrackedSources;
            MaximumTrackedInvites = maximumTrackedInvites;
            GameplayViolationLimit = gameplayViolationLimit;
            GameplayViolationWindowSeconds = gameplayViolationWindowSeconds;
            GameplayActionLimit = gameplayActionLimit;
            GameplayActionWindowSeconds = gameplayActionWindowSeconds;
            SecurityEventLimitPerTick = securityEventLimitPerTick;
        }

        public int AdmissionLimit { get; }
        public int AdmissionWindowSeconds { get; }
        public int FailedInviteLimit { get; }
        public int FailedInviteWindowSeconds { get; }
        public int RefusalSeconds { get; }
        public int MaximumTrackedSources { get; }
        public int MaximumTrackedInvites { get; }
        public int GameplayViolationLimit { get; }
        public int GameplayViolationWindowSeconds { get; }
        public int GameplayActionLimit { get; }
        public int GameplayActionWindowSeconds { get; }
        public int SecurityEventLimitPerTick { get; }
    }
}
