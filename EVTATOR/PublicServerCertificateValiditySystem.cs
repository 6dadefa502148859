/*
 * Every 30 seconds of world time on the server, this compares the UTC clock with the policy's
 * certificate validity window, which includes its start and excludes its end. Outside that window
 * it logs an error and disables itself.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace EVTATOR
{
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct PublicServerCertificateValiditySystem : ISystem
    {
        private double nextCheckAtSeconds;

        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<PublicServerPolicyState>();
        }

        public void OnUpdate(ref SystemState state)
        {
            if (state.WorldUnmanaged.Time.ElapsedTime < nextCheckAtSeconds) { return; }
            nextCheckAtSeconds = state.WorldUnmanaged.Time.ElapsedTime + 30d;
            var policy = GetPolicy(state.EntityManager);
            var now = DateTimeOffset.UtcNow;
            if (now >= policy.CertificateValidFromUtc && now < policy.CertificateValidUntilUtc) { return; }
            Debug.LogError("public_server_tls_validity_failed");
            // Only this system stops updating. It logs once and never rechecks, even if the clock
            // later falls inside the window.
            state.Enabled = false;
        }

        private static PublicServerPolicyState GetPolicy(EntityManager entityManager)
        {
            using var query = entityManager.CreateEntityQuery(ComponentType.ReadOnly<PublicServerPolicyState>());
            return entityManager.GetComponentData<PublicServerPolicyState>(query.GetSingletonEntity());
        }
    }
}
