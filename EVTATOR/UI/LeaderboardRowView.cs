/*
 * Reuses one leaderboard row for either a team entry or a player entry. Each bind compares the
 * incoming entry with the last one of the same kind and writes only the labels and classes that
 * differ, so rebinding unchanged data does no UI work. The initialized flag forces every cell to
 * be written on the first bind. A team USS class on the name label, and for teams also on the
 * score label, plus a presence icon inserted on demand, hold the remaining visual state.
 */
namespace EVTATOR.UI
{
    using UnityEngine.UIElements;

    // Строка рейтинга обновляет только изменившиеся ячейки.
    internal sealed class LeaderboardRowView
    {
        /// <summary>
        /// Created on the first respawning or disconnected state, then detached and reattached
        /// rather than recreated.
        /// </summary>
        Image presenceIcon;
        PlayerLeaderboardEntry player;
        TeamLeaderboardEntry team;
        /// <summary>
        /// Shared by both bind kinds. A row switched from one kind to the other compares against
        /// that kind's old or default entry, so some cells may not be rewritten.
        /// </summary>
        bool initialized;
        int rank;
        /// <summary>
        /// Remembers the applied class so it can be removed before a new team class is added.
        /// </summary>
        string teamClass;
        readonly Label rankLabel = CreateLabel("hud-ranking-rank");
        readonly Label nameLabel = CreateLabel("hud-ranking-name");
        readonly Label scoreLabel = CreateLabel("hud-ranking-score");
        readonly VisualElement nameCell = new VisualElement { pickingMode = PickingMode.Ignore };

        public VisualElement Root { get; } = new VisualElement { pickingMode = PickingMode.Ignore };

        public LeaderboardRowView()
        {
            Root.AddToClassList("hud-ranking-row");
            nameCell.AddToClassList("hud-ranking-name-cell");
            nameCell.Add(nameLabel);
            Root.Add(rankLabel);
            Root.Add(nameCell);
            Root.Add(scoreLabel);
        }

        public void BindTeam(int position, TeamLeaderboardEntry entry, IUiTextResolver resolver)
        {
            BindRank(position);
            if (!initialized || team.Team.Value != entry.Team.Value)
            {
                SetTeamClass(entry.Team.Value, true);
                // The name comes from a content key built from the team number; RefreshTeamName
                // repeats the same lookup without needing a team change.
                nameLabel.text = resolver.ResolveContent($"team.{entry.Team.Value}.name");
            }

            if (!initialized || team.Score != entry.Score)
            {
                scoreLabel.text = entry.Score.ToString();
            }

            if (!initialized || team.IsLocal != entry.IsLocal)
            {
                Root.EnableInClassList("is-local", entry.IsLocal != 0);
            }

            team = entry;
            initialized = true;
        }

        public void RefreshTeamName(IUiTextResolver resolver)
        {
            if (initialized)
            {
                nameLabel.text = resolver.ResolveContent($"team.{team.Team.Value}.name");
            }
        }

        public void BindPlayer(int position, PlayerLeaderboardEntry entry)
        {
            BindRank(position);
            // The name is also rewritten when both names are empty but the session id differs,
            // because an empty name alone cannot tell two players apart.
            if (!initialized
                || !player.Name.Equals(entry.Name)
                || (entry.Name.IsEmpty && player.SessionId != entry.SessionId))
            {
                nameLabel.text = PlayerLeaderboardEntry.FormatName(entry);
            }

            if (!initialized || player.Resources != entry.Resources)
            {
                scoreLabel.text = entry.Resources.ToString();
            }

            if (!initialized || player.Team.Value != entry.Team.Value)
            {
                SetTeamClass(entry.Team.Value, false);
            }

            if (!initialized || player.IsLocal != entry.IsLocal)
            {
                Root.EnableInClassList("is-local", entry.IsLocal != 0);
            }

            if (!initialized || player.Presence != entry.Presence)
            {
                BindPresence(entry.Presence);
            }

            player = entry;
            initialized = true;
        }

        void BindRank(int position)
        {
            // The skip applies only after initialization, so the first bind always writes the
            // rank, even when the position equals the default 0.
            if (initialized && rank == position)
            {
                return;
            }

            rank = position;
            rankLabel.text = position.ToString();
        }

        /// <summary>
        /// Team rows pass true and color both name and score, while player rows color only the
        /// name. Removal uses the same flag, so a score class is cleared only by another team bind.
        /// </summary>
        void SetTeamClass(byte value, bool colorScore)
        {
            if (teamClass != null)
            {
                nameLabel.RemoveFromClassList(teamClass);
                if (colorScore)
                {
                    scoreLabel.RemoveFromClassList(teamClass);
                }
            }

            teamClass = $"team--{value}";
            nameLabel.AddToClassList(teamClass);
            if (colorScore)
            {
                scoreLabel.AddToClassList(teamClass);
            }
        }

        void BindPresence(PlayerSessionPresence presence)
        {
            // Only respawning and disconnected-grace states show the icon; inserting it at index 0
            // places it before the name label.
            bool respawning = presence == PlayerSessionPresence.Respawning;
            bool disconnected = presence == PlayerSessionPresence.DisconnectedGrace;
            nameCell.EnableInClassList("is-respawning", respawning);
            nameCell.EnableInClassList("is-disconnected", disconnected);
            if (respawning || disconnected)
            {
                if (presenceIcon == null)
                {
                    presenceIcon = new Image { pickingMode = PickingMode.Ignore };
                    presenceIcon.AddToClassList("hud-ranking-presence-icon");
                }

                if (presenceIcon.parent == null)
                {
                    nameCell.Insert(0, presenceIcon);
                }
            }
            else
            {
                presenceIcon?.RemoveFromHierarchy();
            }
        }

        static Label CreateLabel(string className)
        {
            Label label = new Label { pickingMode = PickingMode.Ignore };
            label.AddToClassList(className);
            return label;
        }
    }
}
