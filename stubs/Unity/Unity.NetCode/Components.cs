// Part of the Unity stand-in: Unity.NetCode connection, ghost and prediction components (see README, stubs/).
using Unity.Collections;
using Unity.Entities;

namespace Unity.NetCode
{
    /// <summary>The id the server gave a connection (from 1); on the connection entity of both sides.</summary>
    public struct NetworkId : IComponentData
    {
        public int Value;
    }

    /// <summary>A connection entity. <see cref="CurrentState"/> follows the link.</summary>
    public struct NetworkStreamConnection : IComponentData
    {
        /// <summary>The in-process link this connection is one end of.</summary>
        internal int LinkId;
        internal bool ServerSide;
        public ConnectionState.State CurrentState;
    }

    /// <summary>Tag on the client world's own connection entity.</summary>
    public struct LocalConnection : IComponentData
    {
    }

    /// <summary>Added (by the game) to a connection entity once it takes part in the game: ghosts and inputs flow.</summary>
    public struct NetworkStreamInGame : IComponentData
    {
    }

    /// <summary>Added to a connection entity to close it; the peer sees <see cref="Reason"/> as ClosedByRemote.</summary>
    public struct NetworkStreamRequestDisconnect : IComponentData
    {
        public NetworkStreamDisconnectReason Reason;
    }

    public enum NetworkStreamDisconnectReason : byte
    {
        ConnectionClose,
        Timeout,
        MaxConnectionAttempts,
        ClosedByRemote,
        BadProtocolVersion,
        InvalidRpc,
        AuthenticationFailure,
        ProtocolError,
    }

    /// <summary>Added by the game to a connection entity to follow it; kept up to date, also after the connection is gone.</summary>
    public struct ConnectionState : ICleanupComponentData
    {
        public enum State
        {
            Unknown,
            Disconnected,
            Connecting,
            Handshake,
            Connected,
        }

        public State CurrentState;
        public NetworkStreamDisconnectReason DisconnectReason;
        public int NetworkId;
    }

    /// <summary>The entity whose inputs a connection's commands drive.</summary>
    public struct CommandTarget : IComponentData
    {
        public Entity targetEntity;
    }

    /// <summary>Round trip and delivery figures of a connection.</summary>
    public struct NetworkSnapshotAck : IComponentData
    {
        public float EstimatedRTT;
        public float DeviationRTT;
        public SnapshotPacketLossStatistics SnapshotPacketLoss;
    }

    public struct SnapshotPacketLossStatistics
    {
        public ulong NumPacketsReceived;
        public ulong NumPacketsDropped;

        /// <summary>The share of snapshots that arrived (1 while none was sent).</summary>
        public double AckPercent =>
            NumPacketsReceived + NumPacketsDropped == 0 ? 1.0 : (double)NumPacketsReceived / (NumPacketsReceived + NumPacketsDropped);
    }

    /// <summary>The versions a client and server compare when they connect.</summary>
    public struct NetworkProtocolVersion : IComponentData
    {
        public int NetCodeVersion;
        public int GameVersion;
        public ulong RpcCollectionVersion;
        public ulong ComponentCollectionVersion;
    }

    /// <summary>Which connection owns a ghost.</summary>
    public struct GhostOwner : IComponentData
    {
        [GhostField]
        public int NetworkId;
    }

    /// <summary>Enabled on the client ghosts that the local connection owns.</summary>
    public struct GhostOwnerIsLocal : IComponentData, IEnableableComponent
    {
    }

    /// <summary>A replicated entity: its id, its prefab's index in the ghost collection and the tick it spawned at.</summary>
    public struct GhostInstance : IComponentData
    {
        public int ghostId;
        public int ghostType;
        public NetworkTick spawnTick;
    }

    /// <summary>Marks a client ghost that is predicted rather than interpolated.</summary>
    public struct PredictedGhost : IComponentData
    {
    }

