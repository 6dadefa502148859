/*
 * Loads the client's public server settings. It reads the JSON file under a size cap and requires
 * exactly the seven listed fields. It then checks each value in turn and stops at the first
 * failure with a short error code. Last, it resolves the CA certificate path against the
 * configuration file's folder, reads that PEM under its own cap and builds the runtime
 * configuration from the checked strings. On any failure configuration stays null and error holds
 * the code; on success error is null.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace EVTATOR
{
    /// <summary>
    /// Reads the client configuration file
    /// (<c>{"schemaVersion": 1, "displayName": "...", "endpoint": "host:port", "serverName": "...", "statusUrl": "https://...",
    /// "clientVersion": "...", "caCertificatePath": "ca.pem"}</c>, with no other fields) and the CA
    /// certificate it names, relative to the file's own folder.
    /// </summary>
    public static class PublicServerClientConfigurationLoader
    {
        /// <summary>
        /// Both caps are compared with the file's length in bytes before anything is read, so an
        /// oversized file is refused unread; the PEM cap is one byte under 16 KiB.
        /// </summary>
        const int MaximumConfigurationBytes = 65536;
        const int MaximumPemBytes = 16 * 1024 - 1;
        /// <summary>
        /// Only passed to the endpoint parser as its default port; the parsed result is discarded,
        /// so the stored endpoint is the original text, trimmed.
        /// </summary>
        const ushort DefaultPort = 7979;

        static readonly string[] Fields =
        {
            "schemaVersion", "displayName", "endpoint", "serverName", "statusUrl", "clientVersion", "caCertificatePath"
        };

        public static bool TryLoad(string configurationPath, out PublicServerClientRuntimeConfiguration configuration,
            out string error)
        {
            configuration = null;
            if (!TryReadText(configurationPath, MaximumConfigurationBytes, out string json, out error))
                return false;

            // A matching count plus the presence loop means the object holds these seven fields
            // and nothing else: eight fields fail here as malformed, while seven with one misspelt
            // fail with client_config_missing_ and the expected name.
            if (!ArenaCatalogJson.TryLoadObject(json, out JObject root) || root.Count != Fields.Length)
                return Invalid("client_config_malformed", out error);
            foreach (string field in Fields)
            {
                if (root[field] == null)
                    return Invalid("client_config_missing_" + field, out error);
            }

            // The value must be held as a long equal to 1, so a string "1" is rejected.
            if (!(root["schemaVersion"] is JValue schema) || !(schema.Value is long schemaNumber) || schemaNumber != 1)
                return Invalid("client_config_schema", out error);
            if (!TryString(root, "displayName", out string displayName))
                return Invalid("client_config_display_name", out error);
            if (!TryString(root, "endpoint", out string endpoint) ||
                !NetworkEndpointParser.TryParse(endpoint, DefaultPort, out _))
                return Invalid("client_config_endpoint", out error);
            if (!TryString(root, "serverName", out string serverName) || serverName.Length > 253)
                return Invalid("client_config_server_name", out error);
            if (!TryString(root, "statusUrl", out string statusUrl) || !ArenaCatalogJson.IsHttpUrl(statusUrl))
                return Invalid("client_config_status_url", out error);
            if (!TryString(root, "clientVersion", out string clientVersion))
                return Invalid("client_config_client_version", out error);
            if (!TryString(root, "caCertificatePath", out string caPath))
                return Invalid("client_config_ca_certificate_path", out error);

            string caCertificatePath;
            try
            {
                // Path.Combine returns caPath unchanged when it is rooted, so an absolute path is
                // used as given; a relative ca.pem beside /cfg/client.json becomes /cfg/ca.pem.
                caCertificatePath = Path.GetFullPath(Path.Combine(
                    Path.GetDirectoryName(Path.GetFullPath(configurationPath)), caPath));
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException ||
                                              exception is PathTooLongException)
            {
                return Invalid("client_config_ca_certificate_path", out error);
            }

            // Any failure to read the certificate is reported as client_config_ca_certificate,
            // replacing the file_ code TryReadText set; the marker check only looks for the two
            // lines and does not parse the certificate.
            if (!TryReadText(caCertificatePath, MaximumPemBytes, out string caCertificatePem, out error) ||
                !caCertificatePem.Contains("-----BEGIN CERTIFICATE-----") ||
                !caCertificatePem.Contains("-----END CERTIFICATE-----"))
                return Invalid("client_config_ca_certificate", out error);

            configuration = new PublicServerClientRuntimeConfiguration(
                displayName, endpoint.Trim(), serverName, statusUrl, clientVersion, caCertificatePem);
            error = null;
            return true;
        }

        static bool TryReadText(string path, int maximumBytes, out string text, out string error)
        {
            text = null;
            error = null;
            try
            {
                var file = new FileInfo(path);
                if (!file.Exists)
                    return Invalid("file_missing", out error);
                if (file.Length > maximumBytes)
                    return Invalid("file_too_large", out error);
                text = File.ReadAllText(path);
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException ||
                                              exception is ArgumentException || exception is NotSupportedException)
            {
                return Invalid("file_unreadable", out error);
            }
        }

        static bool TryString(JObject root, string name, out string value)
        {
            // Only a JSON string counts; a number or object gives null and fails. Whitespace-only
            // strings are refused, but accepted values are kept untrimmed, apart from endpoint at
            // construction.
            value = root[name] is JValue token && token.Type == JTokenType.String ? (string)token : null;
            return !string.IsNullOrWhiteSpace(value);
        }

        static bool Invalid(string code, out string error)
        {
            error = code;
            return false;
        }
    }
}
