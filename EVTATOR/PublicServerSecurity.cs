/*
 * Invite and security data for a public server. It covers the access mode, invite result codes and
 * the RPCs that carry a token and return a code. It also holds per-connection invite binding and
 * client state, and security result records with a source fingerprint, observed count and limit.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    public enum PublicServerAccessMode : byte
    {
        Open,
        InviteOnly
    }

    /// <summary>
    /// Accepted is 0, so a default invite result reads as Accepted.
    /// </summary>
    public enum PublicServerInviteResultCode : byte
    {
        Accepted,
        Invalid,
        Revoked,
        InUse,
        ProtocolRejected,
        RateLimited,
        ServerDegraded,
        AlreadyConnected,
        ServerFull
    }

    public struct PublicServerClientInvite : IComponentData
    {
        public FixedString128Bytes Token;
    }

    public struct PublicServerInviteBinding : IComponentData
    {
        public FixedString64Bytes InviteId;
    }

    public struct PublicServerInviteClientState : IComponentData
    {
        public PublicServerInviteResultCode Result;
    }

    public struct PublicServerInviteRejected : IComponentData
    {
        public PublicServerInviteResultCode Result;
    }

    public struct PublicServerInviteResultRpc : IRpcCommand
    {
        public PublicServerInviteResultCode Code;
    }

    public struct PublicServerInviteRpc : IRpcCommand
    {
        public FixedString128Bytes Token;
    }

    /// <summary>
    /// Values start at 1, so a zero-initialised result matches no named code. Names overlap the
    /// invite codes but the numbers differ, e.g. ServerFull is 16 here and 8 there, so a numeric
    /// cast between the two enums changes the meaning.
    /// </summary>
    public enum PublicServerSecurityResultCode : byte
    {
        SourceIdentityUnavailable = 1,
        AdmissionAccepted = 2,
        InviteInvalid = 3,
        InviteRevoked = 4,
        InviteInUse = 5,
        ProtocolRejected = 6,
        AdmissionSourceRateLimited = 7,
        InviteFailureRateLimited = 8,
        ServerDegraded = 9,
        GameplayNonFinite = 10,
        GameplayViolationRateLimited = 11,
        GameplayRangeViolation = 12,
        GameplayLifecycleViolation = 13,
        GameplayFrequencyViolation = 14,
        AlreadyConnected = 15,
        ServerFull = 16
    }

    public struct PublicServerSecurityResult : IComponentData
    {
        public PublicServerSecurityResultCode Code;
        public FixedString64Bytes SourceFingerprint;
        public FixedString64Bytes InviteId;
        public int ObservedCount;
        public int Limit;
    }

    public struct PublicServerSourceIdentity : IComponentData
    {
        public FixedString64Bytes Fingerprint;
    }
}
