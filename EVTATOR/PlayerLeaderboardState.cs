using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Singleton beside the PlayerLeaderboardEntry and TeamLeaderboardEntry buffers: the two
    /// leading players, the counts, and a Version bumped on every change of the standings.
    /// </summary>
    public struct PlayerLeaderboardState : IComponentData
    {
        public PlayerLeaderboardEntry First;
        public PlayerLeaderboardEntry Second;
        public int Count;
        public int TeamCount;
        public uint Version;
    }
}
