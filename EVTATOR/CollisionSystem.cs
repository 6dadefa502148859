/*
 * Turns physics collision events into damage and particle events. CollectJob records each event as
 * a ContactPair with its entities in a canonical order, using pre-step linear velocities to derive
 * closing and relative speed. DamageJob sorts the pairs, merges duplicates, and filters them by
 * category, terminal state and team rules. It then emits damage for both sides and crumb VFX, and
 * appends a ContactHistory per accepted pair to Current. ClearJob must run before the other two
 * each frame, because both append rather than overwrite.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    public partial struct CollisionSystem : ISystem
    {
        [BurstCompile]
        internal partial struct ClearJob : IJob
        {
            public NativeList<ContactPair> Pairs;
            public NativeList<ContactHistory> Current;

            /// <summary>
            /// Empties both per-frame lists so that CollectJob and DamageJob start from zero
            /// entries instead of piling onto last frame's data.
            /// </summary>
            public void Execute()
            {
                Pairs.Clear();
                Current.Clear();
            }
        }

        [BurstCompile]
        internal partial struct CollectJob : ICollisionEventsJob
        {
            public NativeList<ContactPair> Pairs;
            [ReadOnly] public ComponentLookup<CollisionPreStepVelocity> Velocities;

            public void Execute(CollisionEvent collision)
            {
                // Events where either entity lacks CollisionPreStepVelocity are dropped, so such
                // entities never take part in damage or VFX.
                if (!Velocities.TryGetComponent(collision.EntityA, out CollisionPreStepVelocity a) ||
                    !Velocities.TryGetComponent(collision.EntityB, out CollisionPreStepVelocity b))
                    return;

                // Orders the entities by CompareEntity so the same two bodies always produce the
                // same First/Second. The normal is negated when they swap, keeping it in the same
                // frame relative to First.
                bool aIsFirst = ContactPair.CompareEntity(collision.EntityA, collision.EntityB) < 0;
                // A zero-length normal stays zero instead of becoming NaN, which then yields a
                // closing speed of 0.
                float3 normal = math.normalizesafe(collision.Normal, float3.zero);
                float3 relative = b.Linear - a.Linear;
                // ClosingSpeed keeps only the approaching part of relative velocity along the
                // normal. With relative (-3,0,0), normal (-1,0,0) gives 3, while (1,0,0) gives 0
                // because the bodies are separating.
                Pairs.Add(new ContactPair
                {
                    First = aIsFirst ? collision.EntityA : collision.EntityB,
                    Second = aIsFirst ? collision.EntityB : collision.EntityA,
                    Normal = aIsFirst ? normal : -normal,
                    ClosingSpeed = math.max(0f, math.dot(relative, normal)),
                    RelativeSpeed = math.length(relative),
                });
            }
        }

        [BurstCompile]
        internal partial struct DamageJob : IJob
        {
            public NativeList<ContactPair> Pairs;
            /// <summary>
            /// The merge walk in Execute only moves forward, so this list must be sorted in the
            /// same order as the sorted Pairs.
            /// </summary>
            [ReadOnly] public NativeList<ContactHistory> Previous;
            public NativeList<ContactHistory> Current;
            public CollisionResponseConfig Config;
            public float DeltaTime;
            public InteractionRulesConfig Rules;
            [ReadOnly] public ComponentLookup<TeamId> Teams;
            [ReadOnly] public ComponentLookup<InteractionCategoryId> Categories;
            [ReadOnly] public ComponentLookup<ShipTerminalState> Terminal;
            [ReadOnly] public ComponentLookup<CollisionDamage> Damage;
            [ReadOnly] public ComponentLookup<CollisionMass> Masses;
            [ReadOnly] public ComponentLookup<LocalTransform> Transforms;
            [ReadOnly] public ComponentLookup<CollisionRadius> Radii;
            public DynamicBuffer<DamageEvent> Events;
            public DynamicBuffer<CollisionVfxEvent> VfxEvents;

            public void Execute()
            {
                // Sorting puts every event for the same pair next to each other. The inner loop
                // then keeps only the one with the largest ClosingSpeed.
                Pairs.Sort();
                int previousIndex = 0;
                for (int i = 0; i < Pairs.Length;)
                {
                    ContactPair pair = Pairs[i++];
                    while (i < Pairs.Length && pair.CompareTo(Pairs[i]) == 0)
                    {
                        ContactPair candidate = Pairs[i++];
                        if (candidate.ClosingSpeed > pair.ClosingSpeed)
                            pair = candidate;
                    }

                    // Both entities need a category of Ship or Asteroid, and neither may have an
                    // enabled ShipTerminalState.
                    if (!Categories.HasComponent(pair.First) || !Categories.HasComponent(pair.Second) ||
                        !IsShipOrAsteroid(Categories[pair.First].Value) || !IsShipOrAsteroid(Categories[pair.Second].Value) ||
                        IsTerminal(pair.First) || IsTerminal(pair.Second))
                        continue;
                    // An entity without TeamId is treated as team 0.
                    byte firstTeam = Teams.TryGetComponent(pair.First, out TeamId first) ? first.Value : (byte)0;
                    byte secondTeam = Teams.TryGetComponent(pair.Second, out TeamId second) ? second.Value : (byte)0;
                    TeamRelation relation = TeamInteractionPolicy.ResolveRelation(firstTeam, secondTeam);
                    if (!TeamInteractionPolicy.CanContact(Rules, Categories[pair.First].Value, Categories[pair.Second].Value, relation))
                        continue;

                    // Both lists are sorted, so this cursor-advance finds the matching history in
                    // linear total time.
                    while (previousIndex < Previous.Length && Previous[previousIndex].Pair.CompareTo(pair) < 0)
                        previousIndex++;
                    bool sustained = previousIndex < Previous.Length && Previous[previousIndex].Pair.CompareTo(pair) == 0;
                    // A new contact starts from a default history, with zero SinceVfx and
                    // ParticleBudget.
                    ContactHistory history = sustained ? Previous[previousIndex] : default;
                    history.Pair = pair;

                    // Entry uses reduced effective mass; continuing contact uses
                    // closing speed and per-component collision damage.
                    float impact = 0f;
                    // Impact damage applies only on the first frame of contact and uses reduced
                    // mass m1*m2/(m1+m2). Example: masses 2 and 2 give 1, so at ReferenceSpeed
                    // with ReferenceMass 1 the impact is 1. The 0.001 floor keeps the denominator
                    // above zero.
                    if (!sustained && pair.ClosingSpeed >= Config.MinimumImpactSpeed &&
                        Masses.TryGetComponent(pair.First, out CollisionMass firstMass) &&
                        Masses.TryGetComponent(pair.Second, out CollisionMass secondMass))
                    {
                        float firstMassValue = math.max(0.001f, firstMass.Value);
                        float secondMassValue = math.max(0.001f, secondMass.Value);
                        float speedRatio = pair.ClosingSpeed / Config.ReferenceSpeed;
                        impact = speedRatio * speedRatio * (firstMassValue * secondMassValue / (firstMassValue + secondMassValue)) / Config.ReferenceMass;
                    }
                    // Sustained contact deals damage per second scaled by DeltaTime, and by
                    // closing speed over ReferenceSpeed clamped to 0..1.
                    float pressure = sustained ? Config.SustainedDamagePerSecond * DeltaTime * math.saturate(pair.ClosingSpeed / Config.ReferenceSpeed) : 0f;
                    // Called once for each direction. Each side damages the other based on its own
                    // CollisionDamage.
                    Emit(pair.First, pair.Second, relation, impact, pressure);
                    Emit(pair.Second, pair.First, relation, impact, pressure);

                    EmitVfx(pair, sustained, ref history);
                    // Every pair that passed the filters is recorded, even if it produced no
                    // damage or VFX.
                    Current.Add(history);
                }
            }

            private static bool IsShipOrAsteroid(InteractionCategory category) =>
                category == InteractionCategory.Ship || category == InteractionCategory.Asteroid;

            private bool IsTerminal(Entity entity) =>
                this.Terminal.HasComponent(entity) && this.Terminal.IsComponentEnabled(entity);

            private void Emit(Entity source, Entity target, TeamRelation relation, float impact, float pressure)
            {
                if (!this.Damage.TryGetComponent(source, out CollisionDamage damage) || damage.Value <= 0f ||
                    !TeamInteractionPolicy.CanDamage(Rules, Categories[source].Value, Categories[target].Value, relation))
                    return;
                // Only the impact part is capped. Example: damage 10, impact 5,
                // MaximumImpactDamage 30 gives 30 plus the uncapped pressure.
                float value = math.min(Config.MaximumImpactDamage, damage.Value * impact) + pressure;
                if (value > 0f)
                    Events.Add(new DamageEvent { Source = source, Target = target, Value = value });
            }

            private void EmitVfx(ContactPair pair, bool sustained, ref ContactHistory history)
            {
                // Below the threshold this returns before touching the history, so SinceVfx and
                // ParticleBudget stay frozen.
                if (pair.RelativeSpeed < Config.CrumbSpeedThreshold)
                    return;

                history.SinceVfx += DeltaTime;
                history.ParticleBudget += pair.RelativeSpeed * Config.CrumbParticlesPerSpeed * DeltaTime;
                int particleCount;
                if (!sustained)
                {
                    // A new contact emits right away, with ceil(speed × rate) particles, and
                    // resets both accumulators.
                    particleCount = (int)math.ceil(pair.RelativeSpeed * Config.CrumbParticlesPerSpeed);
                    history.SinceVfx = 0f;
                    history.ParticleBudget = 0f;
                }
                else
                {
                    // Sustained contact emits at most once per CrumbEventInterval, as whole
                    // particles from the budget. A budget of 4.7 emits 4 and keeps 0.7.
                    if (history.SinceVfx < Config.CrumbEventInterval)
                        return;
                    particleCount = (int)math.floor(history.ParticleBudget);
                    if (particleCount < 1)
                        return;
                    history.SinceVfx = 0f;
                    history.ParticleBudget -= particleCount;
                }
                // The count is forced into 3..MaximumParticlesPerEvent before the byte cast below.
                particleCount = math.clamp(particleCount, 3, (int)Config.MaximumParticlesPerEvent);

                // A missing transform or radius skips the event, but the history counters above
                // have already been reset or spent.
                if (!Transforms.TryGetComponent(pair.First, out LocalTransform firstTransform) ||
                    !Transforms.TryGetComponent(pair.Second, out LocalTransform secondTransform) ||
                    !Radii.TryGetComponent(pair.First, out CollisionRadius firstRadius) ||
                    !Radii.TryGetComponent(pair.Second, out CollisionRadius secondRadius))
                    return;

                // Each surface point is found by offsetting its centre along the normal by its
                // scaled radius, and the event sits halfway between them. Example: first at the
                // origin and second at (3,0,0), radius 1, normal (-1,0,0), gives (1,0,0) and
                // (2,0,0), so the position is (1.5,0,0).
                float3 firstContact = firstTransform.Position - pair.Normal * firstRadius.Value * firstTransform.Scale;
                float3 secondContact = secondTransform.Position + pair.Normal * secondRadius.Value * secondTransform.Scale;
                VfxEvents.Add(new CollisionVfxEvent
                {
                    First = pair.First,
                    Second = pair.Second,
                    Position = (firstContact + secondContact) * 0.5f,
                    Normal = pair.Normal,
                    ParticleCount = (byte)particleCount,
                });
            }
        }
    }
}
