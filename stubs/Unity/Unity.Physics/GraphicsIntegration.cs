// Part of the Unity stand-in: Unity.Physics.GraphicsIntegration smoothing flag, kept as state (see README, stubs/).
using Unity.Entities;

namespace Unity.Physics.GraphicsIntegration
{
    /// <summary>Asks for a smoothed rendered pose; nothing is rendered, so it is kept as set.</summary>
    public struct PhysicsGraphicalSmoothing : IComponentData
    {
        public byte ApplySmoothing;
    }
}
