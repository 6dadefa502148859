/*
 * Drives the local ship of a thin load-test client with scripted input. It acts only once the
 * start RPC has marked the run as started and the client is not a capacity probe. Each input tick
 * it converts the server tick into seconds since the run start and refreshes a cached
 * nearest-pickup target at most once per decision interval. It then asks an
 * ArenaLoadClientBehavior, built from the singleton's settings, for move, aim and fire values.
 * Those values are written into NetworkPlayerInput ahead of ClientPlayerInputGatheringSystem.
 */
namespace EVTATOR
{
    using Unity.Collections;
    using Unity.Entities;
    using Unity.Mathematics;
    using Unity.NetCode;
    using Unity.Transforms;
    using UnityEngine.Scripting;

    [WorldSystemFilter(WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(GhostInputSystemGroup))]
    [UpdateBefore(typeof(ClientPlayerInputGatheringSystem))]
    public partial class ArenaLoadClientInputSystem : SystemBase
    {
        private EntityQuery pickupQuery;
        /// <summary>
        /// Created on the first update after the run starts and reused afterward, so settings
        /// changed on the singleton later are not picked up.
        /// </summary>
        private ArenaLoadClientBehavior behavior;
        /// <summary>
        /// Index of the decision interval the cached pickup belongs to; the initial -1 guarantees
        /// the first update scans, because computed steps are never negative.
        /// </summary>
        private long pickupDecisionStep = -1L;
        private bool hasDecisionPickup;
        private float2 decisionPickupPosition;

        [Preserve]
        protected override void OnCreate()
        {
            RequireForUpdate<ArenaLoadClientActive>();
            RequireForUpdate<NetworkStreamInGame>();
            pickupQuery = GetEntityQuery(ComponentType.ReadOnly<ResourcePickupTag>(), ComponentType.ReadOnly<LocalTransform>());
        }

        [Preserve]
        protected override void OnUpdate()
        {
            ArenaLoadClientActive active = SystemAPI.GetSingleton<ArenaLoadClientActive>();
            if (!active.RunStarted || active.IsCapacityProbe || !SystemAPI.TryGetSingleton(out NetworkTime networkTime))
            {
                return;
            }
            if (behavior == null)
            {
                behavior = new ArenaLoadClientBehavior(
                    active.Seed,
                    active.WarmupSeconds,
                    active.LoadSeconds,
                    active.RecoverySeconds,
                    active.MovementEnabled,
                    active.FireEnabled,
                    active.PickupEnabled,
                    active.DirectionChangeIntervalSeconds,
                    active.AimChangeIntervalSeconds,
                    active.FirePulseIntervalSeconds);
            }

            double elapsed = ArenaLoadClientTimeline.ElapsedSeconds(
                active.ServerStartTickSerialized,
                networkTime.ServerTick,
                active.SimulationTickRate);

            // Only locally owned ships are driven. If several match, they share the one cached
            // pickup decision, because the step check skips rescans within an interval.
            foreach ((RefRW<NetworkPlayerInput> input, RefRO<LocalTransform> transform) in
                SystemAPI.Query<RefRW<NetworkPlayerInput>, RefRO<LocalTransform>>()
                    .WithAll<ShipTag, GhostOwnerIsLocal>())
            {
                float2 shipPosition = transform.ValueRO.Position.xy;
                UpdatePickupDecision(elapsed, active.PickupDecisionIntervalSeconds, shipPosition);
                ArenaLoadClientInputSample sample = behavior.Sample(
                    elapsed,
                    shipPosition,
                    hasDecisionPickup,
                    decisionPickupPosition);
                input.ValueRW.Move = sample.Move;
                input.ValueRW.AimWorldPosition = sample.AimWorldPosition;
                input.ValueRW.Fire = sample.Fire;
                // Cleared every tick so scripted input never toggles the fire control mode.
                input.ValueRW.ToggleFireControlMode = default;
            }
        }

        private void UpdatePickupDecision(double elapsed, double interval, float2 shipPosition)
        {
            // Example: an interval of 0.5 s and an elapsed time of 2.3 s give step 4, and the scan
            // reruns only when elapsed reaches 2.5 s; negative elapsed times count as step 0.
            long step = (long)math.floor(math.max(0d, elapsed) / interval);
            if (step == pickupDecisionStep)
            {
                return;
            }

            pickupDecisionStep = step;
            using NativeArray<LocalTransform> pickups = pickupQuery.ToComponentDataArray<LocalTransform>(Allocator.Temp);
            hasDecisionPickup = TryFindClosestPickup(shipPosition, pickups, out decisionPickupPosition);
        }

        private static bool TryFindClosestPickup(
            float2 shipPosition,
            NativeArray<LocalTransform> pickups,
            out float2 pickupPosition)
        {
            pickupPosition = default;
            float closestDistanceSquared = float.MaxValue;
            bool found = false;
            for (int i = 0; i < pickups.Length; i++)
            {
                float2 candidate = pickups[i].Position.xy;
                float candidateDistanceSquared = math.distancesq(shipPosition, candidate);
                // Strict less-than keeps the first of equally near pickups; with no pickups, found
                // stays false and the position stays default.
                if (candidateDistanceSquared >= closestDistanceSquared)
                {
                    continue;
                }
                closestDistanceSquared = candidateDistanceSquared;
                pickupPosition = candidate;
                found = true;
            }
            return found;
        }
    }
}
