/*
 * Server-only fixed-step collision handling and the relay of collision effects to nearby clients.
 * CollisionSystem runs after physics and chains three jobs over persistent lists: ClearJob, then
 * CollectJob over the simulation singleton, then DamageJob, which writes into the DamageEvent and
 * CollisionVfxEvent singleton buffers. Later in the same frame, CollisionVfxNotificationSystem
 * waits for those jobs, turns buffered VFX events into RPCs for connections whose viewed entity
 * lies close enough, and then empties the buffer.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using Unity.NetCode;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(PhysicsSystemGroup))]
    public partial struct CollisionSystem : ISystem
    {
        /// <summary>
        /// Filled and consumed inside this tick's job chain; the same handle is reused every
        /// update.
        /// </summary>
        private NativeList<ContactPair> pairs;
        /// <summary>
        /// previous and current hold per-pair history and swap roles each update, so last tick's
        /// records stay readable while this tick's are written.
        /// </summary>
        private NativeList<ContactHistory> previous;
        private NativeList<ContactHistory> current;

        internal struct ContactPair : System.IComparable<ContactPair>
        {
            public Entity First;
            public Entity Second;
            public float3 Normal;
            public float ClosingSpeed;
            public float RelativeSpeed;
            /// <summary>
            /// Orders by Index, then by Version, so (Index 3, Version 1) comes before (Index 3,
            /// Version 2) and both come before any Index 4.
            /// </summary>
            public static int CompareEntity(Entity a, Entity b) => a.Index == b.Index ? a.Version.CompareTo(b.Version) : a.Index.CompareTo(b.Index);
            /// <summary>
            /// Sorting by First and then Second puts equal ordered pairs next to each other.
            /// </summary>
            public int CompareTo(ContactPair other)
            {
                int value = CompareEntity(First, other.First);
                return value == 0 ? CompareEntity(Second, other.Second) : value;
            }
        }

        /// <summary>
        /// Per-pair record carried from one tick to the next through the previous and current
        /// lists.
        /// </summary>
        internal struct ContactHistory
        {
            public ContactPair Pair;
            public float SinceVfx;
            public float ParticleBudget;
        }

        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CombatEventStreamTag>();
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<CollisionResponseConfig>();
            state.RequireForUpdate<SimulationSingleton>();
            pairs = new NativeList<ContactPair>(128, Allocator.Persistent);
            previous = new NativeList<ContactHistory>(128, Allocator.Persistent);
            current = new NativeList<ContactHistory>(128, Allocator.Persistent);
        }
        public void OnDestroy(ref SystemState state)
        {
            // Scheduled jobs may still hold these lists, so they must finish before disposal.
            state.Dependency.Complete();
            if (pairs.IsCreated) pairs.Dispose();
            if (previous.IsCreated) previous.Dispose();
            if (current.IsCreated) current.Dispose();
        }

        public void OnUpdate(ref SystemState state)
        {
            // Every job receives the same pairs and current handles, and each is chained on
            // state.Dependency, so the three run strictly in order.
            state.Dependency = new ClearJob { Pairs = pairs, Current = current }.Schedule(state.Dependency);
            var velocities = SystemAPI.GetComponentLookup<CollisionPreStepVelocity>(true);
            state.Dependency = new CollectJob
            {
                Pairs = pairs,
                Velocities = velocities
            }.Schedule(SystemAPI.GetSingleton<SimulationSingleton>(), state.Dependency);
            state.Dependency = new DamageJob
            {
                Pairs = pairs,
                Previous = previous,
                Current = current,
                Config = SystemAPI.GetSingleton<CollisionResponseConfig>(),
                DeltaTime = state.WorldUnmanaged.Time.DeltaTime,
                Rules = SystemAPI.GetSingleton<InteractionRulesConfig>(),
                Teams = SystemAPI.GetComponentLookup<TeamId>(true),
                Categories = SystemAPI.GetComponentLookup<InteractionCategoryId>(true),
                Terminal = SystemAPI.GetComponentLookup<ShipTerminalState>(true),
                Damage = SystemAPI.GetComponentLookup<CollisionDamage>(true),
                Masses = SystemAPI.GetComponentLookup<CollisionMass>(true),
                Transforms = SystemAPI.GetComponentLookup<LocalTransform>(true),
                Radii = SystemAPI.GetComponentLookup<CollisionRadius>(true),
                Events = SystemAPI.GetSingletonBuffer<DamageEvent>(false),
                VfxEvents = SystemAPI.GetSingletonBuffer<CollisionVfxEvent>(false)
            }.Schedule(state.Dependency);
            // The jobs already hold their own copies of the list handles, so this swap only
            // changes the roles for the next update: this tick's current becomes next tick's
            // previous.
            var swap = current; current = previous; previous = swap;
        }
    }

    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(FixedStepSimulationSystemGroup))]
    public partial struct CollisionVfxNotificationSystem : ISystem
    {
        /// <summary>
        /// count rises with every event index, so only the first 32 buffered events are considered
        /// each tick; the clear below discards the rest.
        /// </summary>
        private const int MaxEventsPerTick = 32;
        /// <summary>
        /// Per-connection limit within one tick, tracked in counts by the connection's index.
        /// </summary>
        private const int MaxEventsPerConnection = 8;
        private EntityQuery connections;
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CombatEventStreamTag>();
            connections = state.GetEntityQuery(
                ComponentType.ReadOnly<NetworkId>(), ComponentType.ReadOnly<NetworkStreamInGame>(), ComponentType.ReadOnly<CommandTarget>());
        }
        public void OnUpdate(ref SystemState state)
        {
            // DamageJob writes the VFX buffer on a worker thread, so it must finish before the
            // main thread reads that buffer.
            state.Dependency.Complete();
            var eventBuffer = SystemAPI.GetSingletonBuffer<CollisionVfxEvent>(false);
            if (eventBuffer.IsEmpty) return;
            // Copied out because each CreateEntity below is a structural change that invalidates
            // the buffer handle.
            var events = eventBuffer.ToNativeArray(Allocator.Temp);
            var manager = state.EntityManager;
            var clients = connections.ToEntityArray(Allocator.Temp);
            try
            {
                var counts = new NativeArray<int>(clients.Length, Allocator.Temp);
                int count = 0;
                for (int e = 0; e < events.Length && count < MaxEventsPerTick; e++, count++)
                {
                    var ev = events[e];
                    var rpc = new CollisionVfxRpc
                    {
                        Position = ev.Position,
                        Normal = ev.Normal,
                        ParticleCount = ev.ParticleCount,
                        FirstGhostId = GetGhostId(manager, ev.First),
                        SecondGhostId = GetGhostId(manager, ev.Second)
                    };
                    for (int c = 0; c < clients.Length; c++)
                    {
                        if (counts[c] >= MaxEventsPerConnection) continue;
                        var client = clients[c];
                        var view = manager.GetComponentData<CommandTarget>(client).targetEntity;
                        // Connections with no usable viewed entity receive nothing, and they do
                        // not use up their per-connection budget.
                        if (view == Entity.Null || !manager.Exists(view) || !manager.HasComponent<LocalTransform>(view) || !manager.HasComponent<ShipViewSize>(view)) continue;
                        // With a view size of 3, radius = 3*2+4 = 10. Sizes below 1 are raised to
                        // 1, which gives a minimum of 6.
                        float radius = math.max(1f, manager.GetComponentData<ShipViewSize>(view).Value) * 2f + 4f;
                        var position = manager.GetComponentData<LocalTransform>(view).Position;
                        // Only x and y are compared, and both sides are squared, so no square root
                        // is needed.
                        if (math.distancesq(position.xy, ev.Position.xy) > radius * radius) continue;
                        var request = manager.CreateEntity(typeof(CollisionVfxRpc), typeof(SendRpcCommandRequest));
                        manager.SetComponentData(request, rpc);
                        manager.SetComponentData(request, new SendRpcCommandRequest { TargetConnection = client });
                        counts[c]++;
                    }
                }
                // The buffer is fetched again because the earlier handle is invalid after the
                // entity creations.
                SystemAPI.GetSingletonBuffer<CollisionVfxEvent>(false).Clear();
                counts.Dispose();
            }
            finally
            {
                clients.Dispose();
            }
        }
        /// <summary>
        /// Returns 0 when the entity no longer exists or carries no GhostInstance.
        /// </summary>
        private static int GetGhostId(EntityManager manager, Entity entity) => manager.Exists(entity) && manager.HasComponent<GhostInstance>(entity) ? manager.GetComponentData<GhostInstance>(entity).ghostId : 0;
    }
}
