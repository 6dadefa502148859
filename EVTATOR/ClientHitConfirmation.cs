/*
 * Dynamic-buffer element pairing a destruction target kind with an IsKill byte.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct ClientHitConfirmation : IBufferElementData
    {
        public DestructionTargetKind TargetKind;
        public byte IsKill;
    }
}
