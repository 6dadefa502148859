/*
 * RPC reporting a ship destruction with killer and victim names, ship ids, session ids and teams,
 * and a HasKiller byte. Also the destruction effect phases, Main (0) and ShipCritical (1).
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    public struct ShipDestructionNotificationV2Rpc : IRpcCommand
    {
        public FixedString64Bytes KillerName, VictimName;
        public FixedString64Bytes KillerShipDefinitionId, VictimShipDefinitionId;
        public uint KillerSessionId, VictimSessionId;
        public byte KillerTeamId, VictimTeamId;
        public byte HasKiller;
    }
    public enum DestructionVfxPhase : byte { Main, ShipCritical }
}
