// Part of the Unity stand-in: Unity.Networking.Transport settings, TLS parameters, drivers and their statistics (see README, stubs/).
using System;
using System.Security.Cryptography;
using Unity.Networking.Transport.TLS;

namespace Unity.Networking.Transport
{
    /// <summary>Settings handed to a driver. Copies share one store; Dispose releases it.</summary>
    public struct NetworkSettings : IDisposable
    {
        internal sealed class Store
        {
            internal SecureNetworkProtocolParameter? Secure;
        }

        internal Store m_Store;

        internal static NetworkSettings Create() => new NetworkSettings { m_Store = new Store() };

        public bool IsCreated => m_Store != null;

        internal Store Data => m_Store ?? throw new InvalidOperationException("The NetworkSettings have not been created or have been disposed.");

        public void Dispose()
        {
            m_Store = null;
        }
    }

    /// <summary>A transport driver: in this stand-in one in-process link end, counting the bytes it carries.</summary>
    public struct NetworkDriver
    {
        internal sealed class Counters
        {
            internal ulong Rx;
            internal ulong Tx;
        }

        internal Counters m_Counters;
        internal bool m_Ipc;
        internal bool m_Secure;

        internal NetworkDriver(bool ipc, bool secure)
        {
            m_Counters = new Counters();
            m_Ipc = ipc;
            m_Secure = secure;
        }

        public bool IsCreated => m_Counters != null;

        public Analytics.DriverStatistics GetStatistics()
        {
            return new Analytics.DriverStatistics(m_Counters?.Rx ?? 0, m_Counters?.Tx ?? 0);
        }
    }
}

namespace Unity.Networking.Transport.Analytics
{
    /// <summary>Totals of the bytes a driver received and sent.</summary>
    public readonly struct DriverStatistics
    {
        internal DriverStatistics(ulong rx, ulong tx)
        {
            RxTotalBytes = rx;
            TxTotalBytes = tx;
        }

        public ulong RxTotalBytes { get; }
        public ulong TxTotalBytes { get; }
    }
}

namespace Unity.Networking.Transport.TLS
{
    /// <summary>Whether a secure server asks clients for a certificate.</summary>
    public enum SecureClientAuthPolicy : uint
    {
        None = 0,
        Optional = 1,
        Required = 2,
    }

    /// <summary>The TLS parameters stored in a <see cref="NetworkSettings"/> (PEM texts and the server name).</summary>
    public struct SecureNetworkProtocolParameter
    {
        public string CACertificate;
        public string Certificate;
        public string PrivateKey;
        public string Hostname;
        public SecureClientAuthPolicy ClientAuthenticationPolicy;
    }

    public static class SecureParameterExtensions
    {
        /// <summary>Makes the settings a TLS server's: its certificate chain and private key, both PEM.</summary>
        public static ref NetworkSettings WithSecureServerParameters(ref this NetworkSettings settings, string certificate, string privateKey,
            SecureClientAuthPolicy clientAuthenticationPolicy = SecureClientAuthPolicy.None)
        {
            RequirePem(certificate, nameof(certificate));
            RequirePem(privateKey, nameof(privateKey));
            settings.Data.Secure = new SecureNetworkProtocolParameter
            {
                CACertificate = string.Empty,
                Certificate = certificate,
                PrivateKey = privateKey,
                Hostname = string.Empty,
                ClientAuthenticationPolicy = clientAuthenticationPolicy,
            };
            return ref settings;
        }

        /// <summary>Makes the settings a TLS client's: the CA certificate (PEM) it trusts and the server name it expects.</summary>
        public static ref NetworkSettings WithSecureClientParameters(ref this NetworkSettings settings, string caCertificate, string serverName)
        {
            RequirePem(caCertificate, nameof(caCertificate));
            if (string.IsNullOrEmpty(serverName))
                throw new ArgumentException("A server name is required.", nameof(serverName));
            settings.Data.Secure = new SecureNetworkProtocolParameter
            {
                CACertificate = caCertificate,
                Certificate = string.Empty,
                PrivateKey = string.Empty,
                Hostname = serverName,
                ClientAuthenticationPolicy = SecureClientAuthPolicy.None,
            };
            return ref settings;
        }

        public static SecureNetworkProtocolParameter GetSecureParameters(ref this NetworkSettings settings)
        {
            return settings.Data.Secure ?? throw new InvalidOperationException("The settings hold no secure parameters.");
        }

        static void RequirePem(string text, string name)
        {
            if (string.IsNullOrEmpty(text) || !PemEncoding.TryFind(text, out _))
                throw new ArgumentException("The value is not PEM text.", name);
        }
    }
}
