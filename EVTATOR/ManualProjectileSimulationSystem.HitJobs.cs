/*
 * Runs a manual projectile simulation tick as a chain of jobs that share one hit queue and one
 * float reference. ClearJob empties the queue and zeroes the float. SweepJob then runs in parallel
 * over simulated projectiles, writing at most one hit per projectile into the queue. Afterwards
 * either ClientHitsJob or ServerHitsJob drains the queue on one thread, so the jobs must be
 * scheduled in that order. Each projectile's ManualProjectileState records whether it has already
 * hit, and the server reads that state back when filling debris feedback.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Jobs;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Manual swept projectile simulation. Each server and client predicted
    /// tick tests the segment between a projectile's previous and current
    /// positions with the gameplay weapon query and queues the resulting hits.
    /// The server consumes the projectile and applies impulse, damage, hit
    /// events and debris feedback; clients only apply impulse.
    /// </summary>
    public partial class ManualProjectileSimulationSystem : SystemBase
    {
        [BurstCompile]
        internal partial struct ClearJob : IJob
        {
            /// <summary>
            /// Cleared every tick so hits queued on an earlier tick are never drained twice.
            /// </summary>
            public NativeQueue<Hit> Hits;
            public NativeReference<float> Maximum;

            public void Execute()
            {
                Hits.Clear();
                // SweepJob reads this value and passes it to the query's Execute call.
                Maximum.Value = 0.0f;
            }
        }

        [BurstCompile]
        [WithAll(typeof(ProjectileTag), typeof(Simulate))]
        internal partial struct SweepJob : IJobEntity
        {
            /// <summary>
            /// This is a template that SweepJob copies into a local for each entity, so parallel
            /// entities never share their start, end and source settings.
            /// </summary>
            public GameplayWeaponQuery Query;
            public NetworkTick Tick;
            [ReadOnly] public NativeReference<float> Maximum;
            [ReadOnly] public ComponentLookup<ProjectileSourceOwner> SourceOwners;
            public NativeQueue<Hit>.ParallelWriter Hits;

            private void Execute(Entity projectile,
                                 ref ManualProjectileState manual,
                                 in LocalTransform pose,
                                 in ProjectilePreviousPosition previous,
                                 in ProjectileVelocity velocity,
                                 in ProjectileLifetime lifetime,
                                 in CollisionRadius radius,
                                 in Damage damage,
                                 in ProjectileImpactImpulse impulse)
            {
                // A projectile is swept only while enabled and not finished, and only on ticks
                // after its shot tick, so the spawn tick itself is never tested and a finished
                // projectile never queues a second hit.
                if (manual.Enabled == 0 || manual.Finished != 0 || !Tick.IsNewerThan(manual.ShotTick)) { return; }

                var query = Query;
                query.Start = previous.Value;
                query.End = pose.Position;
                query.Radius = radius.Value;
                query.SourceOwner = SourceOwners[projectile].Value;
                // The source team comes from the query's own Teams lookup rather than a separate
                // job field.
                query.SourceTeam = query.Teams[projectile].Value;
                query.SourceCategory = InteractionCategory.Projectile;
                query.Execute(Maximum.Value);
                if (query.Target == Entity.Null)
                {
                    // An expired projectile, having swept the segment it moved along this tick, is
                    // queued with a null target so the server destroys it without impulse, damage
                    // or events.
                    if (lifetime.Remaining <= 0.0f)
                    {
                        manual.Finished = 1;
                        Hits.Enqueue(new Hit { Projectile = projectile });
                    }
                    return;
                }

                // Marking the projectile finished makes later ticks return early at the top of
                // this method.
                manual.Finished = 1;
                manual.HitTarget = query.Target;
                // The hit point is placed along the swept segment. For example, previous (0,0,0),
                // current (10,0,0) and fraction 0.25 give (2.5,0,0).
                manual.HitPosition = math.lerp(previous.Value, pose.Position, query.Fraction);
                // Damage is clamped so a negative value such as -5 is queued as 0.
                Hits.Enqueue(new Hit
                {
                    Projectile = projectile,
                    Target = query.Target,
                    Position = manual.HitPosition,
                    Impulse = WeaponImpulseMath.CalculateImpulse(velocity.Value, impulse.Value),
                    Damage = math.max(0.0f, damage.Value),
                    ReceivesDamage = query.ReceivesDamage
                });
            }
        }

        [BurstCompile]
        internal partial struct ClientHitsJob : IJob
        {
            public NativeQueue<Hit> Hits;
            public ComponentLookup<WeaponImpulseAccumulator> Accumulators;
            [ReadOnly] public ComponentLookup<Simulate> Simulated;

            public void Execute()
            {
                // Only the impulse is applied here. Damage and events are left to the server, so a
                // predicted hit only pushes locally simulated bodies.
                while (Hits.TryDequeue(out var hit))
                {
                    // Do not consume/destroy client-simulated projectiles here;
                    // only the impulse is applied to simulated targets.
                    if (Simulated.HasComponent(hit.Target) && Simulated.IsComponentEnabled(hit.Target) && Accumulators.TryGetComponent(hit.Target, out var accumulator))
                    {
                        // The accumulator is a local copy of the component, so the sum only
                        // persists after the write back on the next line.
                        accumulator.PendingImpulse += hit.Impulse;
                        Accumulators[hit.Target] = accumulator;
                    }
                }
            }
        }

        [BurstCompile]
        internal partial struct ServerHitsJob : IJob
        {
            public NativeQueue<Hit> Hits;
            public ComponentLookup<WeaponImpulseAccumulator> Accumulators;
            public DynamicBuffer<DamageEvent> DamageEvents;
            public DynamicBuffer<HitEvent> HitEvents;
            public ComponentLookup<DebrisHitState> DebrisHits;
            [ReadOnly] public ComponentLookup<ManualProjectileState> ProjectileShots;
            [ReadOnly] public ComponentLookup<GameplayDefinitionId> Definitions;
            [ReadOnly] public ComponentLookup<TeamId> Teams;
            public EntityCommandBuffer Commands;

            public void Execute()
            {
                while (Hits.TryDequeue(out var hit))
                {
                    // Destruction is deferred until the command buffer plays back, so the lookups
                    // on hit.Projectile further down still find its components. Expired
                    // projectiles with a null target are destroyed here and then skipped.
                    Commands.DestroyEntity(hit.Projectile);
                    if (hit.Target == Entity.Null) { continue; }

                    // Apply impulse to physical receivers.
                    if (Accumulators.TryGetComponent(hit.Target, out var accumulator))
                    {
                        accumulator.PendingImpulse += hit.Impulse;
                        Accumulators[hit.Target] = accumulator;
                    }

                    // Apply authoritative damage.
                    if (hit.ReceivesDamage != 0)
                    {
                        // A damage event is added only when the sweep reported that the target
                        // receives damage.
                        DamageEvents.Add(new DamageEvent
                        {
                            Source = hit.Projectile,
                            Target = hit.Target,
                            Value = hit.Damage
                        });
                    }

                    // Every hit with a target raises a hit event, even when no damage event was
                    // added. In that case its damage is reported as 0.
                    HitEvents.Add(new HitEvent
                    {
                        Projectile = hit.Projectile,
                        Target = hit.Target,
                        Position = hit.Position,
                        Damage = hit.ReceivesDamage != 0 ? hit.Damage : 0.0f
                    });
                    if (DebrisHits.TryGetComponent(hit.Target, out var debris))
                    {
                        // Incrementing the sequence makes each hit a distinct change, even when a
                        // second hit lands at the same position.
                        debris.Sequence++;
                        debris.Position = hit.Position;
                        // The impacting weapon's identity comes from the
                        // replicated projectile, never from the local client's
                        // active mount.
                        debris.WeaponDefinitionId = Definitions[hit.Projectile].Value;
                        debris.TeamId = Teams[hit.Projectile].Value;
                        // Every queued projectile passed through SweepJob, which requires
                        // ManualProjectileState, so this lookup has a component to read.
                        var shot = ProjectileShots[hit.Projectile];
                        debris.ShotNetworkId = shot.NetworkId;
                        debris.ShotMountIndex = shot.MountIndex;
                        debris.ShotSequence = shot.Sequence;
                        // Writes the modified copy back so the debris feedback persists.
                        DebrisHits[hit.Target] = debris;
                    }
                }
            }
        }
    }
}
