// Part of the Unity stand-in: Unity.NetCode in-process transport: links between worlds, RPCs, inputs and ghost mirroring (see README, stubs/).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;
using Unity.Networking.Transport;

namespace Unity.NetCode
{
    /// <summary>
    /// The netcode state of one world. Worlds of one process connect through a registry of listening ports:
    /// there is no socket. Each link joins a client connection entity and a server connection entity.
    /// </summary>
    internal sealed class NetWorld
    {
        internal const int MaxRpcSize = 1400;
        internal const int CommandBufferLength = 64;
        const int NetCodeProtocolVersion = 1;
        const int ConnectAttemptSeconds = 5;

        static readonly ConditionalWeakTable<World, NetWorld> s_ByWorld = new ConditionalWeakTable<World, NetWorld>();
        static readonly Dictionary<ushort, NetWorld> s_Listeners = new Dictionary<ushort, NetWorld>();
        static readonly Dictionary<GhostType, int> s_GhostTypeIndex = new Dictionary<GhostType, int>();
        static int s_NextLinkId = 1;

        internal readonly World World;
        internal NetworkDriverStore DriverStore;
        internal readonly HashSet<Type> SerializedRpcTypes = new HashSet<Type>();
        internal readonly Dictionary<Type, (Type userParams, Delegate action)> SmoothingActions = new Dictionary<Type, (Type, Delegate)>();

        readonly List<Link> m_Links = new List<Link>();
        readonly Queue<(Link link, RpcMessage message)> m_Inbox = new Queue<(Link, RpcMessage)>();
        readonly Dictionary<int, Entity> m_Ghosts = new Dictionary<int, Entity>();
        int m_NextNetworkId = 1;
        int m_NextGhostId = 1;
        NetworkTick m_Tick;
        int m_AppliedSnapshot;

        NetWorld(World world)
        {
            World = world;
        }

        internal static NetWorld Get(World world) => s_ByWorld.GetValue(world, w => new NetWorld(w));

        bool IsServer => World.IsServer();
        EntityManager Manager => World.EntityManager;
        EntityStore Store => World.m_Store;

        sealed class Link
        {
            internal int Id;
            internal NetWorld Client;
            internal NetWorld Server;
            internal Entity ClientConnection;
            internal Entity ServerConnection;
            internal NetworkEndpoint Endpoint;
            internal int NetworkId;
            internal int Attempts;
            internal bool Accepted;
            internal bool Closed;
            internal NetworkStreamDisconnectReason ClientReason;
            internal NetworkStreamDisconnectReason ServerReason;
            internal readonly List<RpcMessage> PendingToServer = new List<RpcMessage>();
            internal readonly Dictionary<Type, object> Inputs = new Dictionary<Type, object>();
            internal readonly Dictionary<Type, List<byte[]>> Commands = new Dictionary<Type, List<byte[]>>();
            internal Snapshot Snapshot;
            // The round trip: the client acknowledges the snapshot it applies; the server measures the time since it sent it.
            internal int AckedVersion, MeasuredVersion;
            internal float EstimatedRtt, DeviationRtt;

            internal Entity ConnectionOf(NetWorld side) => side == Server ? ServerConnection : ClientConnection;
            internal NetWorld Peer(NetWorld side) => side == Server ? Client : Server;
        }

        sealed class Snapshot
        {
            internal int Version;
            internal long SentAt;
            internal int Bytes;
            internal readonly List<GhostState> Ghosts = new List<GhostState>();
            internal readonly Dictionary<Entity, int> GhostIdOf = new Dictionary<Entity, int>();
        }

        sealed class GhostState
        {
            internal int GhostId;
            internal GhostType Type;
            internal int TypeIndex;
            internal NetworkTick SpawnTick;
            internal int Owner;
            internal readonly List<(int child, Type type, object value, bool enabled)> Components = new List<(int, Type, object, bool)>();
        }

        // ---- singletons ----

        internal void CreateSingletons()
        {
            var entity = Manager.CreateEntity();
            Manager.AddComponentData(entity, new NetworkStreamDriver { m_Net = this });
            Manager.AddComponentData(entity, new NetDebug());
            Manager.AddComponentData(entity, new NetworkTime());
            Manager.AddComponentData(entity, new NetworkProtocolVersion
            {
                NetCodeVersion = NetCodeProtocolVersion,
                GameVersion = 0,
                RpcCollectionVersion = s_RpcCollectionVersion.Value,
                ComponentCollectionVersion = s_ComponentCollectionVersion.Value,
            });
            if (!IsServer)
                Manager.AddComponentData(entity, new GhostPredictionSmoothing { m_Net = this });
        }

        internal void CreateGhostCollection()
        {
            var entity = Manager.CreateEntity();
            Manager.AddComponentData(entity, new GhostCollection { GhostTypeToColletionIndex = new NativeHashMap<GhostType, int>(16, Allocator.Persistent) });
        }

