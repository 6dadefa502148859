/*
 * Server-world system that turns itself off on its first update once a NetworkStreamDriver
 * singleton exists. Two static helpers go with it: one builds TLS server network settings from PEM
 * certificate and key strings, and the other reads those settings back as a
 * PublicServerTransportSecurityDescription and then disposes the native settings.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Networking.Transport;
using Unity.Networking.Transport.TLS;

namespace EVTATOR
{
    /// <summary>
    /// Legacy authored instances are inert once ServerBootstrap owns deterministic listen creation.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public partial struct DedicatedServerListenSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // Delays the first update, and with it the self-disable, until the network stream
            // driver singleton exists.
            state.RequireForUpdate<NetworkStreamDriver>();
        }

        public void OnUpdate(ref SystemState state)
        {
            // Setting Enabled to false stops all later OnUpdate calls, so the system does no
            // per-frame work after this.
            state.Enabled = false;
        }

        public static NetworkSettings CreateSecureSettings(string certificate, string privateKey)
        {
            // Starts from the transport's default server settings, so the secure parameters are
            // added on top of whatever that builder configures.
            var settings = DefaultDriverBuilder.GetNetworkServerSettings();
            settings.WithSecureServerParameters(certificate, privateKey);
            return settings;
        }

        /// <summary>
        /// Exposes factual transport metadata and disposes the native PEM/hostname copies.
        /// No private-key bytes are copied to managed memory.
        /// </summary>
        public static PublicServerTransportSecurityDescription DescribeSecureSettings(string certificate, string privateKey)
        {
            var settings = CreateSecureSettings(certificate, privateKey);
            try
            {
                // Only lengths, the hostname text and whether client authentication is required
                // leave this method, not the certificate or key contents.
                var parameters = settings.GetSecureParameters();
                return new PublicServerTransportSecurityDescription(
                    parameters.CACertificate.Length,
                    parameters.Certificate.Length,
                    parameters.PrivateKey.Length,
                    parameters.Hostname.ToString(),
                    parameters.ClientAuthenticationPolicy != SecureClientAuthPolicy.None);
            }
            finally
            {
                // Runs even if reading the parameters throws, so the native settings allocation is
                // released on every path.
                settings.Dispose();
            }
        }
    }
}
