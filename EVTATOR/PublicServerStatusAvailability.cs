/*
 * Decides when repeated status-check failures should mark a server unavailable. Until the first
 * success, every failure reports unavailable at once. After a success, a failure reports
 * unavailable only once the count of consecutive failures reaches the threshold. A success resets
 * that count, but the success flag itself is never cleared.
 */
using System;

namespace EVTATOR
{
    /// <summary>Presentation debounce for endpoints that reliably refuse raw ECS packets.</summary>
    public sealed class PublicServerStatusAvailability
    {
        private readonly int failuresBeforeUnavailable;
        private int consecutiveFailures;
        private bool hasSuccessfulStatus;

        public PublicServerStatusAvailability(int failuresBeforeUnavailable)
        {
            if (failuresBeforeUnavailable <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(failuresBeforeUnavailable));
            }
            this.failuresBeforeUnavailable = failuresBeforeUnavailable;
        }

        public void RecordSuccess()
        {
            hasSuccessfulStatus = true;
            consecutiveFailures = 0;
        }

        public bool RecordFailure()
        {
            if (!hasSuccessfulStatus) return true;
            // The counter stops at the threshold so it cannot overflow. With a threshold of 3
            // after a success, failures return false, false, true, true.
            if (consecutiveFailures < failuresBeforeUnavailable) consecutiveFailures++;
            return consecutiveFailures >= failuresBeforeUnavailable;
        }
    }
}
