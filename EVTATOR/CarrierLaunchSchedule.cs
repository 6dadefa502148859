using Unity.Entities;
using Unity.NetCode;

namespace EVTATOR
{
    /// <summary>
    /// One transparent owner scheduler; slot buffers store the durable drone bindings.
    /// </summary>
    [GhostComponent(PrefabType = GhostPrefabType.Server)]
    public struct CarrierLaunchSchedule : IComponentData
    {
        public double NextLaunchAt;
    }
}
