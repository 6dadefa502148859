/*
 * Gives each new network connection a keyed fingerprint of its remote address. Connections without
 * an identity are collected on each update. For IPv4 and IPv6, the raw address bytes and the
 * family are hashed with the policy's fingerprint secret and stored on the connection. Any other
 * family gets a disconnect request and a SourceIdentityUnavailable result instead. When the system
 * is destroyed, it calls Dispose on the policy singleton's value.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Networking.Transport;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(NetworkReceiveSystemGroup))]
    [UpdateBefore(typeof(PublicServerInviteGateSystem))]
    public partial struct PublicServerSourceIdentitySystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<PublicServerPolicyState>();
            state.RequireForUpdate<NetworkStreamDriver>();
        }

        /// <summary>
        /// Runs first in the group after this frame's receive and before the invite gate, so a new
        /// connection has its fingerprint before the gate sees it.
        /// </summary>
        public void OnUpdate(ref SystemState state)
        {
            EntityManager entityManager = state.EntityManager;
            PublicServerPolicyState policy = GetPolicy(entityManager);
            NetworkStreamDriver driver = SystemAPI.GetSingleton<NetworkStreamDriver>();
            // Excluding connections that already have an identity means each one is fingerprinted
            // once. A rejected connection gets no identity, so it appears again on later updates
            // for as long as it exists.
            using (EntityQuery query = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<NetworkStreamConnection>(),
                       ComponentType.Exclude<PublicServerSourceIdentity>()))
            using (NativeArray<Entity> connections = query.ToEntityArray(Allocator.Temp))
            {
                for (int i = 0; i < connections.Length; i++)
                {
                    Entity entity = connections[i];
                    NetworkEndpoint endpoint = driver.GetRemoteEndPoint(
                        entityManager.GetComponentData<NetworkStreamConnection>(entity));
                    if (endpoint.Family != NetworkFamily.Ipv4 &&
                        endpoint.Family != NetworkFamily.Ipv6)
                    {
                        RejectUnknownSource(entityManager, entity);
                        continue;
                    }

                    using (NativeArray<byte> address = endpoint.GetRawAddressBytes())
                    {
                        // Copied into a managed array for the fingerprint call, then cleared in
                        // the finally whether or not Compute or AddComponentData throws.
                        byte[] raw = address.ToArray();
                        try
                        {
                            string fingerprint = PublicServerSourceFingerprint.Compute(
                                policy.FingerprintSecret,
                                (byte)endpoint.Family,
                                raw);
                            // The fingerprint is stored as a FixedString64Bytes because ECS
                            // component data must be unmanaged and cannot hold a string.
                            entityManager.AddComponentData(
                                entity,
                                new PublicServerSourceIdentity
                                {
                                    Fingerprint = new FixedString64Bytes(fingerprint)
                                });
                        }
                        finally
                        {
                            System.Array.Clear(raw, 0, raw.Length);
                        }
                    }

                }
            }
        }

        public void OnDestroy(ref SystemState state)
        {
            // Disposed in the finally, which also runs on the early return when no policy entity
            // exists.
            EntityQuery query = state.EntityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PublicServerPolicyState>());
            try
            {
                if (query.IsEmpty)
                {
                    return;
                }

                PublicServerPolicyState policy = state.EntityManager
                    .GetComponentData<PublicServerPolicyState>(query.GetSingletonEntity());
                // Calls Dispose on the value read from the singleton; the component itself is not
                // removed from its entity.
                policy.Dispose();
            }
            finally
            {
                query.Dispose();
            }
        }

        private static void RejectUnknownSource(
            EntityManager entityManager,
            Entity connection)
        {
            // Checked first so a connection that already has a disconnect request is not given a
            // second one.
            if (!entityManager.HasComponent<NetworkStreamRequestDisconnect>(connection))
            {
                entityManager.AddComponentData(
                    connection,
                    new NetworkStreamRequestDisconnect());
            }

            // Recorded with an empty fingerprint because no address could be hashed.
            PublicServerSecurityResultUtility.Create(
                entityManager,
                PublicServerSecurityResultCode.SourceIdentityUnavailable,
                default);
        }

        private static PublicServerPolicyState GetPolicy(EntityManager entityManager)
        {
            using (EntityQuery query = entityManager.CreateEntityQuery(
                       ComponentType.ReadOnly<PublicServerPolicyState>()))
            {
                // GetSingletonEntity expects exactly one policy entity, while the OnCreate
                // requirement only ensures there is at least one.
                return entityManager.GetComponentData<PublicServerPolicyState>(
                    query.GetSingletonEntity());
            }
        }
    }
}
