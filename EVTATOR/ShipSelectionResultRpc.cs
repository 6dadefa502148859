/*
 * Network message reporting a ship selection result code together with the current and requested
 * definition ids.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public struct ShipSelectionResultRpc : IRpcCommand
    {
        public ShipSelectionResultCode Code;
        public FixedString64Bytes CurrentDefinitionId;
        public FixedString64Bytes RequestedDefinitionId;
    }
}
