namespace EVTATOR
{
    /// <summary>
    /// Plain limits on total players, players per team and the allowed difference in team size.
    /// </summary>
    public struct TeamAdmissionRules
    {
        public int MaximumPlayers;
        public int MaximumPlayersPerTeam;
        public int MaxTeamSizeDifference;
    }
}
