/*
 * Client-side ECS system that rebuilds a player leaderboard and a team leaderboard on every
 * update. It reads session-tracked actors and base-tagged team entities, ranks both sets with
 * their Compare methods and marks the local player's team. Results go into two buffers on a
 * singleton entity created in OnCreate. The buffers and summary fields are rewritten, and Version
 * bumped, only when the content differs, so readers can poll Version to detect a change.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    public partial struct PlayerLeaderboardStateSystem : ISystem
    {
        /// <summary>
        /// Caps the ranked players; once full, a new entry only gets in by displacing the last one.
        /// </summary>
        private const int MaximumPlayers = 8;
        private const int MaximumTeams = 4;

        public void OnCreate(ref SystemState state)
        {
            // OnUpdate's GetSingletonEntity and GetSingletonRW need exactly one entity with
            // PlayerLeaderboardState, so this entity must be the only one.
            Entity entity = state.EntityManager.CreateEntity(typeof(PlayerLeaderboardState));
            state.EntityManager.AddBuffer<PlayerLeaderboardEntry>(entity);
            state.EntityManager.AddBuffer<TeamLeaderboardEntry>(entity);
        }

        public void OnUpdate(ref SystemState state)
        {
            // Waits for pending jobs that write these components, because the lookups below read
            // them on the main thread.
            state.EntityManager.CompleteDependencyBeforeRO<PlayerName>();
            state.EntityManager.CompleteDependencyBeforeRO<GhostOwnerIsLocal>();

            // Fixed-capacity list, empty by default; InsertPlayer keeps it sorted and never above
            // MaximumPlayers.
            FixedList4096Bytes<PlayerLeaderboardEntry> entries = default;
            ComponentLookup<PlayerName> names = SystemAPI.GetComponentLookup<PlayerName>(true);
            ComponentLookup<GhostOwnerIsLocal> localOwners = SystemAPI.GetComponentLookup<GhostOwnerIsLocal>(true);
            foreach ((RefRO<PlayerSessionId> sessionId, RefRO<ActorResources> resources, RefRO<TeamId> team, RefRO<PlayerSessionState> session, Entity entity) in
                SystemAPI.Query<RefRO<PlayerSessionId>, RefRO<ActorResources>, RefRO<TeamId>, RefRO<PlayerSessionState>>().WithEntityAccess())
            {
                PlayerLeaderboardEntry entry = new(
                    sessionId.ValueRO.Value,
                    resources.ValueRO.Value,
                    names.HasComponent(entity) ? names[entity].Value : default);
                entry.Team = team.ValueRO;
                entry.Presence = session.ValueRO.Value;
                // GhostOwnerIsLocal is enableable, so the entity counts as local only when it has
                // the component and it is enabled.
                entry.IsLocal = (byte)(localOwners.HasComponent(entity) && localOwners.IsComponentEnabled(entity) ? 1 : 0);
                InsertPlayer(ref entries, entry);
            }

            FixedList512Bytes<TeamLeaderboardEntry> teams = default;
            foreach ((RefRO<TeamId> team, RefRO<TeamScore> score) in
                SystemAPI.Query<RefRO<TeamId>, RefRO<TeamScore>>().WithAll<BaseTag>())
            {
                InsertTeam(ref teams, new TeamLeaderboardEntry { Team = team.ValueRO, Score = score.ValueRO.Value });
            }

            // Zero means no local team; the loop takes the team of the first local entry in ranked
            // order.
            byte localTeam = 0;
            for (int index = 0; index < entries.Length; index++)
            {
                if (entries[index].IsLocal != 0)
                {
                    localTeam = entries[index].Team.Value;
                    break;
                }
            }

            for (int index = 0; index < teams.Length; index++)
            {
                TeamLeaderboardEntry team = teams[index];
                // Example: localTeam 2 marks the team whose Value is 2. With no local player,
                // localTeam stays 0, and a team whose Value is 0 is not marked.
                team.IsLocal = (byte)(team.Team.Value == localTeam && localTeam != 0 ? 1 : 0);
                teams[index] = team;
            }

            Entity entityState = SystemAPI.GetSingletonEntity<PlayerLeaderboardState>();
            DynamicBuffer<PlayerLeaderboardEntry> currentEntries = state.EntityManager.GetBuffer<PlayerLeaderboardEntry>(entityState);
            DynamicBuffer<TeamLeaderboardEntry> currentTeams = state.EntityManager.GetBuffer<TeamLeaderboardEntry>(entityState);
            // Returns early when nothing changed, so Version only increments on a real difference.
            if (Matches(currentEntries, entries) && Matches(currentTeams, teams))
            {
                return;
            }

            currentEntries.Clear();
            for (int index = 0; index < entries.Length; index++)
            {
                currentEntries.Add(entries[index]);
            }

            currentTeams.Clear();
            for (int index = 0; index < teams.Length; index++)
            {
                currentTeams.Add(teams[index]);
            }

            RefRW<PlayerLeaderboardState> rankings = SystemAPI.GetSingletonRW<PlayerLeaderboardState>();
            // First and Second hold the top two ranked players, or default when there are fewer.
            rankings.ValueRW.First = entries.Length > 0 ? entries[0] : default;
            rankings.ValueRW.Second = entries.Length > 1 ? entries[1] : default;
            rankings.ValueRW.Count = entries.Length;
            rankings.ValueRW.TeamCount = teams.Length;
            rankings.ValueRW.Version++;
        }

        private static void InsertPlayer(ref FixedList4096Bytes<PlayerLeaderboardEntry> entries, PlayerLeaderboardEntry entry)
        {
            // When the list is full, the new entry is compared with the last one. A result of zero
            // or more, including a tie, keeps the existing entries.
            if (entries.Length >= MaximumPlayers)
            {
                if (PlayerLeaderboardEntry.Compare(entry, entries[entries.Length - 1]) >= 0)
                {
                    return;
                }

                entries[entries.Length - 1] = entry;
            }
            else
            {
                entries.Add(entry);
            }

            // The list is already sorted, so the new last element moves up until it meets an entry
            // that compares no greater. Example: for [A,B,C], a D ranking between A and B swaps
            // past C, then B, and stops at A, giving [A,D,B,C].
            for (int index = entries.Length - 1; index > 0; index--)
            {
                if (PlayerLeaderboardEntry.Compare(entries[index], entries[index - 1]) >= 0)
                {
                    break;
                }

                PlayerLeaderboardEntry previous = entries[index - 1];
                entries[index - 1] = entries[index];
                entries[index] = previous;
            }
        }

        private static void InsertTeam(ref FixedList512Bytes<TeamLeaderboardEntry> entries, TeamLeaderboardEntry entry)
        {
            // Nothing is evicted here: after four teams, any further team the query yields is
            // dropped, however it would rank.
            if (entries.Length >= MaximumTeams)
            {
                return;
            }

            entries.Add(entry);
            // Same one-pass insertion as InsertPlayer, so the team list stays sorted by
            // TeamLeaderboardEntry.Compare.
            for (int index = entries.Length - 1; index > 0; index--)
            {
                if (TeamLeaderboardEntry.Compare(entries[index], entries[index - 1]) >= 0)
                {
                    break;
                }

                TeamLeaderboardEntry previous = entries[index - 1];
                entries[index - 1] = entries[index];
                entries[index] = previous;
            }
        }

        /// <summary>
        /// Compares element by element in order, so the same entries in a different rank order
        /// count as a change.
        /// </summary>
        private static bool Matches(DynamicBuffer<PlayerLeaderboardEntry> current, FixedList4096Bytes<PlayerLeaderboardEntry> next)
        {
            if (current.Length != next.Length)
            {
                return false;
            }

            for (int index = 0; index < current.Length; index++)
            {
                if (!current[index].Equals(next[index]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Team counterpart of the player comparison, with the same order-sensitive element-wise
        /// check.
        /// </summary>
        private static bool Matches(DynamicBuffer<TeamLeaderboardEntry> current, FixedList512Bytes<TeamLeaderboardEntry> next)
        {
            if (current.Length != next.Length)
            {
                return false;
            }

            for (int index = 0; index < current.Length; index++)
            {
                if (!current[index].Equals(next[index]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
