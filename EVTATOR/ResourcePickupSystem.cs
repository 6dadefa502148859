/*
 * Runs on the server to pull resource pickups toward eligible ships and credit their owners. The
 * first pass snapshots each living, unsuppressed ship whose owner has ActorResources into a
 * temporary Candidate list. The second pass chooses a claimer for each pickup: its existing claim
 * first, then its preferred owner while the initial claim is pending, then the nearest ship in
 * range. A claimed pickup moves toward its ship and, on collection, adds its value to the owner,
 * updates telemetry, queues an RPC to the owner's connection and is destroyed. Destruction and RPC
 * entity creation are recorded in the end-of-simulation command buffer, so they take effect when
 * that buffer plays back.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(PlayerSessionDeathSystem))]
    [UpdateAfter(typeof(ResourcePickupSpawnSystem))]
    [UpdateBefore(typeof(AsteroidSpawnerSystem))]
    public partial struct ResourcePickupSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system skips updates until a pickup, the balance config and the
            // end-of-simulation command buffer singleton all exist.
            state.RequireForUpdate<ResourcePickupTag>();
            state.RequireForUpdate<GameplayBalanceConfig>();
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();
        }

        public void OnUpdate(ref SystemState state)
        {
            GameplayBalanceConfig config = SystemAPI.GetSingleton<GameplayBalanceConfig>();
            // Clamping to zero keeps pickup movement from running backward and keeps lifetime from
            // growing.
            float deltaTime = math.max(0f, SystemAPI.Time.DeltaTime);
            EntityCommandBuffer ecb = SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>()
                .CreateCommandBuffer(state.WorldUnmanaged);
            // The resources and telemetry lookups are writable because collection updates them.
            // The other four pass true and are read-only.
            var resources = SystemAPI.GetComponentLookup<ActorResources>();
            var telemetry = SystemAPI.GetComponentLookup<PlayerSessionResourceTelemetry>();
            var connections = SystemAPI.GetComponentLookup<PlayerSessionConnection>(true);
            var sessionIds = SystemAPI.GetComponentLookup<PlayerSessionId>(true);
            var aiAgents = SystemAPI.GetComponentLookup<AiAgent>(true);
            var healths = SystemAPI.GetComponentLookup<Health>(true);

            // Living, unsuppressed ships whose owner keeps resources may attract pickups.
            var candidates = new NativeList<Candidate>(16, Allocator.Temp);
            foreach (var (transform, range, owner, ship) in SystemAPI
                         .Query<RefRO<LocalTransform>, RefRO<ShipResourcePickupRange>, RefRO<ActorOwner>>()
                         .WithNone<GameplaySuppressed>()
                         .WithEntityAccess())
            {
                Entity actor = owner.ValueRO.Value;
                // Requiring ActorResources on the owner here is what makes the later
                // resources[claimer.Owner] access valid. A ship with no Health component stays
                // eligible, because only a present Health at or below zero excludes it.
                if (actor == Entity.Null || !resources.HasComponent(actor) ||
                    (healths.TryGetComponent(ship, out Health health) && health.Current <= 0f))
                {
                    continue;
                }

                candidates.Add(new Candidate
                {
                    Owner = actor,
                    Ship = ship,
                    Connection = connections.TryGetComponent(actor, out PlayerSessionConnection connection) ? connection.Value : Entity.Null,
                    StableId = ResolveStableId(actor, sessionIds, aiAgents),
                    Position = transform.ValueRO.Position.xy,
                    AttractionRadius = math.max(0f, range.ValueRO.AttractionRadius),
                    CollectionRadius = math.max(0f, range.ValueRO.CollectionRadius)
                });
            }

            // The array is a view over the list's memory, so the list is disposed only after this
            // loop.
            NativeArray<Candidate> ships = candidates.AsArray();
            foreach (var (transform, target, pickup, lifetime, entity) in SystemAPI
                         .Query<RefRW<LocalTransform>, RefRW<ResourcePickupTarget>, RefRO<ResourcePickup>, RefRW<ResourcePickupLifetime>>()
                         .WithAll<ResourcePickupTag>()
                         .WithEntityAccess())
            {
                float2 position = transform.ValueRO.Position.xy;
                // An existing claim is kept without any distance check, so a claimed pickup
                // follows its ship even when it is outside the attraction radius or another ship
                // is nearer.
                int index = FindClaimedCandidate(target.ValueRO, ships);
                if (index < 0)
                {
                    index = FindNeutralCandidate(position, target.ValueRO, ships);
                }

                if (index < 0)
                {
                    // The claimer is gone or dead: the pickup is free again and starts to expire.
                    target.ValueRW.Owner = Entity.Null;
                    target.ValueRW.Ship = Entity.Null;
                    // Lifetime drains only while a pickup is unclaimed. For example, 0.01 seconds
                    // left minus a 0.02 delta gives -0.01, and the pickup is queued for
                    // destruction.
                    lifetime.ValueRW.RemainingSeconds -= deltaTime;
                    if (lifetime.ValueRO.RemainingSeconds <= 0f)
                    {
                        ecb.DestroyEntity(entity);
                    }

                    continue;
                }

                Candidate claimer = ships[index];
                target.ValueRW.Owner = claimer.Owner;
                target.ValueRW.Ship = claimer.Ship;
                // Clearing the flag on the first claim means a pickup that later loses its claimer
                // falls back to plain nearest-ship selection, not the preferred owner.
                target.ValueRW.InitialClaimPending = 0;

                // A claimed pickup flies toward its ship at the attraction speed and is collected
                // once inside the collection radius.
                float2 toShip = claimer.Position - position;
                float distance = math.length(toShip);
                float step = math.max(0f, config.ResourcePickupAttractionSpeed) * deltaTime;
                // Snapping when the ship is within one step avoids overshoot and a division by
                // zero distance. For example, speed 10 and delta 0.1 give a step of 1: at distance
                // 0.5 the pickup lands on the ship, and at distance 4 it moves 1 unit, leaving 3.
                float2 moved = distance <= step ? claimer.Position : position + toShip / distance * step;
                transform.ValueRW.Position = new float3(moved, transform.ValueRO.Position.z);
                // The collection test runs after the move, so a pickup can be collected in the
                // same update it arrives. Squared distances avoid a square root.
                if (math.distancesq(moved, claimer.Position) > claimer.CollectionRadius * claimer.CollectionRadius)
                {
                    continue;
                }

                int value = pickup.ValueRO.Value;
                ActorResources gained = resources[claimer.Owner];
                gained.Value = ResourcePickupMath.AddSaturated(gained.Value, value);
                resources[claimer.Owner] = gained;
                if (telemetry.TryGetComponent(claimer.Owner, out PlayerSessionResourceTelemetry record))
                {
                    // Telemetry adds only non-negative values. A negative value adds 0 here but is
                    // still passed to the resource total.
                    record.CollectedFromPickups += math.max(0, value);
                    telemetry[claimer.Owner] = record;
                }

                if (claimer.Connection != Entity.Null)
                {
                    // The RPC is a new entity carrying the payload plus a SendRpcCommandRequest
                    // aimed at the claimer's connection. The pickup's entity index is sent as the
                    // emitter id.
                    Entity rpc = ecb.CreateEntity();
                    ecb.AddComponent(rpc, new ResourcePickupCollectedRpc
                    {
                        Position = new float3(moved, transform.ValueRO.Position.z),
                        Value = value,
                        EmitterId = entity.Index
                    });
                    ecb.AddComponent(rpc, new SendRpcCommandRequest { TargetConnection = claimer.Connection });
                }

                // Although the entity persists until playback, this loop visits it only once per
                // update, so it cannot be collected twice.
                ecb.DestroyEntity(entity);
            }

            candidates.Dispose();
        }

        private static int FindClaimedCandidate(ResourcePickupTarget target, NativeArray<Candidate> candidates)
        {
            // A claim counts only when both owner and ship are set. Matching on both means a
            // different ship of the same owner does not inherit the claim. Returns -1 when nothing
            // matches.
            if (target.Owner == Entity.Null || target.Ship == Entity.Null)
            {
                return -1;
            }

            for (int i = 0; i < candidates.Length; i++)
            {
                // The scan is linear and returns the first match in candidate order.
                if (candidates[i].Owner == target.Owner && candidates[i].Ship == target.Ship)
                {
                    return i;
                }
            }

            return -1;
        }

        private static int FindNeutralCandidate(
            float2 pickupPosition,
            ResourcePickupTarget target,
            NativeArray<Candidate> candidates)
        {
            // While the initial claim is pending, the preferred owner wins outright, even if
            // another ship is nearer. A pickup exactly on the radius counts as in range.
            if (target.InitialClaimPending != 0 && target.PreferredOwner != Entity.Null)
            {
                // The first ship of the preferred owner inside its own attraction radius wins,
                // scanned in candidate order.
                for (int i = 0; i < candidates.Length; i++)
                {
                    Candidate candidate = candidates[i];
                    if (candidate.Owner == target.PreferredOwner && math.distancesq(pickupPosition, candidate.Position) <=
                        candidate.AttractionRadius * candidate.AttractionRadius)
                    {
                        return i;
                    }
                }
            }

            // Stays -1 when the list is empty or no ship is in range.
            int bestIndex = -1;
            // Each in-range ship is compared against the best so far by squared distance and
            // stable id through ResourcePickupMath.IsBetterCandidate. The starting values are the
            // largest a float and uint can hold.
            float bestDistanceSquared = float.MaxValue;
            uint bestStableId = uint.MaxValue;
            for (int i = 0; i < candidates.Length; i++)
            {
                Candidate candidate = candidates[i];
                float distanceSquared = math.distancesq(pickupPosition, candidate.Position);
                // Range is checked against each ship's own attraction radius, not a shared one.
                if (distanceSquared > candidate.AttractionRadius * candidate.AttractionRadius ||
                    !ResourcePickupMath.IsBetterCandidate(distanceSquared, candidate.StableId, bestDistanceSquared, bestStableId))
                {
                    continue;
                }

                bestIndex = i;
                bestDistanceSquared = distanceSquared;
                bestStableId = candidate.StableId;
            }

            return bestIndex;
        }

        private static uint ResolveStableId(
            Entity owner,
            ComponentLookup<PlayerSessionId> sessionIds,
            ComponentLookup<AiAgent> aiAgents)
        {
            // The precedence is a session id first, then an AI id, then the owner's entity index.
            if (sessionIds.TryGetComponent(owner, out PlayerSessionId sessionId))
            {
                return sessionId.Value;
            }

            if (aiAgents.TryGetComponent(owner, out AiAgent aiAgent))
            {
                // Sets the top bit, so AI id 7 gives 0x80000007.
                return 0x80000000u | aiAgent.StableId;
            }

            // -1073741824 is 0xC0000000, so index 5 gives 0xC0000005. A negative index is clamped
            // to 0.
            return unchecked((uint)(-1073741824 | math.max(0, owner.Index)));
        }

        /// <summary>
        /// One snapshot per eligible ship is taken once per update, before any pickup moves.
        /// </summary>
        private struct Candidate
        {
            public Entity Owner;
            public Entity Ship;
            public Entity Connection;
            /// <summary>
            /// Serves as the tiebreak input passed to IsBetterCandidate when choosing a neutral
            /// claimer.
            /// </summary>
            public uint StableId;
            public float2 Position;
            public float AttractionRadius;
            public float CollectionRadius;
        }
    }
}
