/*
 * Parses endpoint text of the form host or host:port into an address and a port. The default port
 * is used when no colon is present. Empty input, an empty host, a non-numeric or out-of-range
 * port, and port 0 all fail. On failure the result is left at its default.
 */
using System;
using System.Globalization;

namespace EVTATOR
{
    /// <summary>Read-only IP address or DNS host with an optional authored endpoint port.</summary>
    public readonly struct NetworkEndpointValue
    {
        public NetworkEndpointValue(string address, ushort port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; }
        public ushort Port { get; }
    }

    /// <summary>Pure syntax decoder for the public connection endpoint text box.</summary>
    public static class NetworkEndpointParser
    {
        public static bool TryParse(
            string value,
            ushort defaultPort,
            out NetworkEndpointValue result)
        {
            result = default;
            // Rejecting a default port of 0 up front means a successful parse never yields port 0.
            if (string.IsNullOrWhiteSpace(value) || defaultPort == 0) return false;

            string text = value.Trim();
            // The split is at the last colon, e.g. "host:7777" gives address "host" and port 7777,
            // while plain "host" keeps the default port.
            int separator = text.LastIndexOf(':');
            string address = separator >= 0 ? text[..separator].Trim() : text;
            ushort port = defaultPort;
            if (address.Length == 0) return false;

            // NumberStyles.None accepts digits only, so signs, spaces and an empty port fail;
            // values above 65535 fail the ushort parse, and 0 is rejected explicitly.
            if (separator >= 0 && (!ushort.TryParse(
                    text[(separator + 1)..],
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out port) || port == 0))
            {
                return false;
            }

            result = new NetworkEndpointValue(address, port);
            return true;
        }
    }
}
