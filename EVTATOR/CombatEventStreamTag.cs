using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Marks the single entity whose buffers carry the server's combat events.
    /// </summary>
    public struct CombatEventStreamTag : IComponentData
    {
    }
}
