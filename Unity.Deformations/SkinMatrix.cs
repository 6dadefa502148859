/*
 * Defines a dynamic buffer element that stores one float3x4 matrix per entry.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Collections;

namespace Unity.Deformations
{
    public struct SkinMatrix : IBufferElementData
    {
        public float3x4 Value;
    }
}
