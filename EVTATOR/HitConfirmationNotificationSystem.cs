/*
 * Drains the ConfirmedManualHitEvent singleton once per update: it copies the events and then
 * clears the buffer. Hits that are throttled or cannot be routed are therefore dropped, not
 * retried. It makes two passes, player targets and then defense drones, and maps each hit's source
 * session to its in-game connection. Sends are throttled per connection through a lazily added
 * HitConfirmationSendState.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// Turns confirmed manual hits into rate-limited hit confirmation RPCs
    /// sent to the connection of the player who landed them.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(HealthSystem))]
    [UpdateBefore(typeof(DeathSystem))]
    public partial struct HitConfirmationNotificationSystem : ISystem
    {
        /// <summary>
        /// This is the per-connection gap: after a send at 3.00, the next allowed send is at 3.10.
        /// </summary>
        private const double MinimumIntervalSeconds = 0.1;

        public void OnCreate(ref SystemState state) =>
            state.RequireForUpdate<CombatEventStreamTag>();

        public void OnUpdate(ref SystemState state)
        {
            if (!SystemAPI.TryGetSingletonBuffer<ConfirmedManualHitEvent>(out DynamicBuffer<ConfirmedManualHitEvent> confirmedHits)
                || confirmedHits.IsEmpty)
                return;
            using NativeArray<ConfirmedManualHitEvent> hits = confirmedHits.ToNativeArray(Allocator.Temp);
            // The buffer is cleared before any sends, so every event is consumed exactly once.
            confirmedHits.Clear();

            EntityManager manager = state.EntityManager;
            double now = state.WorldUnmanaged.Time.ElapsedTime;
            // Ships first, then drones.
            for (int category = 0; category < 2; category++)
            {
                // Both passes share the per-connection throttle, so a player hit sent in this
                // update suppresses a drone confirmation to the same connection. Hits of any other
                // kind are never sent.
                DestructionTargetKind targetKind = category == 0
                    ? DestructionTargetKind.Player : DestructionTargetKind.DefenseDrone;
                for (int i = 0; i < hits.Length; i++)
                {
                    ConfirmedManualHitEvent hit = hits[i];
                    if (hit.TargetKind != targetKind
                        || !manager.HasComponent<PlayerSessionConnection>(hit.SourceSession))
                        continue;
                    // The source session's PlayerSessionConnection holds the network connection
                    // entity the RPC is sent to.
                    Entity session = manager.GetComponentData<PlayerSessionConnection>(hit.SourceSession).Value;
                    if (session == Entity.Null || !manager.Exists(session)
                        || !manager.HasComponent<NetworkStreamInGame>(session))
                        continue;
                    // A fresh send state has NextAllowedTime 0, so a connection's first hit always
                    // passes.
                    if (!manager.HasComponent<HitConfirmationSendState>(session))
                        manager.AddComponentData(session, new HitConfirmationSendState());
                    HitConfirmationSendState send = manager.GetComponentData<HitConfirmationSendState>(session);
                    if (now < send.NextAllowedTime)
                        continue;

                    // Each confirmation is a separate RPC entity addressed to this one connection.
                    Entity rpc = manager.CreateEntity(
                        typeof(HitConfirmationV1Rpc),
                        typeof(SendRpcCommandRequest));
                    manager.SetComponentData(rpc, new HitConfirmationV1Rpc { TargetKind = targetKind });
                    manager.SetComponentData(rpc, new SendRpcCommandRequest { TargetConnection = session });
                    // Several hits for the same connection in one update yield only the first
                    // send.
                    send.NextAllowedTime = now + MinimumIntervalSeconds;
                    manager.SetComponentData(session, send);
                }
            }
        }
    }
}
