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
            float bestDistanceSquared = float.MaxValue;
            uint bestStableId = uint.MaxValue;
            for (int i = 0; i < candidates.Length; i++)
            {
                Candidate candidate = candidates[i];
                float distanceSquared = math.distancesq(pickupPosition, candidate.Position);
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

        private struct Candidate
        {
            public Entity Owner;
            public Entity Ship;
            public Entity Connection;
            public uint StableId;
            public float2 Position;
            public float AttractionRadius;
            public float CollectionRadius;
        }
    }
}
