using Unity.Mathematics;

namespace EVTATOR
{
    /// <summary>
    /// Initial heading of a launched missile: a vertical launch with an aim
    /// point heads from the muzzle toward it; otherwise the firer's forward
    /// direction is used.
    /// </summary>
    public static class MissileLaunchDirection
    {
        public static float2 Resolve(
            MissileLaunchMode mode,
            float2 forward,
            float2 muzzle,
            float2 aimPosition,
            bool hasAim)
        {
            var fallback = math.normalizesafe(forward, new float2(0f, 1f));
            return mode == MissileLaunchMode.Vertical && hasAim
                ? math.normalizesafe(aimPosition - muzzle, fallback)
                : fallback;
        }
    }
}
