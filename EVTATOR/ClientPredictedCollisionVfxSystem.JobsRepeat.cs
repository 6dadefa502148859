/*
 * Predicts collision effects on the client for contacts between the locally owned ship and other
 * ships or asteroids, running three jobs in a fixed order each physics step. ClearJob empties the
 * shared lists. CollectJob turns each matching physics collision event into a Contact with a fixed
 * body order. EmitJob sorts the contacts, keeps one per pair, and matches them against last step's
 * sorted History. That match decides whether a contact is a new impact or a sustained one, and
 * then updates the pair's timers and appends ClientCollisionVfxEvent entries with impact energy
 * and crumb particle counts.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;

namespace EVTATOR
{
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.Default)]
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(PhysicsSystemGroup))]
    public partial struct ClientPredictedCollisionVfxSystem : ISystem
    {
        [BurstCompile]
        internal partial struct ClearJob : IJob
        {
            /// <summary>
            /// That list held history from two steps back, so clearing it lets EmitJob refill it
            /// with exactly one sorted entry per pair.
            /// </summary>
            public void Execute()
            {
                Contacts.Clear();
                Current.Clear();
            }
        }

        [BurstCompile]
        internal partial struct CollectJob : ICollisionEventsJob
        {
            /// <summary>
            /// Every event that passes the filters is appended, so one pair can appear several
            /// times; EmitJob reduces these to one.
            /// </summary>
            public void Execute(CollisionEvent collision)
            {
                // At least one body must be a ship whose GhostOwner matches this client's
                // NetworkId.
                if (!IsLocalShip(collision.EntityA) && !IsLocalShip(collision.EntityB))
                {
                    return;
                }

                // Both bodies need a ship or asteroid category; a missing or other category drops
                // the event.
                if (!IsShipOrAsteroid(collision.EntityA) || !IsShipOrAsteroid(collision.EntityB))
                {
                    return;
                }

                // Pre-step velocities are required on both bodies, so speeds reflect motion before
                // the solver changed them.
                if (!Velocities.TryGetComponent(collision.EntityA, out CollisionPreStepVelocity first) ||
                    !Velocities.TryGetComponent(collision.EntityB, out CollisionPreStepVelocity second))
                {
                    return;
                }

                // Ordering by Index then Version gives the same First/Second whichever body the
                // event reports as A, and the normal is negated when swapped. ClosingSpeed uses
                // A/B order, but swapping both velocities and the normal leaves the dot product
                // unchanged. Example: relative velocity (-4,0,0) on normal (-1,0,0) gives 4, while
                // a separating pair gives a negative dot that is clamped to 0.
                var firstIsCanonical = collision.EntityA.Index < collision.EntityB.Index ||
                                       (collision.EntityA.Index == collision.EntityB.Index && collision.EntityA.Version < collision.EntityB.Version);
                ref var contacts = ref Contacts;
                Contact contact = new()
                {
                    First = firstIsCanonical ? collision.EntityA : collision.EntityB,
                    Second = firstIsCanonical ? collision.EntityB : collision.EntityA,
                    Normal = firstIsCanonical ? collision.Normal : -collision.Normal,
                    Speed = math.length(first.Linear - second.Linear),
                    ClosingSpeed = math.max(0, math.dot(second.Linear - first.Linear, collision.Normal))
                };
                contacts.Add(contact);
            }

            private bool IsLocalShip(Entity entity)
            {
                return Ships.HasComponent(entity) &&
                       Owners.TryGetComponent(entity, out GhostOwner owner) &&
                       owner.NetworkId == NetworkId;
            }

            private bool IsShipOrAsteroid(Entity entity)
            {
                return Categories.TryGetComponent(entity, out InteractionCategoryId category) &&
                       (category.Value == InteractionCategory.Ship ||
                        category.Value == InteractionCategory.Asteroid);
            }
        }

        [BurstCompile]
        internal partial struct EmitJob : IJob
        {
            public void Execute()
            {
                // Sorting puts repeats of a pair side by side in the same order Previous was
                // written in last step.
                Contacts.Sort();
                int previousIndex = 0;
                for (int current = 0; current < Contacts.Length;)
                {
                    Contact contact = Contacts[current++];
                    // A run of equal pairs collapses to the one with the highest ClosingSpeed.
                    while (current < Contacts.Length && contact.CompareTo(Contacts[current]) == 0)
                    {
                        Contact candidate = Contacts[current++];
                        if (candidate.ClosingSpeed > contact.ClosingSpeed)
                        {
                            contact = candidate;
                        }
                    }

                    // Both lists share CompareTo's order, so previousIndex only moves forward;
                    // history for pairs not touching this step is passed over and dropped.
                    while (previousIndex < Previous.Length && Previous[previousIndex].Contact.CompareTo(contact) < 0)
                    {
                        previousIndex++;
                    }

                    // A pair seen last step keeps its timers; a new pair starts with zero SinceVfx
                    // and Budget, so one step apart makes the next touch new again.
                    bool sustained = previousIndex < Previous.Length && Previous[previousIndex].Contact.CompareTo(contact) == 0;
                    History history = sustained ? Previous[previousIndex] : default;
                    history.Contact = contact;
                    Emit(contact, sustained, ref history);
                    // One entry per pair, in sorted order, keeps next step's merge valid.
                    Current.Add(history);
                }
            }

            private void Emit(Contact contact, bool sustained, ref History history)
            {
                // Energy applies only on a contact's first step, above MinimumImpactSpeed, and
                // only when both bodies have a mass.
                float energy = 0;
                if (!sustained && contact.ClosingSpeed >= Config.MinimumImpactSpeed)
                {
                    if (Masses.TryGetComponent(contact.First, out CollisionMass firstMass) &&
                        Masses.TryGetComponent(contact.Second, out CollisionMass secondMass))
                    {
                        // The floor keeps the reduced mass from dividing by zero.
                        float firstMassValue = math.max(0.001f, firstMass.Value);
                        float secondMassValue = math.max(0.001f, secondMass.Value);
                        float speedRatio = contact.ClosingSpeed / Config.ReferenceSpeed;
                        float equivalentMass = firstMassValue * secondMassValue / (firstMassValue + secondMassValue);
                        // Example: masses 2 and 2 give a reduced mass of 1; closing speed 10 over
                        // reference speed 5 gives a ratio of 2, so energy is 4 divided by
                        // ReferenceMass.
                        energy = speedRatio * speedRatio * equivalentMass / Config.ReferenceMass;
                    }
                }

                int crumbCount = 0;
                // Below the threshold the timers neither advance nor reset.
                if (contact.Speed >= Config.CrumbSpeedThreshold)
                {
                    history.SinceVfx += DeltaTime;
                    history.Budget += contact.Speed * Config.CrumbParticlesPerSpeed * DeltaTime;
                    if (!sustained)
                    {
                        // A new contact emits a burst at once and restarts accumulation.
                        crumbCount = (int)math.ceil(contact.Speed * Config.CrumbParticlesPerSpeed);
                        history.SinceVfx = 0;
                        history.Budget = 0;
                    }
                    else if (history.SinceVfx >= Config.CrumbEventInterval)
                    {
                        // Example: speed 10, 3 particles per speed, and step 0.05 add 1.5 per
                        // step; with interval 0.08, two sustained steps give SinceVfx 0.1 and
                        // Budget 3, so 3 particles are emitted and Budget returns to 0.
                        crumbCount = (int)math.floor(history.Budget);
                        // When the floor is 0, the timer keeps running and the fraction carries
                        // over.
                        if (crumbCount > 0)
                        {
                            history.SinceVfx = 0;
                            history.Budget -= crumbCount;
                        }
                    }
                }

                // Nothing to show; the updated history is still stored.
                if (crumbCount == 0 && energy <= 0)
                {
                    return;
                }

                // Without transforms and radii on both bodies no event is added, although the
                // history was already advanced.
                if (!Transforms.TryGetComponent(contact.First, out LocalTransform firstTransform) ||
                    !Transforms.TryGetComponent(contact.Second, out LocalTransform secondTransform) ||
                    !Radii.TryGetComponent(contact.First, out CollisionRadius firstRadius) ||
                    !Radii.TryGetComponent(contact.Second, out CollisionRadius secondRadius))
                {
                    return;
                }

                // First's surface lies along -Normal and Second's along +Normal, each at its
                // scaled radius; the event sits at their midpoint.
                float3 firstSurface = firstTransform.Position - contact.Normal * firstRadius.Value * firstTransform.Scale;
                float3 secondSurface = secondTransform.Position + contact.Normal * secondRadius.Value * secondTransform.Scale;
                Events.Add(new ClientCollisionVfxEvent
                {
                    Position = (firstSurface + secondSurface) * 0.5f,
                    Normal = contact.Normal,
                    FirstGhostId = Ghosts.TryGetComponent(contact.First, out GhostInstance firstGhost)
                        ? firstGhost.ghostId : 0,
                    SecondGhostId = Ghosts.TryGetComponent(contact.Second, out GhostInstance secondGhost)
                        ? secondGhost.ghostId : 0,
                    ParticleCount = crumbCount > 0
                        ? (byte)math.clamp(crumbCount, 3, (int)Config.MaximumParticlesPerEvent)
                        : (byte)0,
                    Predicted = true,
                    Impact = energy
                });
            }
        }
    }
}
