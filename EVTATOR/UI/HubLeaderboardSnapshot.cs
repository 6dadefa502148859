/*
 * Validates a JSON leaderboard page and turns it into an immutable snapshot; TryParse is the only
 * way to create one, and it returns false instead of throwing on bad input. A page is accepted
 * only as a whole, so one bad row rejects everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVTATOR.UI
{
    public sealed class HubLeaderboardSnapshot
    {
        HubLeaderboardSnapshot(int total, Entry[] entries)
        {
            Total = total;
            Entries = entries;
        }

        public int Total { get; }
        public IReadOnlyList<Entry> Entries { get; }

        public static bool TryParse(string json, out HubLeaderboardSnapshot snapshot)
        {
            snapshot = null;
            // Input longer than 131072 characters is rejected before parsing.
            if (string.IsNullOrEmpty(json) || json.Length > 128 * 1024)
            {
                return false;
            }

            PageData page;
            try
            {
                page = JsonUtility.FromJson<PageData>(json);
            }
            catch (ArgumentException)
            {
                return false;
            }

            // At most 20 entries, and total must cover them; a page without a total field parses
            // total as 0 and fails as soon as it has any entries.
            if (page?.entries == null || page.entries.Length > 20 || page.total < page.entries.Length)
            {
                return false;
            }

            var entries = new Entry[page.entries.Length];
            for (var index = 0; index < entries.Length; index++)
            {
                var row = page.entries[index];
                if (row == null
                    || row.rank != index + 1
                    || row.bestResources < 0
                    || string.IsNullOrWhiteSpace(row.nickname)
                    || row.nickname.Length > 128)
                {
                    return false;
                }
                entries[index] = new Entry(row.rank, row.nickname, row.bestResources);
            }

            snapshot = new HubLeaderboardSnapshot(page.total, entries);
            return true;
        }

        /// <summary>
        /// Field names match the JSON keys JsonUtility reads, so renaming them breaks parsing.
        /// </summary>
        [Serializable]
        sealed class PageData
        {
            public int total;
            public EntryData[] entries;
        }

        [Serializable]
        sealed class EntryData
        {
            public int rank;
            public string nickname;
            public int bestResources;
        }

        public readonly struct Entry
        {
            public Entry(int rank, string nickname, int bestResources)
            {
                Rank = rank;
                Nickname = nickname;
                BestResources = bestResources;
            }

            public int Rank { get; }
            public string Nickname { get; }
            public int BestResources { get; }
        }
    }
}
