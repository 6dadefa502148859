using Unity.Entities;

namespace EVTATOR
{
    /// <summary>Immutable daughter-shot policy for RF missiles.</summary>
    public struct WeaponSalvoConfig : IComponentData
    {
        public byte ShotCount;
        public float ShotSpacingSeconds;
        public float FanRadians;
    }
}