        /// <summary>Adds the world's ghost prefabs to its collection (ghost type indices are shared by the process's worlds).</summary>
        internal void RefreshGhostCollection()
        {
            using var collectionQuery = Manager.CreateEntityQuery(ComponentType.ReadOnly<GhostCollection>());
            if (collectionQuery.IsEmpty)
                return;
            var collection = collectionQuery.GetSingleton<GhostCollection>();
            foreach (var (type, _) in GhostPrefabs())
                collection.GhostTypeToColletionIndex.TryAdd(type, GhostTypeIndex(type));
        }

        internal void CreateReceiveSingletons()
        {
            var entity = Manager.CreateEntity();
            Manager.AddComponentData(entity, new SpawnedGhostEntityMap { Value = new NativeParallelHashMap<SpawnedGhost, Entity>(64, Allocator.Persistent) });
        }

        internal void CreateSwitchingQueues()
        {
            var entity = Manager.CreateEntity();
            Manager.AddComponentData(entity, new GhostPredictionSwitchingQueues
            {
                ConvertToInterpolatedQueue = new NativeQueue<ConvertPredictionEntry>(Allocator.Persistent),
                ConvertToPredictedQueue = new NativeQueue<ConvertPredictionEntry>(Allocator.Persistent),
            });
        }

        internal void DisposeSwitchingQueues()
        {
            if (!World.IsCreated)
                return;
            using var query = Manager.CreateEntityQuery(ComponentType.ReadOnly<GhostPredictionSwitchingQueues>());
            if (query.IsEmpty)
                return;
            var queues = query.GetSingleton<GhostPredictionSwitchingQueues>();
            queues.ConvertToInterpolatedQueue.Dispose();
            queues.ConvertToPredictedQueue.Dispose();
        }

        // ---- listening and connecting ----

        internal bool Listen(NetworkEndpoint endpoint)
        {
            if (!IsServer || !endpoint.IsValid)
                return false;
            if (s_Listeners.TryGetValue(endpoint.Port, out var holder) && holder != this && holder.World.IsCreated)
                return false;
            s_Listeners[endpoint.Port] = this;
            return true;
        }

        internal Entity Connect(NetworkEndpoint endpoint, Entity entity)
        {
            if (entity == Entity.Null || !Manager.Exists(entity))
                entity = Manager.CreateEntity();
            var link = new Link { Id = s_NextLinkId++, Client = this, ClientConnection = entity, Endpoint = endpoint };
            Manager.AddComponentData(entity, new NetworkStreamConnection { LinkId = link.Id, CurrentState = ConnectionState.State.Connecting });
            m_Links.Add(link);
            return entity;
        }

        internal void ResetDriverStore(ref NetworkDriverStore driverStore)
        {
            DriverStore = driverStore;
            driverStore = default;
        }

        internal NetworkEndpoint RemoteEndPoint(NetworkStreamConnection connection)
        {
            var link = m_Links.FirstOrDefault(l => l.Id == connection.LinkId);
            if (link == null)
                return default;
            // The in-process client has no address of its own: it is shown as a loopback port per link.
            return connection.ServerSide ? NetworkEndpoint.LoopbackIpv4.WithPort((ushort)(49152 + link.Id % 16384)) : link.Endpoint;
        }

        // ---- the tick: time, connections ----

        internal void BeginTick()
        {
            if (m_Tick.IsValid)
                m_Tick.Increment();
            else
                m_Tick = new NetworkTick(1);
            using (var timeQuery = Manager.CreateEntityQuery(ComponentType.ReadWrite<NetworkTime>()))
            {
                if (!timeQuery.IsEmpty)
                {
                    var entity = timeQuery.GetSingletonEntity();
                    // NetworkTime is rewritten each tick with a full tick fraction and with every
                    // tick marked as the first full prediction. The link never rolls back or
                    // resimulates, so nothing here clears that flag, unlike Unity, where
                    // resimulated ticks report false.
                    Manager.SetComponentData(entity, new NetworkTime { m_ServerTick = m_Tick, m_ServerTickFraction = 1f, m_FirstTimeFullyPredicting = true });
                }
            }

            foreach (var link in m_Links.ToArray())
                UpdateLink(link);
        }

        void UpdateLink(Link link)
        {
            var own = link.ConnectionOf(this);
            var peer = link.Peer(this);
            if (!link.Closed)
            {
                if (!Manager.Exists(own))
                    Close(link, NetworkStreamDisconnectReason.ConnectionClose, false);
                else if (Manager.HasComponent<NetworkStreamRequestDisconnect>(own))
                    Close(link, Manager.GetComponentData<NetworkStreamRequestDisconnect>(own).Reason, true);
                else if (peer != null && !peer.World.IsCreated)
                    Close(link, NetworkStreamDisconnectReason.Timeout, false, NetworkStreamDisconnectReason.Timeout);
                else if (!link.Accepted && this == link.Client)
                    TryAccept(link);
            }
            if (link.Closed)
            {
                Finish(link, own, this == link.Server ? link.ServerReason : link.ClientReason);
                return;
            }
            if (this == link.Server && link.Snapshot != null && link.AckedVersion == link.Snapshot.Version && link.MeasuredVersion != link.AckedVersion)
                MeasureRoundTrip(link, own);
            if (Manager.HasComponent<ConnectionState>(own))
            {
                var state = Manager.GetComponentData<ConnectionState>(own);
                state.CurrentState = Manager.GetComponentData<NetworkStreamConnection>(own).CurrentState;
                state.NetworkId = link.NetworkId;
                Manager.SetComponentData(own, state);
            }
        }

