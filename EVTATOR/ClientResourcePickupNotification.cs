using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// A resource pickup reported by the server (ResourcePickupCollectedRpc), queued on the
    /// connection for the pickup presentation.
    /// </summary>
    public struct ClientResourcePickupNotification : IBufferElementData
    {
        public float3 Position;
        public int Value;
        public int EmitterId;
    }
}
