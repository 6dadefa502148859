/*
 * Network message asking for a ship definition while naming the definition the sender expects to
 * be current.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    public struct ShipSelectionRpc : IRpcCommand
    {
        public FixedString64Bytes ExpectedCurrentDefinitionId;
        public FixedString64Bytes RequestedDefinitionId;
    }
}
