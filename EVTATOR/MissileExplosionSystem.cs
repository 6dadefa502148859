/*
 * Runs on the server between projectile collision and health. It returns early unless at least one
 * hit comes from a missile with a positive explosion radius. For each such missile that is still
 * alive and whose queued damage makes ShouldDetonate true, it queries physics bodies within the
 * radius around the hit point. It then appends DamageEvents sourced from the missile: the direct
 * target receives the hit's damage and the other bodies receive falloff damage. Team relations,
 * InteractionRulesConfig, the firer's owner and projectile categories filter who is hit.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Adds missile blast damage for detonating missile hits before the
    /// health pass applies the queued damage.
    /// </summary>
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(ProjectileCollisionSystem))]
    [UpdateBefore(typeof(HealthSystem))]
    public partial struct MissileExplosionSystem : ISystem
    {
        /// <summary>
        /// This list is allocated in OnCreate, freed in OnDestroy and cleared before each
        /// detonation.
        /// </summary>
        private NativeList<DistanceHit> candidates;

        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CombatEventStreamTag>();
            state.RequireForUpdate<PhysicsWorldSingleton>();
            state.RequireForUpdate<InteractionRulesConfig>();
            candidates = new NativeList<DistanceHit>(32, Allocator.Persistent);
        }

        public void OnDestroy(ref SystemState state)
        {
            if (candidates.IsCreated)
                candidates.Dispose();
        }

        public void OnUpdate(ref SystemState state)
        {
            DynamicBuffer<HitEvent> hits = SystemAPI.GetSingletonBuffer<HitEvent>();
            if (hits.Length == 0)
                return;
            ComponentLookup<MissileFlightConfig> configs =
                SystemAPI.GetComponentLookup<MissileFlightConfig>(true);
            bool hasMissileBlast = false;
            // A cheap pre-scan avoids building the lookups when no missile in the hits has a blast
            // radius.
            for (int i = 0; i < hits.Length; i++)
            {
                if (configs.TryGetComponent(hits[i].Projectile, out MissileFlightConfig hitConfig)
                    && hitConfig.ExplosionRadius > 0f)
                {
                    hasMissileBlast = true;
                    break;
                }
            }
            if (!hasMissileBlast)
                return;
            DynamicBuffer<DamageEvent> damage =
                SystemAPI.GetSingletonBuffer<DamageEvent>();
            ComponentLookup<Damage> damages =
                SystemAPI.GetComponentLookup<Damage>(true);
            ComponentLookup<Health> healths =
                SystemAPI.GetComponentLookup<Health>(true);
            ComponentLookup<LocalTransform> transforms =
                SystemAPI.GetComponentLookup<LocalTransform>(true);
            ComponentLookup<InteractionCategoryId> categories =
                SystemAPI.GetComponentLookup<InteractionCategoryId>(true);
            ComponentLookup<TeamId> teams =
                SystemAPI.GetComponentLookup<TeamId>(true);
            ComponentLookup<ProjectileSourceWeapon> sources =
                SystemAPI.GetComponentLookup<ProjectileSourceWeapon>(true);
            InteractionRulesConfig rules =
                SystemAPI.GetSingleton<InteractionRulesConfig>();
            CollisionWorld world = SystemAPI.GetSingleton<PhysicsWorldSingleton>().CollisionWorld;
            BlastCollector collector = new BlastCollector { Hits = candidates };

            for (int h = 0; h < hits.Length; h++)
            {
                HitEvent hit = hits[h];
                // Missiles lacking any required component, or already at zero health, never
                // explode.
                if (!configs.TryGetComponent(hit.Projectile, out MissileFlightConfig config)
                    || config.ExplosionRadius <= 0f
                    || !damages.TryGetComponent(hit.Projectile, out Damage directDamage)
                    || !healths.TryGetComponent(hit.Projectile, out Health missileHealth)
                    || missileHealth.Current <= 0f
                    || !teams.TryGetComponent(hit.Projectile, out TeamId sourceTeam))
                    continue;
                float pendingDamage = 0f;
                // This sums damage already queued against the missile, counting negatives as zero:
                // entries of 30 and -5 give 30.
                for (int existing = 0; existing < damage.Length; existing++)
                {
                    if (damage[existing].Target == hit.Projectile)
                        pendingDamage += math.max(0f, damage[existing].Value);
                }
                if (!MissileExplosionMath.ShouldDetonate(missileHealth.Current, pendingDamage))
                    continue;

                candidates.Clear();
                // The search radius is fixed at the explosion radius for this blast.
                collector.MaxFraction = config.ExplosionRadius;
                world.CalculateDistance(
                    new PointDistanceInput
                    {
                        Position = hit.Position,
                        MaxDistance = config.ExplosionRadius,
                        Filter = CollisionFilter.Default
                    },
                    ref collector);
                byte relationSourceTeam = sourceTeam.Value;
                // The source weapon's owner is excluded from both the direct hit and the blast.
                Entity relationIgnored = sources.TryGetComponent(hit.Projectile, out ProjectileSourceWeapon sourcePolicy)
                    ? sourcePolicy.Owner
                    : Entity.Null;
                // Index -1 stands for the direct target. That target is skipped among the
                // candidates, so it never takes falloff damage on top of the direct hit.
                for (int candidate = -1; candidate < candidates.Length; candidate++)
                {
                    bool primary = candidate < 0;
                    Entity target = primary ? hit.Target : candidates[candidate].Entity;
                    if (!primary && target == hit.Target)
                        continue;
                    if (target == hit.Projectile
                        || target == relationIgnored
                        || !healths.TryGetComponent(target, out Health health)
                        || health.Current <= 0f
                        || !transforms.TryGetComponent(target, out LocalTransform targetTransform)
                        || !categories.TryGetComponent(target, out InteractionCategoryId category))
                        continue;
                    // Projectiles in range, such as other missiles, never take blast damage.
                    if (category.Value == InteractionCategory.Projectile)
                        continue;
                    // Targets without TeamId resolve relations as team 0.
                    byte targetTeam = teams.TryGetComponent(target, out TeamId targetTeamId)
                        ? targetTeamId.Value : (byte)0;
                    TeamRelation relation = TeamInteractionPolicy.ResolveRelation(
                        relationSourceTeam, targetTeam);
                    // Allies are skipped even if the rules would permit damage.
                    if (relation == TeamRelation.Ally
                        || !TeamInteractionPolicy.CanDamage(
                            rules, InteractionCategory.Projectile, category.Value, relation))
                        continue;
                    // Distance is measured in xy between the hit point and the target's origin,
                    // not the collider distance found by the query.
                    float distance = math.distance(hit.Position.xy, targetTransform.Position.xy);
                    // Falloff is based on the missile's own Damage value and EdgeDamageFraction,
                    // not on hit.Damage.
                    float amount = primary
                        ? hit.Damage
                        : MissileExplosionMath.DamageAtDistance(
                            directDamage.Value,
                            distance,
                            config.ExplosionRadius,
                            config.EdgeDamageFraction);
                    if (amount <= 0f)
                        continue;
                    // Events are appended to the same buffer the pending-damage sum reads, so
                    // later hits in this update can see them.
                    damage.Add(new DamageEvent
                    {
                        Target = target,
                        Source = hit.Projectile,
                        Value = amount
                    });
                }
            }
        }

        /// <summary>
        /// This collector keeps every body within range (it never early-outs or shrinks
        /// MaxFraction) and stores each entity at most once, using its first DistanceHit.
        /// </summary>
        private struct BlastCollector : ICollector<DistanceHit>
        {
            public NativeList<DistanceHit> Hits;
            public float MaxFraction { get; set; }
            public int NumHits { get; private set; }
            public bool EarlyOutOnFirstHit => false;

            /// <summary>
            /// A linear scan removes duplicate entities; the method always returns true so the
            /// query keeps going.
            /// </summary>
            public bool AddHit(DistanceHit hit)
            {
                for (int i = 0; i < Hits.Length; i++)
                {
                    if (Hits[i].Entity == hit.Entity)
                        return true;
                }
                Hits.Add(hit);
                NumHits++;
                return true;
            }
        }
    }
}
