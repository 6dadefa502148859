using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Transient asteroid-wide damage multiplier; zero means natural strata differentiation.
    /// </summary>
    public struct AsteroidDamageMultiplier : IComponentData
    {
        public float Value;
    }
}
