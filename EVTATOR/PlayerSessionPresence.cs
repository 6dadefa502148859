/*
 * Session presence states; Active is 0 and therefore the default.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    public enum PlayerSessionPresence : byte
    {
        Active,
        Respawning,
        DisconnectedGrace
    }
}
