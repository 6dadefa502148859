// Part of the Unity stand-in: Unity.Profiling, inert (see README, stubs/).
using System;

namespace Unity.Profiling
{
    /// <summary>A named profiler sample; there is no profiler, so samples record nothing.</summary>
    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(string name)
        {
        }

        public AutoScope Auto() => new AutoScope();

        public readonly struct AutoScope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
