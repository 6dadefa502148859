/*
 * Deduplicates manual projectile shots by a key built from network id, mount index, sequence and
 * shot tick. TryMark returns true the first time a key is seen and false for repeats. The queue
 * keeps keys in insertion order with timestamps, so expired ones can be removed from the set.
 * Clear resets both collections.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using Unity.NetCode;

namespace EVTATOR
{
    // Bounds the duplicate-shot cache by time: entries older than the
    // retention window are dropped before each new shot is checked.
    internal sealed class ManualMuzzleShotHistory
    {
        private const double RetentionSeconds = 30.0;
        private readonly HashSet<uint4> seenShots = new();
        private readonly Queue<ShotRecord> recentShots = new();

        public bool TryMark(in ManualProjectileState shot, double now)
        {
            // Pruning stops at the first entry that has not expired, so it relies on now never
            // going backwards between calls.
            while (recentShots.Count > 0 && now - recentShots.Peek().Time > RetentionSeconds)
                seenShots.Remove(recentShots.Dequeue().Key);

            var key = new uint4(
                unchecked((uint)shot.NetworkId),
                unchecked((uint)shot.MountIndex),
                shot.Sequence,
                shot.ShotTick.SerializedData);
            // A rejected duplicate does not refresh its timestamp, so the key still expires 30
            // seconds after it was first marked.
            if (!seenShots.Add(key))
                return false;

            recentShots.Enqueue(new ShotRecord(key, now));
            return true;
        }

        public void Clear()
        {
            seenShots.Clear();
            recentShots.Clear();
        }

        private readonly struct ShotRecord
        {
            public ShotRecord(uint4 key, double time)
            {
                Key = key;
                Time = time;
            }

            public uint4 Key { get; }
            public double Time { get; }
        }
    }
}
