/*
 * Admission data. It holds the incoming request, the result codes and the RPC that returns them,
 * and a pending credential admission with its offer, flags and expiry. It also holds a player's
 * committed credential state and group key. No field is marked GhostField.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    public struct PlayerAdmissionRequest : IComponentData
    {
        public FixedString64Bytes Name;
        public FixedString64Bytes GroupKey;
        public FixedString64Bytes Credential;
        public byte RequestTeamChange;
    }

    /// <summary>
    /// Accepted is 0, so a default-initialised result reads as Accepted.
    /// </summary>
    public enum PlayerAdmissionResultCode : byte
    {
        Accepted,
        TeamUnavailable,
        ServerFull,
        InvalidGroupKey,
        CredentialInUse,
        CredentialInvalid,
        CredentialExpired,
        ProtocolRejected,
        VersionMismatch
    }

    public struct PlayerAdmissionResultRpc : IRpcCommand
    {
        public PlayerAdmissionResultCode Code;
        public FixedString64Bytes ServerVersion;
        public TeamId Team;
        /// <summary>
        /// The offer id is carried as two 64-bit halves, low and high, in the RPC, the pending
        /// admission and the committed state alike.
        /// </summary>
        public ulong OfferIdLow;
        public ulong OfferIdHigh;
    }

    public struct PendingCredentialAdmission : IComponentData
    {
        public ulong OfferIdLow;
        public ulong OfferIdHigh;
        public CredentialDigest PendingDigest;
        public Entity ClaimConnection;
        public Entity ExistingSession;
        public FixedString64Bytes Name;
        public FixedString64Bytes GroupKey;
        public TeamId TeamId;
        public double ExpiresAt;
        public byte IsReconnect;
        public byte IsTeamChange;
        public byte UpdateGroupKey;
    }

    public struct PlayerCredentialState : IComponentData
    {
        public CredentialDigest ActiveDigest;
        public ulong LastCommittedOfferIdLow;
        public ulong LastCommittedOfferIdHigh;
    }

    /// <summary>
    /// This group key is a FixedString32Bytes, while the request and the pending admission hold
    /// theirs in 64 bytes.
    /// </summary>
    public struct PlayerGroupKey : IComponentData
    {
        public FixedString32Bytes Value;
    }
}
