using Unity.Entities;

namespace EVTATOR
{
    /// <summary>Transient session-owned source-of-truth used by RF Portal rewards.</summary>
    public struct PlayerSessionResourceTelemetry : IComponentData
    {
        public long CollectedFromPickups;
        public long ReceivedFromKills;
        public long LostOnDeaths;
    }
}
