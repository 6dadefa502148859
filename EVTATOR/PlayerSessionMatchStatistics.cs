/*
 * Unreplicated per-session match totals: peak resources and enemy ships destroyed.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct PlayerSessionMatchStatistics : IComponentData
    {
        public int PeakResources;
        public int DestroyedEnemyShips;
    }
}