        void TryAccept(Link link)
        {
            if (s_Listeners.TryGetValue(link.Endpoint.Port, out var server) && server.World.IsCreated && server != this)
            {
                server.Accept(link);
                return;
            }
            link.Attempts++;
            if (link.Attempts > ConnectAttemptSeconds * TickRate().SimulationTickRate)
                Close(link, NetworkStreamDisconnectReason.MaxConnectionAttempts, false, NetworkStreamDisconnectReason.MaxConnectionAttempts);
        }

        /// <summary>Server side of a connection: a connection entity with the next network id; then the client's side is completed.</summary>
        void Accept(Link link)
        {
            link.Server = this;
            link.NetworkId = m_NextNetworkId++;
            link.Accepted = true;
            var entity = Manager.CreateEntity();
            Manager.AddComponentData(entity, new NetworkStreamConnection { LinkId = link.Id, ServerSide = true, CurrentState = ConnectionState.State.Connected });
            Manager.AddComponentData(entity, new NetworkId { Value = link.NetworkId });
            Manager.AddComponentData(entity, new NetworkSnapshotAck());
            Manager.AddComponentData(entity, new CommandTarget());
            link.ServerConnection = entity;
            m_Links.Add(link);

            var client = link.Client;
            var clientManager = client.Manager;
            var own = link.ClientConnection;
            clientManager.SetComponentData(own, new NetworkStreamConnection { LinkId = link.Id, CurrentState = ConnectionState.State.Connected });
            clientManager.AddComponentData(own, new NetworkId { Value = link.NetworkId });
            clientManager.AddComponentData(own, new NetworkSnapshotAck());
            clientManager.AddComponentData(own, new CommandTarget());
            clientManager.AddComponentData(own, new LocalConnection());
            client.m_Tick = m_Tick;
            var rate = TickRate();
            using (var rateQuery = clientManager.CreateEntityQuery(ComponentType.ReadWrite<ClientServerTickRate>()))
            {
                if (rateQuery.IsEmpty)
                    clientManager.AddComponentData(clientManager.CreateEntity(), rate);
                else
                    clientManager.SetComponentData(rateQuery.GetSingletonEntity(), rate);
            }
            foreach (var message in link.PendingToServer)
                Deliver(link, this, message);
            link.PendingToServer.Clear();
        }

        /// <summary>Closes the link: this side with its reason, the peer with ClosedByRemote (or the given reason).</summary>
        void Close(Link link, NetworkStreamDisconnectReason reason, bool requested, NetworkStreamDisconnectReason peerReason = NetworkStreamDisconnectReason.ClosedByRemote)
        {
            link.Closed = true;
            if (this == link.Server)
            {
                link.ServerReason = reason;
                link.ClientReason = peerReason;
            }
            else
            {
                link.ClientReason = reason;
                link.ServerReason = peerReason;
            }
        }

        /// <summary>This side's end of a closed link: ConnectionState tells the reason, the connection entity goes.</summary>
        void Finish(Link link, Entity own, NetworkStreamDisconnectReason reason)
        {
            m_Links.Remove(link);
            if (!Manager.Exists(own) || !Manager.HasComponent<NetworkStreamConnection>(own))
                return;
            if (Manager.HasComponent<ConnectionState>(own))
                Manager.SetComponentData(own, new ConnectionState { CurrentState = ConnectionState.State.Disconnected, DisconnectReason = reason, NetworkId = link.NetworkId });
            Manager.DestroyEntity(own);
        }

        /// <summary>
        /// Server: the client's acknowledgement of the last snapshot arrived; the time since it was sent (ms) joins the
        /// connection's EstimatedRTT and DeviationRTT, exponential averages as TCP keeps them (RFC 6298).
        /// </summary>
        void MeasureRoundTrip(Link link, Entity own)
        {
            float sample = (float)Stopwatch.GetElapsedTime(link.Snapshot.SentAt).TotalMilliseconds;
            bool first = link.MeasuredVersion == 0;
            link.MeasuredVersion = link.AckedVersion;
            link.DeviationRtt = first ? sample / 2f : 0.75f * link.DeviationRtt + 0.25f * Math.Abs(sample - link.EstimatedRtt);
            link.EstimatedRtt = first ? sample : 0.875f * link.EstimatedRtt + 0.125f * sample;
            SetRoundTrip(link, own);
        }

