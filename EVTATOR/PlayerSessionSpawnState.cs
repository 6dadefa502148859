/*
 * Session timing data: a disconnect grace deadline with an active byte; respawn prefab, time and
 * pending and requested bytes; and the replicated presence state.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    public struct PlayerSessionGracePeriod : IComponentData
    {
        public double ExpiresAt;
        public byte IsActive;
    }

    public struct PlayerSessionSpawnState : IComponentData
    {
        public Entity ShipPrefab;
        public double RespawnAt;
        public byte RespawnPending;
        public byte RespawnRequested;
    }

    public struct PlayerSessionState : IComponentData
    {
        [GhostField]
        public PlayerSessionPresence Value;
    }
}
