/*
 * Describes a sprite to fracture and the polygon geometry of each resulting fragment.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public struct SpriteFractureSource : IComponentData
    {
        public FixedString64Bytes DefinitionId;
        public float2 Center;
        public float2 AxisX;
        public float2 AxisY;
        public byte MinimumFragmentCount;
        public byte MaximumFragmentCount;
    }

    public struct SpriteFragmentGeometry
    {
        /// <summary>
        /// Capacity is 15 vertices: 128 bytes minus the 2 length bytes, divided by 8 bytes per
        /// float2.
        /// </summary>
        public FixedList128Bytes<float2> Vertices;
        public float2 Center;
        public float Radius;
    }
}
