using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Marks a connection whose admission has spawned its player session.
    /// </summary>
    public struct NetworkPlayerSpawned : IComponentData
    {
    }
}
