using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// The last admission result the server sent on this connection; Sequence counts the replies
    /// (never 0 once one has arrived).
    /// </summary>
    public struct ClientAdmissionState : IComponentData
    {
        public PlayerAdmissionResultCode Code;
        public FixedString64Bytes ServerVersion;
        public TeamId Team;
        public ulong OfferIdLow;
        public ulong OfferIdHigh;
        public uint Sequence;
    }
}
