using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Authoritative weapon-slot confirmation for deferred patch polish.
    /// The destruction hit itself remains unchanged.
    /// </summary>
    public struct ConfirmedManualHitEvent : IBufferElementData
    {
        public Entity SourceSession;
        public DestructionTargetKind TargetKind;
    }
}