        /// <summary>Writes the link's round-trip figures on this side's connection.</summary>
        void SetRoundTrip(Link link, Entity own)
        {
            var ack = Manager.GetComponentData<NetworkSnapshotAck>(own);
            ack.EstimatedRTT = link.EstimatedRtt;
            ack.DeviationRTT = link.DeviationRtt;
            Manager.SetComponentData(own, ack);
        }

        ClientServerTickRate TickRate()
        {
            var rate = default(ClientServerTickRate);
            using (var query = Manager.CreateEntityQuery(ComponentType.ReadOnly<ClientServerTickRate>()))
            {
                if (!query.IsEmpty)
                    rate = query.GetSingleton<ClientServerTickRate>();
            }
            rate.ResolveDefaults();
            return rate;
        }

        IEnumerable<Link> LiveLinks() => m_Links.Where(l => l.Accepted && !l.Closed);

        Link ClientLink() => m_Links.FirstOrDefault(l => l.Client == this && !l.Closed);

        // ---- RPCs ----

        internal void SendRpc(Entity target, RpcMessage message)
        {
            var links = target == Entity.Null
                ? m_Links.Where(l => !l.Closed && (l.Accepted || l.Client == this)).ToList()
                : m_Links.Where(l => !l.Closed && l.ConnectionOf(this) == target).ToList();
            if (links.Count == 0 && target != Entity.Null)
                UnityEngine.Debug.LogWarning($"[{World.Name}] {message.RpcType.Name} is not sent: {target} is not a live connection.");
            foreach (var link in links)
            {
                if (!link.Accepted)
                    link.PendingToServer.Add(message);
                else
                    Deliver(link, link.Peer(this), message);
            }
        }

        void Deliver(Link link, NetWorld receiver, RpcMessage message)
        {
            Count(link.Peer(receiver), receiver, message.Payload?.Length ?? 0);
            receiver.m_Inbox.Enqueue((link, message));
        }

        /// <summary>Adds the bytes a link carries (RPC payloads, snapshots, inputs and commands) to the first driver's counters of each side.</summary>
        static void Count(NetWorld sender, NetWorld receiver, int bytes)
        {
            if (sender.DriverStore.IsCreated && sender.DriverStore.m_Drivers.Length > 0)
                sender.DriverStore.m_Drivers[0].m_Counters.Tx += (ulong)bytes;
            if (receiver.DriverStore.IsCreated && receiver.DriverStore.m_Drivers.Length > 0)
                receiver.DriverStore.m_Drivers[0].m_Counters.Rx += (ulong)bytes;
        }

        static readonly Dictionary<Type, int> s_Sizes = new Dictionary<Type, int>();

        /// <summary>
        /// The bytes of a component value the link copies: its [GhostField]s (all of it when it marks none, as the transform,
        /// the velocity and inputs), times a buffer's elements; nothing for a tag.
        /// </summary>
        static int SizeOf(Type type, object value)
        {
            var info = ComponentTypeInfo.Get(type);
            if (info.IsZeroSized)
                return 0;
            int size;
            lock (s_Sizes)
            {
                if (!s_Sizes.TryGetValue(type, out size))
                {
                    var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(f => f.GetCustomAttribute<GhostFieldAttribute>() != null).Select(f => f.FieldType).ToList();
                    // The size is the raw unmanaged size of the ghost fields, or of the whole
                    // struct. This stub applies none of the quantization or delta compression that
                    // Unity uses when it serializes snapshots, so the byte counters follow struct
                    // layout rather than wire encoding.
                    s_Sizes[type] = size = fields.Count == 0 ? UnmanagedSize(type) : fields.Sum(UnmanagedSize);
                }
            }
            return info.IsBuffer ? size * (int)value.GetType().GetField("Length").GetValue(value) : size;
        }

        static int UnmanagedSize(Type type) => (int)typeof(Unsafe).GetMethod(nameof(Unsafe.SizeOf)).MakeGenericMethod(type).Invoke(null, null);

        /// <summary>Executes the received RPCs: the serializer's execute function, or a copy of the components.</summary>
        internal void ReceiveRpcs()
        {
            while (m_Inbox.Count > 0)
            {
                var (link, message) = m_Inbox.Dequeue();
                var connection = link.ConnectionOf(this);
                if (link.Closed || !Manager.Exists(connection))
                    continue;
                if (message.Execute != null)
                {
                    var parameters = new RpcExecutor.Parameters
                    {
                        Reader = new DataStreamReader(new NativeArray<byte>(message.Payload, Allocator.Temp)),
                        Connection = connection,
                        EntityManager = Manager,
                    };
                    message.Execute(ref parameters);
                    continue;
                }
                var entity = Manager.CreateEntity();
                foreach (var (type, value) in message.Components)
                    SetBoxed(entity, type, value);
                Manager.AddComponentData(entity, new ReceiveRpcCommandRequest { SourceConnection = connection });
            }
        }

