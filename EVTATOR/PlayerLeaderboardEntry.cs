using System;
using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Строка лидерборда как IBufferElementData. Буфер хранится в singleton-сущности
    /// вместе с <see cref="PlayerLeaderboardState"/>.
    /// Элемент хранит имя игрока, команду, присутствие в сессии и внутриигровые ресурсы.
    /// </summary>
    public struct PlayerLeaderboardEntry : IBufferElementData
    {
        /// <summary>
        /// Used to break ties in Compare and to build the default name when Name is empty.
        /// </summary>
        public uint SessionId;
        public int Resources;
        public FixedString64Bytes Name;
        public TeamId Team;
        public PlayerSessionPresence Presence;
        /// <summary>Маркер локального игрока.</summary>
        public byte IsLocal;

        /// <summary>
        /// New entries start as Active, non-local and with the default team.
        /// </summary>
        public PlayerLeaderboardEntry(uint sessionId, int resources, FixedString64Bytes name = default)
        {
            SessionId = sessionId;
            Resources = resources;
            Name = name;
            Team = default;
            Presence = PlayerSessionPresence.Active;
            IsLocal = 0;
        }

        /// <summary>Отрицательное значение: <paramref name="left"/> выше в рейтинге. Ничьи — по SessionId.</summary>
        public static int Compare(PlayerLeaderboardEntry left, PlayerLeaderboardEntry right)
        {
            // The operands are swapped so that more resources sorts first: 50 against 30 gives a
            // negative result, which puts left higher.
            int resourcesOrder = right.Resources.CompareTo(left.Resources);
            return resourcesOrder != 0 ? resourcesOrder : left.SessionId.CompareTo(right.SessionId);
        }

        /// <summary>
        /// Имя игрока либо имя по умолчанию, построенное по SessionId, для записи без имени.
        /// </summary>
        public static string FormatName(PlayerLeaderboardEntry entry) => entry.Name.IsEmpty
            ? PlayerName.CreateDefault(entry.SessionId).ToString()
            : entry.Name.ToString();

        /// <summary>
        /// Team is compared by its Value field, and Name by its contents, so any visible change to
        /// a row makes the entries unequal.
        /// </summary>
        public bool Equals(PlayerLeaderboardEntry other)
            => SessionId == other.SessionId
               && Resources == other.Resources
               && Name.Equals(other.Name)
               && Team.Value == other.Team.Value
               && Presence == other.Presence
               && IsLocal == other.IsLocal;
    }
}
