/*
 * Applies damage from held-down continuous lasers on the server. Each update it decides for every
 * laser weapon whether its ship is firing and sweeps a beam from the muzzle along its aim to
 * maximum range. It then tracks how long the beam has stayed on the same damageable body and
 * advances a tick timer. For the ticks that elapse, it appends DamageEvent entries scaled by hit
 * distance and contact time. Lasers that are not firing get their beam state reset, so the next
 * burst starts its contact ramp and tick timer fresh.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;

namespace EVTATOR
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(FollowOwnerRotationSystem))]
    [UpdateAfter(typeof(AiWeaponFireGateSystem))]
    [UpdateBefore(typeof(HealthSystem))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial struct ContinuousLaserSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // The update reads InteractionRulesConfig and PhysicsWorldSingleton as singletons and
            // runs only once these exist.
            state.RequireForUpdate<CombatEventStreamTag>();
            state.RequireForUpdate<ContinuousLaserConfig>();
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<PhysicsWorldSingleton>();
        }

        public void OnUpdate(ref SystemState state)
        {
            // A negative delta is clamped so the tick timer and contact time never run backward.
            float deltaTime = math.max(0f, SystemAPI.Time.DeltaTime);
            var damageEvents = SystemAPI.GetSingletonBuffer<DamageEvent>();
            var fireInputs = SystemAPI.GetComponentLookup<FireInput>(true);
            var inputSources = SystemAPI.GetComponentLookup<WeaponInputSource>(true);
            var muzzleOffsets = SystemAPI.GetComponentLookup<WeaponMuzzleOffset>(true);
            var replicatedDirections = SystemAPI.GetComponentLookup<ReplicatedWeaponDirection>(true);
            var suppressed = SystemAPI.GetComponentLookup<GameplaySuppressed>(true);
            var owners = SystemAPI.GetComponentLookup<ActorOwner>(true);
            var teams = SystemAPI.GetComponentLookup<TeamId>(true);
            // The beam is swept like a projectile path from the muzzle to its maximum range; the
            // nearest damageable or blocking body ends it.
            var query = new GameplayWeaponQuery
            {
                World = SystemAPI.GetSingleton<PhysicsWorldSingleton>().CollisionWorld,
                Transforms = SystemAPI.GetComponentLookup<Unity.Transforms.LocalTransform>(true),
                Starts = SystemAPI.GetComponentLookup<PhysicsBodyStartPosition>(true),
                Healths = SystemAPI.GetComponentLookup<Health>(true),
                Blockers = SystemAPI.GetComponentLookup<ProjectileBlockerTag>(true),
                Suppressed = suppressed,
                Owners = owners,
                Teams = teams,
                Categories = SystemAPI.GetComponentLookup<InteractionCategoryId>(true),
                Rules = SystemAPI.GetSingleton<InteractionRulesConfig>(),
                SourceCategory = InteractionCategory.Projectile
            };

            // The iterated entity is the weapon itself, and its ContinuousLaserState carries the
            // ramp and timer between updates.
            foreach (var (config, laser, transform, owner, weapon) in SystemAPI
                         .Query<RefRO<ContinuousLaserConfig>, RefRW<ContinuousLaserState>, RefRO<Unity.Transforms.LocalTransform>, RefRO<WeaponOwner>>()
                         .WithEntityAccess())
            {
                Entity ship = owner.ValueRO.Value;
                // A missing input source or FireInput counts as not firing, the same as
                // suppression or a released trigger.
                bool firing = !GameplaySuppressionUtility.IsSuppressed(ship, ref suppressed)
                    && inputSources.TryGetComponent(weapon, out WeaponInputSource source)
                    && fireInputs.TryGetComponent(source.Value, out FireInput fireInput)
                    && fireInput.IsFiring;
                if (!firing)
                {
                    // Any gap in firing drops the contact and restarts the tick timer.
                    ResetInactive(ref laser.ValueRW, config.ValueRO.DamageTickInterval);
                    continue;
                }

                // Aimed like kinetic shots: the replicated direction when present, else local +Y.
                float2 forward = math.normalizesafe(math.mul(transform.ValueRO.Rotation, new float3(0f, 1f, 0f)).xy, new float2(0f, 1f));
                // A zero-length replicated direction falls back to the transform's forward, which
                // itself falls back to +Y.
                float2 direction = replicatedDirections.TryGetComponent(weapon, out ReplicatedWeaponDirection replicated)
                    ? math.normalizesafe(replicated.Value, forward)
                    : forward;
                // Without a muzzle offset the beam starts at the weapon's position.
                float3 start = muzzleOffsets.TryGetComponent(weapon, out WeaponMuzzleOffset muzzle)
                    ? WeaponMuzzleMath.ResolveWorldPosition(transform.ValueRO.Position, transform.ValueRO.Rotation, muzzle.Value)
                    : transform.ValueRO.Position;
                // This uses the same 0.01 floor as CalculateTickDamage, so the hit distance and
                // the falloff range agree.
                float range = math.max(0.01f, config.ValueRO.MaximumRange);
                query.Start = start;
                // The beam lies in the XY plane at the start's z.
                query.End = start + new float3(direction * range, 0f);
                query.Radius = math.max(0f, config.ValueRO.BeamRadius);
                // The source is the ship's ActorOwner when one is set, otherwise the ship itself;
                // a ship without TeamId uses team 0.
                query.SourceOwner = owners.TryGetComponent(ship, out ActorOwner actor) && actor.Value != Entity.Null ? actor.Value : ship;
                query.SourceTeam = teams.TryGetComponent(ship, out TeamId team) ? team.Value : (byte)0;
                // Afterwards, Fraction, Target and ReceivesDamage describe the nearest hit along
                // the path.
                query.Execute(0f);

                ref ContinuousLaserState beam = ref laser.ValueRW;
                beam.IsFiring = 1;
                // Example: fraction 0.25 at range 40 puts the beam end 10 units from the start.
                beam.EndPosition = math.lerp(query.Start, query.End, query.Fraction).xy;
                // A body that is hit but receives no damage still stops the beam, yet gives no
                // contact.
                Entity contact = query.Target != Entity.Null && query.ReceivesDamage != 0 ? query.Target : Entity.Null;
                // A new body restarts the contact ramp; the same body keeps warming up.
                beam.ContactSeconds = contact != Entity.Null && contact == beam.ContactTarget ? beam.ContactSeconds + deltaTime : 0f;
                beam.ContactTarget = contact;
                beam.HasContact = contact != Entity.Null ? (byte)1 : (byte)0;

                // Example: interval 0.1, remaining 0.03, and step 0.25 give -0.22, then three
                // additions reach 0.08, so 3 ticks are counted.
                float interval = math.max(0.01f, config.ValueRO.DamageTickInterval);
                beam.TickRemaining -= deltaTime;
                int ticks = 0;
                while (beam.TickRemaining <= 0f)
                {
                    beam.TickRemaining += interval;
                    ticks++;
                }

                // Ticks without a contact are consumed with no damage; several ticks in one update
                // become a single event.
                if (ticks > 0 && contact != Entity.Null)
                {
                    damageEvents.Add(new DamageEvent
                    {
                        Target = contact,
                        Source = weapon,
                        Value = CalculateTickDamage(config.ValueRO, query.Fraction * range, beam.ContactSeconds, ticks)
                    });
                }
            }
        }

        /// <summary>
        /// Damage for one or more ticks: DPS times tick interval times tick count, scaled by
        /// distance falloff and contact ramp. Example: 100 DPS, 0.1s interval, at falloff 0.5 with
        /// minimum 0.4 gives multiplier 0.7, so 7 damage per tick.
        /// </summary>
        public static float CalculateTickDamage(ContinuousLaserConfig config, float distance, float contactSeconds, int tickCount = 1)
        {
            // Falloff start is kept within 0 and the range.
            float maximumRange = math.max(0.01f, config.MaximumRange);
            float falloffStart = math.clamp(config.FalloffStartDistance, 0.0f, maximumRange);
            // When falloff starts at maximum range, falloff jumps from none to full at that range
            // instead of dividing by zero.
            float falloff = maximumRange > falloffStart
                ? math.saturate((distance - falloffStart) / (maximumRange - falloffStart))
                : distance >= maximumRange ? 1.0f : 0.0f;
            // Example: range 40, falloff start 20, and distance 30 give falloff 0.5.
            float distanceMultiplier = math.lerp(1.0f, math.saturate(config.MinimumDamageMultiplier), falloff);
            // A zero or negative ramp duration means full damage from the first contact.
            float ramp = config.ContactRampDuration > 0.0f
                ? math.saturate(contactSeconds / config.ContactRampDuration)
                : 1.0f;
            // Example: ramp duration 2 after 0.5 seconds of contact gives 0.25; with an initial
            // multiplier of 0.4, the contact multiplier is 0.55.
            float contactMultiplier = math.lerp(math.saturate(config.InitialContactDamageMultiplier), 1.0f, ramp);
            // Negative damage per second yields 0, and a tick count of 0 or less still bills one
            // tick.
            return math.max(0.0f, config.DamagePerSecond)
                * math.max(0.01f, config.DamageTickInterval)
                * math.max(1, tickCount)
                * distanceMultiplier
                * contactMultiplier;
        }

        /// <summary>
        /// Runs on every non-firing update, so once firing begins the first damage tick waits one
        /// full interval.
        /// </summary>
        private static void ResetInactive(ref ContinuousLaserState state, float tickInterval)
        {
            state.ContactTarget = Entity.Null;
            state.ContactSeconds = 0.0f;
            // Clamped like the damage interval so a restarted beam never waits a zero-length tick.
            state.TickRemaining = math.max(0.01f, tickInterval);
            state.IsFiring = 0;
            state.HasContact = 0;
        }
    }
}
