/*
 * Rebuilds, on each client update, the list of targets for edge markers, kept in a buffer on one
 * singleton entity that OnCreate makes and OnUpdate looks up. It first saves the local player's
 * session id, ship and team on that entity. It then adds an entry for each base, marked own or
 * enemy with its defense radius. If the group roster belongs to the local session, it also adds a
 * Friend entry for each active group mate that has a ship.
 */
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(GroupMateRosterClientSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    public partial struct EdgeMarkerTargetSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // Backing entity for the EdgeMarkerTarget buffer; EdgeMarkerLocalState
            // lives alongside it.
            var markerState = state.EntityManager.CreateEntity(typeof(EdgeMarkerLocalState));
            var markers = state.EntityManager.AddBuffer<EdgeMarkerTarget>(markerState);
            // Reserves room for 32 entries up front; the buffer can still grow past that.
            markers.EnsureCapacity(32);
            state.RequireForUpdate<GroupMateRosterState>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var markerEntity = SystemAPI.GetSingletonEntity<EdgeMarkerLocalState>();
            var markers = state.EntityManager.GetBuffer<EdgeMarkerTarget>(markerEntity);
            // Cleared every update so no entry carries over, even when no local player is found
            // below.
            markers.Clear();

            var local = new EdgeMarkerLocalState();

            foreach (var (playerId, ship, team) in
                     SystemAPI.Query<RefRO<PlayerSessionId>, RefRO<PlayerSessionShip>, RefRO<TeamId>>()
                         .WithAll<GhostOwnerIsLocal>())
            {
                local = new EdgeMarkerLocalState
                {
                    SessionId = playerId.ValueRO.Value,
                    Ship = ship.ValueRO.Value,
                    Team = team.ValueRO.Value,
                };
                // Only the first locally owned player is used; if none matches, local keeps its
                // default with SessionId 0.
                break;
            }
            state.EntityManager.SetComponentData(markerEntity, local);

            // A SessionId of 0 means no local player, so the buffer is left empty.
            if (local.SessionId == 0)
                return;

            foreach (var (team, zone, baseEntity) in
                     SystemAPI.Query<RefRO<TeamId>, RefRO<BaseDefenseZone>>()
                         .WithAll<BaseTag>()
                         .WithEntityAccess())
            {
                markers.Add(new EdgeMarkerTarget
                {
                    Entity = baseEntity,
                    Team = team.ValueRO,
                    Kind = team.ValueRO.Value == local.Team
                        ? EdgeMarkerKind.OwnBase
                        : EdgeMarkerKind.EnemyBase,
                    DefenseRadius = zone.ValueRO.Radius,
                });
            }

            var roster = SystemAPI.GetSingleton<GroupMateRosterState>();
            // A roster owned by another session adds no friends, but the base entries already
            // added stay.
            if (roster.OwnerSessionId != local.SessionId)
                return;

            var mates = SystemAPI.GetSingletonBuffer<GroupMateSessionId>(true);
            foreach (var (playerId, ship, presence, name) in
                     SystemAPI.Query<RefRO<PlayerSessionId>, RefRO<PlayerSessionShip>, RefRO<PlayerSessionState>, RefRO<PlayerName>>())
            {
                // Skips players with no ship, players who are not Active, and players missing from
                // the mates buffer.
                if (ship.ValueRO.Value == Entity.Null ||
                    presence.ValueRO.Value != PlayerSessionPresence.Active ||
                    !Contains(in mates, playerId.ValueRO.Value))
                    continue;

                markers.Add(new EdgeMarkerTarget
                {
                    Entity = ship.ValueRO.Value,
                    Team = new TeamId { Value = local.Team },
                    Name = name.ValueRO.Value,
                    Kind = EdgeMarkerKind.Friend,
                });
            }
        }

        /// <summary>
        /// Linear scan that returns false for an empty buffer.
        /// </summary>
        private static bool Contains(in DynamicBuffer<GroupMateSessionId> mates, uint id)
        {
            for (int i = 0; i < mates.Length; i++)
                if (mates[i].Value == id) return true;
            return false;
        }
    }
}
