/*
 * Mirrors client-side weapon entities of the default ECS world into GameObject visuals once per
 * frame, after the simulation has written its state. Start checks that it runs in a client world
 * with its references set, then builds the entity queries. After that, each LateUpdate finds or
 * creates a visual per weapon entity, attaches it to its owner's ship, and solves its position,
 * aim target and rotation. It then drives muzzle effects, per-shot and looping audio, and the
 * continuous laser beam from that pose. Each visual is stamped with the current frame, so anything
 * unstamped at the end is torn down. Projectiles seen for the first time get muzzle effects at the
 * pose of their source weapon.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    [DefaultExecutionOrder(100)]
    [RequireComponent(typeof(ProjectilePresenter))]
    public sealed partial class WeaponPresenter : MonoBehaviour
    {
        /// <summary>
        /// Per-weapon presentation record kept across frames. The definition and rig are fixed when
        /// the visual is created. The other fields carry smoothing state between frames and are
        /// reset whenever the owner or the rotation mode changes, so a new owner or mode never
        /// inherits the previous angular velocity or interpolation history.
        /// </summary>
        private sealed class WeaponVisualState
        {
            public WeaponVisualState(GameObject visual, WeaponPresentationRig rig, Transform aimingTransform, WeaponDefinition definition)
            {
                Visual = visual;
                Rig=rig;
                AimingTransform=aimingTransform;
                Definition = definition;
            }

            public GameObject Visual { get; }
            public WeaponPresentationRig Rig { get; }
            public Transform AimingTransform { get; }
            public WeaponDefinition Definition { get; }
            /// <summary>
            /// Set to presentationFrame each time the weapon is updated; ReleaseStaleVisuals
            /// destroys any record whose stamp differs from the current frame.
            /// </summary>
            public int LastSeenFrame { get; set; }
            /// <summary>
            /// Zero until the first update; GetVisualRotation then stores 1 (predicted manual
            /// rotation), 2 (local owner) or 3 (remote owner).
            /// </summary>
            public int RotationMode;
            public Entity LastOwner;
            /// <summary>
            /// Carried by reference into SmoothLaserRotation so turn smoothing persists from frame
            /// to frame.
            /// </summary>
            public float AngularVelocityRadians;
            public WeaponPresentationMath.InterpolatedRotationState InterpolatedRotation;
        }

        [SerializeField] private GameBalanceCatalog catalog;
        [SerializeField][Tooltip("Scene-scoped audio director для звуков выстрела и непрерывного оружия.")]
        private AudioDirector audioDirector;
        [SerializeField][Tooltip("Командная палитра для projectile, muzzle и laser VFX.")]
        private TeamPresentationDefinition teamPresentation;

        private World world;
        private EntityManager entityManager;
        /// <summary>
        /// Created together in Start and disposed in OnDestroy; queriesCreated records whether that
        /// creation happened.
        /// </summary>
        private EntityQuery weaponQuery, projectileQuery, localFireControlModeQuery, tickRateQuery, networkTimeQuery;
        /// <summary>
        /// Keyed by weapon entity. A record whose GameObject has been destroyed is replaced rather
        /// than reused.
        /// </summary>
        private readonly Dictionary<Entity, WeaponVisualState> visuals = new();
        /// <summary>
        /// Caches catalog lookups by definition id, including misses stored as null, so an unknown
        /// id hits the catalog only once until DestroyAllVisuals clears the cache.
        /// </summary>
        private readonly Dictionary<FixedString64Bytes, WeaponDefinition> weaponDefinitions = new();
        /// <summary>
        /// Scratch list, so stale keys can be collected first and removed from visuals after the
        /// enumeration ends.
        /// </summary>
        private readonly List<Entity> staleEntities = new();
        /// <summary>
        /// Seconds left before the next predicted local shot, per weapon. An entry is dropped
        /// whenever the weapon stops qualifying for local prediction, so the cooldown restarts from
        /// zero.
        /// </summary>
        private readonly Dictionary<Entity, float> localCooldowns = new();
        /// <summary>
        /// Projectiles that have already been handled by SpawnRemoteMuzzleEffects, so each
        /// projectile gets muzzle effects at most once.
        /// </summary>
        private readonly HashSet<Entity> observedProjectiles = new();
        private readonly ManualMuzzleShotHistory manualMuzzleShots = new();
        private readonly List<Entity> staleProjectiles = new();
        private readonly Dictionary<Entity, ContinuousLaserVfxView> laserVisuals = new();
        private readonly Dictionary<Entity,AudioPlaybackHandle> audioLoops=new();
        /// <summary>
        /// Twice the snapshot interval; both values are recomputed every frame from the current
        /// tick rate.
        /// </summary>
        private float directionSmoothingSeconds;
        private float snapshotIntervalSeconds;
        private ProjectilePresenter projectilePresenter;
        private TeamVfxPool teamVfxPool;
        /// <summary>
        /// Incremented once per LateUpdate and used as the liveness stamp for visuals.
        /// </summary>
        private int presentationFrame;
        private bool queriesCreated;

        private void Start()
        {
            // Only the default injection world is considered. A server or missing world disables
            // the component, and an error is logged only when the world is missing or not created.
            world = World.DefaultGameObjectInjectionWorld;
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                if (world == null || !world.IsCreated)
                    Debug.LogError("WeaponPresenter requires the default ECS World.", this);

                enabled = false;
                return;
            }

            if (catalog == null)
            {
                Debug.LogError("WeaponPresenter requires a GameBalanceCatalog.", this);
                enabled = false;
                return;
            }
            if(audioDirector==null)
            {
                Debug.LogError("WeaponPresenter requires an AudioDirector.", this);
                enabled=false;
                return;
            }
            if(teamPresentation==null)
            {
                Debug.LogError("WeaponPresenter requires a team presentation definition.",this);
                enabled=false;
                return;
            }

            // Every reference was checked above, so any path that reaches this point can safely
            // build the queries.
            entityManager = world.EntityManager;
            projectilePresenter = GetComponent<ProjectilePresenter>();
            teamVfxPool = new TeamVfxPool(transform);
            weaponQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<WeaponTag>(), ComponentType.ReadOnly<WeaponOwner>(),
                ComponentType.ReadOnly<WeaponMountOffset>(), ComponentType.ReadOnly<WeaponMuzzleOffset>(),
                ComponentType.ReadOnly<GameplayDefinitionId>(), ComponentType.ReadOnly<LocalTransform>());
            projectileQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ProjectileTag>(), ComponentType.ReadOnly<ProjectileSourceWeapon>(),
                ComponentType.ReadOnly<GameplayDefinitionId>(), ComponentType.ReadOnly<LocalTransform>());
            localFireControlModeQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<PlayerFireControlMode>(),
                ComponentType.ReadOnly<GhostOwnerIsLocal>());
            tickRateQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<ClientServerTickRate>());
            networkTimeQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<NetworkTime>());
            queriesCreated = true;
        }

        private void LateUpdate()
        {
            // Handles the world being torn down while this component is alive: every visual, loop
            // and cache is released and nothing else runs.
            if (world == null || !world.IsCreated)
            {
                DestroyAllVisuals();
                return;
            }

            presentationFrame++;
            // The found flag is ignored. When no tick-rate singleton exists, the default struct is
            // filled by ResolveDefaults, so the divisions below still have a rate to use.
            tickRateQuery.TryGetSingleton<ClientServerTickRate>(out var tickRate);
            tickRate.ResolveDefaults();
            // For example, a network tick rate of 30 gives a snapshot interval of about 0.0333 s
            // and a smoothing window of about 0.0667 s.
            snapshotIntervalSeconds = 1f / tickRate.NetworkTickRate;
            directionSmoothingSeconds = 2f * snapshotIntervalSeconds;
            // Time since the last full server tick. A ServerTickFraction of 0.5 at a simulation
            // rate of 60 gives 0.5 / 60 ≈ 0.0083 s, and a fraction of 1 or more counts as no extra
            // time.
            float fractionalSeconds = 0f;
            if (!networkTimeQuery.IsEmptyIgnoreFilter)
            {
                float fraction = networkTimeQuery.GetSingleton<NetworkTime>().ServerTickFraction;
                if (fraction < 1f)
                    fractionalSeconds = math.max(0f, fraction) / tickRate.SimulationTickRate;
            }
            // Automatic aim applies only when exactly one local session exists and its mode is
            // Automatic; otherwise every weapon is treated as manually aimed.
            bool usesAutomaticAim = TryGetLocalFireControlMode(out FireControlMode localFireControl)
                && localFireControl == FireControlMode.Automatic;
            using var weapons = weaponQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < weapons.Length; i++)
                UpdateWeaponVisual(weapons[i], usesAutomaticAim, fractionalSeconds);

            // This has to follow the weapon loop, because only weapons stamped during that loop
            // survive.
            ReleaseStaleVisuals();
            // This runs after the visuals are updated, so muzzle poses read from AimingTransform
            // reflect this frame's rotation.
            SpawnRemoteMuzzleEffects();
        }

        /// <summary>
        /// Reads the fire-control mode of the locally owned session; false unless exactly one
        /// exists.
        /// </summary>
        private bool TryGetLocalFireControlMode(out FireControlMode mode)
        {
            // Manual is reported when no single session is found, but the false return tells
            // callers not to rely on it.
            mode = FireControlMode.Manual;
            if (!EntityQuerySelection.TryGetSingleEntity(localFireControlModeQuery, out Entity session))
                return false;
            mode = entityManager.GetComponentData<PlayerFireControlMode>(session).Value;
            return true;
        }

        private void UpdateWeaponVisual(Entity weapon, bool usesAutomaticAim, float fractionalSeconds)
        {
            // Weapons without a definition or prefab get no visual and are skipped. Because they
            // are never stamped or stored, they are simply retried next frame.
            if (!TryGetOrCreateVisual(weapon, out WeaponVisualState state))
                return;
            state.LastSeenFrame = presentationFrame;

            var owner = entityManager.GetComponentData<WeaponOwner>(weapon);
            // A weapon passed to a different owner drops its rotation history, so it doesn't swing
            // from the old ship's aim.
            if(state.LastOwner!=owner.Value)
            {
                state.LastOwner=owner.Value;
                state.AngularVelocityRadians=0f;
                state.InterpolatedRotation=default;
            }
            GameObject visual = state.Visual;
            AttachToOwner(owner.Value, visual);
            Transform aimingTransform = state.AimingTransform;
            var weaponTransform = entityManager.GetComponentData<LocalTransform>(weapon);
            var mount = entityManager.GetComponentData<WeaponMountOffset>(weapon);
            var muzzle = entityManager.GetComponentData<WeaponMuzzleOffset>(weapon);
            bool hasOwner = TryGetOwnerTransform(owner.Value, out var ownerTransform);
            float3 visualPosition = WeaponPresentationMath.ResolvePosition(
                weaponTransform, ownerTransform, mount.Value, hasOwner);
            // Local ownership requires NetworkPlayerInput on the owner, so later steps can read
            // that input without checking for it again.
            bool isLocalOwner = IsLocalOwner(owner.Value, hasOwner);
            float2 aimTarget = GetAimTarget(weapon, owner.Value, ownerTransform, visualPosition,
                hasOwner, isLocalOwner, usesAutomaticAim);
            quaternion rotation = GetVisualRotation(weapon, state, weaponTransform, ownerTransform,
                visualPosition, aimTarget, hasOwner, isLocalOwner, usesAutomaticAim, fractionalSeconds);
            // A rig receives two rotations: the owner's rotation for its base (or the aim rotation
            // when there is no owner) and the aim rotation for its pivot. Without a rig, the whole
            // object takes the aim rotation.
            if (state.Rig != null)
                state.Rig.ApplyPose(visualPosition, hasOwner ? ownerTransform.Rotation : rotation, rotation);
            else
                PresentationTransform.ApplyWorldPosePreservingDepth(
                    visual.transform, visualPosition, rotation);
            // The muzzle is offset from the aiming pivot after the pose has been applied, so
            // effects and audio follow the rotated barrel.
            float3 muzzlePosition = WeaponMuzzleMath.ResolveWorldPosition(
                aimingTransform.position, rotation, muzzle.Value);
            SpawnLocalFireFeedback(
                weapon,
                state.Definition,
                isLocalOwner,
                usesAutomaticAim,
                muzzlePosition,
                rotation,
                aimingTransform);
            UpdateWeaponAudio(weapon,state.Definition,owner.Value,muzzlePosition,isLocalOwner);
            UpdateLaserVisual(weapon, state.Definition, muzzlePosition, rotation);
        }

        private void UpdateLaserVisual(Entity weapon, WeaponDefinition definition, float3 start, quaternion rotation)
        {
            // Any weapon that is not a continuous laser, or whose definition has a different
            // effect, gets its beam destroyed, so a weapon that changes definition does not leave
            // a beam behind.
            if(!entityManager.HasComponent<ContinuousLaserState>(weapon)
                || definition.FireEffect is not ContinuousLaserEffectDefinition effect)
            {
                ReleaseLaserVisual(weapon);
                return;
            }

            var state=entityManager.GetComponentData<ContinuousLaserState>(weapon);
            // When the laser is not firing, its view is only hidden and not destroyed, so it can
            // be shown again without being recreated.
            if(state.IsFiring==0)
            {
                if(laserVisuals.TryGetValue(weapon,out var existing))
                    existing.SetActive(false);
                return;
            }
            if(!laserVisuals.TryGetValue(weapon,out var visual))
            {
                var team=ResolveTeam(entityManager,weapon);
                // No view is created when the team has no palette, and creation is tried again on
                // each firing frame.
                if(!teamPresentation.TryGetPalette(team,out var palette))
                    return;
                visual=ContinuousLaserVfxView.Create(effect,palette);
                if(visual==null)
                    return;
                laserVisuals.Add(weapon,visual);
            }

            // A per-entity EffectiveWeaponRange takes priority over the definition's maximum
            // range.
            float range=entityManager.HasComponent<EffectiveWeaponRange>(weapon)
                ? entityManager.GetComponentData<EffectiveWeaponRange>(weapon).Value
                : effect.MaximumRange;
            // With contact, the beam reaches the replicated end point and only its planar distance
            // is used; without contact it extends the full range, floored at zero.
            float length=state.HasContact!=0
                ? math.distance(start.xy,state.EndPosition)
                : math.max(0f,range);
            // The beam points along the rotation's local +Y axis; with a range of 12 and an
            // identity rotation, end is start plus (0, 12, 0).
            float3 end=start+math.mul(rotation,new float3(0f,length,0f));
            visual.Apply(start,end,true,state.HasContact!=0,Time.time);
        }

        private void ReleaseLaserVisual(Entity weapon)
        {
            if(!laserVisuals.TryGetValue(weapon,out var visual))
                return;
            visual.Destroy();
            laserVisuals.Remove(weapon);
        }

        private bool TryGetOrCreateVisual(Entity weapon, out WeaponVisualState state)
        {
            // Unity's overloaded null check catches a GameObject destroyed outside this component,
            // for example with its parent ship, and the visual is then rebuilt.
            if (visuals.TryGetValue(weapon, out state) && state.Visual != null)
                return true;

            visuals.Remove(weapon);
            state = CreateVisual(weapon);
            if (state == null)
                return false;

            visuals.Add(weapon, state);
            return true;
        }

        private void AttachToOwner(Entity owner, GameObject visual)
        {
            // The parent changes only when the ship root is found and differs from the current
            // parent. World pose is kept, so the visual doesn't jump before its pose is reapplied.
            if (ShipPresentationRoot.TryGetTransform(owner, out Transform ownerTransform) &&
                visual.transform.parent != ownerTransform)
                visual.transform.SetParent(ownerTransform, true);
        }

        private bool TryGetOwnerTransform(Entity owner, out LocalTransform ownerTransform)
        {
            // The owner counts as present only if it still exists and has a LocalTransform;
            // otherwise a default transform is reported with false.
            bool hasOwner = owner != Entity.Null && entityManager.Exists(owner) &&
                entityManager.HasComponent<LocalTransform>(owner);
            LocalTransform snapshotTransform = hasOwner
                ? PhysicsPresentationTransform.Read(entityManager, owner)
                : new LocalTransform();
            Transform ownerVisual = null;
            // When a ship presentation root exists, its rendered pose is blended with the physics
            // snapshot through ResolveOwnerTransform; otherwise zero position and identity
            // rotation are passed with hasVisual false.
            bool hasVisual = hasOwner && ShipPresentationRoot.TryGetTransform(owner, out ownerVisual);
            Quaternion visualRotation = hasVisual ? ownerVisual.rotation : Quaternion.identity;
            Vector3 visualPosition = hasVisual ? ownerVisual.position : Vector3.zero;
            ownerTransform = WeaponPresentationMath.ResolveOwnerTransform(
                snapshotTransform, visualPosition, new quaternion(
                    visualRotation.x, visualRotation.y, visualRotation.z, visualRotation.w), hasVisual);
            // The result depends only on the entity check; a missing ship visual still counts as
            // having an owner.
            return hasOwner;
        }

        private bool IsLocalOwner(Entity owner, bool hasOwner)
            => hasOwner && entityManager.HasComponent<GhostOwnerIsLocal>(owner) &&
               entityManager.IsComponentEnabled<GhostOwnerIsLocal>(owner) &&
               entityManager.HasComponent<NetworkPlayerInput>(owner);

        private float2 GetAimTarget(
            Entity weapon,
            Entity owner,
            in LocalTransform ownerTransform,
            float3 visualPosition,
            bool hasOwner,
            bool isLocalOwner,
            bool usesAutomaticAim)
        {
            // A replicated aim target on the weapon is used only when the component exists;
            // otherwise the default zero vector is passed together with a false flag.
            bool hasReplicatedTarget = entityManager.HasComponent<ReplicatedAimTarget>(weapon);
            float2 replicatedTarget = hasReplicatedTarget
                ? entityManager.GetComponentData<ReplicatedAimTarget>(weapon).Value
                : default;

            // The owner's replicated target is used when present. Otherwise the fallback point
            // lies one unit along the owner's local up axis from the weapon, which is aiming
            // straight ahead.
            float2 ownerTarget = hasOwner && entityManager.HasComponent<ReplicatedAimTarget>(owner)
                ? entityManager.GetComponentData<ReplicatedAimTarget>(owner).Value
                : visualPosition.xy + math.mul(ownerTransform.Rotation, new float3(0f, 1f, 0f)).xy;

            // A local owner supplies the live aim position from input. Other owners pass the owner
            // target in that slot, and ResolveAimTarget chooses between candidates using the
            // flags.
            return WeaponPresentationMath.ResolveAimTarget(
                isLocalOwner ? entityManager.GetComponentData<NetworkPlayerInput>(owner).AimWorldPosition : ownerTarget,
                replicatedTarget,
                ownerTarget,
                isLocalOwner,
                hasReplicatedTarget,
                usesAutomaticAim);
        }

        private quaternion GetVisualRotation(
            Entity weapon,
            WeaponVisualState state,
            in LocalTransform weaponTransform,
            in LocalTransform ownerTransform,
            float3 visualPosition,
            float2 aimTarget,
            bool hasOwner,
            bool isLocalOwner,
            bool usesAutomaticAim,
            float fractionalSeconds)
        {
            Transform aimingTransform = state.AimingTransform;
            // Predicted rotation applies only to a locally owned, manually aimed kinetic weapon
            // that carries a relative rotation.
            bool predictsManualRotation=isLocalOwner && !usesAutomaticAim
                && entityManager.HasComponent<KineticWeaponTag>(weapon)
                && entityManager.HasComponent<WeaponRelativeRotation>(weapon);
            int rotationMode=predictsManualRotation?1:isLocalOwner?2:3;
            // When the mode changes, for example when the player switches to automatic aim, the
            // smoothing state is cleared so the new solver starts from rest.
            if(state.RotationMode!=rotationMode)
            {
                state.RotationMode=rotationMode;
                state.AngularVelocityRadians=0f;
                state.InterpolatedRotation=default;
            }
            // Weapons with a replicated direction are turned from that direction; all others fall
            // through to the generic owner or aim-target solver below.
            if (entityManager.HasComponent<ReplicatedWeaponDirection>(weapon))
            {
                var direction = entityManager.GetComponentData<ReplicatedWeaponDirection>(weapon);
                float turnSpeed = entityManager.HasComponent<RotationSpeed>(weapon)
                    ? entityManager.GetComponentData<RotationSpeed>(weapon).RadiansPerSecond
                    : 0f;
                // The predicted path ignores the replicated direction. It rotates from the owner's
                // rotation and the relative rotation toward the aim target, extended by the
                // fractional tick time.
                if(predictsManualRotation)
                {
                    var relativeRotation=entityManager.GetComponentData<WeaponRelativeRotation>(weapon);
                    return WeaponPresentationMath.ResolvePredictedManualRotation(
                        ownerTransform.Rotation,relativeRotation.Value,visualPosition,aimTarget,
                        turnSpeed,fractionalSeconds);
                }
                // A zero or near-zero direction has no heading, so the pivot's current rotation is
                // kept instead of snapping to a default.
                if (math.lengthsq(direction.Value) <= math.EPSILON)
                {
                    Quaternion kept = aimingTransform.rotation;
                    return new quaternion(kept.x, kept.y, kept.z, kept.w);
                }
                float presentationTurnSpeed=WeaponPresentationMath.ResolvePresentationTurnSpeed(turnSpeed);
                // Remote weapons interpolate between snapshots over the snapshot interval; local
                // ones are smoothed toward the direction with a carried angular velocity.
                if(!isLocalOwner)
                    return WeaponPresentationMath.ResolveInterpolatedRotation(
                        direction.Value,ref state.InterpolatedRotation,presentationTurnSpeed,
                        snapshotIntervalSeconds,Time.deltaTime);
                Quaternion current = aimingTransform.rotation;
                return WeaponPresentationMath.SmoothLaserRotation(
                    new quaternion(current.x, current.y, current.z, current.w), direction.Value,
                    ref state.AngularVelocityRadians,presentationTurnSpeed,
                    directionSmoothingSeconds, Time.deltaTime);
            }

            // The flags tell ResolveRotation whether to copy the owner's rotation or aim at the
            // target; otherwise it works from the replicated weapon rotation.
            bool copiesOwnerRotation = entityManager.HasComponent<FollowOwnerRotation>(weapon);
            bool aimsAtTarget = entityManager.HasComponent<CopyOwnerAimTarget>(weapon) ||
                                  entityManager.HasComponent<ReplicatedAimTarget>(weapon);
            float turn = entityManager.HasComponent<RotationSpeed>(weapon)
                ? entityManager.GetComponentData<RotationSpeed>(weapon).RadiansPerSecond
                : 0f;
            Quaternion cosmeticCurrent = aimingTransform.rotation;
            return WeaponPresentationMath.ResolveRotation(
                new quaternion(cosmeticCurrent.x, cosmeticCurrent.y, cosmeticCurrent.z, cosmeticCurrent.w),
                weaponTransform.Rotation,
                ownerTransform.Rotation, visualPosition, aimTarget,
                turn, Time.deltaTime, hasOwner, copiesOwnerRotation, aimsAtTarget);
        }

        private void SpawnRemoteMuzzleEffects()
        {
            // Projectiles that were destroyed or have lost their required components are removed
            // first, which keeps the observed set bounded.
            staleProjectiles.Clear();
            foreach (Entity known in observedProjectiles)
            {
                if (!entityManager.Exists(known) ||
                    !entityManager.HasComponent<ProjectileTag>(known) ||
                    !entityManager.HasComponent<LocalTransform>(known))
                {
                    staleProjectiles.Add(known);
                }
            }
            for (int i = 0; i < staleProjectiles.Count; i++)
                observedProjectiles.Remove(staleProjectiles[i]);

            using var projectiles = projectileQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < projectiles.Length; i++)
            {
                Entity projectile = projectiles[i];
                // HashSet.Add returns false for a projectile that was already handled, so effects
                // spawn only on the first frame it appears.
                if (!observedProjectiles.Add(projectile))
                    continue;

                bool isManual=entityManager.HasComponent<ManualProjectileState>(projectile)
                    && entityManager.GetComponentData<ManualProjectileState>(projectile).Enabled!=0;
                // Manual projectiles are filtered through the shot history, and those it rejects
                // as already marked get no muzzle effect.
                if(isManual && !manualMuzzleShots.TryMark(
                    entityManager.GetComponentData<ManualProjectileState>(projectile),Time.timeAsDouble))
                    continue;
                bool locallyPredicted = entityManager.HasComponent<GhostOwnerIsLocal>(projectile) &&
                    entityManager.IsComponentEnabled<GhostOwnerIsLocal>(projectile);
                // A non-manual projectile whose state has a positive network id confirms a pending
                // shot; ShouldSpawnAuthoritativeMuzzle weighs this together with local prediction.
                bool confirmsPending=!isManual && entityManager.HasComponent<ManualProjectileState>(projectile)
                    && entityManager.GetComponentData<ManualProjectileState>(projectile).NetworkId>0;
                if (!ClientWeaponFirePrediction.ShouldSpawnAuthoritativeMuzzle(
                        true,locallyPredicted && !isManual,confirmsPending)
                    || !TryGetWeaponDefinition(projectile, out WeaponDefinition definition) ||
                    definition.FireEffect == null)
                {
                    continue;
                }

                var projectileTransform = entityManager.GetComponentData<LocalTransform>(projectile);
                var source = entityManager.GetComponentData<ProjectileSourceWeapon>(projectile);
                // When the source weapon has a live visual, its current muzzle pose is passed in;
                // otherwise ResolveMuzzlePose works from the projectile's own transform.
                bool hasSourcePose = TryResolveSourceMuzzlePose(
                    source, out Entity sourceWeapon, out Transform gunSpaceParent,
                    out float3 sourcePosition, out quaternion sourceRotation);
                WeaponPresentationMath.ResolveMuzzlePose(
                    projectileTransform.Position, projectileTransform.Rotation,
                    sourcePosition, sourceRotation, hasSourcePose,
                    out float3 muzzlePosition, out quaternion muzzleRotation);

                // The emitter id groups audio by source weapon when one is known, and by
                // projectile otherwise. Locally predicted shots play relative to the listener.
                SpawnMuzzleEffects(definition, muzzlePosition, muzzleRotation,
                    gunSpaceParent, ResolveTeam(entityManager, projectile),
                    sourceWeapon!=Entity.Null?sourceWeapon.GetHashCode():projectile.GetHashCode(),locallyPredicted);
            }
        }

        /// <summary>
        /// Resolves only weapons that currently have a presentation record, because the pose comes
        /// from that visual's aiming pivot and not from entity data.
        /// </summary>
        internal bool TryResolveSourceMuzzlePose(in ProjectileSourceWeapon sourceAddress, out Entity sourceWeapon, out Transform gunSpaceParent, out float3 muzzlePosition, out quaternion muzzleRotation)
        {
            gunSpaceParent = null;
            muzzlePosition = default;
            muzzleRotation = default;
            if (!ProjectileSourceWeaponResolver.TryResolve(entityManager, sourceAddress, out sourceWeapon) ||
                !visuals.TryGetValue(sourceWeapon,out WeaponVisualState source)||
                !entityManager.HasComponent<WeaponMuzzleOffset>(sourceWeapon))
                return false;

            gunSpaceParent=source.AimingTransform;
            Quaternion rotation=gunSpaceParent.rotation;
            muzzleRotation=new quaternion(rotation.x,rotation.y,rotation.z,rotation.w);
            muzzlePosition=WeaponMuzzleMath.ResolveWorldPosition(
                gunSpaceParent.position,muzzleRotation,entityManager.GetComponentData<WeaponMuzzleOffset>(sourceWeapon).Value);
            return true;
        }

        private void SpawnLocalFireFeedback(
            Entity weapon,
            WeaponDefinition definition,
            bool isLocalOwner,
            bool usesAutomaticAim,
            float3 position,
            quaternion rotation,
            Transform gunSpaceParent)
        {
            // Prediction runs only for a local owner aiming manually whose weapon has an interval,
            // a launch speed and a lifetime. In every other case the cooldown entry is dropped.
            if (!isLocalOwner || usesAutomaticAim || projectilePresenter == null ||
                !entityManager.HasComponent<WeaponFireInterval>(weapon) ||
                !entityManager.HasComponent<ProjectileLaunchSpeed>(weapon) ||
                !entityManager.HasComponent<ProjectileLifetimeConfig>(weapon))
            {
                localCooldowns.Remove(weapon);
                return;
            }

            var owner = entityManager.GetComponentData<WeaponOwner>(weapon);
            // Kinetic weapons return here, before the cooldown is updated, so they never predict
            // shots on this path.
            if(entityManager.HasComponent<KineticWeaponTag>(weapon))
                return;

            // IsLocalOwner already required NetworkPlayerInput on this owner, so this read has the
            // component.
            var input = entityManager.GetComponentData<NetworkPlayerInput>(owner.Value);
            float cooldown = localCooldowns.TryGetValue(weapon, out float value) ? value : 0f;
            float interval = entityManager.GetComponentData<WeaponFireInterval>(weapon).Seconds;
            bool fired = ClientWeaponFirePrediction.Update(
                input.Fire, interval, Time.deltaTime, ref cooldown);
            // The updated cooldown is written back each frame, whether or not a shot fired, so it
            // keeps counting down between calls.
            localCooldowns[weapon] = cooldown;
            if (!fired)
                return;

            float speed = entityManager.GetComponentData<ProjectileLaunchSpeed>(weapon).Value;
            float lifetime = entityManager.GetComponentData<ProjectileLifetimeConfig>(weapon).Seconds;
            // A local projectile is spawned only when the aim-error check allows it; muzzle
            // effects play either way.
            if (ClientWeaponFirePrediction.ShouldPredictProjectile(definition.AimErrorDegrees))
                projectilePresenter.SpawnLocalProjectile(
                    weapon, definition, position, rotation, speed, lifetime, ResolveTeam(entityManager,weapon));
            SpawnMuzzleEffects(definition,position,rotation,gunSpaceParent,
                ResolveTeam(entityManager,weapon),weapon.GetHashCode(),true);
        }

        private void SpawnMuzzleEffects(WeaponDefinition definition,float3 position,quaternion rotation,Transform gunSpaceParent,TeamId team,int emitterId,bool listenerRelative)
        {
            if(definition.FireEffect==null)
                return;
            // A replay signal is published for every muzzle prefab, even when the team has no
            // palette and no VFX is spawned locally.
            if(definition.FireEffect.MuzzleVfxPrefab!=null)
            {
                var muzzleSignal=new PresentationReplayVfxSignal(
                    PresentationReplayVfxKind.Muzzle,definition.StableId,team.Value,
                    new Vector3(position.x,position.y,position.z),
                    new Quaternion(rotation.value.x,rotation.value.y,rotation.value.z,rotation.value.w));
                PresentationReplayVfxEvents.Publish(muzzleSignal);
            }
            bool hasPalette=teamPresentation.TryGetPalette(team,out var palette);
            if(hasPalette && definition.FireEffect.MuzzleVfxPrefab!=null)
                teamVfxPool.SpawnWorld(definition.FireEffect.MuzzleVfxPrefab,team,palette,position,rotation);
            // A gun-space muzzle is parented to the weapon pivot so it follows the barrel. Its
            // world position is then set to the muzzle point, and its rotation is kept.
            if(hasPalette && gunSpaceParent!=null
                && definition.FireEffect is KineticFireEffectDefinition kinetic
                && kinetic.GunSpaceMuzzleVfxPrefab!=null)
            {
                var muzzle=teamVfxPool.SpawnLocal(kinetic.GunSpaceMuzzleVfxPrefab,
                    team,palette,gunSpaceParent);
                if(muzzle!=null)
                {
                    PresentationTransform.ApplyWorldPosePreservingDepth(muzzle.transform,
                        new Vector3(position.x,position.y,position.z),
                        muzzle.transform.rotation);
                }
            }
            var cue=definition.FireEffect.FireAudioCue;
            // Per-shot audio plays only when the policy allows it for this cue; sustained cues are
            // handled by UpdateContinuousAudio.
            if(!WeaponAudioPlaybackPolicy.ShouldPlayPerShot(cue))
                return;
            if(listenerRelative)
                audioDirector.PlayWeaponOneShotForListener(cue,emitterId);
            else
                audioDirector.PlayWeaponOneShot(
                    cue,new Vector3(position.x,position.y,position.z),emitterId);
        }

        private void UpdateWeaponAudio(Entity weapon,WeaponDefinition definition,Entity owner,float3 position,bool listenerRelative)
        {
            // A weapon without a fire effect cannot have a loop, so any existing loop is stopped.
            if(definition.FireEffect==null)
            {
                ReleaseWeaponAudio(weapon);
                return;
            }
            var cue=definition.FireEffect.FireAudioCue;
            bool firing=ResolveFireHeld(weapon,owner);
            UpdateContinuousAudio(weapon,cue,
                WeaponAudioPlaybackPolicy.ShouldRunSustained(cue,firing),
                position,listenerRelative);
        }

        private bool ResolveFireHeld(Entity weapon,Entity owner)
        {
            // Fire input counts only when the owner still exists and has NetworkPlayerInput; the
            // policy combines it with the laser firing state.
            bool hasInput=owner!=Entity.Null&&entityManager.Exists(owner)
                &&entityManager.HasComponent<NetworkPlayerInput>(owner);
            bool fire=hasInput&&entityManager.GetComponentData<NetworkPlayerInput>(owner).Fire;
            bool hasLaser=entityManager.HasComponent<ContinuousLaserState>(weapon);
            bool laserFiring=hasLaser&&entityManager.GetComponentData<ContinuousLaserState>(weapon)
                .IsFiring!=0;
            return WeaponAudioPlaybackPolicy.ResolveFireHeld(hasInput,fire,hasLaser,laserFiring);
        }

        private void UpdateContinuousAudio(Entity weapon,AudioCueDefinition cue,bool isFiring,float3 position,bool listenerRelative)
        {
            if(!isFiring || cue==null)
            {
                ReleaseWeaponAudio(weapon);
                return;
            }
            // An existing loop is kept while SetPosition reports it is still valid; otherwise the
            // handle is discarded and a new loop is started.
            if(audioLoops.TryGetValue(weapon,out var existing)&&
                audioDirector.SetPosition(existing,new Vector3(position.x,position.y,position.z)))
                return;
            audioLoops.Remove(weapon);
            var started=listenerRelative
                ?audioDirector.StartLoopForListener(cue,weapon.GetHashCode())
                :audioDirector.StartLoop(cue,new Vector3(
                    position.x,position.y,position.z),weapon.GetHashCode());
            // Only valid handles are stored, so a failed start is simply tried again on the next
            // firing frame.
            if(started.IsValid)
                audioLoops.Add(weapon,started);
        }

        private void ReleaseWeaponAudio(Entity weapon)
        {
            if(!audioLoops.TryGetValue(weapon,out var handle))
                return;
            audioDirector.Stop(handle);
            audioLoops.Remove(weapon);
        }

        private WeaponVisualState CreateVisual(Entity weapon)
        {
            if (!TryGetWeaponDefinition(weapon, out WeaponDefinition definition) ||
                definition.WeaponPrefab == null)
            {
                return null;
            }

            // The instance is registered with the arena and named after its definition, so it can
            // be found in the hierarchy.
            GameObject visual = Instantiate(definition.WeaponPrefab);
            ClientSceneFlowController.AttachArenaVisual(visual);
            visual.name = definition.name + " Presentation";
            visual.TryGetComponent(out WeaponPresentationRig rig);
            // A rig supplies a separate aiming pivot; without one, the whole visual root rotates.
            Transform aimingTransform = rig != null ? rig.AimingPivot : visual.transform;
            return new WeaponVisualState(visual, rig, aimingTransform, definition);
        }

        private bool TryGetWeaponDefinition(Entity entity, out WeaponDefinition definition)
        {
            if (!entityManager.HasComponent<GameplayDefinitionId>(entity))
            {
                definition = null;
                return false;
            }

            FixedString64Bytes definitionId = entityManager.GetComponentData<GameplayDefinitionId>(entity).Value;
            // Cached misses return false straight away.
            if (weaponDefinitions.TryGetValue(definitionId, out definition))
                return definition != null;

            catalog.TryGetWeapon(definitionId.ToString(), out definition);
            weaponDefinitions.Add(definitionId, definition);
            return definition != null;
        }

        /// <summary>
        /// The entity's own TeamId comes first, then its owner's TeamId. When neither is available,
        /// the default team is returned.
        /// </summary>
        internal static TeamId ResolveTeam(EntityManager entityManager,Entity entity)
        {
            if(entityManager.HasComponent<TeamId>(entity))
                return entityManager.GetComponentData<TeamId>(entity);
            if(!entityManager.HasComponent<WeaponOwner>(entity))
                return default;
            var owner=entityManager.GetComponentData<WeaponOwner>(entity).Value;
            return owner!=Entity.Null&&entityManager.Exists(owner)&&entityManager.HasComponent<TeamId>(owner)
                ? entityManager.GetComponentData<TeamId>(owner)
                : default;
        }

        private void ReleaseStaleVisuals()
        {
            staleEntities.Clear();
            // Visuals are collected before removal, because the dictionary cannot change while it
            // is being enumerated.
            foreach (var pair in visuals)
            {
                if (pair.Value.LastSeenFrame != presentationFrame)
                    staleEntities.Add(pair.Key);
            }

            for (int i = 0; i < staleEntities.Count; i++)
            {
                Entity entity = staleEntities[i];
                // Every side resource keyed by the weapon is released with the visual, so no beam,
                // loop or cooldown outlives it.
                Destroy(visuals[entity].Visual);
                visuals.Remove(entity);
                localCooldowns.Remove(entity);
                ReleaseLaserVisual(entity);
                ReleaseWeaponAudio(entity);
            }
        }

        private void DestroyAllVisuals()
        {
            // Some visuals may already have been destroyed with their parent ship; the null check
            // skips those.
            foreach (var state in visuals.Values)
            {
                if (state.Visual != null)
                    Destroy(state.Visual);
            }
            visuals.Clear();
            weaponDefinitions.Clear();
            localCooldowns.Clear();
            observedProjectiles.Clear();
            manualMuzzleShots.Clear();
            staleProjectiles.Clear();
            foreach(var visual in laserVisuals.Values)
                visual.Destroy();
            laserVisuals.Clear();
            foreach(var loop in audioLoops.Values)
            {
                // audioDirector may already be gone during teardown, so stopping is skipped and
                // only the handles are cleared.
                if(audioDirector!=null)
                    audioDirector.Stop(loop);
            }
            audioLoops.Clear();
            // The pool is released and set to null, so a second call does not dispose it again.
            teamVfxPool?.Dispose();
            teamVfxPool=null;
        }

        private void OnDestroy()
        {
            DestroyAllVisuals();
            // Queries are disposed only if Start created them and the world still exists, because
            // disposing after the world is gone is invalid.
            if (queriesCreated && world != null && world.IsCreated)
            {
                weaponQuery.Dispose();
                projectileQuery.Dispose();
                localFireControlModeQuery.Dispose();
                tickRateQuery.Dispose();
                networkTimeQuery.Dispose();
            }

            queriesCreated = false;
        }
    }
}
