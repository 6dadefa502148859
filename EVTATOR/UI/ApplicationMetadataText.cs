namespace EVTATOR.UI
{
    /// <summary>
    /// Keeps optional server context physically distinct from the client build identity.
    /// </summary>
    public static class ApplicationMetadataText
    {
        /// <summary>
        /// A null version yields just "v"; a blank server name is omitted along with its separator.
        /// </summary>
        public static string Format(string version, string serverDisplayName)
        {
            var identity = "v" + (version ?? string.Empty);
            return string.IsNullOrWhiteSpace(serverDisplayName)
                ? identity
                : identity + " · " + serverDisplayName;
        }
    }
}
