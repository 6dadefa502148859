/*
 * Keeps short-lived suppression windows for predicted hits. Keys are built either from target,
 * weapon definition id and team, or from target, network id, mount index and shot sequence. Each
 * Register call records a deadline of now plus a non-negative duration, and the matching
 * ShouldSuppress call answers whether a later time falls on or before that deadline. Expired
 * entries are dropped in bulk whenever either Register method runs, and one at a time when a query
 * finds its own key expired. Reset empties everything, and all times are caller-supplied doubles
 * on one shared clock.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    public sealed class ClientPredictedImpactTracker
    {
        private readonly Dictionary<ImpactKey, double> suppressionDeadlines = new Dictionary<ImpactKey, double>();
        private readonly List<ImpactKey> staleKeys = new List<ImpactKey>();
        private readonly Dictionary<ShotKey, double> shotDeadlines = new Dictionary<ShotKey, double>();
        private readonly List<ShotKey> staleShots = new List<ShotKey>();

        public int TrackedImpactCount => suppressionDeadlines.Count;

        public void Register(Entity target, FixedString64Bytes weaponDefinitionId, byte teamId, double now, double suppressionDuration)
        {
            RemoveExpired(now);
            ImpactKey key = new ImpactKey(target, weaponDefinitionId, teamId);
            // A negative duration clamps to zero, so the window covers only the instant now
            // itself.
            double deadline = now + Math.Max(0d, suppressionDuration);
            // A repeat registration can only extend an existing window, never shorten it:
            // deadlines of 10.5 and then 10.2 leave 10.5.
            if (!suppressionDeadlines.TryGetValue(key, out double existing) || deadline > existing)
                suppressionDeadlines[key] = deadline;
        }

        public bool ShouldSuppress(Entity target, FixedString64Bytes weaponDefinitionId, byte teamId, double now)
        {
            ImpactKey key = new ImpactKey(target, weaponDefinitionId, teamId);
            if (!suppressionDeadlines.TryGetValue(key, out double deadline))
                return false;
            // The deadline is inclusive. If a key is registered at 10 with a duration of 0.5, a
            // query at 10.5 still suppresses, while a query at 10.6 removes the key and returns
            // false.
            if (now <= deadline)
                return true;

            suppressionDeadlines.Remove(key);
            return false;
        }

        public void RegisterShot(
            Entity target,
            int networkId,
            int mountIndex,
            uint sequence,
            double now,
            double suppressionDuration)
        {
            // Connection ids of zero or below are never recorded, and ShouldSuppressShot returns
            // false for them.
            if (networkId <= 0)
                return;

            RemoveExpired(now);
            // Unlike Register, a repeat shot key simply overwrites its deadline, so a shorter
            // window replaces a longer one.
            shotDeadlines[new ShotKey(target, networkId, mountIndex, sequence)] =
                now + Math.Max(0d, suppressionDuration);
        }

        public bool ShouldSuppressShot(Entity target, int networkId, int mountIndex, uint sequence, double now)
        {
            if (networkId <= 0)
                return false;

            ShotKey key = new ShotKey(target, networkId, mountIndex, sequence);
            if (!shotDeadlines.TryGetValue(key, out double deadline))
                return false;

            if (now <= deadline)
                return true;

            shotDeadlines.Remove(key);
            return false;
        }

        public void Reset()
        {
            suppressionDeadlines.Clear();
            staleKeys.Clear();
            shotDeadlines.Clear();
            staleShots.Clear();
        }

        /// <summary>
        /// Keys are gathered first and removed in a second pass because a Dictionary can't be
        /// modified while it is being enumerated. The stale lists are fields reused across calls.
        /// </summary>
        private void RemoveExpired(double now)
        {
            staleKeys.Clear();
            foreach (KeyValuePair<ImpactKey, double> pair in suppressionDeadlines)
            {
                // The test is strictly greater, matching the inclusive check in the queries, so an
                // entry whose deadline equals now survives.
                if (now > pair.Value)
                    staleKeys.Add(pair.Key);
            }

            for (int i = 0; i < staleKeys.Count; i++)
                suppressionDeadlines.Remove(staleKeys[i]);

            staleShots.Clear();
            foreach (KeyValuePair<ShotKey, double> pair in shotDeadlines)
            {
                if (now > pair.Value)
                    staleShots.Add(pair.Key);
            }

            for (int i = 0; i < staleShots.Count; i++)
                shotDeadlines.Remove(staleShots[i]);
        }

        private readonly struct ShotKey : IEquatable<ShotKey>
        {
            private readonly Entity target;
            private readonly int networkId;
            private readonly int mountIndex;
            private readonly uint sequence;

            public ShotKey(Entity target, int networkId, int mountIndex, uint sequence)
            {
                this.target = target;
                this.networkId = networkId;
                this.mountIndex = mountIndex;
                this.sequence = sequence;
            }

            public bool Equals(ShotKey other)
            {
                return target == other.target &&
                    networkId == other.networkId &&
                    mountIndex == other.mountIndex &&
                    sequence == other.sequence;
            }

            public override bool Equals(object obj) => obj is ShotKey other && Equals(other);

            public override int GetHashCode()
            {
                // unchecked lets the multiply-by-397 and XOR combination wrap on overflow, and the
                // cast turns sequence values above int.MaxValue into negative ints instead of
                // failing.
                unchecked
                {
                    int hash = target.GetHashCode();
                    hash = (hash * 397) ^ networkId;
                    hash = (hash * 397) ^ mountIndex;
                    return (hash * 397) ^ (int)sequence;
                }
            }
        }

        private readonly struct ImpactKey : IEquatable<ImpactKey>
        {
            private readonly Entity target;
            private readonly FixedString64Bytes weaponDefinitionId;
            private readonly byte teamId;

            public ImpactKey(Entity target, FixedString64Bytes weaponDefinitionId, byte teamId)
            {
                this.target = target;
                this.weaponDefinitionId = weaponDefinitionId;
                this.teamId = teamId;
            }

            public bool Equals(ImpactKey other)
            {
                // Two keys match only when target, team and the full fixed-string id are all
                // equal.
                return target == other.target && teamId == other.teamId && weaponDefinitionId.Equals(other.weaponDefinitionId);
            }

            public override bool Equals(object obj) => obj is ImpactKey other && Equals(other);

            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = target.GetHashCode();
                    hash = (hash * 397) ^ weaponDefinitionId.GetHashCode();
                    return (hash * 397) ^ teamId;
                }
            }
        }
    }
}
