/*
 * Builds the authoring side of a playable arena in memory: ScriptableObject definitions named by
 * their stable IDs, prefabs carrying the game's authoring components, and a root object whose
 * spawner children point at one catalog. Private serialized fields are filled through Set, which
 * searches the type hierarchy by reflection, so a renamed field in the game code shows up here as
 * MissingFieldException. Definitions and prefabs point at each other in both directions, and the
 * VFX and debris prefabs are made once and kept on the Arena so every destructible definition
 * shares them. Tests can add weapons, carriers or missiles to the returned objects before baking,
 * and Arena.BakeInto then runs the game's bakers over Root.
 */
using System;
using System.Reflection;
using Unity.Entities;
using Unity.Entities.Hybrid.Baking;
using Unity.Entities.StandIn;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.StandIn;

namespace EVTATOR.Tests
{
    /// <summary>
    /// The arena a scene would hold, built from the game's definitions (their code defaults) and the fewest prefabs
    /// the catalog's validation asks for: a player ship, a session, a base, a defense drone, an asteroid, its
    /// pickup, debris and a destruction VFX. <see cref="Build"/> gives the authoring objects; bake them with
    /// <see cref="Arena.BakeInto"/> (the same objects into every world that loads them, as one subscene is).
    /// </summary>
    public static class ArenaBuilder
    {
        /// <summary>Builds the authoring objects of a valid arena: 2 bases, 5 drones a base, 1 bot a team.</summary>
        public static Arena Build()
        {
            var arena = new Arena();
            // The VFX and debris prefabs come first because NewShip, NewDrone and NewAsteroid read
            // them from the arena when wiring destruction.
            arena.VfxPrefab = Prefab("DestructionVfx", typeof(PresentationVfxLifetime));
            arena.DebrisPrefab = Prefab("Debris", typeof(GhostAuthoringComponent), typeof(DebrisAuthoring));

            // The ship exists before the bot behavior and the catalog, which name it as starting
            // and default ship.
            arena.Ship = NewShip(arena, "ship.scout");
            var tuning = ScriptableObject.CreateInstance<ShipMovementTuningDefinition>();
            var rules = ScriptableObject.CreateInstance<InteractionRulesDefinition>();
            var upgrade = Definition<PlayerUpgradeDefinition>("upgrade.hull");
            Set(upgrade, "maximumRank", 30);
            var progression = ScriptableObject.CreateInstance<LevelProgressionDefinition>();
            Set(progression, "upgrades", new[] { upgrade });

            var bots = ScriptableObject.CreateInstance<AiShipBehaviorDefinition>();
            Set(bots, "startingShip", arena.Ship);
            arena.BotBehavior = bots;

            var field = Definition<GameFieldDefinition>("field.arena");
            Set(field, "magnetosphereMaterial", new Material());
            Set(field, "collisionCrumbMaterial", new Material());
            Set(field, "basePrefab", NewBase());
            Set(field, "defenseDronePrefab", NewDrone(arena));
            var asteroid = NewAsteroid(arena);
            // Each of the field's two layers gets one variant of the single asteroid with weight
            // 1, so every layer has exactly one choice.
            foreach (var layer in new[] { field.OuterLayer, field.CentralLayer })
            {
                var variant = new AsteroidSpawnVariantDefinition();
                Set(variant, "definition", asteroid);
                Set(variant, "weight", 1f);
                Set(layer, "variants", new[] { variant });
            }
            arena.Field = field;

            // The catalog collects every definition built above; the spawners below refer to it
            // rather than to the definitions directly.
            var catalog = ScriptableObject.CreateInstance<GameBalanceCatalog>();
            catalog.name = "Catalog";
            Set(catalog, "movementTuning", tuning);
            Set(catalog, "interactionRules", rules);
            Set(catalog, "levelProgression", progression);
            Set(catalog, "aiShipBehavior", bots);
            Set(catalog, "defaultShip", arena.Ship);
            Set(catalog, "gameField", field);
            Set(catalog, "ships", new[] { arena.Ship });
            Set(catalog, "asteroids", new[] { asteroid });
            arena.Catalog = catalog;

            var nicknames = ScriptableObject.CreateInstance<BotNicknameCatalog>();
            Set(nicknames, "nicknames", new[] { "Vega", "Orion", "Lyra" });
            var session = Prefab("PlayerSession", typeof(GhostAuthoringComponent), typeof(PlayerSessionAuthoring));
            // The session ghost is marked as having an owner, like the ship and projectile ghosts.
            session.GetComponent<GhostAuthoringComponent>().HasOwner = true;

            // Only Root is baked; the spawners are its children, so baking Root reaches them.
            arena.Root = Prefabs.Create("Arena");
            var spawner = Child(arena.Root, "PlayerSpawner", typeof(NetworkPlayerSpawnerAuthoring));
            Set(spawner.GetComponent<NetworkPlayerSpawnerAuthoring>(), "catalog", catalog);
            Set(spawner.GetComponent<NetworkPlayerSpawnerAuthoring>(), "playerSessionPrefab", session);
            Set(spawner.GetComponent<NetworkPlayerSpawnerAuthoring>(), "botNicknameCatalog", nicknames);
            var asteroids = Child(arena.Root, "AsteroidSpawner", typeof(AsteroidSpawnerAuthoring));
            Set(asteroids.GetComponent<AsteroidSpawnerAuthoring>(), "catalog", catalog);
            return arena;
        }

