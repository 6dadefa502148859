/*
 * Turns parsed process options into a ready launch. It reads the config file through the supplied
 * reader, parses it, checks that load testing is enabled and that the client index exists, then
 * fixes the seed. TryCreate is the only way to build an instance, and on any failure it returns
 * false with launch null and a message in error.
 */
namespace EVTATOR
{
    using System;

    /// <summary>
    /// Validated launch contract for one isolated arena-load client process.
    /// </summary>
    public sealed class ArenaLoadClientLaunch
    {
        private ArenaLoadClientLaunch(
            ArenaLoadClientOptions options,
            ArenaLoadTestConfig config,
            ArenaLoadTestConfig.Client client,
            int resolvedSeed)
        {
            Options = options;
            Config = config;
            Client = client;
            ResolvedSeed = resolvedSeed;
        }

        public ArenaLoadClientOptions Options { get; }

        public ArenaLoadTestConfig Config { get; }

        public ArenaLoadTestConfig.Client Client { get; }

        public int ResolvedSeed { get; }

        public static bool TryCreate(
            ArenaLoadClientOptions options,
            Func<string, string> readAllText,
            out ArenaLoadClientLaunch launch,
            out string error,
            Func<int> randomSeedFactory = null)
        {
            launch = null;
            if (options == null || readAllText == null)
            {
                error = "load client options and JSON reader are required";
                return false;
            }

            string json;
            try
            {
                json = readAllText(options.ConfigPath);
            }
            catch (Exception exception) when (
                exception is System.IO.IOException ||
                exception is UnauthorizedAccessException ||
                exception is ArgumentException)
            {
                error = "failed to read load config: " + exception.Message;
                return false;
            }
            if (!ArenaLoadTestConfigJson.TryParse(json, out ArenaLoadTestConfig config, out error))
            {
                return false;
            }
            if (!config.Enabled)
            {
                error = "arena load test is disabled";
                return false;
            }
            // Only the upper bound is checked here; ArenaLoadClientOptions.TryParse already
            // rejects negative indexes.
            if (options.ClientIndex >= config.Clients.Length)
            {
                error = "arena load client index " + options.ClientIndex.ToString() + " is out of range";
                return false;
            }

            ArenaLoadTestConfig.Client client = config.Clients[options.ClientIndex];
            // In "random" seed mode (exact, case-sensitive match) a fresh seed comes from the
            // injected factory or from CreateRandomSeed; any other mode uses the client's
            // configured seed.
            int resolvedSeed = string.Equals(config.SeedMode, "random", StringComparison.Ordinal)
                ? (randomSeedFactory ?? CreateRandomSeed)()
                : client.Seed;
            launch = new ArenaLoadClientLaunch(options, config, client, resolvedSeed);
            error = null;
            return true;
        }

        /// <summary>
        /// The hash of a new GUID gives a varying int seed, which may be negative or zero.
        /// </summary>
        private static int CreateRandomSeed()
        {
            return Guid.NewGuid().GetHashCode();
        }
    }
}
