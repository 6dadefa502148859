/*
 * Spawner settings: player and session prefabs, total and per-team player caps, the allowed
 * team-size gap, and the default ship definition id.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Collections;

namespace EVTATOR
{
    public struct NetworkPlayerSpawnerConfig : IComponentData
    {
        public Entity PlayerPrefab;

        public Entity PlayerSessionPrefab;

        public int MaximumPlayers;

        public int MaximumPlayersPerTeam;

        public int MaxTeamSizeDifference;

        public FixedString64Bytes DefaultShipDefinitionId;
    }
}
