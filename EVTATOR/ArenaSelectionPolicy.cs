/*
 * Picks which arena to join, using a status snapshot for availability and past success, then
 * measured latency, for preference.
 */
namespace EVTATOR
{
    using System.Collections.Generic;

    public static class ArenaSelectionPolicy
    {
        public static bool IsAvailable(PublicServerStatusSnapshot status, string gameVersion)
        {
            // A null status counts as available; otherwise the arena must be joinable and report
            // exactly the given game version.
            return status == null || (status.IsJoinable &&
                string.Equals(status.GameVersion, gameVersion, System.StringComparison.Ordinal));
        }

        public static int Preferred(
            IReadOnlyList<ArenaCatalogEntry> arenas,
            IReadOnlyDictionary<string, int> latencyMilliseconds,
            string lastSuccessfulArenaId)
        {
            // An arena matching the last successful id wins outright, whatever its latency.
            for (int index = 0; index < arenas.Count; index++)
            {
                if (string.Equals(arenas[index].ArenaId, lastSuccessfulArenaId, System.StringComparison.Ordinal))
                {
                    return index;
                }
            }
            int selected = -1;
            int selectedLatency = int.MaxValue;
            for (int index = 0; index < arenas.Count; index++)
            {
                // Arenas without a measured latency score int.MaxValue, and strict less-than keeps
                // the earlier arena on ties. With no latencies index 0 wins, and an empty list
                // returns -1. Example: latencies {b:40, c:25} over [a, b, c] select c.
                int latency = latencyMilliseconds.TryGetValue(arenas[index].ArenaId, out int candidateLatency)
                    ? candidateLatency
                    : int.MaxValue;
                if (selected < 0 || latency < selectedLatency)
                {
                    selected = index;
                    selectedLatency = latency;
                }
            }
            return selected;
        }
    }
}
