/*
 * Server command data. It holds the command kinds, a request with schema version, request id,
 * payload hash and submit time, and a result with status, code, message and completion time. It
 * also has one payload component per argument shape, plus row buffers and a status record for list
 * and snapshot results. Session targets are uint ids, the same type as PlayerSessionId.Value, and
 * team ids are raw bytes.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Collections;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Values follow declaration order from 0, so inserting a kind in the middle renumbers every
    /// later kind.
    /// </summary>
    public enum ServerCommandKind : byte
    {
        PlayersList,
        PlayerGet,
        TeamsList,
        BotsList,
        PlayerResourcesAdd,
        PlayerResourcesSet,
        PlayerLevelAdvance,
        SessionShipSet,
        PlayerKill,
        PlayerRespawn,
        SessionTeleportBase,
        SessionTeleportToSession,
        ConnectionDisconnect,
        SessionEvict,
        BotsSetCount,
        BotRemove,
        SessionTeamSet,
        SessionTeleportPosition,
        WorldSnapshot,
        ServerStatus
    }

    public enum ServerCommandStatus : byte
    {
        Pending,
        Succeeded,
        Rejected
    }

    /// <summary>
    /// Public terminal code. Internal reasons deliberately stay generic so
    /// callers cannot distinguish unauthorised targets from missing ones.
    /// </summary>
    public enum ServerCommandCode : byte
    {
        Pending,
        Ok,
        InvalidArgument,
        NotFound,
        InvalidState,
        HostNotRunning,
        AlreadyAtMaximumLevel,
        DuplicateRequestMismatch,
        ShipUnavailable,
        TeamBaseUnavailable,
        InternalError
    }

    public struct ServerCommandRequest : IComponentData
    {
        /// <summary>
        /// CurrentSchemaVersion is a constant 1 and is not stored per instance; SchemaVersion is
        /// the field each request actually carries.
        /// </summary>
        public const int CurrentSchemaVersion = 1;
        public int SchemaVersion;
        public FixedString64Bytes RequestId;
        public ServerCommandKind Kind;
        public uint PayloadHash;
        public double SubmittedAt;
    }

    /// <summary>
    /// Pending is 0 in both ServerCommandStatus and ServerCommandCode, so a zero-initialised result
    /// reads as pending with code Pending.
    /// </summary>
    public struct ServerCommandResult : IComponentData
    {
        public ServerCommandStatus Status;
        public ServerCommandCode Code;
        public FixedString128Bytes Message;
        public double CompletedAt;
    }

    /// <summary>
    /// Each payload holds only the fields its arguments need. The session-targeting ones start with
    /// a uint TargetSessionId, while the bot-count payload is keyed by a team byte instead.
    /// </summary>
    public struct ServerCommandSessionPayload : IComponentData
    {
        public uint TargetSessionId;
    }

    public struct ServerCommandResourcePayload : IComponentData
    {
        public uint TargetSessionId;
        public int Value;
    }

    public struct ServerCommandLevelPayload : IComponentData
    {
        public uint TargetSessionId;
        public int Levels;
    }

    public struct ServerCommandShipPayload : IComponentData
    {
        public uint TargetSessionId;
        public FixedString64Bytes DefinitionId;
    }

    public struct ServerCommandTeamPayload : IComponentData
    {
        public uint TargetSessionId;
        public byte TeamId;
    }

    public struct ServerCommandPositionPayload : IComponentData
    {
        public uint TargetSessionId;
        public float2 Position;
    }

    public struct ServerCommandTeleportPayload : IComponentData
    {
        public uint TargetSessionId;
        public uint DestinationSessionId;
    }

    public struct ServerCommandBotCountPayload : IComponentData
    {
        public byte TeamId;
        public int Count;
    }

    /// <summary>
    /// Row buffers hold one element per listed item. Bot rows add an agent id and drop the IsBot
    /// byte that player and world rows carry.
    /// </summary>
    public struct ServerCommandPlayerRow : IBufferElementData
    {
        public uint SessionId;
        public FixedString64Bytes Name;
        public FixedString64Bytes ShipDefinitionId;
        public PlayerSessionPresence Presence;
        public byte TeamId;
        public byte IsBot;
        public int Resources;
        public int Level;
    }

    public struct ServerCommandTeamRow : IBufferElementData
    {
        public byte TeamId;
        public int HumanCount;
        public int BotCount;
        /// <summary>
        /// Score is a long, while the member counts are ints.
        /// </summary>
        public long Score;
    }

    public struct ServerCommandBotRow : IBufferElementData
    {
        public uint SessionId;
        public uint AgentStableId;
        public FixedString64Bytes Name;
        public FixedString64Bytes ShipDefinitionId;
        public PlayerSessionPresence Presence;
        public byte TeamId;
        public int Resources;
        public int Level;
    }

    /// <summary>
    /// Base is 0 and SessionShip is 1.
    /// </summary>
    public enum ServerCommandWorldObjectKind : byte { Base, SessionShip }

    public struct ServerCommandWorldRow : IBufferElementData
    {
        public ServerCommandWorldObjectKind Kind;
        public uint SessionId;
        public FixedString64Bytes Name;
        public FixedString64Bytes ShipDefinitionId;
        public byte TeamId;
        public byte IsBot;
        public float2 Position;
        public float2 Velocity;
        /// <summary>
        /// Health is copied out as current and maximum floats, and position and velocity as planar
        /// float2.
        /// </summary>
        public float CurrentHealth, MaximumHealth;
    }

    public struct ServerCommandServerStatusData : IComponentData
    {
        public FixedString64Bytes WorldName;
        public byte IsDedicated;
        public double ElapsedSeconds;
        public int SimulationTickRate;
        public int ConnectionCount, SessionCount, ActiveShipCount, BotCount;
    }
}
