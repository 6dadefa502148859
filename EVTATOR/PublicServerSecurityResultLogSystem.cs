/*
 * Drains the pending security-result entities once per server simulation tick and writes each one
 * as a JSON log line. The system runs last in the simulation group, and only when a policy
 * singleton and at least one result exist. The per-tick cap comes from the policy's security
 * limits, and the server instance ID comes from the operations health singleton if one exists.
 * Every result entity is destroyed at the end of the update, whether it was logged or not.
 */
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public partial struct PublicServerSecurityResultLogSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<PublicServerPolicyState>();
            state.RequireForUpdate<PublicServerSecurityResult>();
        }

        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;
            PublicServerPolicyState policy = GetPolicy(entityManager);
            string serverInstanceId = GetServerInstanceId(entityManager);
            using (EntityQuery query = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<PublicServerSecurityResult>()))
            using (NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp))
            {
                // With 12 pending results and a limit of 10, ten are logged, a warning reports 2
                // suppressed, and all 12 are destroyed.
                int maximum = System.Math.Min(
                    entities.Length,
                    policy.SecurityLimits.SecurityEventLimitPerTick);

                for (int i = 0; i < maximum; i++)
                {
                    PublicServerSecurityResult result = entityManager.GetComponentData<
                        PublicServerSecurityResult>(entities[i]);
                    Debug.Log(PublicServerSecurityResultJson.Serialize(
                        System.DateTimeOffset.UtcNow,
                        serverInstanceId,
                        result));
                }

                if (maximum < entities.Length)
                {
                    Debug.LogWarning(
                        "{\"event\":\"public_server_security_events_suppressed\"" +
                        ",\"server_instance_id\":\"" + serverInstanceId + "\"" +
                        ",\"count\":" + (entities.Length - maximum) + "}");
                }

                // Removes every entity matching the query, including those past the cap, so no
                // result carries over to the next tick.
                entityManager.DestroyEntity(query);
            }
        }

        private static string GetServerInstanceId(EntityManager entityManager)
        {
            using (EntityQuery query = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<PublicServerOperationsHealthState>()))
            {
                // Returns an empty ID when no health-state entity exists, and the ID field is then
                // written as an empty string.
                return query.IsEmpty
                    ? string.Empty
                    : query.GetSingleton<PublicServerOperationsHealthState>()
                        .ServerInstanceId.ToString();
            }
        }

        private static PublicServerPolicyState GetPolicy(EntityManager entityManager)
        {
            using (EntityQuery query = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<PublicServerPolicyState>()))
            {
                // GetSingletonEntity expects exactly one matching entity, while RequireForUpdate
                // in OnCreate only guarantees at least one.
                return entityManager.GetComponentData<PublicServerPolicyState>(
                    query.GetSingletonEntity());
            }
        }
    }
}
