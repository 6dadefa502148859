namespace EVTATOR
{
    /// <summary>
    /// Validated client settings for the public server: its name, the endpoint, the name its certificate is
    /// issued for, the status page, the CA that signs it and the game version it serves. Built by
    /// <see cref="PublicServerClientConfigurationLoader"/> only.
    /// </summary>
    public sealed class PublicServerClientRuntimeConfiguration
    {
        internal PublicServerClientRuntimeConfiguration(
            string displayName,
            string endpoint,
            string serverName,
            string statusUrl,
            string clientVersion,
            string caCertificatePem)
        {
            DisplayName = displayName;
            Endpoint = endpoint;
            ServerName = serverName;
            StatusUrl = statusUrl;
            ClientVersion = clientVersion;
            CaCertificatePem = caCertificatePem;
        }

        /// <summary>Name of the server or arena shown to the player.</summary>
        public string DisplayName { get; }
        public string Endpoint { get; }
        public string ServerName { get; }
        public string StatusUrl { get; }
        public string ClientVersion { get; }
        public string CaCertificatePem { get; }

        /// <summary>
        /// The same trust and version, aimed at one arena of the catalog: its name, endpoint,
        /// certificate name and status page.
        /// </summary>
        public PublicServerClientRuntimeConfiguration ForArena(ArenaCatalogEntry arena) =>
            new PublicServerClientRuntimeConfiguration(
                arena.DisplayName,
                arena.Endpoint,
                arena.ServerName,
                arena.StatusUrl,
                ClientVersion,
                CaCertificatePem);
    }
}
