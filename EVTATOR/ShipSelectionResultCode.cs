/*
 * Outcome codes for a ship selection; Accepted is 0 and therefore the default.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    public enum ShipSelectionResultCode : byte
    {
        Accepted,
        InsufficientLevel,
        InvalidBranch,
        StaleRequest
    }
}
