/*
 * Decides whether a secure public driver is needed and configures it once before the first
 * connection. RequiresSecurePublicDriver reports true when a client configuration is given on the
 * command line or in the environment. TryConfigureBeforeConnect then calls the injected delegate
 * the first time it is needed and remembers success, so later connects skip it.
 */
namespace EVTATOR
{
    using System;

    /// <summary>
    /// Reconfigures the dormant Unity driver immediately before the first public
    /// connection.
    /// </summary>
    public sealed class ArenaLoadClientTransportSetup
    {
        private const string ClientConfigurationFlag = "--evtator-client-config";
        private const string ClientConfigurationEnvironmentVariable = "EVTATOR_CLIENT_CONFIG";
        private readonly Action<bool> configureDriver;
        /// <summary>
        /// Set only after the delegate returns without throwing, so a failed attempt is retried on
        /// the next call.
        /// </summary>
        private bool publicDriverConfigured;

        public ArenaLoadClientTransportSetup(Action<bool> configureDriver)
        {
            this.configureDriver = configureDriver ?? throw new ArgumentNullException(nameof(configureDriver));
        }

        public static bool RequiresSecurePublicDriver(
            ArenaLoadClientOptions options,
            string[] commandLineArguments,
            Func<string, string> getEnvironmentVariable)
        {
            if (options == null)
            {
                return false;
            }
            if (commandLineArguments != null)
            {
                foreach (string argument in commandLineArguments)
                {
                    // Accepts both the bare flag and the flag=value form, compared ordinally.
                    if (string.Equals(argument, ClientConfigurationFlag, StringComparison.Ordinal) ||
                        (argument != null &&
                            argument.StartsWith(ClientConfigurationFlag + "=", StringComparison.Ordinal)))
                    {
                        return true;
                    }
                }
            }
            // Whitespace-only environment values count as unset.
            return getEnvironmentVariable != null &&
                !string.IsNullOrWhiteSpace(getEnvironmentVariable(ClientConfigurationEnvironmentVariable));
        }

        public bool TryConfigureBeforeConnect(bool requiresSecurePublicDriver, out string error)
        {
            if (!requiresSecurePublicDriver || publicDriverConfigured)
            {
                error = null;
                return true;
            }

            try
            {
                configureDriver(false);
                publicDriverConfigured = true;
                error = null;
                return true;
            }
            catch (Exception)
            {
                error = "deployment smoke secure transport configuration failed";
                return false;
            }
        }
    }
}