        /// <summary>Builds an arena and bakes it into the world.</summary>
        public static Arena BakeInto(World world)
        {
            var arena = Build();
            arena.BakeInto(world);
            return arena;
        }

        /// <summary>A ship definition with its owned ghost prefab (ShipAuthoring and a sprite hull), valid on its own.</summary>
        public static ShipDefinition NewShip(Arena arena, string stableId)
        {
            var ship = Definition<ShipDefinition>(stableId);
            var prefab = Prefab(stableId, typeof(GhostAuthoringComponent), typeof(ShipAuthoring));
            // The ship ghost is owned, so its input can come from the connection that owns it.
            prefab.GetComponent<GhostAuthoringComponent>().HasOwner = true;
            Set(prefab.GetComponent<ShipAuthoring>(), "definition", ship);
            AddHull(prefab);
            prefab.AddComponent<HealthAuthoring>();
            prefab.AddComponent<GameplayPhysicsAuthoring>();
            Set(ship, "prefab", prefab);
            // The ship's own Fracture settings receive the shared debris prefab, and the ship the
            // shared destruction VFX.
            SetDestruction(ship, arena, ship.Fracture);
            return ship;
        }

        /// <summary>Mounts a fixed-forward weapon with the fire effect on the ship prefab (and gives the ship its turret AI).</summary>
        public static void AddWeapon(ShipDefinition ship, WeaponFireEffectDefinition effect)
        {
            // The hit VFX is set on the given effect, so every effect passed in needs a
            // hitVfxPrefab field somewhere in its hierarchy or Set throws.
            Set(effect, "hitVfxPrefab", Prefab("HitVfx"));
            // The mount is a child of the ship prefab, so baking the ship also bakes the weapon
            // and its WeaponAuthoring.
            var mount = Child(ship.Prefab, "Weapon", typeof(WeaponAuthoring));
            var weapon = Definition<WeaponDefinition>("weapon." + effect.StableId);
            Set(weapon, "weaponPrefab", mount);
            Set(weapon, "mountMode", WeaponMountMode.FixedForward);
            Set(weapon, "fireEffect", effect);
            Set(mount.GetComponent<WeaponAuthoring>(), "definition", weapon);
            var behavior = Definition<AiBehaviorDefinition>("ai.ship");
            // Set answers the target, so engage is reassigned and the changed state is the one
            // used for the next field and stored in states.
            var engage = Set(new AiBehaviorDefinition.State(), "name", "Engage");
            engage = Set(engage, "actions", new[] { AiActionKind.SelectTarget, AiActionKind.AimAtTarget, AiActionKind.Fire });
            Set(behavior, "states", new[] { engage });
            // Ships are listed before asteroids in the category priorities.
            Set(behavior, "categoryPriorities", new[] { InteractionCategory.Ship, InteractionCategory.Asteroid });
            Set(ship.Prefab.GetComponent<ShipAuthoring>(), "automaticWeaponBehavior", behavior);
        }

        /// <summary>Makes the ship a carrier with one hangar of the given capacity, launching its own carrier-drone ships.</summary>
        public static void AddCarrier(Arena arena, ShipDefinition ship, int capacity)
        {
            // The carrier definition's ID is derived from the ship's, e.g. ship.scout gives
            // carrier.scout and hangar.ship.scout below.
            Set(ship.Prefab.AddComponent<CarrierAuthoring>(), "definition", Definition<CarrierDefinition>("carrier." + ship.StableId));
            // The drone is a full ship built by NewShip, with its own owned ghost prefab and the
            // shared destruction prefabs.
            var drone = NewShip(arena, "drone.carrier");
            drone.Prefab.AddComponent<CarrierDroneAuthoring>();
            var hangar = Definition<CarrierHangarDefinition>("hangar." + ship.StableId);
            Set(hangar, "drone", drone);
            Set(hangar, "capacity", capacity);
            // The hangar authoring sits on a child object of the ship prefab, so it is baked with
            // the ship.
            Set(Child(ship.Prefab, "Hangar", typeof(CarrierHangarAuthoring)).GetComponent<CarrierHangarAuthoring>(), "definition", hangar);
        }

