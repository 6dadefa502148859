/*
 * Defines a dynamic buffer element that stores one float value per entry.
 */
using Unity.Entities;

namespace Unity.Deformations
{
    public struct BlendShapeWeight : IBufferElementData
    {
        public float Value;
    }
}
