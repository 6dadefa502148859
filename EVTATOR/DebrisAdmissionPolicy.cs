/*
 * Admission rules for debris: a set spawns only if it fits under the cap as a whole, and enough
 * active pieces are evicted first to stay at or under that cap.
 */
using Unity.Mathematics;

namespace EVTATOR
{
    public static class DebrisAdmissionPolicy
    {
        public static bool CanSpawnWholeSet(int requestedCount, int maximumActiveDebris)
        {
            return requestedCount > 0
                   && maximumActiveDebris > 0
                   && requestedCount <= maximumActiveDebris;
        }

        /// <summary>
        /// Example: 8 active, 3 requested and a cap of 10 evict 1. An empty set, or one larger than
        /// the cap, evicts nothing.
        /// </summary>
        public static int CalculateEvictionCount(int activeCount, int requestedCount, int maximumActiveDebris)
        {
            if (!CanSpawnWholeSet(requestedCount, maximumActiveDebris))
            {
                return 0;
            }

            return math.max(0, activeCount + requestedCount - maximumActiveDebris);
        }
    }
}
