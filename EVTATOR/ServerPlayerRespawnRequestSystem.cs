/*
 * Consumes incoming respawn RPC entities on the server each update, checks each against the
 * session bound to the sending connection, and flags an eligible session as having requested a
 * respawn. It runs in the simulation group before PlayerSessionRespawnSystem, so a flag set here
 * is seen by that system in the same frame. Every request entity is destroyed, accepted or not.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(PlayerSessionRespawnSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct ServerPlayerRespawnRequestSystem : ISystem
    {
        public void OnUpdate(ref SystemState state)
        {
            var entityManager = state.EntityManager;
            var requestQuery = SystemAPI.QueryBuilder()
                .WithAll<PlayerRespawnRpc, ReceiveRpcCommandRequest>()
                .Build();
            // The loop works on a snapshot array, so destroying request entities inside it does
            // not change what is being iterated.
            using (var requests = requestQuery.ToEntityArray(Allocator.Temp))
            {
                var now = state.WorldUnmanaged.Time.ElapsedTime;
                for (var index = 0; index < requests.Length; index++)
                {
                    var requestEntity = requests[index];
                    var sourceConnection = entityManager.GetComponentData<ReceiveRpcCommandRequest>(requestEntity).SourceConnection;
                    var sequence = entityManager.GetComponentData<PlayerRespawnRpc>(requestEntity).DeathSequence;
                    // The result is ignored, so a rejected request is simply dropped with its
                    // entity.
                    TryAccept(entityManager, sourceConnection, sequence, now);
                    entityManager.DestroyEntity(requestEntity);
                }
            }
        }

        internal static bool TryAccept(EntityManager entityManager, Entity connection, uint sequence, double now)
        {
            if (connection == Entity.Null ||
                !entityManager.Exists(connection) ||
                !entityManager.HasComponent<PlayerSessionBinding>(connection))
            {
                return false;
            }

            var sessionEntity = entityManager.GetComponentData<PlayerSessionBinding>(connection).Value;
            // The session must point back to this same connection, be Respawning, and carry the
            // same death sequence as the request, so a request sent for an earlier death is
            // rejected.
            if (sessionEntity == Entity.Null ||
                !entityManager.Exists(sessionEntity) ||
                !entityManager.HasComponent<PlayerSessionConnection>(sessionEntity) ||
                entityManager.GetComponentData<PlayerSessionConnection>(sessionEntity).Value != connection ||
                !entityManager.HasComponent<PlayerSessionState>(sessionEntity) ||
                entityManager.GetComponentData<PlayerSessionState>(sessionEntity).Value != PlayerSessionPresence.Respawning ||
                !entityManager.HasComponent<PlayerSessionSpawnState>(sessionEntity) ||
                !entityManager.HasComponent<PlayerDeathEventState>(sessionEntity) ||
                entityManager.GetComponentData<PlayerDeathEventState>(sessionEntity).Sequence != sequence)
            {
                return false;
            }

            var spawn = entityManager.GetComponentData<PlayerSessionSpawnState>(sessionEntity);
            // Duplicate requests fail on RespawnRequested; with RespawnAt 10.0, now 9.5 is
            // rejected and now 10.0 is accepted.
            if (spawn.RespawnPending == 0 || spawn.RespawnRequested != 0 || now < spawn.RespawnAt)
            {
                return false;
            }

            spawn.RespawnRequested = 1;
            // GetComponentData returned a copy, so the changed flag only takes effect once written
            // back.
            entityManager.SetComponentData(sessionEntity, spawn);
            return true;
        }
    }
}
