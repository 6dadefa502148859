using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Transient AI-only perception state; intentionally not serialized with the missile ghost.
    /// </summary>
    public struct AiMissilePriorityState : IComponentData
    {
        public Entity PreviousTarget;
        public byte Intercepting;
    }
}