        /// <summary>A kinetic fire effect with its owned projectile ghost prefab.</summary>
        public static KineticFireEffectDefinition NewKinetic()
        {
            var kinetic = Definition<KineticFireEffectDefinition>("kinetic.cannon");
            var projectile = Prefab("Projectile", typeof(GhostAuthoringComponent), typeof(ProjectileAuthoring));
            // The projectile ghost is owned, like the ship ghosts.
            projectile.GetComponent<GhostAuthoringComponent>().HasOwner = true;
            return Set(kinetic, "projectilePrefab", projectile);
        }

        /// <summary>A continuous laser effect with its muzzle VFX and LineRenderer beam prefab.</summary>
        public static ContinuousLaserEffectDefinition NewLaser()
        {
            var laser = Definition<ContinuousLaserEffectDefinition>("laser.mining");
            Set(laser, "muzzleVfxPrefab", Prefab("LaserMuzzle"));
            // The beam prefab carries a LineRenderer; the muzzle prefab carries no components.
            return Set(laser, "beamVfxPrefab", Prefab("LaserBeam", typeof(LineRenderer)));
        }

        /// <summary>A missile effect and its projectile ghost prefab (ProjectileAuthoring + MissileAuthoring).</summary>
        public static GameObject NewMissile()
        {
            var missile = Definition<MissileFireEffectDefinition>("missile.rocket");
            // The missile prefab has both ProjectileAuthoring and MissileAuthoring, and its
            // MissileAuthoring points back at the definition whose projectilePrefab it is.
            var prefab = Prefab("Missile", typeof(GhostAuthoringComponent), typeof(ProjectileAuthoring), typeof(MissileAuthoring));
            prefab.GetComponent<GhostAuthoringComponent>().HasOwner = true;
            Set(prefab.GetComponent<MissileAuthoring>(), "definition", missile);
            Set(missile, "projectilePrefab", prefab);
            Set(missile, "hitVfxPrefab", Prefab("MissileHitVfx"));
            Set(missile, "explosionRadius", 3f);
            Set(missile, "edgeDamageFraction", 0.5f);
            return prefab;
        }

        /// <summary>Sets a serialized field (private to the game's authoring code, as the inspector does); answers the target.</summary>
        public static T Set<T>(T target, string field, object value)
        {
            // Starts at the runtime type and walks to the base types because GetField with
            // NonPublic does not return private fields declared on a base class.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null)
                {
                    // For a value type this boxes a copy; SetValue changes the box and the
                    // unboxing cast answers the changed copy, so callers must use the return
                    // value. For a class the same object is answered. A null target throws at
                    // GetType.
                    object boxed = target;
                    info.SetValue(boxed, value);
                    return (T)boxed;
                }
            }
            // Reached only when no type in the chain declares the field; the exception names the
            // runtime type and the field.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>A game definition with its stable ID; its name is the ID.</summary>
        public static T Definition<T>(string stableId) where T : GameplayDefinition
        {
            // The object's name and its stableId field both hold the ID, e.g. field.arena.
            var definition = ScriptableObject.CreateInstance<T>();
            definition.name = stableId;
            return Set(definition, "stableId", stableId);
        }

        static GameObject NewBase()
        {
            // The base definition and its prefab point at each other; the presentation prefab is a
            // separate empty prefab.
            var definition = Definition<StationaryObjectDefinition>("base.station");
            var prefab = Prefab("Base", typeof(GhostAuthoringComponent), typeof(BaseAuthoring));
            Set(prefab.GetComponent<BaseAuthoring>(), "definition", definition);
            Set(definition, "prefab", prefab);
            Set(definition, "presentationPrefab", Prefab("BasePresentation"));
            return prefab;
        }

