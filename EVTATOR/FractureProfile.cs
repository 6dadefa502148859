/*
 * Per-entity fracture settings: a debris prefab with a cap on active debris, then float factors
 * and limits for debris mass, lifetime, scatter, spin, inherited velocity and deceleration, and
 * for impulse range, strength and velocity change. No field is replicated.
 */
using Unity.Entities;

namespace EVTATOR
{
    public struct FractureProfile : IComponentData
    {
        public Entity DebrisPrefab;
        public int MaximumActiveDebris;
        public float DebrisMassFraction;
        public float DebrisLifetimeSeconds;
        public float DebrisScatterSpeed;
        public float DebrisAngularSpeed;
        public float DebrisInheritedVelocityFraction;
        public float MaximumInheritedDebrisSpeed;
        public float DebrisLinearDeceleration;
        public float ImpulseRangeMultiplier;
        public float ImpulseStrengthMultiplier;
        public float MaximumImpulseVelocityDelta;
    }
}
