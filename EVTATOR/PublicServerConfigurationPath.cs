using System;
using System.IO;

namespace EVTATOR
{
    /// <summary>
    /// Finds the client configuration file: the <c>--evtator-client-config</c> argument (as
    /// "flag path" or "flag=path"), else the <c>EVTATOR_CLIENT_CONFIG</c> environment variable,
    /// else <c>client-config.json</c> in the application directory.
    /// </summary>
    public static class PublicServerConfigurationPath
    {
        public const string ClientConfigurationFlag = "--evtator-client-config";
        public const string ClientConfigurationEnvironmentVariable = "EVTATOR_CLIENT_CONFIG";
        public const string ClientConfigurationFileName = "client-config.json";

        /// <summary>
        /// The path is made absolute; it is not checked for existence. Fails when the flag has no
        /// value, or when nothing names a path and the application directory is unknown.
        /// </summary>
        public static bool TryResolveClient(
            string[] commandLineArguments,
            Func<string, string> getEnvironmentVariable,
            string applicationDirectory,
            out string path,
            out string error)
        {
            path = null;
            error = null;
            string candidate = null;
            if (commandLineArguments != null)
            {
                for (int index = 0; index < commandLineArguments.Length; index++)
                {
                    string argument = commandLineArguments[index];
                    if (string.Equals(argument, ClientConfigurationFlag, StringComparison.Ordinal))
                    {
                        candidate = index + 1 < commandLineArguments.Length ? commandLineArguments[index + 1] : null;
                        if (string.IsNullOrWhiteSpace(candidate) || candidate.StartsWith("-", StringComparison.Ordinal))
                        {
                            error = ClientConfigurationFlag + " needs a file path.";
                            return false;
                        }
                        break;
                    }
                    if (argument != null && argument.StartsWith(ClientConfigurationFlag + "=", StringComparison.Ordinal))
                    {
                        candidate = argument.Substring(ClientConfigurationFlag.Length + 1);
                        if (string.IsNullOrWhiteSpace(candidate))
                        {
                            error = ClientConfigurationFlag + " needs a file path.";
                            return false;
                        }
                        break;
                    }
                }
            }

            if (candidate == null && getEnvironmentVariable != null)
            {
                string fromEnvironment = getEnvironmentVariable(ClientConfigurationEnvironmentVariable);
                if (!string.IsNullOrWhiteSpace(fromEnvironment))
                    candidate = fromEnvironment;
            }

            if (candidate == null)
            {
                if (string.IsNullOrWhiteSpace(applicationDirectory))
                {
                    error = "The application directory is unknown.";
                    return false;
                }
                candidate = Path.Combine(applicationDirectory, ClientConfigurationFileName);
            }

            try
            {
                path = Path.GetFullPath(candidate.Trim());
                return true;
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException ||
                                              exception is PathTooLongException || exception is System.Security.SecurityException)
            {
                error = "The client configuration path is invalid.";
                return false;
            }
        }
    }
}