        /// <summary>Sends the pending RPC entities that no request system (serializer) covers, as copies of their components.</summary>
        internal void SendUnserializedRpcs()
        {
            using var query = Manager.CreateEntityQuery(ComponentType.ReadOnly<SendRpcCommandRequest>());
            using var entities = query.ToEntityArray(Allocator.Temp);
            foreach (var entity in entities)
            {
                var components = Store.ColumnsOf(entity.Index)
                    .Where(c => c.Info.Type != typeof(SendRpcCommandRequest) && !c.Info.IsBuffer && !c.Info.IsShared && !c.Info.IsManaged)
                    .Select(c => (c.Info.Type, c.GetBoxed(entity.Index)))
                    .ToArray();
                if (components.Any(c => SerializedRpcTypes.Contains(c.Item1)))
                    continue;
                var rpcType = components.Select(c => c.Item1).FirstOrDefault(t => typeof(IRpcCommand).IsAssignableFrom(t)) ?? components.FirstOrDefault().Item1;
                var target = Manager.GetComponentData<SendRpcCommandRequest>(entity).TargetConnection;
                SendRpc(target, new RpcMessage { RpcType = rpcType ?? typeof(SendRpcCommandRequest), Components = components });
                Manager.DestroyEntity(entity);
            }
        }

        /// <summary>A copy of a buffer's contents (the store's BufferData of T), its entities mapped when a map is given.</summary>
        static object CloneBuffer(object buffer, Func<Entity, Entity> map) =>
            buffer.GetType().GetMethod("Clone").Invoke(buffer, new object[] { map });

        void SetBoxed(Entity entity, Type type, object value)
        {
            var info = ComponentTypeInfo.Get(type);
            Store.Add(entity, info);
            if (!info.IsZeroSized)
                Store.GetColumn(info, true).SetBoxed(entity.Index, value);
        }

        // ---- inputs and commands ----

        internal bool HasInGameCommandTarget()
        {
            var link = ClientLink();
            return link != null && link.Accepted && Manager.HasComponent<NetworkStreamInGame>(link.ClientConnection) && CommandTargetOf(link) != Entity.Null;
        }

        internal bool IsLocalCommandTarget(Entity entity)
        {
            var link = ClientLink();
            return link != null && link.Accepted && CommandTargetOf(link) == entity;
        }

        /// <summary>The client's command target: its connection's CommandTarget, else its own ghost that has an input component.</summary>
        Entity CommandTargetOf(Link link)
        {
            var target = Manager.GetComponentData<CommandTarget>(link.ClientConnection).targetEntity;
            if (target != Entity.Null && Manager.Exists(target))
                return target;
            foreach (var column in Store.ColumnList)
            {
                if (!typeof(IInputComponentData).IsAssignableFrom(column.Info.Type))
                    continue;
                for (int i = 0; i < column.Has.Length; i++)
                {
                    if (!column.Has[i])
                        continue;
                    var entity = Store.EntityAt(i);
                    if (Manager.Exists(entity) && !Manager.HasComponent<Prefab>(entity) && Manager.HasComponent<GhostOwner>(entity)
                        && Manager.GetComponentData<GhostOwner>(entity).NetworkId == link.NetworkId)
                        return entity;
                }
            }
            return Entity.Null;
        }

        internal void SendCommand(Type type, byte[] payload)
        {
            var link = ClientLink();
            if (link == null || !link.Accepted)
                return;
            if (!link.Commands.TryGetValue(type, out var list))
                link.Commands[type] = list = new List<byte[]>();
            list.Add(payload);
            Count(this, link.Server, payload.Length);
        }

        internal List<byte[]> TakeCommands(Entity connection, Type type)
        {
            var link = m_Links.FirstOrDefault(l => l.ServerConnection == connection && !l.Closed);
            if (link == null || !link.Commands.TryGetValue(type, out var list))
                return new List<byte[]>();
            link.Commands.Remove(type);
            return list;
        }

        /// <summary>Client: the input components of the command target go to the server for this tick.</summary>
        internal void SendInputs()
        {
            if (!HasInGameCommandTarget())
                return;
            var link = ClientLink();
            var target = CommandTargetOf(link);
            link.Inputs.Clear();
            foreach (var column in Store.ColumnsOf(target.Index))
                if (typeof(IInputComponentData).IsAssignableFrom(column.Info.Type))
                    link.Inputs[column.Info.Type] = column.GetBoxed(target.Index);
            // Only the current tick's input values are counted and handed over. No redundant
            // history of earlier ticks travels with them, unlike Unity's command packets, which
            // repeat recent ticks to survive loss.
            Count(this, link.Server, link.Inputs.Sum(input => SizeOf(input.Key, input.Value)));
        }

