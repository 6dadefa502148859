/*
 * Parses the load client's command line into an immutable options object. A config path and a
 * non-negative client index are required, each read from the argument after its flag. The
 * capacity-probe and deployment-smoke switches are optional but may not both appear. TryParse
 * returns false with a message and null options on the first problem found.
 */
namespace EVTATOR
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Immutable, validated process options for one durable protocol load client.
    /// </summary>
    public sealed class ArenaLoadClientOptions
    {
        public const string ConfigFlag = "-arenaLoadConfig";
        public const string ClientIndexFlag = "-arenaLoadClientIndex";
        public const string CapacityProbeFlag = "-arenaLoadCapacityProbe";
        public const string DeploymentSmokeFlag = "-deploymentSmoke";

        public ArenaLoadClientOptions(
            string configPath,
            int clientIndex,
            bool isCapacityProbe,
            bool isDeploymentSmoke = false)
        {
            ConfigPath = configPath;
            ClientIndex = clientIndex;
            IsCapacityProbe = isCapacityProbe;
            IsDeploymentSmoke = isDeploymentSmoke;
        }

        public string ConfigPath { get; }

        public int ClientIndex { get; }

        public bool IsCapacityProbe { get; }

        public bool IsDeploymentSmoke { get; }

        public static bool IsRequested(string[] args)
        {
            return ArenaLoadProcessMode.IsRequested(args);
        }

        public static bool TryParse(
            string[] args,
            out ArenaLoadClientOptions options,
            out string error)
        {
            options = null;
            if (args == null)
            {
                error = "command line arguments are required";
                return false;
            }

            // Whitespace-only paths count as missing.
            if (!TryReadValue(args, ConfigFlag, out string configPath) || string.IsNullOrWhiteSpace(configPath))
            {
                error = ConfigFlag + " requires a path";
                return false;
            }
            if (!TryReadValue(args, ClientIndexFlag, out string clientIndexText) ||
                !int.TryParse(clientIndexText, NumberStyles.None, CultureInfo.InvariantCulture, out int clientIndex) ||
                clientIndex < 0)
            {
                error = ClientIndexFlag + " requires a non-negative integer";
                return false;
            }

            // Presence alone sets these switches, and any token after them is not read as their
            // value.
            bool isCapacityProbe = FindFlag(args, CapacityProbeFlag) >= 0;
            bool isDeploymentSmoke = FindFlag(args, DeploymentSmokeFlag) >= 0;
            if (isCapacityProbe && isDeploymentSmoke)
            {
                error = DeploymentSmokeFlag + " cannot be combined with " + CapacityProbeFlag;
                return false;
            }

            options = new ArenaLoadClientOptions(configPath, clientIndex, isCapacityProbe, isDeploymentSmoke);
            error = null;
            return true;
        }

        private static bool TryReadValue(string[] args, string flag, out string value)
        {
            int index = FindFlag(args, flag);
            // Fails when the flag is absent, is the last argument, or is followed by a
            // dash-prefixed token, so a flag never takes the next flag as its value. Example:
            // {"-arenaLoadConfig", "-arenaLoadClientIndex", "2"} yields no config path.
            if (index < 0 || index == args.Length - 1 || args[index + 1].StartsWith("-", StringComparison.Ordinal))
            {
                value = null;
                return false;
            }
            value = args[index + 1];
            return true;
        }

        /// <summary>
        /// Uses an ordinal, exact match and returns the first occurrence, so a repeated flag uses
        /// its first value.
        /// </summary>
        private static int FindFlag(string[] args, string flag)
        {
            if (args == null)
            {
                return -1;
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i], flag, StringComparison.Ordinal))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
