/*
 * Dynamic-buffer element describing one edge-marker target: its entity, fixed-size name, defense
 * radius, team and marker kind.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace EVTATOR
{
    public struct EdgeMarkerTarget : IBufferElementData
    {
        public Entity Entity;
        public FixedString64Bytes Name;
        public float DefenseRadius;
        public TeamId Team;
        public EdgeMarkerKind Kind;
    }
}
