// Part of the Unity stand-in: Unity.NetCode bootstrap, client/server world creation and world kind checks (see README, stubs/).
using System.Collections.Generic;
using Unity.Entities;
using Unity.Networking.Transport;

namespace Unity.NetCode
{
    /// <summary>
    /// Creates the netcode worlds. Entities calls <see cref="Initialize"/> of the game's subclass at start-up
    /// (as an <see cref="ICustomBootstrap"/>); the default creates the worlds of <see cref="RequestedPlayType"/>
    /// and, when <see cref="AutoConnectPort"/> is set, listens and connects on it.
    /// </summary>
    public class ClientServerBootstrap : ICustomBootstrap
    {
        public enum PlayType
        {
            ClientAndServer = 0,
            Client = 1,
            Server = 2,
        }

        static readonly List<World> s_ClientWorlds = new List<World>();
        static readonly List<World> s_ServerWorlds = new List<World>();
        static readonly List<World> s_ThinClientWorlds = new List<World>();

        public static ushort AutoConnectPort { get; set; }
        public static NetworkEndpoint DefaultConnectAddress { get; set; } = NetworkEndpoint.LoopbackIpv4;
        public static NetworkEndpoint DefaultListenAddress { get; set; } = NetworkEndpoint.AnyIpv4;
        public static PlayType RequestedPlayType { get; set; } = PlayType.ClientAndServer;

        public static World ClientWorld => FirstLive(s_ClientWorlds);
        public static World ServerWorld => FirstLive(s_ServerWorlds);
        public static List<World> ClientWorlds => Live(s_ClientWorlds);
        public static List<World> ServerWorlds => Live(s_ServerWorlds);
        public static List<World> ThinClientWorlds => Live(s_ThinClientWorlds);

        public virtual bool Initialize(string defaultWorldName)
        {
            // This stub always creates the worlds and returns true. Unity's Initialize first
            // checks whether automatic netcode bootstrapping is enabled, and returns false without
            // creating worlds when it is not.
            CreateDefaultClientServerWorlds();
            return true;
        }

        /// <summary>Creates the server and/or client world of <see cref="RequestedPlayType"/>; with an auto-connect port, listens and connects.</summary>
        protected virtual void CreateDefaultClientServerWorlds()
        {
            World server = null;
            World client = null;
            if (RequestedPlayType != PlayType.Client)
                server = CreateServerWorld("ServerWorld");
            if (RequestedPlayType != PlayType.Server)
                client = CreateClientWorld("ClientWorld");
            if (AutoConnectPort == 0)
                return;
            if (server != null)
                NetWorld.Get(server).Listen(DefaultListenAddress.WithPort(AutoConnectPort));
            if (client != null)
                NetWorld.Get(client).Connect(DefaultConnectAddress.WithPort(AutoConnectPort), Entity.Null);
        }

        public static World CreateClientWorld(string name) =>
            Create(name, WorldFlags.GameClient, WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.Presentation, s_ClientWorlds);

        public static World CreateThinClientWorld() =>
            Create("ThinClientWorld" + s_ThinClientWorlds.Count, WorldFlags.GameThinClient, WorldSystemFilterFlags.ThinClientSimulation, s_ThinClientWorlds);

        public static World CreateServerWorld(string name) =>
            Create(name, WorldFlags.GameServer, WorldSystemFilterFlags.ServerSimulation, s_ServerWorlds);

        public static World CreateLocalWorld(string defaultWorldName)
        {
            var world = new World(defaultWorldName, WorldFlags.Game);
            DefaultWorldInitialization.AddSystemsToRootLevelSystemGroups(world, DefaultWorldInitialization.GetAllSystems(WorldSystemFilterFlags.Default));
            World.DefaultGameObjectInjectionWorld ??= world;
            return world;
        }

        static World Create(string name, WorldFlags flags, WorldSystemFilterFlags filter, List<World> list)
        {
            var world = new World(name, flags);
            DefaultWorldInitialization.AddSystemsToRootLevelSystemGroups(world, DefaultWorldInitialization.GetAllSystems(filter));
            list.Add(world);
            if (World.DefaultGameObjectInjectionWorld == null || !World.DefaultGameObjectInjectionWorld.IsCreated)
                World.DefaultGameObjectInjectionWorld = world;
            return world;
        }

        static World FirstLive(List<World> worlds)
        {
            foreach (var world in worlds)
                if (world.IsCreated)
                    return world;
            return null;
        }

        static List<World> Live(List<World> worlds)
        {
            worlds.RemoveAll(w => !w.IsCreated);
            return worlds;
        }
    }

    public static class ClientServerWorldExtensions
    {
        public static bool IsServer(this World world) => IsServer(world.Flags);
        public static bool IsClient(this World world) => IsClient(world.Flags);
        public static bool IsThinClient(this World world) => IsThinClient(world.Flags);
        public static bool IsServer(this WorldUnmanaged world) => IsServer(world.Flags);
        public static bool IsClient(this WorldUnmanaged world) => IsClient(world.Flags);
        public static bool IsThinClient(this WorldUnmanaged world) => IsThinClient(world.Flags);

        static bool IsServer(WorldFlags flags) => (flags & WorldFlags.GameServer) == WorldFlags.GameServer;
        static bool IsThinClient(WorldFlags flags) => (flags & WorldFlags.GameThinClient) == WorldFlags.GameThinClient;
        static bool IsClient(WorldFlags flags) =>
            (flags & WorldFlags.GameClient) == WorldFlags.GameClient || IsThinClient(flags);
    }
}
