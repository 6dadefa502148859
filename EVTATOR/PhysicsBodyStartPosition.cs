/*
 * Stores a body's starting position and rotation as unreplicated data.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public struct PhysicsBodyStartPosition : IComponentData
    {
        public float3 Value;
        public quaternion Rotation;
    }
}
