namespace EVTATOR
{
    /// <summary>
    /// One arena of the signed catalog: where to connect, which certificate name and status page
    /// belong to it, and the game mode it runs.
    /// </summary>
    public sealed class ArenaCatalogEntry
    {
        public ArenaCatalogEntry(string arenaId, string displayName, string modeId, string endpoint,
            string serverName, string statusUrl)
        {
            ArenaId = arenaId;
            DisplayName = displayName;
            ModeId = modeId;
            Endpoint = endpoint;
            ServerName = serverName;
            StatusUrl = statusUrl;
        }

        public string ArenaId { get; }
        public string DisplayName { get; }
        public string ModeId { get; }
        public string Endpoint { get; }
        public string ServerName { get; }
        public string StatusUrl { get; }
    }
}