        /// <summary>Server: the inputs received this tick are written to each connection's command target.</summary>
        internal void ApplyInputs()
        {
            foreach (var link in LiveLinks())
            {
                if (link.Server != this || link.Inputs.Count == 0 || !Manager.Exists(link.ServerConnection))
                    continue;
                var target = Manager.GetComponentData<CommandTarget>(link.ServerConnection).targetEntity;
                if (target != Entity.Null && Manager.Exists(target))
                {
                    foreach (var (type, value) in link.Inputs)
                        if (Store.Has(target, ComponentTypeInfo.Get(type)))
                            Store.GetColumn(type, true).SetBoxed(target.Index, value);
                }
                link.Inputs.Clear();
            }
        }

        // ---- ghosts ----

        static int GhostTypeIndex(GhostType type)
        {
            lock (s_GhostTypeIndex)
            {
                if (!s_GhostTypeIndex.TryGetValue(type, out int index))
                    s_GhostTypeIndex[type] = index = s_GhostTypeIndex.Count;
                return index;
            }
        }

        /// <summary>The ghost prefabs of the world: prefab entities with a GhostType.</summary>
        List<(GhostType type, Entity prefab)> GhostPrefabs()
        {
            var result = new List<(GhostType, Entity)>();
            var column = Store.GetColumn(typeof(GhostType), false);
            if (column == null)
                return result;
            for (int i = 0; i < column.Has.Length; i++)
            {
                if (!column.Has[i])
                    continue;
                var entity = Store.EntityAt(i);
                if (Manager.Exists(entity) && Manager.HasComponent<Prefab>(entity))
                    result.Add((Manager.GetComponentData<GhostType>(entity), entity));
            }
            return result;
        }

        static readonly Dictionary<Type, GhostComponentAttribute> s_Replicated = new Dictionary<Type, GhostComponentAttribute>();

        /// <summary>Components with [GhostField]s or [GhostComponent] are replicated, and the transform and velocity, as NetCode's default variants do.</summary>
        static bool IsReplicated(Type type) => Replication(type) != null;

        static GhostComponentAttribute Replication(Type type)
        {
            lock (s_Replicated)
            {
                if (s_Replicated.TryGetValue(type, out var attribute))
                    return attribute;
                attribute = type.GetCustomAttribute<GhostComponentAttribute>();
                if (attribute == null && (type.FullName == "Unity.Transforms.LocalTransform" || type.FullName == "Unity.Physics.PhysicsVelocity"
                        || type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => f.GetCustomAttribute<GhostFieldAttribute>() != null)))
                    attribute = new GhostComponentAttribute();
                if (type == typeof(GhostOwnerIsLocal) || type == typeof(GhostInstance) || type == typeof(PredictedGhost) || type == typeof(GhostType))
                    attribute = null;
                s_Replicated[type] = attribute;
                return attribute;
            }
        }

        static readonly Lazy<ulong> s_RpcCollectionVersion = new Lazy<ulong>(() => CollectionHash(t => typeof(IRpcCommand).IsAssignableFrom(t)));
        static readonly Lazy<ulong> s_ComponentCollectionVersion = new Lazy<ulong>(() => CollectionHash(t => typeof(IComponentData).IsAssignableFrom(t) && IsReplicated(t)));

