// Part of the Unity stand-in: Unity.NetCode ticks, network time and tick rates (see README, stubs/).
using System;
using Unity.Entities;

namespace Unity.NetCode
{
    /// <summary>
    /// A simulation tick. The serialized form keeps the tick index in the upper 31 bits and a validity bit in
    /// bit 0, so 0 is the invalid tick and differences wrap around like the index does.
    /// </summary>
    public struct NetworkTick : IEquatable<NetworkTick>
    {
        public uint SerializedData;

        public NetworkTick(uint tickIndex)
        {
            SerializedData = (tickIndex << 1) | 1u;
        }

        public static NetworkTick Invalid => default;

        public bool IsValid => (SerializedData & 1u) != 0;

        public uint TickIndexForValidTick
        {
            get
            {
                CheckValid();
                return SerializedData >> 1;
            }
        }

        /// <summary>How many ticks this tick is after <paramref name="older"/> (negative when it is before).</summary>
        public int TicksSince(NetworkTick older)
        {
            CheckValid();
            older.CheckValid();
            return (int)(SerializedData - older.SerializedData) >> 1;
        }

        public bool IsNewerThan(NetworkTick old)
        {
            CheckValid();
            old.CheckValid();
            return TicksSince(old) > 0;
        }

        public void Add(uint delta)
        {
            CheckValid();
            SerializedData += delta << 1;
        }

        public void Subtract(uint delta)
        {
            CheckValid();
            SerializedData -= delta << 1;
        }

        public void Increment() => Add(1);

        void CheckValid()
        {
            if (!IsValid)
                throw new InvalidOperationException("The network tick is not valid.");
        }

        public bool Equals(NetworkTick other) => SerializedData == other.SerializedData;
        public override bool Equals(object obj) => obj is NetworkTick other && Equals(other);
        public override int GetHashCode() => (int)SerializedData;
        public static bool operator ==(NetworkTick a, NetworkTick b) => a.SerializedData == b.SerializedData;
        public static bool operator !=(NetworkTick a, NetworkTick b) => a.SerializedData != b.SerializedData;
        public override string ToString() => IsValid ? (SerializedData >> 1).ToString() : "Invalid";
    }

    /// <summary>Singleton of a netcode world: the tick being simulated.</summary>
    public struct NetworkTime : IComponentData
    {
        internal NetworkTick m_ServerTick;
        internal float m_ServerTickFraction;
        internal bool m_FirstTimeFullyPredicting;

        /// <summary>The tick the world simulates now (on clients: the server tick being predicted).</summary>
        public NetworkTick ServerTick => m_ServerTick;

        /// <summary>How much of <see cref="ServerTick"/> this update covers (1 for a full tick).</summary>
        public float ServerTickFraction => m_ServerTickFraction;

        public bool IsPartialTick => m_ServerTickFraction < 1f;

        /// <summary>True when this tick is predicted fully for the first time (always so here: there is no rollback).</summary>
        public bool IsFirstTimeFullyPredictingTick => m_FirstTimeFullyPredicting;
    }

    /// <summary>The tick rates of a server (sent to its clients when they connect). Zero fields take their defaults.</summary>
    public struct ClientServerTickRate : IComponentData
    {
        public const int DefaultSimulationTickRate = 60;

        public int SimulationTickRate;
        public int NetworkTickRate;

        public void ResolveDefaults()
        {
            if (SimulationTickRate <= 0)
                SimulationTickRate = DefaultSimulationTickRate;
            if (NetworkTickRate <= 0)
                NetworkTickRate = SimulationTickRate;
        }
    }
}