        static GameObject NewDrone(Arena arena)
        {
            // The drone's movement is described by a ShipDefinition of its own, which also gets
            // the shared destruction prefabs below.
            var movement = Definition<ShipDefinition>("drone.defense");
            var prefab = Prefab("DefenseDrone", typeof(GhostAuthoringComponent), typeof(LinkedEntityGroupAuthoring),
                typeof(DefenseDroneAuthoring));
            var weaponBehavior = Definition<AiBehaviorDefinition>("ai.turret");
            // The turret behavior has a single state named Engage with no actions set.
            Set(weaponBehavior, "states", new[] { Set(new AiBehaviorDefinition.State(), "name", "Engage") });
            // AutomaticWeaponHostAuthoring is not added here; it must already be on the prefab
            // after the three components above are added, or Set throws on a null target.
            Set(prefab.GetComponent<AutomaticWeaponHostAuthoring>(), "behavior", weaponBehavior);
            Set(prefab.GetComponent<DefenseDroneAuthoring>(), "movementDefinition", movement);
            Set(prefab.GetComponent<DefenseDroneAuthoring>(), "behavior", Definition<AiActorBehaviorDefinition>("ai.drone"));
            Set(movement, "prefab", prefab);
            SetDestruction(movement, arena, movement.Fracture);
            return prefab;
        }

        static AsteroidDefinition NewAsteroid(Arena arena)
        {
            var asteroid = Definition<AsteroidDefinition>("asteroid.rock");
            var prefab = Prefab("Asteroid", typeof(GhostAuthoringComponent), typeof(AsteroidAuthoring));
            AddHull(prefab);
            // The asteroid's physics authoring is the one object that points at the asteroid
            // definition; the definition points back at the prefab.
            Set(prefab.AddComponent<GameplayPhysicsAuthoring>(), "asteroidDefinition", asteroid);
            Set(asteroid, "prefab", prefab);
            // Each asteroid gets its own pickup ghost prefab, while the destruction VFX and debris
            // are the arena's shared ones.
            Set(asteroid, "resourcePickupPrefab", Prefab("ResourcePickup", typeof(GhostAuthoringComponent), typeof(ResourcePickupAuthoring)));
            Set(asteroid, "destructionVfxPrefab", arena.VfxPrefab);
            Set(asteroid.Fracture, "debrisPrefab", arena.DebrisPrefab);
            return asteroid;
        }

        static void SetDestruction(ShipDefinition ship, Arena arena, FractureSettings fracture)
        {
            // Sets both destruction prefabs in one place for ships and drones; asteroids set the
            // same two fields in NewAsteroid.
            Set(ship, "destructionVfxPrefab", arena.VfxPrefab);
            Set(fracture, "debrisPrefab", arena.DebrisPrefab);
        }

        /// <summary>The sprite hull that the fracture source is built from, and its disabled unit-square collider path.</summary>
        static void AddHull(GameObject prefab)
        {
            // The hull's source polygon is disabled as a collider, keeps one path, and is the unit
            // square centered on the origin, corners at ±0.5.
            var polygon = prefab.AddComponent<GameplayHullAuthoring>().Source;
            polygon.enabled = false;
            polygon.pathCount = 1;
            polygon.SetPath(0, new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) });
            // The sprite's bounds are 1 by 1 with zero depth, the same extent as the square path
            // above.
            prefab.AddComponent<SpriteRenderer>().sprite = new Sprite
            {
                bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)),
            };
        }

        static GameObject Prefab(string name, params Type[] components)
        {
            // Prefab objects come from Prefabs.Create, while children below are plain GameObjects
            // parented under one.
            var prefab = Prefabs.Create(name);
            foreach (var type in components)
                Add(prefab, type);
            return prefab;
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name);
            // With worldPositionStays false the new child keeps its default local transform, so it
            // sits at the parent's origin.
            child.transform.SetParent(parent.transform, false);
            foreach (var type in components)
                Add(child, type);
            return child;
        }

        /// <summary>
        /// Finds the parameterless generic AddComponent overload and closes it over the given type,
        /// so components passed as Type objects take the same path as typed AddComponent calls.
        /// </summary>
        static void Add(GameObject gameObject, Type component) =>
            typeof(GameObject).GetMethod(nameof(GameObject.AddComponent), Type.EmptyTypes).MakeGenericMethod(component).Invoke(gameObject, null);
    }

    /// <summary>The authoring objects of an arena, and the definitions tests change.</summary>
    public sealed class Arena
    {
        /// <summary>
        /// Root is what gets baked; the other fields keep the definitions and shared prefabs so
        /// tests can change them first.
        /// </summary>
        public GameObject Root;
        public GameBalanceCatalog Catalog;
        public ShipDefinition Ship;
        public AiShipBehaviorDefinition BotBehavior;
        public GameFieldDefinition Field;
        public GameObject VfxPrefab;
        public GameObject DebrisPrefab;

        /// <summary>Bakes the arena into the world through the game's bakers; answers the root's entity.</summary>
        public Entity BakeInto(World world) => BakingRunner.Bake(world, Root);
    }
}
