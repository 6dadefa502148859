using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// A collision effect to show on the client: a server CollisionVfxRpc, or a contact the client
    /// predicted itself (Predicted, with its Impact strength).
    /// </summary>
    public struct ClientCollisionVfxEvent : IBufferElementData
    {
        public float3 Position;
        public float3 Normal;
        public int FirstGhostId;
        public int SecondGhostId;
        public byte ParticleCount;
        public bool Predicted;
        public float Impact;
    }
}
