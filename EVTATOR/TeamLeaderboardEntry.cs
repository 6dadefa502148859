/*
 * A team's row in an ECS dynamic buffer, with an ordering for ranking and a field-by-field
 * equality check.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct TeamLeaderboardEntry : IBufferElementData
    {
        public TeamId Team;
        public long Score;
        public byte IsLocal;

        /// <summary>
        /// Ranks higher scores first, e.g. 80 before 50. Equal scores put the lower team value
        /// first.
        /// </summary>
        public static int Compare(TeamLeaderboardEntry left, TeamLeaderboardEntry right)
        {
            int scoreComparison = right.Score.CompareTo(left.Score);
            return scoreComparison != 0
                ? scoreComparison
                : left.Team.Value.CompareTo(right.Team.Value);
        }

        /// <summary>
        /// IsLocal takes part as well, so identical scores for the same team still differ when the
        /// local flag differs.
        /// </summary>
        public bool Equals(TeamLeaderboardEntry other)
        {
            return Team.Value == other.Team.Value
                   && Score == other.Score
                   && IsLocal == other.IsLocal;
        }
    }
}
