/*
 * Holds a regeneration rate in percent per second, unreplicated.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct ShipRegeneration : IComponentData
    {
        public float PercentPerSecond;
    }
}
