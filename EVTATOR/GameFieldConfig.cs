/*
 * Field-wide settings: base and defense-drone prefabs with a per-base drone count, the float2
 * field size, return-band and warp-entry tuning, and base scatter and safe radii. BaseRandomState
 * and BasesSpawned sit in the same component, next to these tuning values.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace EVTATOR
{
    public struct GameFieldConfig : IComponentData
    {
        public Entity BasePrefab;
        public Entity DefenseDronePrefab;
        public int DefenseDroneCountPerBase;
        public float2 FieldSize;
        public float ReturnBandWidth;
        public float OutwardVelocityDampingExponent;
        public float ReturnAcceleration;
        public float BaseSpawnScatterRadius;
        public float BaseSafeRadius;
        public float WarpEntryDuration;
        public float WarpEntryOutsideDistance;
        public uint BaseRandomState;
        public byte BasesSpawned;
    }
}
