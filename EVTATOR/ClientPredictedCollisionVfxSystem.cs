/*
 * On the client's fixed-step simulation, after physics, this system schedules three chained jobs
 * each step that clear, collect and emit collision contacts into a ClientCollisionVfxEvent buffer
 * on the local connection entity. The system owns three persistent lists. Every job is given
 * contacts. The two History lists swap after scheduling, so each step's Current becomes the next
 * step's Previous. Nothing is scheduled until the client has a local connection with a positive
 * NetworkId.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(PhysicsSystemGroup))]
    public partial struct ClientPredictedCollisionVfxSystem : ISystem
    {
        private NativeList<Contact> contacts;
        private NativeList<History> previous;
        private NativeList<History> current;

        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CollisionResponseConfig>();
            state.RequireForUpdate<SimulationSingleton>();
            // The capacity of 64 is only a starting size, since NativeList grows as needed.
            // Persistent allocation keeps the lists alive across steps until OnDestroy.
            contacts = new NativeList<Contact>(64, Allocator.Persistent);
            previous = new NativeList<History>(64, Allocator.Persistent);
            current = new NativeList<History>(64, Allocator.Persistent);
        }

        public void OnDestroy(ref SystemState state)
        {
            // Scheduled jobs may still hold these lists, so the dependency chain is completed
            // before any Dispose.
            state.Dependency.Complete();
            if (contacts.IsCreated)
                contacts.Dispose();
            if (previous.IsCreated)
                previous.Dispose();
            if (current.IsCreated)
                current.Dispose();
        }

        public void OnUpdate(ref SystemState state)
        {
            if (!SystemAPI.TryGetSingletonEntity<LocalConnection>(out Entity connection) ||
                !state.EntityManager.HasComponent<NetworkId>(connection))
                return;

            int networkId = state.EntityManager.GetComponentData<NetworkId>(connection).Value;
            // An id of zero or below is treated as not yet usable, and the whole step is skipped.
            if (networkId <= 0)
                return;

            // The buffer is added here on the main thread because EntityManager.GetBuffer below
            // fails when the buffer is missing.
            if (!state.EntityManager.HasBuffer<ClientCollisionVfxEvent>(connection))
                state.EntityManager.AddBuffer<ClientCollisionVfxEvent>(connection);

            // Each Schedule takes the previous state.Dependency, so clear, collect and emit run
            // strictly in that order.
            state.Dependency = new ClearJob { Contacts = contacts, Current = current }.Schedule(state.Dependency);

            state.Dependency = new CollectJob
            {
                Contacts = contacts,
                NetworkId = networkId,
                Owners = SystemAPI.GetComponentLookup<GhostOwner>(true),
                Ships = SystemAPI.GetComponentLookup<ShipTag>(true),
                Categories = SystemAPI.GetComponentLookup<InteractionCategoryId>(true),
                Velocities = SystemAPI.GetComponentLookup<CollisionPreStepVelocity>(true)
            }.Schedule(SystemAPI.GetSingleton<SimulationSingleton>(), state.Dependency);

            state.Dependency = new EmitJob
            {
                Contacts = contacts,
                Previous = previous,
                Current = current,
                Config = SystemAPI.GetSingleton<CollisionResponseConfig>(),
                DeltaTime = state.WorldUnmanaged.Time.DeltaTime,
                Masses = SystemAPI.GetComponentLookup<CollisionMass>(true),
                Transforms = SystemAPI.GetComponentLookup<LocalTransform>(true),
                Radii = SystemAPI.GetComponentLookup<CollisionRadius>(true),
                Ghosts = SystemAPI.GetComponentLookup<GhostInstance>(true),
                Events = state.EntityManager.GetBuffer<ClientCollisionVfxEvent>(connection)
            }.Schedule(state.Dependency);

            // Only the list handles swap here, and the jobs already scheduled keep the containers
            // they were given. On the next step, the list just written as Current is passed as
            // Previous, and the older list is reused as Current.
            NativeList<History> recycled = current;
            current = previous;
            previous = recycled;
        }

        internal struct Contact : System.IComparable<Contact>
        {
            public Entity First;
            public Entity Second;
            public float3 Normal;
            public float Speed;
            public float ClosingSpeed;

            /// <summary>
            /// Orders by First and then Second, each by Index and then Version. For example, (3:1,
            /// 7:2) sorts before (3:1, 9:1) because the Second indices 7 and 9 differ.
            /// </summary>
            public int CompareTo(Contact other)
            {
                int comparison = First.Index != other.First.Index
                    ? First.Index.CompareTo(other.First.Index)
                    : First.Version.CompareTo(other.First.Version);
                return comparison != 0
                    ? comparison
                    : Second.Index == other.Second.Index
                        ? Second.Version.CompareTo(other.Second.Version)
                        : Second.Index.CompareTo(other.Second.Index);
            }
        }

        internal struct History
        {
            public Contact Contact;
            public float SinceVfx;
            public float Budget;
        }
    }
}
