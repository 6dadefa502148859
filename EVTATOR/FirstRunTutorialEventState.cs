using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Counts of the local player's first-run tutorial events, kept on the client connection.
    /// </summary>
    public struct FirstRunTutorialEventState : IComponentData
    {
        public int AsteroidsDestroyed;
        public int ResourcesCollected;
    }
}
