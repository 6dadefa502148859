using System;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Cache key for a team-tinted visual effect instance.
    /// </summary>
    public readonly struct TeamVfxPoolKey : IEquatable<TeamVfxPoolKey>
    {
        public TeamVfxPoolKey(GameObject prefab, TeamId team)
        {
            Prefab = prefab;
            Team = team.Value;
        }

        /// <summary>
        /// Source prefab whose inactive VFX instances are stored in the per-team managed pool.
        /// </summary>
        public GameObject Prefab { get; }

        /// <summary>
        /// Team color owner for the pooled VFX instance.
        /// </summary>
        public byte Team { get; }

        public bool Equals(TeamVfxPoolKey other)
        {
            // Prefabs compare by object identity through Unity's equality operator, so two prefabs
            // with identical content still give different keys.
            return Prefab == other.Prefab && Team == other.Team;
        }

        public override bool Equals(object obj)
        {
            return obj is TeamVfxPoolKey key && Equals(key);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, so equal keys land in the same
            // dictionary bucket.
            return HashCode.Combine(Prefab, Team);
        }
    }
}
