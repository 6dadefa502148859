/*
 * Holds a reference to the PreLateUpdateCommandBufferSystem and calls its Update from the last
 * slot of the server simulation group, after GhostSendSystem has run.
 */
using Unity.Entities;
using Unity.NetCode;
using UnityEngine.Scripting;

namespace EVTATOR
{
    /// <summary>
    /// Completes any command-buffer entries queued in Netcode's late update.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [CreateAfter(typeof(PreLateUpdateCommandBufferSystem))]
    [UpdateAfter(typeof(GhostSendSystem))]
    public sealed partial class ServerGhostSendFinalizationSystem : SystemBase
    {
        private PreLateUpdateCommandBufferSystem commands;

        [Preserve]
        protected override void OnCreate()
        {
            // CreateAfter on the class makes sure the command-buffer system is created before this
            // lookup, so one reference is kept for the world's lifetime.
            commands = World.GetOrCreateSystemManaged<PreLateUpdateCommandBufferSystem>();
        }

        [Preserve]
        protected override void OnUpdate()
        {
            // Calling Update directly plays back that system's queued commands at this point in
            // the frame.
            commands.Update();
        }
    }
}
