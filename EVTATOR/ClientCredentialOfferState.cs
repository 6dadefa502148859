using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// The last reconnect credential the server offered on this connection; Sequence counts the
    /// offers (never 0 once one has arrived).
    /// </summary>
    public struct ClientCredentialOfferState : IComponentData
    {
        public FixedString64Bytes Credential;
        public ulong OfferIdLow;
        public ulong OfferIdHigh;
        public uint Sequence;
    }
}
