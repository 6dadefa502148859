using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Command buffers queued for the late part of the server frame. The system is not placed in
    /// a group: ServerGhostSendFinalizationSystem creates it and plays it back after ghost
    /// sending.
    /// </summary>
    [DisableAutoCreation]
    public partial class PreLateUpdateCommandBufferSystem : EntityCommandBufferSystem
    {
    }
}