    /// <summary>Identifies a ghost prefab (a hash of its name).</summary>
    public struct GhostType : IComponentData, System.IEquatable<GhostType>
    {
        public int guid0;
        public int guid1;
        public int guid2;
        public int guid3;

        public bool Equals(GhostType other) => guid0 == other.guid0 && guid1 == other.guid1 && guid2 == other.guid2 && guid3 == other.guid3;
        public override bool Equals(object obj) => obj is GhostType other && Equals(other);
        public override int GetHashCode() => System.HashCode.Combine(guid0, guid1, guid2, guid3);
    }

    /// <summary>Singleton of a world: the ghost prefabs known to it, indexed by ghost type.</summary>
    public struct GhostCollection : IComponentData
    {
        public NativeHashMap<GhostType, int> GhostTypeToColletionIndex;
    }

    /// <summary>Singleton of a client world: ghost id to the entity that mirrors it.</summary>
    public struct SpawnedGhostEntityMap : IComponentData
    {
        public NativeParallelHashMap<SpawnedGhost, Entity> Value;
    }

    public struct SpawnedGhost : System.IEquatable<SpawnedGhost>
    {
        public int ghostId;
        public NetworkTick spawnTick;

        public bool Equals(SpawnedGhost other) => ghostId == other.ghostId && spawnTick == other.spawnTick;
        public override bool Equals(object obj) => obj is SpawnedGhost other && Equals(other);
        public override int GetHashCode() => ghostId * 397 ^ (int)spawnTick.SerializedData;
    }

    /// <summary>The snapshot history of a ghost. The in-process link keeps none, so clients' ghosts carry an empty one.</summary>
    public struct SnapshotData : IComponentData
    {
        public int SnapshotSize;
        public int LatestIndex;
        public NetworkTick AppliedTick;
    }

    [InternalBufferCapacity(0)]
    public struct SnapshotDataBuffer : IBufferElementData
    {
        public byte Value;
    }

    /// <summary>Tag of the client singleton that queues new ghosts before they are spawned.</summary>
    public struct GhostSpawnQueue : IComponentData
    {
    }

    /// <summary>A ghost waiting to be spawned on a client.</summary>
    public struct GhostSpawnBuffer : IBufferElementData
    {
        public enum Type
        {
            Unknown,
            Interpolated,
            Predicted,
        }

        public Type SpawnType;
        public int GhostType;
        public Entity PredictedSpawnEntity;
        public bool HasClassifiedPredictedSpawn;
    }

    /// <summary>Tag of the client singleton listing ghosts the client spawned ahead of the server.</summary>
    public struct PredictedGhostSpawnList : IComponentData
    {
    }

    public struct PredictedGhostSpawn : IBufferElementData
    {
        public Entity entity;
        public int ghostType;
    }

    /// <summary>A request to switch a client ghost between predicted and interpolated.</summary>
    public struct ConvertPredictionEntry
    {
        public Entity TargetEntity;
        public float TransitionDurationSeconds;
    }

    /// <summary>Client singleton: ghosts to switch, drained each tick by <see cref="GhostPredictionSwitchingSystem"/>.</summary>
    public struct GhostPredictionSwitchingQueues : IComponentData
    {
        public NativeQueue<ConvertPredictionEntry> ConvertToInterpolatedQueue;
        public NativeQueue<ConvertPredictionEntry> ConvertToPredictedQueue;
    }

    /// <summary>On a ghost that just switched prediction mode: where it was and how far the blend has gone.</summary>
    public struct SwitchPredictionSmoothing : IComponentData
    {
        public Unity.Mathematics.float3 InitialPosition;
        public float CurrentFactor;
    }

    /// <summary>Parameters of the default smoothing of a predicted position.</summary>
    public struct DefaultSmoothingActionUserParams : IComponentData
    {
        public float maxDist;
        public float delta;
    }

    /// <summary>Singleton that the netcode world logs through.</summary>
    public struct NetDebug : IComponentData
    {
    }
}
