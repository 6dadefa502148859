// Part of the Unity stand-in: Unity.NetCode system groups and the named netcode systems (see README, stubs/).
using Unity.Entities;

namespace Unity.NetCode
{
    // SimulationSystemGroup of a netcode world, in update order:
    //   NetworkReceiveSystemGroup   (first) connections, the tick, received RPCs and inputs, ghost snapshots applied
    //   GhostSimulationSystemGroup  (first) spawn classification, input gathering, prediction switching, ghost send
    //   PredictedSimulationSystemGroup (first) CopyCommandBufferToInputSystemGroup, PredictedFixedStepSimulationSystemGroup
    //   ... the game's systems ...
    //   RpcCommandRequestSystemGroup (last) RPCs created this tick are sent

    /// <summary>Receives from the links: connection events, the tick, RPCs and (server) inputs, (client) ghost snapshots.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation,
        WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    public partial class NetworkReceiveSystemGroup : ComponentSystemGroup
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            NetWorld.Get(World).CreateSingletons();
        }
    }

    /// <summary>Holds the systems that simulate and replicate ghosts.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation,
        WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(NetworkReceiveSystemGroup))]
    public partial class GhostSimulationSystemGroup : ComponentSystemGroup
    {
    }

    /// <summary>The client's input gathering, before the inputs are sent.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation,
        WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(GhostSimulationSystemGroup))]
    public partial class GhostInputSystemGroup : ComponentSystemGroup
    {
    }

    /// <summary>Sends the client's inputs (the command target's input components) to the server.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation,
        WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(GhostSimulationSystemGroup))]
    [UpdateAfter(typeof(GhostInputSystemGroup))]
    public partial class CommandSendSystemGroup : ComponentSystemGroup
    {
    }

    /// <summary>Server: received inputs are applied to the command targets.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(NetworkReceiveSystemGroup))]
    [UpdateAfter(typeof(RpcSystem))]
    public partial class CommandReceiveSystemGroup : ComponentSystemGroup
    {
    }

    /// <summary>Client: compares inputs between ticks.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(GhostSimulationSystemGroup))]
    [UpdateAfter(typeof(CommandSendSystemGroup))]
    public partial class CompareCommandSystemGroup : ComponentSystemGroup
    {
    }

    /// <summary>Client: new ghosts are classified (predicted or interpolated) before they spawn.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(GhostSimulationSystemGroup))]
    public partial class GhostSpawnClassificationSystemGroup : ComponentSystemGroup
    {
    }

    /// <summary>The prediction of a tick: runs once per tick (the in-process link has no rollback).</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation,
        WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(GhostSimulationSystemGroup))]
    public partial class PredictedSimulationSystemGroup : ComponentSystemGroup
    {
    }

    /// <summary>The first part of a predicted tick: inputs are in place for the command targets.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation,
        WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup), OrderFirst = true)]
    public partial class CopyCommandBufferToInputSystemGroup : ComponentSystemGroup
    {
    }

    /// <summary>The fixed-step part of a predicted tick (physics): one step per tick.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation,
        WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
    [UpdateAfter(typeof(CopyCommandBufferToInputSystemGroup))]
    public partial class PredictedFixedStepSimulationSystemGroup : ComponentSystemGroup
    {
    }

    /// <summary>The RPC send systems: the RPCs created during the tick leave at its end.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation,
        WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateBefore(typeof(EndSimulationEntityCommandBufferSystem))]
    public partial class RpcCommandRequestSystemGroup : ComponentSystemGroup
    {
    }

    /// <summary>Executes the RPCs received on the world's links.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(NetworkReceiveSystemGroup))]
    [UpdateAfter(typeof(NetworkStreamReceiveSystem))]
    public partial struct RpcSystem : ISystem
    {
        public void OnUpdate(ref SystemState state) => NetWorld.Get(state.World).ReceiveRpcs();
    }

    /// <summary>Advances the tick and runs the world's links: connects, accepts, disconnects.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(NetworkReceiveSystemGroup), OrderFirst = true)]
    public partial struct NetworkStreamReceiveSystem : ISystem
    {
        public void OnUpdate(ref SystemState state) => NetWorld.Get(state.World).BeginTick();
    }

    /// <summary>Sends the RPC entities of types that no serializer covers, as copies of their components.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(RpcCommandRequestSystemGroup), OrderLast = true)]
    internal partial struct RpcCopySendSystem : ISystem
    {
        public void OnUpdate(ref SystemState state) => NetWorld.Get(state.World).SendUnserializedRpcs();
    }

    /// <summary>Keeps the world's <see cref="GhostCollection"/>: the ghost prefabs it holds, by ghost type.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(GhostSimulationSystemGroup), OrderFirst = true)]
    public partial struct GhostCollectionSystem : ISystem
    {
        public void OnCreate(ref SystemState state) => NetWorld.Get(state.World).CreateGhostCollection();
        public void OnUpdate(ref SystemState state) => NetWorld.Get(state.World).RefreshGhostCollection();
    }

    /// <summary>Client: applies the ghost snapshots the server sent (spawn, copy, despawn).</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(GhostSimulationSystemGroup))]
    [UpdateAfter(typeof(GhostCollectionSystem))]
    public partial struct GhostReceiveSystem : ISystem
    {
        public void OnCreate(ref SystemState state) => NetWorld.Get(state.World).CreateReceiveSingletons();
        public void OnUpdate(ref SystemState state) => NetWorld.Get(state.World).ApplyGhostSnapshots();
    }

    /// <summary>Client: hook for the game's classification of new ghosts.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(GhostSpawnClassificationSystemGroup), OrderFirst = true)]
    public partial struct GhostSpawnClassificationSystem : ISystem
    {
    }

    /// <summary>Client: switches the ghosts queued in <see cref="GhostPredictionSwitchingQueues"/>.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(GhostSimulationSystemGroup))]
    [UpdateAfter(typeof(GhostReceiveSystem))]
    public partial struct GhostPredictionSwitchingSystem : ISystem
    {
        public void OnCreate(ref SystemState state) => NetWorld.Get(state.World).CreateSwitchingQueues();
        public void OnUpdate(ref SystemState state) => NetWorld.Get(state.World).SwitchPredictionModes();
        public void OnDestroy(ref SystemState state) => NetWorld.Get(state.World).DisposeSwitchingQueues();
    }

    /// <summary>Server: at the end of a tick, the ghosts' state goes to the in-game connections.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateBefore(typeof(RpcCommandRequestSystemGroup))]
    public partial struct GhostSendSystem : ISystem
    {
        public void OnUpdate(ref SystemState state) => NetWorld.Get(state.World).SendGhostSnapshots();
    }
}

namespace Unity.NetCode
{
    /// <summary>Client: the command target's input components leave for the server after input gathering.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(CommandSendSystemGroup), OrderFirst = true)]
    internal partial struct InputSendSystem : ISystem
    {
        public void OnUpdate(ref SystemState state) => NetWorld.Get(state.World).SendInputs();
    }

    /// <summary>Server: received inputs are written to the command targets before the predicted tick.</summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(CopyCommandBufferToInputSystemGroup), OrderFirst = true)]
    internal partial struct InputApplySystem : ISystem
    {
        public void OnUpdate(ref SystemState state) => NetWorld.Get(state.World).ApplyInputs();
    }
}