        /// <summary>An FNV-1a hash of the sorted full names of the selected types of the loaded assemblies.</summary>
        static ulong CollectionHash(Func<Type, bool> select)
        {
            ulong hash = 14695981039346656037UL;
            var names = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.IsValueType && select(t)).Select(t => t.FullName).OrderBy(n => n, StringComparer.Ordinal);
            foreach (var name in names)
                foreach (char c in name)
                    hash = (hash ^ c) * 1099511628211UL;
            return hash;
        }

        /// <summary>
        /// Server, end of tick: every ghost gets its id, and the state of all goes to the connections in game (its bytes, the
        /// ghost fields of the components copied, counted as sent and received).
        /// </summary>
        internal void SendGhostSnapshots()
        {
            // The snapshot holds every live, non-prefab, enabled ghost in full on every tick. This
            // stub has no relevancy filtering, importance scaling or per-packet size limit, as
            // Unity's ghost send system has.
            var snapshot = new Snapshot { Version = m_Tick.IsValid ? (int)m_Tick.TickIndexForValidTick : 0 };
            var column = Store.GetColumn(typeof(GhostType), false);
            if (column != null)
            {
                for (int i = 0; i < column.Has.Length; i++)
                {
                    if (!column.Has[i])
                        continue;
                    var entity = Store.EntityAt(i);
                    if (!Manager.Exists(entity) || Manager.HasComponent<Prefab>(entity) || Manager.HasComponent<Disabled>(entity))
                        continue;
                    var type = Manager.GetComponentData<GhostType>(entity);
                    if (!Manager.HasComponent<GhostInstance>(entity))
                    {
                        Manager.AddComponentData(entity, new GhostInstance { ghostId = m_NextGhostId++, ghostType = GhostTypeIndex(type), spawnTick = m_Tick });
                        if (!Manager.HasComponent<Simulate>(entity))
                            Manager.AddComponent<Simulate>(entity);
                    }
                    var instance = Manager.GetComponentData<GhostInstance>(entity);
                    var state = new GhostState
                    {
                        GhostId = instance.ghostId,
                        Type = type,
                        TypeIndex = instance.ghostType,
                        SpawnTick = instance.spawnTick,
                        Owner = Manager.HasComponent<GhostOwner>(entity) ? Manager.GetComponentData<GhostOwner>(entity).NetworkId : 0,
                    };
                    CollectComponents(state, 0, entity, false);
                    if (Manager.HasBuffer<LinkedEntityGroup>(entity))
                    {
                        var group = Manager.GetBuffer<LinkedEntityGroup>(entity, true);
                        for (int child = 1; child < group.Length; child++)
                            if (Manager.Exists(group[child].Value))
                                CollectComponents(state, child, group[child].Value, true);
                    }
                    snapshot.Ghosts.Add(state);
                    snapshot.GhostIdOf[entity] = instance.ghostId;
                    snapshot.Bytes += state.Components.Sum(component => SizeOf(component.type, component.value));
                }
            }
            snapshot.SentAt = Stopwatch.GetTimestamp();
            foreach (var link in LiveLinks())
            {
                if (link.Server != this || !Manager.Exists(link.ServerConnection) || !Manager.HasComponent<NetworkStreamInGame>(link.ServerConnection))
                    continue;
                link.Snapshot = snapshot;
                Count(this, link.Client, snapshot.Bytes);
                var ack = Manager.GetComponentData<NetworkSnapshotAck>(link.ServerConnection);
                // Each snapshot handed to an in-game connection counts as received. Nothing in
                // this stub ever increments NumPacketsDropped, so AckPercent stays at 1, unlike
                // Unity, which counts drops from acknowledgement gaps.
                ack.SnapshotPacketLoss.NumPacketsReceived++;
                Manager.SetComponentData(link.ServerConnection, ack);
            }
        }

        void CollectComponents(GhostState state, int child, Entity entity, bool isChild)
        {
            foreach (var c in Store.ColumnsOf(entity.Index))
            {
                if (c.Info.IsShared || c.Info.IsManaged)
                    continue;
                var replication = Replication(c.Info.Type);
                if (replication == null || (replication.PrefabType & GhostPrefabType.Client) == 0 || (isChild && !replication.SendDataForChildEntity))
                    continue;
                // A buffer whose elements carry ghost fields travels whole, as its contents at this tick.
                var value = c.GetBoxed(entity.Index);
                state.Components.Add((child, c.Info.Type, c.Info.IsBuffer ? CloneBuffer(value, null) : value, c.IsEnabled(entity.Index)));
            }
        }

        /// <summary>
        /// Client: spawns, updates and despawns its ghosts after the latest server snapshot, and acknowledges it (the server
        /// measures the round trip, whose figures come back with the snapshots).
        /// </summary>
        internal void ApplyGhostSnapshots()
        {
            var link = ClientLink();
            if (link == null || !link.Accepted || link.Snapshot == null || link.Snapshot.Version == m_AppliedSnapshot
                || !Manager.HasComponent<NetworkStreamInGame>(link.ClientConnection))
                return;
            var snapshot = link.Snapshot;
            m_AppliedSnapshot = snapshot.Version;
            link.AckedVersion = snapshot.Version;
            SetRoundTrip(link, link.ClientConnection);
            var prefabs = new Dictionary<GhostType, Entity>();
            foreach (var (type, prefab) in GhostPrefabs())
                prefabs[type] = prefab;

            var seen = new HashSet<int>();
            foreach (var ghost in snapshot.Ghosts)
            {
                seen.Add(ghost.GhostId);
                if (m_Ghosts.TryGetValue(ghost.GhostId, out var existing) && Manager.Exists(existing))
                    continue;
                if (!prefabs.TryGetValue(ghost.Type, out var prefab))
                    continue;
                // A new ghost is instantiated from its prefab at once. This stub never fills
                // GhostSpawnBuffer or runs predicted-spawn classification, unlike Unity's spawn
                // queue path.
                var entity = Manager.Instantiate(prefab);
                Manager.AddComponentData(entity, new GhostInstance { ghostId = ghost.GhostId, ghostType = ghost.TypeIndex, spawnTick = ghost.SpawnTick });
                // Only ghosts owned by this client's network id become predicted, and all others
                // are interpolated. In this stub the prefab's default ghost mode plays no part,
                // unlike Unity, where a ghost can be authored as always predicted, interpolated or
                // owner-predicted.
                bool local = ghost.Owner != 0 && ghost.Owner == link.NetworkId;
                if (local)
                    Manager.AddComponent<PredictedGhost>(entity);
                if (!Manager.HasComponent<Simulate>(entity))
                    Manager.AddComponent<Simulate>(entity);
                Manager.SetComponentEnabled<Simulate>(entity, local);
                m_Ghosts[ghost.GhostId] = entity;
            }

            Entity Map(Entity serverEntity) =>
                snapshot.GhostIdOf.TryGetValue(serverEntity, out int id) && m_Ghosts.TryGetValue(id, out var mine) ? mine : Entity.Null;

            foreach (var ghost in snapshot.Ghosts)
            {
                if (!m_Ghosts.TryGetValue(ghost.GhostId, out var entity) || !Manager.Exists(entity))
                    continue;
                bool owner = ghost.Owner != 0 && ghost.Owner == link.NetworkId;
                bool predicted = Manager.HasComponent<PredictedGhost>(entity);
                foreach (var (child, type, value, enabled) in ghost.Components)
                {
                    var replication = Replication(type);
                    if ((replication.PrefabType & (predicted ? GhostPrefabType.PredictedClient : GhostPrefabType.InterpolatedClient)) == 0)
                        continue;
                    if ((replication.OwnerSendType & (owner ? SendToOwnerType.SendToOwner : SendToOwnerType.SendToNonOwner)) == 0)
                        continue;
                    var target = entity;
                    if (child > 0)
                    {
                        if (!Manager.HasBuffer<LinkedEntityGroup>(entity))
                            continue;
                        var group = Manager.GetBuffer<LinkedEntityGroup>(entity, true);
                        if (child >= group.Length)
                            continue;
                        target = group[child].Value;
                    }
                    // The server's value is written straight onto the ghost or the linked child at
                    // this tick. Interpolated ghosts therefore jump between snapshots. Unity
                    // instead interpolates them across buffered snapshots behind the server tick.
                    SetBoxed(target, type, ComponentTypeInfo.Get(type).IsBuffer ? CloneBuffer(value, Map) : EntityRemap.RemapBoxed(value, Map));
                    if (ComponentTypeInfo.Get(type).IsEnableable && type.GetCustomAttribute<GhostEnabledBitAttribute>() != null)
                        Store.GetColumn(type, true).Off[target.Index] = !enabled;
                }
                if (Manager.HasComponent<GhostOwner>(entity))
                {
                    if (!Manager.HasComponent<GhostOwnerIsLocal>(entity))
                        Manager.AddComponent<GhostOwnerIsLocal>(entity);
                    Manager.SetComponentEnabled<GhostOwnerIsLocal>(entity, owner);
                }
            }

            foreach (var (ghostId, entity) in m_Ghosts.ToArray())
            {
                if (seen.Contains(ghostId))
                    continue;
                m_Ghosts.Remove(ghostId);
                if (Manager.Exists(entity))
                    Manager.DestroyEntity(entity);
            }
            RefreshSpawnedMap();
        }

        /// <summary>Rewrites the client's SpawnedGhostEntityMap: ghost id and spawn tick to entity, for the live ghosts.</summary>
        void RefreshSpawnedMap()
        {
            using var query = Manager.CreateEntityQuery(ComponentType.ReadOnly<SpawnedGhostEntityMap>());
            if (query.IsEmpty)
                return;
            var map = query.GetSingleton<SpawnedGhostEntityMap>().Value;
            map.Clear();
            foreach (var entity in m_Ghosts.Values)
            {
                if (!Manager.Exists(entity))
                    continue;
                var instance = Manager.GetComponentData<GhostInstance>(entity);
                map.TryAdd(new SpawnedGhost { ghostId = instance.ghostId, spawnTick = instance.spawnTick }, entity);
            }
        }

        /// <summary>Client: ghosts queued for a prediction switch become predicted (simulated) or interpolated.</summary>
        internal void SwitchPredictionModes()
        {
            using var query = Manager.CreateEntityQuery(ComponentType.ReadWrite<GhostPredictionSwitchingQueues>());
            if (query.IsEmpty)
                return;
            var queues = query.GetSingleton<GhostPredictionSwitchingQueues>();
            // A switch happens in a single tick. In this stub TransitionDurationSeconds is ignored
            // and no SwitchPredictionSmoothing is added, unlike Unity, which adds that component
            // to blend the position over the given duration.
            while (queues.ConvertToPredictedQueue.TryDequeue(out var entry))
            {
                if (!Manager.Exists(entry.TargetEntity) || Manager.HasComponent<PredictedGhost>(entry.TargetEntity))
                    continue;
                Manager.AddComponent<PredictedGhost>(entry.TargetEntity);
                if (Manager.HasComponent<Simulate>(entry.TargetEntity))
                    Manager.SetComponentEnabled<Simulate>(entry.TargetEntity, true);
            }
            while (queues.ConvertToInterpolatedQueue.TryDequeue(out var entry))
            {
                if (!Manager.Exists(entry.TargetEntity) || !Manager.HasComponent<PredictedGhost>(entry.TargetEntity))
                    continue;
                Manager.RemoveComponent<PredictedGhost>(entry.TargetEntity);
                if (Manager.HasComponent<Simulate>(entry.TargetEntity))
                    Manager.SetComponentEnabled<Simulate>(entry.TargetEntity, false);
            }
        }
    }
}
