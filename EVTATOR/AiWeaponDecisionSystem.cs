/*
 * Each server simulation tick, this finds the automatic weapons whose decision tick has arrived,
 * ranks them by how overdue they are, and runs at most twenty of them through the current state of
 * their behavior blob. It first rebuilds one snapshot of living, unsuppressed targets, and every
 * targeting query in the update reads that snapshot, so all weapons see the same positions. For
 * each weapon it preempts a lower-tier target, runs the state's actions, checks whether the target
 * is still usable, and then takes the first transition whose conditions all match. It writes back
 * the updated runtime state and a freshly built intent, and moves the next decision tick past the
 * current tick.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Evaluates the currently assigned behavior state of due automatic weapons for one
    /// server simulation tick. It maintains target stability and writes behavior-owned intent.
    /// </summary>
    [BurstCompile]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(WeaponMountSystem))]
    [UpdateAfter(typeof(AiWeaponTimingInitializationSystem))]
    [UpdateBefore(typeof(AiWeaponAimSystem))]
    public partial struct AiWeaponDecisionSystem : ISystem
    {
        /// <summary>
        /// Caps the work done per tick. Controllers past this cap keep their old NextDecisionTick,
        /// so they are gathered again next tick with a larger overdue count and rank earlier.
        /// </summary>
        public const int MaximumDecisionsPerTick = 20;
        /// <summary>
        /// Rebuilt on every update. Targeting reads candidates only from this list, so an entity
        /// missing from it counts as gone, even if it still exists.
        /// </summary>
        private NativeList<TargetCandidate> targetCandidates;
        /// <summary>
        /// Cleared and refilled on every update, then sorted so the most overdue controllers come
        /// first.
        /// </summary>
        private NativeList<DueController> dueControllers;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // The system does not update until these singletons and at least one automatic weapon
            // exist, so the GetSingleton calls in OnUpdate find their singletons.
            state.RequireForUpdate<NetworkTime>();
            state.RequireForUpdate<AiRuntimeTickConfig>();
            state.RequireForUpdate<InteractionRulesConfig>();
            state.RequireForUpdate<AutomaticWeaponControl>();
            targetCandidates = new NativeList<TargetCandidate>(256, Allocator.Persistent);
            dueControllers = new NativeList<DueController>(128, Allocator.Persistent);
        }

        [BurstCompile]
        public void OnDestroy(ref SystemState state)
        {
            if (targetCandidates.IsCreated) targetCandidates.Dispose();
            if (dueControllers.IsCreated) dueControllers.Dispose();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            var currentTick = SystemAPI.GetSingleton<NetworkTime>().ServerTick;
            var tickRate = SystemAPI.GetSingleton<AiRuntimeTickConfig>().SimulationTickRate;
            var rules = SystemAPI.GetSingleton<InteractionRulesConfig>();
            var teams = SystemAPI.GetComponentLookup<TeamId>(true);
            // Order matters: the snapshot must exist before any decision searches it, and the due
            // list must be sorted before the cap below picks its first entries.
            BuildTargetSnapshot(ref state, teams);
            GatherDueControllers(ref state, currentTick);
            // Sorts with DueController.CompareTo: most overdue first, then by entity index and
            // version. With more than twenty due, the choice of which to run is the same whatever
            // order the query returned.
            dueControllers.Sort();

            var runtimeStates = SystemAPI.GetComponentLookup<AiRuntimeState>();
            var timings = SystemAPI.GetComponentLookup<AiRuntimeTiming>(true);
            var intents = SystemAPI.GetComponentLookup<AiIntent>();
            var behaviors = SystemAPI.GetComponentLookup<AiBehaviorReference>(true);
            var targetingConfigs = SystemAPI.GetComponentLookup<AiTargetingConfig>(true);
            var preferredTargets = SystemAPI.GetComponentLookup<PreferredTarget>(true);
            var owners = SystemAPI.GetComponentLookup<WeaponOwner>(true);
            var transforms = SystemAPI.GetComponentLookup<LocalTransform>(true);
            var projectileSpeeds = SystemAPI.GetComponentLookup<ProjectileLaunchSpeed>(true);
            var projectileLifetimes = SystemAPI.GetComponentLookup<ProjectileLifetimeConfig>(true);
            var laserConfigs = SystemAPI.GetComponentLookup<ContinuousLaserConfig>(true);
            var aimTargets = SystemAPI.GetComponentLookup<AimTargetPosition>(true);
            var categories = SystemAPI.GetComponentLookup<InteractionCategoryId>(true);
            // For example, 35 due controllers gives 20 decisions this tick, and 15 gives 15.
            var processed = math.min(MaximumDecisionsPerTick, dueControllers.Length);

            for (var i = 0; i < processed; i++)
            {
                var weapon = dueControllers[i].Entity;
                // A weapon missing any of these components is skipped without advancing its
                // NextDecisionTick, so it stays due and keeps taking a slot in later ticks.
                if (!runtimeStates.HasComponent(weapon) || !timings.HasComponent(weapon)
                    || !intents.HasComponent(weapon) || !behaviors.HasComponent(weapon)
                    || !targetingConfigs.HasComponent(weapon) || !owners.HasComponent(weapon)
                    || !transforms.HasComponent(weapon) || !aimTargets.HasComponent(weapon)
                    || !categories.HasComponent(weapon)) continue;

                var runtime = runtimeStates[weapon];
                var timing = timings[weapon];
                // The intent starts from default for every decision, so aim and fire stay 0 unless
                // an action or an entered state sets them in this pass. Nothing carries over from
                // the last decision.
                var intent = default(AiIntent);
                var owner = owners[weapon].Value;
                // An owner without TeamId counts as team 0, the same default BuildTargetSnapshot
                // gives to targets.
                var ownerTeam = teams.TryGetComponent(owner, out var team) ? team.Value : (byte)0;
                var behaviorAsset = behaviors[weapon].Value;
                ref var behavior = ref behaviorAsset.Value;
                var targeting = targetingConfigs[weapon];
                // acquisitionAvailable reports whether an effective range could be resolved from
                // projectile speed and lifetime or from laser config. Both radius helpers receive
                // this flag together with the range.
                var acquisitionAvailable = WeaponEffectiveRange.TryResolve(weapon, projectileSpeeds, projectileLifetimes, laserConfigs, out var acquisitionRange);
                var acquisitionRadius = WeaponEffectiveRange.ResolveAcquisitionRadius(ref targeting, acquisitionAvailable, acquisitionRange);
                var retentionRadius = WeaponEffectiveRange.ResolveRetentionRadius(ref targeting, acquisitionAvailable, acquisitionRange);
                ExecuteDecision(weapon, owner, ownerTeam, categories[weapon].Value, transforms[weapon], aimTargets[weapon].Value,
                    targeting, acquisitionRadius, retentionRadius, preferredTargets, timing, rules, currentTick, tickRate, ref behavior, ref runtime, ref intent);
                // The next tick is advanced only after a decision has run. Without this the
                // controller would stay due and be decided again on every tick.
                runtime.NextDecisionTick = AiTickMath.AdvanceToFirstFuture(runtime.NextDecisionTick, currentTick, timing.DecisionIntervalTicks);
                // runtime and intent are local copies changed by ref, so the decision is lost
                // unless they are stored back here.
                runtimeStates[weapon] = runtime;
                intents[weapon] = intent;
            }
        }

        private void BuildTargetSnapshot(ref SystemState state, ComponentLookup<TeamId> teams)
        {
            // Clearing first drops entities that died or were suppressed since the last update.
            targetCandidates.Clear();
            foreach (var (health, transform, category, entity) in SystemAPI.Query<RefRO<Health>, RefRO<LocalTransform>, RefRO<InteractionCategoryId>>().WithNone<GameplaySuppressed>().WithEntityAccess())
            {
                // Dead entities are left out, so a target at zero health cannot be found, and
                // IsCurrentTargetUsable then clears it.
                if (health.ValueRO.Current <= 0f) continue;
                targetCandidates.Add(new TargetCandidate
                {
                    Entity = entity,
                    Position = transform.ValueRO.Position.xy,
                    Category = category.ValueRO.Value,
                    Team = teams.TryGetComponent(entity, out var team) ? team.Value : (byte)0
                });
            }
        }

        /// <summary>
        /// Collects the controllers whose decision tick is due. The decision interval
        /// remains isolated per controller, and sorting ranks the most overdue first,
        /// so overload selection cannot be starved by entity order.
        /// </summary>
        private void GatherDueControllers(ref SystemState state, NetworkTick currentTick)
        {
            dueControllers.Clear();
            foreach (var (runtime, timing, entity) in SystemAPI.Query<RefRW<AiRuntimeState>, RefRO<AiRuntimeTiming>>().WithAll<AutomaticWeaponControl>().WithEntityAccess())
            {
                // A zero interval means the controller never decides. It is skipped before
                // scheduling, so its NextDecisionTick stays unset.
                if (timing.ValueRO.DecisionIntervalTicks == 0u) continue;
                // On a controller's first pass, the first decision is offset from currentTick by a
                // phase derived from the entity and interval. The state timer also starts here, so
                // StateTimeAtLeast counts from this tick.
                if (!runtime.ValueRO.NextDecisionTick.IsValid)
                {
                    var firstTick = currentTick;
                    firstTick.Add(AiTickMath.CalculatePhase(entity, timing.ValueRO.DecisionIntervalTicks));
                    runtime.ValueRW.NextDecisionTick = firstTick;
                    runtime.ValueRW.StateEnteredTick = currentTick;
                }
                // A controller scheduled just now is due on this same tick only when its phase
                // offset is zero, because a tick equal to currentTick is not newer.
                if (runtime.ValueRO.NextDecisionTick.IsNewerThan(currentTick)) continue;
                // OverdueTicks counts how far the schedule lags. For example, a controller
                // scheduled for tick 100 at tick 103 gives 3, and one due exactly now gives 0.
                dueControllers.Add(new DueController
                {
                    Entity = entity,
                    OverdueTicks = currentTick.TicksSince(runtime.ValueRO.NextDecisionTick)
                });
            }
        }

        private struct DueController : System.IComparable<DueController>
        {
            public Entity Entity;
            public int OverdueTicks;

            public int CompareTo(DueController other)
            {
                // Comparing other against this gives descending order, so a controller 5 ticks
                // overdue sorts before one 2 ticks overdue.
                var priority = other.OverdueTicks.CompareTo(OverdueTicks);
                if (priority != 0) return priority;
                // Ties are broken by entity index, then version, both ascending. This gives a
                // total order that does not depend on query iteration order.
                var firstIndex = Entity.Index.CompareTo(other.Entity.Index);
                return firstIndex == 0 ? Entity.Version.CompareTo(other.Entity.Version) : firstIndex;
            }
        }

        private void ExecuteDecision(Entity weapon, Entity owner, byte ownerTeam, InteractionCategory sourceCategory,
            LocalTransform weaponTransform, float2 aimTargetPosition, AiTargetingConfig targeting, float acquisitionRadius, float retentionRadius,
            ComponentLookup<PreferredTarget> preferredTargets, AiRuntimeTiming timing, InteractionRulesConfig rules,
            NetworkTick currentTick, uint tickRate, ref AiBehaviorBlob behavior, ref AiRuntimeState runtime, ref AiIntent intent)
        {
            // A state index outside the blob's state array resets to the initial state and
            // restarts the state timer. InitialStateIndex is then used without a range check.
            if (runtime.StateIndex < 0 || runtime.StateIndex >= behavior.States.Length)
            {
                runtime.StateIndex = behavior.InitialStateIndex;
                runtime.StateEnteredTick = currentTick;
            }
            ref var state = ref behavior.States[runtime.StateIndex];
            // Preemption runs before the actions, so even a state without SelectTarget swaps its
            // current target for a strictly better-tier one that is within acquisition range.
            PreemptLowerPriorityTarget(weapon, owner, ownerTeam, sourceCategory, weaponTransform.Position.xy, targeting, acquisitionRadius,
                preferredTargets, rules, currentTick, ref runtime);

            // Actions run in blob order and share one runtime and intent. For example, Fire
            // followed by ClearTarget leaves Fire at 1 with no target.
            for (var a = 0; a < state.Actions.Length; a++)
                ExecuteAction(state.Actions[a].Kind, weapon, owner, ownerTeam, sourceCategory, weaponTransform, targeting, acquisitionRadius, retentionRadius,
                    preferredTargets, timing, rules, currentTick, ref runtime, ref intent);

            // This check runs after the actions, so it sees any target they selected or cleared.
            // It also changes runtime: it may clear the target or start the lost-target grace
            // timer.
            var hasUsableTarget = IsCurrentTargetUsable(weapon, owner, ownerTeam, sourceCategory, weaponTransform.Position.xy, targeting,
                retentionRadius, rules, currentTick, timing, ref runtime, out _);

            // The first transition whose conditions all match wins, so blob order acts as
            // priority. A transition with no conditions always matches, and a transition back into
            // the same state restarts its timer.
            for (var t = 0; t < state.Transitions.Length; t++)
            {
                ref var transition = ref state.Transitions[t];
                if (!ConditionsMatch(ref transition, hasUsableTarget, weaponTransform, aimTargetPosition, runtime, currentTick, tickRate)) continue;
                runtime.StateIndex = transition.DestinationStateIndex;
                runtime.StateEnteredTick = currentTick;
                // On entry, only the destination's AimAtTarget and Fire actions take effect now,
                // set from hasUsableTarget. They overwrite flags set by the source state, while
                // its other actions wait for the next decision.
                ApplyDeclarativeIntents(ref behavior.States[runtime.StateIndex], hasUsableTarget, ref intent);
                break;
            }
        }

        private void ExecuteAction(AiActionKind action, Entity weapon, Entity owner, byte ownerTeam, InteractionCategory sourceCategory,
            LocalTransform weaponTransform, AiTargetingConfig targeting, float acquisitionRadius, float retentionRadius,
            ComponentLookup<PreferredTarget> preferredTargets, AiRuntimeTiming timing, InteractionRulesConfig rules,
            NetworkTick currentTick, ref AiRuntimeState runtime, ref AiIntent intent)
        {
            // Action kinds not listed in this switch change nothing.
            switch (action)
            {
                case AiActionKind.SelectTarget:
                    SelectTarget(weapon, owner, ownerTeam, sourceCategory, weaponTransform.Position.xy, targeting, acquisitionRadius, retentionRadius,
                        preferredTargets, timing, rules, currentTick, ref runtime);
                    break;
                case AiActionKind.AimAtTarget:
                    // This depends only on holding a target, not on usability, so a target kept
                    // during the lost-target grace period still produces aim intent. The same
                    // holds for Fire.
                    intent.AimAtTarget = runtime.Target != Entity.Null ? (byte)1 : (byte)0;
                    break;
                case AiActionKind.Fire:
                    intent.Fire = runtime.Target != Entity.Null ? (byte)1 : (byte)0;
                    break;
                case AiActionKind.ClearTarget:
                    ClearTarget(ref runtime);
                    break;
            }
        }

        private void SelectTarget(Entity weapon, Entity owner, byte ownerTeam, InteractionCategory sourceCategory, float2 sourcePosition,
            AiTargetingConfig config, float acquisitionRadius, float retentionRadius, ComponentLookup<PreferredTarget> preferredTargets, AiRuntimeTiming timing,
            InteractionRulesConfig rules, NetworkTick currentTick, ref AiRuntimeState runtime)
        {
            // This may clear runtime.Target, for example when the target left the snapshot or its
            // grace period ran out.
            var currentUsable = IsCurrentTargetUsable(weapon, owner, ownerTeam, sourceCategory, sourcePosition, config, retentionRadius, rules,
                currentTick, timing, ref runtime, out var current);
            // A target held during its lost-target grace period blocks any new acquisition until
            // the grace period runs out and the target is cleared.
            if (runtime.Target != Entity.Null && !currentUsable) return;

            var candidate = FindPreferredOrBestTarget(weapon, owner, ownerTeam, sourceCategory, sourcePosition, config, acquisitionRadius, preferredTargets,
                rules, out var tier, out var distanceSq, out var preferred);
            // If nothing is in acquisition range, the current target is kept.
            if (candidate.Entity == Entity.Null) return;
            if (runtime.Target == Entity.Null)
            {
                AssignTarget(candidate.Entity, currentTick, ref runtime);
                return;
            }
            if (candidate.Entity == runtime.Target) return;

            // current passed the usability check, so its category is in the priority list and
            // currentTier is a real index.
            var currentTier = FindCategoryTier(config.CategoryPriorities, current.Category);
            // A candidate from a better tier, or the owner's preferred target at the same tier (at
            // any tier when the preference overrides priorities), replaces the current target at
            // once and ignores the minimum lock time.
            if (tier < currentTier || (preferred && (tier == currentTier || preferredTargets[owner].OverrideCategoryPriority != 0)))
            {
                AssignTarget(candidate.Entity, currentTick, ref runtime);
                return;
            }
            // Until MinimumLockTicks have passed since acquisition, only the tier and preference
            // upgrades above can switch targets.
            if (currentTick.TicksSince(runtime.TargetAcquiredTick) < timing.MinimumLockTicks) return;
            var currentDistanceSq = math.distancesq(sourcePosition, current.Position);
            // Only a candidate in the same tier can win on distance. A worse-tier candidate, which
            // happens when the current target is beyond acquisition range but within retention
            // range, never replaces it.
            if (tier == currentTier && AiTargetingMath.ShouldSwitchWithinTier(currentDistanceSq, distanceSq, config.SwitchAdvantage))
                AssignTarget(candidate.Entity, currentTick, ref runtime);
        }

        private void PreemptLowerPriorityTarget(Entity weapon, Entity owner, byte ownerTeam, InteractionCategory sourceCategory,
            float2 sourcePosition, AiTargetingConfig config, float acquisitionRadius, ComponentLookup<PreferredTarget> preferredTargets,
            InteractionRulesConfig rules, NetworkTick currentTick, ref AiRuntimeState runtime)
        {
            // A missing or ineligible current target is not handled here; IsCurrentTargetUsable
            // clears it later in the decision.
            if (!TryGetCandidate(runtime.Target, out var current)
                || !IsEligible(current, weapon, owner, ownerTeam, sourceCategory, rules)) return;
            var currentTier = FindCategoryTier(config.CategoryPriorities, current.Category);
            // A current target whose category is not listed is never preempted here; the later
            // usability check clears it.
            if (currentTier == int.MaxValue) return;
            var candidate = FindPreferredOrBestTarget(weapon, owner, ownerTeam, sourceCategory, sourcePosition, config, acquisitionRadius,
                preferredTargets, rules, out var tier, out _, out _);
            // Only a strictly better tier preempts, and minimum lock time is ignored. A preferred
            // target that wins only through override priority keeps its worse tier and does not
            // preempt.
            if (candidate.Entity != Entity.Null && tier < currentTier)
                AssignTarget(candidate.Entity, currentTick, ref runtime);
        }

        private bool IsCurrentTargetUsable(Entity weapon, Entity owner, byte ownerTeam, InteractionCategory sourceCategory, float2 sourcePosition,
            AiTargetingConfig config, float retentionRadius, InteractionRulesConfig rules, NetworkTick currentTick, AiRuntimeTiming timing,
            ref AiRuntimeState runtime, out TargetCandidate current)
        {
            // For a null target, TryGetCandidate finds nothing, so this branch just resets the
            // target fields.
            if (!TryGetCandidate(runtime.Target, out current)
                || !IsEligible(current, weapon, owner, ownerTeam, sourceCategory, rules)
                || FindCategoryTier(config.CategoryPriorities, current.Category) == int.MaxValue)
            {
                ClearTarget(ref runtime);
                return false;
            }
            // Squared distances are compared to avoid a square root. With retention radius 10, a
            // target at offset (6, 8) has squared distance 100, which is ≤ 100, so it is usable.
            if (math.distancesq(sourcePosition, current.Position) <= retentionRadius * retentionRadius)
            {
                runtime.TargetWasUsable = 1;
                runtime.TargetLostTick = NetworkTick.Invalid;
                return true;
            }
            // The first decision out of range starts the grace timer. With zero grace ticks the
            // target is cleared at once.
            if (runtime.TargetWasUsable != 0 || !runtime.TargetLostTick.IsValid)
            {
                runtime.TargetWasUsable = 0;
                runtime.TargetLostTick = currentTick;
                if (timing.LostTargetGraceTicks == 0u) ClearTarget(ref runtime);
                return false;
            }
            // With 30 grace ticks lost at tick 100, a decision at tick 129 keeps the target and
            // one at tick 130 clears it. Either way false is returned throughout the grace period.
            if (currentTick.TicksSince(runtime.TargetLostTick) >= timing.LostTargetGraceTicks) ClearTarget(ref runtime);
            return false;
        }

        private bool TryGetPreferredTarget(Entity weapon, Entity owner, byte ownerTeam, InteractionCategory sourceCategory, float2 sourcePosition,
            AiTargetingConfig config, float acquisitionRadius, ComponentLookup<PreferredTarget> preferredTargets, InteractionRulesConfig rules,
            out TargetCandidate preferredTarget)
        {
            preferredTarget = default;
            // The preferred target has to pass the same tests as normal acquisition: it must be in
            // the snapshot, eligible, of a listed category and within acquisition radius, not
            // retention radius.
            if (!preferredTargets.TryGetComponent(owner, out var preference)
                || preference.Value == Entity.Null
                || !TryGetCandidate(preference.Value, out var candidate)
                || !IsEligible(candidate, weapon, owner, ownerTeam, sourceCategory, rules)
                || FindCategoryTier(config.CategoryPriorities, candidate.Category) == int.MaxValue
                || math.distancesq(sourcePosition, candidate.Position) > acquisitionRadius * acquisitionRadius) return false;
            preferredTarget = candidate;
            return true;
        }

        private TargetCandidate FindPreferredOrBestTarget(Entity weapon, Entity owner, byte ownerTeam, InteractionCategory sourceCategory,
            float2 sourcePosition, AiTargetingConfig config, float acquisitionRadius, ComponentLookup<PreferredTarget> preferredTargets,
            InteractionRulesConfig rules, out int selectedTier, out float selectedDistanceSquared, out bool selectedIsPreferred)
        {
            // The best target's tier and distance are returned unchanged unless the preferred
            // target wins below.
            var best = FindBestTarget(weapon, owner, ownerTeam, sourceCategory, sourcePosition, config, acquisitionRadius, rules,
                out selectedTier, out selectedDistanceSquared);
            selectedIsPreferred = false;
            if (!TryGetPreferredTarget(weapon, owner, ownerTeam, sourceCategory, sourcePosition, config, acquisitionRadius, preferredTargets, rules,
                out var preferred)) return best;
            var preferredTier = FindCategoryTier(config.CategoryPriorities, preferred.Category);
            // The preferred target loses only to a best target from a strictly better tier, and
            // not even then when it overrides category priority. At the same tier it wins even
            // when it is farther away.
            if (best.Entity != Entity.Null && preferredTier > selectedTier
                && preferredTargets[owner].OverrideCategoryPriority == 0) return best;
            selectedTier = preferredTier;
            selectedDistanceSquared = math.distancesq(sourcePosition, preferred.Position);
            selectedIsPreferred = true;
            return preferred;
        }

        private TargetCandidate FindBestTarget(Entity weapon, Entity owner, byte ownerTeam, InteractionCategory sourceCategory, float2 sourcePosition,
            AiTargetingConfig config, float acquisitionRadius, InteractionRulesConfig rules, out int selectedTier, out float selectedDistanceSquared)
        {
            selectedTier = int.MaxValue; selectedDistanceSquared = float.MaxValue; var best = new TargetCandidate();
            var acquisitionRadiusSq = acquisitionRadius * acquisitionRadius;
            // Tiers are scanned in priority order, and the first tier with any in-range eligible
            // candidate wins. With priorities [A, B], an A at distance 40 beats a B at distance 5
            // when the radius is 50, giving tier 0.
            for (var p = 0; p < config.CategoryPriorities.Length; p++)
            {
                var category = config.CategoryPriorities[p];
                for (var c = 0; c < targetCandidates.Length; c++)
                {
                    var candidate = targetCandidates[c];
                    if (candidate.Category != category || !IsEligible(candidate, weapon, owner, ownerTeam, sourceCategory, rules)) continue;
                    var distanceSq = math.distancesq(sourcePosition, candidate.Position);
                    if (distanceSq > acquisitionRadiusSq) continue;
                    var closer = distanceSq < selectedDistanceSquared;
                    // An exact distance tie is settled by entity ordering, so the result does not
                    // depend on snapshot order. The first candidate found always passes through
                    // closer, because the starting distance is float.MaxValue.
                    var sameDistanceButEarlierEntity = distanceSq == selectedDistanceSquared
                        && AiTargetingMath.IsEntityOrderedBefore(candidate.Entity, best.Entity);
                    if (closer || sameDistanceButEarlierEntity)
                    {
                        best = candidate; selectedDistanceSquared = distanceSq;
                    }
                }
                if (best.Entity != Entity.Null) { selectedTier = p; return best; }
            }
            // If no tier yields a candidate, this returns one with Entity.Null, tier int.MaxValue
            // and distance float.MaxValue.
            return best;
        }

        private static bool IsEligible(TargetCandidate candidate, Entity weapon, Entity owner, byte ownerTeam, InteractionCategory sourceCategory, InteractionRulesConfig rules)
        {
            // A weapon never targets itself or its owner. The team relation uses the owner's team,
            // not the weapon's.
            if (candidate.Entity == weapon || candidate.Entity == owner) return false;
            var relation = TeamInteractionPolicy.ResolveRelation(ownerTeam, candidate.Team);
            return TeamInteractionPolicy.CanTarget(rules, sourceCategory, candidate.Category, relation);
        }

        private bool TryGetCandidate(Entity entity, out TargetCandidate candidate)
        {
            // A linear scan of the snapshot. It runs several times per decision, so its cost grows
            // with the number of living targets.
            for (var i = 0; i < targetCandidates.Length; i++)
                if (targetCandidates[i].Entity == entity) { candidate = targetCandidates[i]; return true; }
            candidate = default; return false;
        }

        private static int FindCategoryTier(FixedList32Bytes<InteractionCategory> priorities, InteractionCategory category)
        {
            // A category's position in the list is its tier, and lower is better. int.MaxValue
            // means this weapon does not target that category at all.
            for (var i = 0; i < priorities.Length; i++) if (priorities[i] == category) return i;
            return int.MaxValue;
        }

        private static bool ConditionsMatch(ref AiBehaviorBlob.Transition transition, bool hasUsableTarget, LocalTransform weaponTransform,
            float2 aimTargetPosition, AiRuntimeState runtime, NetworkTick currentTick, uint tickRate)
        {
            // Conditions are combined with AND, and an empty list matches. An unknown kind
            // evaluates false, or true when negated.
            for (var c = 0; c < transition.Conditions.Length; c++)
            {
                var condition = transition.Conditions[c];
                // AimErrorAtMost takes its limit in degrees, compares it in radians, and needs a
                // usable target. StateTimeAtLeast takes seconds and converts them with the tick
                // rate, and is only checked on decision ticks.
                var matched = condition.Kind switch
                {
                    AiConditionKind.HasUsableTarget => hasUsableTarget,
                    AiConditionKind.AimErrorAtMost => hasUsableTarget && CalculateAimError(weaponTransform, aimTargetPosition) <= math.radians(condition.Value),
                    AiConditionKind.StateTimeAtLeast => currentTick.TicksSince(runtime.StateEnteredTick) >= AiTickMath.SecondsToTicks(condition.Value, tickRate),
                    _ => false
                };
                if (condition.Negate != 0) matched = !matched;
                if (!matched) return false;
            }
            return true;
        }

        private static float CalculateAimError(LocalTransform transform, float2 targetPosition)
        {
            // The weapon's local +Y axis, rotated into world space and projected onto xy, is taken
            // as its facing direction.
            var forward = math.mul(transform.Rotation, new float3(0f, 1f, 0f)).xy;
            return AiTargetingMath.AimErrorRadians(forward, targetPosition - transform.Position.xy);
        }

        private static void ApplyDeclarativeIntents(ref AiBehaviorBlob.State state, bool hasUsableTarget, ref AiIntent intent)
        {
            for (var a = 0; a < state.Actions.Length; a++)
            {
                if (state.Actions[a].Kind == AiActionKind.AimAtTarget) intent.AimAtTarget = hasUsableTarget ? (byte)1 : (byte)0;
                else if (state.Actions[a].Kind == AiActionKind.Fire) intent.Fire = hasUsableTarget ? (byte)1 : (byte)0;
            }
        }
        /// <summary>
        /// Marks the new target as usable and records the acquisition tick, which the minimum lock
        /// time is measured from.
        /// </summary>
        private static void AssignTarget(Entity target, NetworkTick currentTick, ref AiRuntimeState runtime)
        {
            runtime.Target = target;
            runtime.TargetAcquiredTick = currentTick;
            runtime.TargetLostTick = NetworkTick.Invalid;
            runtime.TargetWasUsable = 1;
        }

        /// <summary>
        /// Resets every target field, so the next target found starts a fresh lock time and grace
        /// period.
        /// </summary>
        private static void ClearTarget(ref AiRuntimeState runtime)
        {
            runtime.Target = Entity.Null;
            runtime.TargetAcquiredTick = NetworkTick.Invalid;
            runtime.TargetLostTick = NetworkTick.Invalid;
            runtime.TargetWasUsable = 0;
        }

        /// <summary>
        /// Copied into the snapshot once per update. Position keeps only xy, so every distance
        /// ignores z.
        /// </summary>
        private struct TargetCandidate
        {
            public Entity Entity;
            public float2 Position;
            public InteractionCategory Category;
            public byte Team;
        }
    }
}
