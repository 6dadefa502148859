// Part of the Unity stand-in: Unity.Networking.Transport endpoints and address families (see README, stubs/).
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Unity.Collections;

namespace Unity.Networking.Transport
{
    /// <summary>The address family of an endpoint.</summary>
    public enum NetworkFamily
    {
        Invalid = 0,
        Ipv4 = 2,
        Ipv6 = 23,
        Custom = 24,
    }

    /// <summary>An IP address and port. The in-process transport keys listening worlds by it.</summary>
    public struct NetworkEndpoint : IEquatable<NetworkEndpoint>
    {
        // The address bytes in network order: 4 used for IPv4, 16 for IPv6.
        ulong m_Low;
        ulong m_High;
        ushort m_Port;
        NetworkFamily m_Family;

        public NetworkFamily Family => m_Family;

        public ushort Port
        {
            get => m_Port;
            set => m_Port = value;
        }

        public bool IsValid => m_Family != NetworkFamily.Invalid;

        /// <summary>The address and port as text ("1.2.3.4:7979", "[::1]:7979").</summary>
        public string Address => m_Family switch
        {
            NetworkFamily.Ipv4 => ToIPAddress() + ":" + m_Port.ToString(CultureInfo.InvariantCulture),
            NetworkFamily.Ipv6 => "[" + ToIPAddress() + "]:" + m_Port.ToString(CultureInfo.InvariantCulture),
            _ => string.Empty,
        };

        public static NetworkEndpoint AnyIpv4 => FromIPAddress(IPAddress.Any, 0);
        public static NetworkEndpoint LoopbackIpv4 => FromIPAddress(IPAddress.Loopback, 0);

        public NetworkEndpoint WithPort(ushort port)
        {
            var copy = this;
            copy.m_Port = port;
            return copy;
        }

        public static bool TryParse(string address, ushort port, out NetworkEndpoint endpoint, NetworkFamily family = NetworkFamily.Ipv4)
        {
            endpoint = default;
            if (string.IsNullOrEmpty(address) || !IPAddress.TryParse(address, out var ip))
                return false;
            var parsedFamily = ip.AddressFamily == AddressFamily.InterNetworkV6 ? NetworkFamily.Ipv6 : NetworkFamily.Ipv4;
            if (parsedFamily != family)
                return false;
            endpoint = FromIPAddress(ip, port);
            return true;
        }

        public static NetworkEndpoint Parse(string address, ushort port, NetworkFamily family = NetworkFamily.Ipv4)
        {
            return TryParse(address, port, out var endpoint, family) ? endpoint : default;
        }

        /// <summary>The raw address bytes (4 for IPv4, 16 for IPv6), in network order.</summary>
        public NativeArray<byte> GetRawAddressBytes(Allocator allocator = Allocator.Temp)
        {
            return new NativeArray<byte>(RawBytes(), allocator);
        }

        byte[] RawBytes()
        {
            int length = m_Family == NetworkFamily.Ipv6 ? 16 : m_Family == NetworkFamily.Ipv4 ? 4 : 0;
            var bytes = new byte[length];
            for (int i = 0; i < length; i++)
                bytes[i] = (byte)((i < 8 ? m_Low >> (8 * i) : m_High >> (8 * (i - 8))) & 0xff);
            return bytes;
        }

        internal IPAddress ToIPAddress() => IsValid ? new IPAddress(RawBytes()) : IPAddress.None;

        internal static NetworkEndpoint FromIPAddress(IPAddress ip, ushort port)
        {
            var endpoint = new NetworkEndpoint
            {
                m_Port = port,
                m_Family = ip.AddressFamily == AddressFamily.InterNetworkV6 ? NetworkFamily.Ipv6 : NetworkFamily.Ipv4,
            };
            var bytes = ip.GetAddressBytes();
            for (int i = 0; i < bytes.Length; i++)
            {
                if (i < 8)
                    endpoint.m_Low |= (ulong)bytes[i] << (8 * i);
                else
                    endpoint.m_High |= (ulong)bytes[i] << (8 * (i - 8));
            }
            return endpoint;
        }

        public bool Equals(NetworkEndpoint other) =>
            m_Low == other.m_Low && m_High == other.m_High && m_Port == other.m_Port && m_Family == other.m_Family;

        public override bool Equals(object obj) => obj is NetworkEndpoint other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Low, m_High, m_Port, m_Family);
        public static bool operator ==(NetworkEndpoint a, NetworkEndpoint b) => a.Equals(b);
        public static bool operator !=(NetworkEndpoint a, NetworkEndpoint b) => !a.Equals(b);
        public override string ToString() => IsValid ? Address : "invalid";
    }
}
