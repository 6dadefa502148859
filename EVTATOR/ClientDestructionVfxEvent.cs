using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// A destruction effect reported by the server (DestructionVfxRpc), queued on the connection
    /// for the presentation.
    /// </summary>
    public struct ClientDestructionVfxEvent : IBufferElementData
    {
        public FixedString64Bytes DefinitionId;
        public float3 Position;
        public float CollisionRadius;
        public int SourceNetworkId;
        public DestructionTargetKind TargetKind;
        public DestructionVfxPhase Phase;
    }
}
