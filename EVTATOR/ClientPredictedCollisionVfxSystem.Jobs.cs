/*
 * Predicts collision effects on the client with three Burst jobs. CollectJob keeps physics
 * collision events where at least one body is a ship owned by this client's NetworkId and both
 * bodies are ships or asteroids, storing each as a Contact with its entity pair in a fixed order.
 * ClearJob empties the Contacts and Current lists. EmitJob sorts the contacts, merges duplicates
 * of the same pair, matches each against the Previous history to tell a new hit from a sustained
 * one, updates that pair's particle budget and appends ClientCollisionVfxEvent entries.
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
    public partial struct ClientPredictedCollisionVfxSystem : ISystem
    {
        [BurstCompile]
        internal partial struct CollectJob : ICollisionEventsJob
        {
            public NativeList<Contact> Contacts;
            public int NetworkId;
            [ReadOnly] public ComponentLookup<GhostOwner> Owners;
            [ReadOnly] public ComponentLookup<ShipTag> Ships;
            [ReadOnly] public ComponentLookup<InteractionCategoryId> Categories;
            [ReadOnly] public ComponentLookup<CollisionPreStepVelocity> Velocities;

            public void Execute(CollisionEvent collision)
            {
                if (!IsLocalShip(collision.EntityA) && !IsLocalShip(collision.EntityB)) return;
                if (!IsShipOrAsteroid(collision.EntityA) || !IsShipOrAsteroid(collision.EntityB)) return;
                // Speed and closing speed come from these pre-step velocities, so a pair without
                // them on both bodies is dropped.
                if (!Velocities.TryGetComponent(collision.EntityA, out var a) || !Velocities.TryGetComponent(collision.EntityB, out var b)) return;
                // Ordering by entity index then version makes the A-B and B-A events of one pair
                // produce the same First and Second; the normal is negated on a swap so it stays
                // relative to First.
                var first = collision.EntityA.Index < collision.EntityB.Index ||
                    (collision.EntityA.Index == collision.EntityB.Index && collision.EntityA.Version < collision.EntityB.Version);
                Contacts.Add(new Contact
                {
                    First = first ? collision.EntityA : collision.EntityB,
                    Second = first ? collision.EntityB : collision.EntityA,
                    Normal = first ? collision.Normal : -collision.Normal,
                    Speed = math.length(a.Linear - b.Linear),
                    ClosingSpeed = math.max(0f, math.dot(b.Linear - a.Linear, collision.Normal))
                });
            }

            private bool IsLocalShip(Entity entity) =>
                Ships.HasComponent(entity) && Owners.TryGetComponent(entity, out var owner) && owner.NetworkId == NetworkId;

            private bool IsShipOrAsteroid(Entity entity) =>
                Categories.TryGetComponent(entity, out var category) &&
                (category.Value == InteractionCategory.Ship || category.Value == InteractionCategory.Asteroid);
        }

        [BurstCompile]
        internal partial struct ClearJob : IJob
        {
            public NativeList<Contact> Contacts;
            public NativeList<History> Current;

            public void Execute()
            {
                Contacts.Clear();
                Current.Clear();
            }
        }

        [BurstCompile]
        internal partial struct EmitJob : IJob
        {
            public NativeList<Contact> Contacts;
            [ReadOnly] public NativeList<History> Previous;
            public NativeList<History> Current;
            public CollisionResponseConfig Config;
            public float DeltaTime;
            [ReadOnly] public ComponentLookup<CollisionMass> Masses;
            [ReadOnly] public ComponentLookup<LocalTransform> Transforms;
            [ReadOnly] public ComponentLookup<CollisionRadius> Radii;
            [ReadOnly] public ComponentLookup<GhostInstance> Ghosts;
            public DynamicBuffer<ClientCollisionVfxEvent> Events;

            public void Execute()
            {
                // Sorting puts equal contacts side by side; Previous is walked with one forward
                // index, which relies on it being in the same sorted order that Current is built
                // in.
                Contacts.Sort();
                var previousIndex = 0;
                for (var i = 0; i < Contacts.Length;)
                {
                    var contact = Contacts[i++];
                    while (i < Contacts.Length && contact.CompareTo(Contacts[i]) == 0)
                    {
                        // Among contacts equal under CompareTo, the one with the highest
                        // ClosingSpeed is kept.
                        if (Contacts[i].ClosingSpeed > contact.ClosingSpeed) contact = Contacts[i];
                        ++i;
                    }
                    while (previousIndex < Previous.Length && Previous[previousIndex].Contact.CompareTo(contact) < 0) ++previousIndex;
                    var sustained = previousIndex < Previous.Length && Previous[previousIndex].Contact.CompareTo(contact) == 0;
                    // A sustained contact carries its SinceVfx and Budget over; a new contact
                    // starts from zeros.
                    var history = sustained ? Previous[previousIndex] : new History();
                    history.Contact = contact;
                    Emit(contact, sustained, ref history);
                    Current.Add(history);
                }
            }
            private void Emit(Contact contact, bool sustained, ref History history)
            {
                var impact = 0f;
                // Impact is computed only on a contact's first step: closing speed over
                // ReferenceSpeed, squared, times the reduced mass over ReferenceMass; for example
                // closing 10, reference speed 5, masses 2 and 2, reference mass 1 gives 4.
                if (!sustained && contact.ClosingSpeed >= Config.MinimumImpactSpeed &&
                    Masses.TryGetComponent(contact.First, out var firstMass) && Masses.TryGetComponent(contact.Second, out var secondMass))
                {
                    // Masses are floored at 0.001 so the reduced-mass denominator is never zero.
                    var firstKg = math.max(0.001f, firstMass.Value);
                    var secondKg = math.max(0.001f, secondMass.Value);
                    var speed = contact.ClosingSpeed / Config.ReferenceSpeed;
                    impact = speed * speed * (firstKg * secondKg / (firstKg + secondKg)) / Config.ReferenceMass;
                }
                var particleCount = 0;
                // Below CrumbSpeedThreshold no crumbs are emitted and the history accumulators are
                // left unchanged.
                if (contact.Speed >= Config.CrumbSpeedThreshold)
                {
                    history.SinceVfx += DeltaTime;
                    history.Budget += contact.Speed * Config.CrumbParticlesPerSpeed * DeltaTime;
                    if (!sustained)
                    {
                        // A new contact emits at once and resets both accumulators; speed 3.2 at 2
                        // particles per speed gives ceil(6.4) = 7.
                        particleCount = (int)math.ceil(contact.Speed * Config.CrumbParticlesPerSpeed);
                        history.SinceVfx = 0f;
                        history.Budget = 0f;
                    }
                    else if (history.SinceVfx >= Config.CrumbEventInterval)
                    {
                        // A sustained contact spends the whole particles of its budget once the
                        // interval has passed and keeps the fraction; if the floor is 0, SinceVfx
                        // keeps growing.
                        particleCount = (int)math.floor(history.Budget);
                        if (particleCount > 0) { history.SinceVfx = 0f; history.Budget -= particleCount; }
                    }
                }
                if (particleCount == 0 && impact <= 0f) return;
                // Without a transform and a radius on both bodies no event is added, though the
                // history changes above are still kept.
                if (!Transforms.TryGetComponent(contact.First, out var firstTransform) || !Transforms.TryGetComponent(contact.Second, out var secondTransform) ||
                    !Radii.TryGetComponent(contact.First, out var firstRadius) || !Radii.TryGetComponent(contact.Second, out var secondRadius)) return;
                // Surface points lie along the normal, back from First and forward from Second,
                // and the event sits midway: centres 0 and 10 on x, radii 2 and 3, normal -x and
                // scale 1 give points 2 and 7 and position 4.5.
                var firstPoint = firstTransform.Position - contact.Normal * firstRadius.Value * firstTransform.Scale;
                var secondPoint = secondTransform.Position + contact.Normal * secondRadius.Value * secondTransform.Scale;
                // A nonzero particle count is clamped to at least 3 and at most
                // MaximumParticlesPerEvent, an impact-only event carries 0, and ghost ids fall
                // back to 0 without a GhostInstance.
                Events.Add(new ClientCollisionVfxEvent
                {
                    Position = (firstPoint + secondPoint) * 0.5f,
                    Normal = contact.Normal,
                    FirstGhostId = Ghosts.TryGetComponent(contact.First, out var first) ? first.ghostId : 0,
                    SecondGhostId = Ghosts.TryGetComponent(contact.Second, out var second) ? second.ghostId : 0,
                    ParticleCount = particleCount > 0 ? (byte)math.clamp(particleCount, 3, (int)Config.MaximumParticlesPerEvent) : (byte)0,
                    Predicted = true,
                    Impact = impact
                });
            }
        }
    }
}
