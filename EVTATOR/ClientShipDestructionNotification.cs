using Unity.Collections;
using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// A ship destruction reported by the server (ShipDestructionNotificationV2Rpc), queued on the
    /// connection for the kill feed and the HUD.
    /// </summary>
    public struct ClientShipDestructionNotification : IBufferElementData
    {
        public FixedString64Bytes KillerName, VictimName;
        public FixedString64Bytes KillerShipDefinitionId, VictimShipDefinitionId;
        public uint KillerSessionId, VictimSessionId;
        public byte KillerTeamId, VictimTeamId;
        public byte HasKiller;
    }
}
