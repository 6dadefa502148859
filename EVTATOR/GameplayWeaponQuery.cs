/*
 * Finds which entity a swept weapon sphere hits first. Execute resets the result and runs one
 * broad point-distance query around the segment midpoint, with this struct as the collector.
 * AddHit drops ineligible entities, sweeps precisely against each remaining body posed from its
 * LocalTransform, and keeps the smallest fraction. Callers fill the lookups and source fields
 * before Execute, then read Target, Fraction and ReceivesDamage.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    public struct GameplayWeaponQuery : ICollector<DistanceHit>
    {
        [ReadOnly] public CollisionWorld World;
        [ReadOnly] public ComponentLookup<LocalTransform> Transforms;
        [ReadOnly] public ComponentLookup<PhysicsBodyStartPosition> Starts;
        [ReadOnly] public ComponentLookup<Health> Healths;
        [ReadOnly] public ComponentLookup<ProjectileBlockerTag> Blockers;
        [ReadOnly] public ComponentLookup<GameplaySuppressed> Suppressed;
        [ReadOnly] public ComponentLookup<ActorOwner> Owners;
        [ReadOnly] public ComponentLookup<TeamId> Teams;
        [ReadOnly] public ComponentLookup<InteractionCategoryId> Categories;
        public InteractionRulesConfig Rules;
        public Entity SourceOwner;
        public InteractionCategory SourceCategory;
        public byte SourceTeam;
        public float3 Start, End;
        public float Radius;
        public bool IncludeTargetMotion;
        public Entity Target;
        public float Fraction;
        public byte ReceivesDamage;
        public bool EarlyOutOnFirstHit => false;
        public float MaxFraction { get; set; }
        public int NumHits { get; private set; }
        public void Execute(float maximumTargetDisplacement)
        {
            Target = Entity.Null;
            NumHits = 0;
            ReceivesDamage = 0;
            Fraction = 1f;
            // The search radius covers half the segment, the sphere radius and how far targets may
            // have moved. For example, a segment of length 10, radius 0.5 and displacement 2
            // search 7.5 around the midpoint.
            MaxFraction = math.distance(Start, End) * 0.5f + Radius + maximumTargetDisplacement;
            World.CalculateDistance(new PointDistanceInput
            {
                Position = (Start + End) * 0.5f, MaxDistance = MaxFraction, Filter = CollisionFilter.Default
            }, ref this);
        }
        public bool AddHit(DistanceHit hit)
        {
            Entity entity = hit.Entity;
            // Skips entities without a category or transform, the source owner itself, anything
            // owned by a non-null source owner, and suppressed entities.
            if (!Categories.HasComponent(entity) || !Transforms.HasComponent(entity) ||
                entity == SourceOwner || (Owners.TryGetComponent(entity, out ActorOwner owner) &&
                SourceOwner != Entity.Null && owner.Value == SourceOwner) ||
                (Suppressed.HasComponent(entity) && Suppressed.IsComponentEnabled(entity))) return false;
            bool damageable = Healths.TryGetComponent(entity, out Health health);
            // Dead damageable entities are ignored. An entity without Health only stops the shot
            // if it carries ProjectileBlockerTag.
            if ((damageable && health.Current <= 0f) || (!damageable && !Blockers.HasComponent(entity))) return false;
            byte teamB = Teams.TryGetComponent(entity, out TeamId team) ? team.Value : (byte)0;
            // Team rules apply only to damageable targets, so a blocker stops the shot whatever
            // its team.
            if (damageable && !TeamInteractionPolicy.CanDamage(Rules, SourceCategory, Categories[entity].Value,
                TeamInteractionPolicy.ResolveRelation(SourceTeam, teamB))) return false;
            RigidBody body = World.Bodies[hit.RigidBodyIndex];
            LocalTransform transform = Transforms[entity];
            body.WorldFromBody = new RigidTransform(transform.Rotation, transform.Position);
            body.Scale = transform.Scale;
            PhysicsBodyStartPosition start = default;
            // Target motion is used only when requested and a start position exists. A near-zero
            // start rotation, such as a default quaternion, falls back to the current rotation.
            bool hasStart = IncludeTargetMotion && Starts.TryGetComponent(entity, out start);
            float3 displacement = hasStart ? transform.Position - start.Value : float3.zero;
            quaternion startRotation = hasStart && math.lengthsq(start.Rotation.value) > 1.1920929E-07f
                ? start.Rotation : transform.Rotation;
            if (!GameplayPhysicsQueries.TrySweepSphere(in body, displacement, startRotation,
                Start, End, Radius, out float fraction)) return false;
            bool tie = math.abs(fraction - Fraction) <= 1E-06f;
            // Fractions within 1E-06 count as ties and go to the lower entity index, then the
            // lower version, so the result does not depend on hit order. NumHits counts only
            // improvements, and every accepted sweep hit still returns true.
            bool smaller = Target == Entity.Null || entity.Index < Target.Index ||
                (entity.Index == Target.Index && entity.Version < Target.Version);
            if (fraction < Fraction - 1E-06f || (tie && smaller))
            {
                Target = entity;
                Fraction = fraction;
                ReceivesDamage = (byte)(damageable ? 1 : 0);
                NumHits++;
            }
            return true;
        }
    }
}
