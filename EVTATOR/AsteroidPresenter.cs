/*
 * Mirrors ECS asteroid entities with pooled GameObjects, and only for those whose sprite bounds
 * overlap the camera view. Start must find a created client world, a catalog and a camera, or the
 * component disables itself. Each LateUpdate queries asteroids in physics world 0 and resolves
 * each definition by id through a cache backed by the catalog. It sizes the prefab's cached sprite
 * bounds by entity scale and rotation, then culls against the viewport plus padding. Visible
 * entities get or keep a pooled visual, which is posed and scaled every frame. Visuals for
 * entities that became invisible or disappeared are afterwards pushed back onto per-prefab stacks.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Visible pooled presentation for final ECS asteroid poses.</summary>
    [DefaultExecutionOrder(100)]
    public sealed class AsteroidPresenter : MonoBehaviour
    {
        [SerializeField] private GameBalanceCatalog catalog;
        [SerializeField] private Camera targetCamera;
        [SerializeField] [Min(0f)] private float cullingPadding = 2f;
        /// <summary>
        /// Entity to the visual currently showing it; entries exist only for entities seen on
        /// screen.
        /// </summary>
        private readonly Dictionary<Entity, GameObject> activeVisuals = new();
        /// <summary>
        /// Inactive instances per prefab, ready for reuse.
        /// </summary>
        private readonly Dictionary<GameObject, Stack<GameObject>> pools = new();
        /// <summary>
        /// Reverse lookup from instance to prefab, so a released visual returns to the right stack.
        /// </summary>
        private readonly Dictionary<GameObject, GameObject> sourcePrefabs = new();
        /// <summary>
        /// Unscaled local bounds per prefab, computed once.
        /// </summary>
        private readonly Dictionary<GameObject, Bounds> visualBounds = new();
        /// <summary>
        /// Rebuilt every LateUpdate; anything active but not in here is released at the end of the
        /// frame.
        /// </summary>
        private readonly HashSet<Entity> visibleEntities = new();
        /// <summary>
        /// Scratch list, so releases do not modify activeVisuals while it is being enumerated.
        /// </summary>
        private readonly List<Entity> staleEntities = new();
        private MaterialPropertyBlock emissionProperties;
        private FixedStringDefinitionCache<AsteroidDefinition> definitionCache;
        private World world;
        private EntityManager entityManager;
        private EntityQuery asteroidQuery;
        private bool asteroidQueryCreated;

        private void Start()
        {
            emissionProperties = new MaterialPropertyBlock();
            world = World.DefaultGameObjectInjectionWorld;
            // IsClientWorld is also false for a null or uncreated world. The error is logged only
            // in that case, so a created non-client world disables the presenter silently.
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                if (world == null || !world.IsCreated)
                    Debug.LogError(
                        "AsteroidPresenter requires the default ECS World.",
                        this);
                enabled = false;
                return;
            }
            if (catalog == null)
            {
                Debug.LogError("AsteroidPresenter requires a GameBalanceCatalog.", this);
                enabled = false;
                return;
            }
            // The cache calls ResolveDefinition on a miss, so catalog lookups happen through it.
            definitionCache = new FixedStringDefinitionCache<AsteroidDefinition>(ResolveDefinition);
            entityManager = world.EntityManager;
            asteroidQuery = CreateCandidateQuery(entityManager);
            asteroidQueryCreated = true;
            // A serialized camera wins; otherwise Camera.main is used, and it is looked up again
            // each frame if lost.
            targetCamera = targetCamera != null ? targetCamera : Camera.main;
            if (targetCamera == null)
            {
                Debug.LogError("AsteroidPresenter requires a presentation camera.", this);
                enabled = false;
            }
        }

        internal static EntityQuery CreateCandidateQuery(EntityManager manager)
        {
            EntityQuery query = manager.CreateEntityQuery(
                ComponentType.ReadOnly<AsteroidTag>(),
                ComponentType.ReadOnly<GameplayDefinitionId>(),
                ComponentType.ReadOnly<LocalTransform>(),
                ComponentType.ReadOnly<PhysicsWorldIndex>());
            // Only entities in physics world index 0 are candidates; other physics worlds are
            // ignored.
            query.SetSharedComponentFilter(new PhysicsWorldIndex(0));
            return query;
        }

        private void LateUpdate()
        {
            // If the world or camera disappears, every visual is returned at once instead of being
            // left frozen on screen.
            if (world == null || !world.IsCreated) { ReleaseAllActiveVisuals(); return; }
            targetCamera = targetCamera != null ? targetCamera : Camera.main;
            if (targetCamera == null) { ReleaseAllActiveVisuals(); return; }
            visibleEntities.Clear();
            // A temporary native array, disposed by the using declaration when LateUpdate returns.
            using var entities = asteroidQuery.ToEntityArray(Allocator.Temp);
            for (int index = 0; index < entities.Length; index++)
            {
                Entity entity = entities[index];
                // Entities whose id does not resolve or whose definition has no prefab are
                // skipped, so they get no visual and any existing one is released below.
                if (!TryGetDefinition(entity, out AsteroidDefinition definition)) continue;
                LocalTransform globalTransform = PhysicsPresentationTransform.Read(entityManager, entity);
                Bounds visualBounds = GetVisualBounds(definition.Prefab);
                // Local bounds follow the entity's uniform scale, e.g. center (0.5, 0) and size
                // (2, 2) at scale 3 become center (1.5, 0) and size (6, 6).
                visualBounds.center *= globalTransform.Scale;
                visualBounds.size *= globalTransform.Scale;
                SpriteHierarchyBounds.CalculateWorldAabb(
                    visualBounds,
                    globalTransform.Rotation,
                    out float2 visualOffset,
                    out float2 visualSize);
                // The rotated bounds offset is added to the entity position, so culling uses the
                // sprite's real center rather than the pivot.
                if (!IsInsideCamera(
                        globalTransform.Position.xy + visualOffset,
                        visualSize)) continue;
                visibleEntities.Add(entity);
                // A visual destroyed elsewhere compares equal to null; its stale entry is dropped
                // and a replacement is fetched.
                if (!activeVisuals.TryGetValue(entity, out GameObject visual) || visual == null)
                {
                    activeVisuals.Remove(entity);
                    visual = GetVisual(definition);
                    // If no visual can be made, the entity stays in visibleEntities without one
                    // and is retried next frame.
                    if (visual == null) continue;
                    activeVisuals.Add(entity, visual);
                }
                PresentationTransform.ApplyWorldPosePreservingDepth(
                    visual.transform,
                    (Vector3)globalTransform.Position,
                    (Quaternion)globalTransform.Rotation);
                // Scale is reapplied every frame, so changes to entity scale show up on pooled
                // visuals.
                AsteroidPresentation.ApplyScale(
                    visual,
                    definition.Prefab,
                    globalTransform.Scale);
            }
            // Runs after the loop, so visibleEntities holds the full set for this frame.
            ReleaseInvisibleVisuals();
        }

        public static bool IsInsideCameraBounds(
            float2 position,
            float2 visualSize,
            float2 cameraCenter,
            float2 viewportSize,
            float padding)
        {
            // Half viewport plus half visual size plus padding, with negatives clamped to 0.
            // Viewport (20, 10), visual (2, 2) and padding 2 give extents (13, 8): a centre offset
            // (12, 7.5) is kept, while (14, 0) is culled.
            float2 extents = math.max(float2.zero, viewportSize) * 0.5f
                           + math.max(float2.zero, visualSize) * 0.5f
                           + math.max(0f, padding);
            float2 delta = math.abs(position - cameraCenter);
            return delta.x <= extents.x && delta.y <= extents.y;
        }

        private bool IsInsideCamera(float2 position, float2 visualSize)
        {
            float2 viewport;
            if (targetCamera.orthographic)
            {
                // In orthographic mode, orthographicSize is half the view height; width follows
                // from aspect.
                float height = targetCamera.orthographicSize * 2f;
                viewport = new float2(height * targetCamera.aspect, height);
            }
            else
            {
                // In perspective mode, the view is measured at the z = 0 plane, at the camera's
                // distance from it.
                viewport = CameraProjectionMath.CalculateViewportSize(
                    Mathf.Abs(0f - targetCamera.transform.position.z),
                    targetCamera.fieldOfView,
                    targetCamera.aspect);
            }
            return IsInsideCameraBounds(
                position,
                visualSize,
                new float2(targetCamera.transform.position.x, targetCamera.transform.position.y),
                viewport,
                cullingPadding);
        }

        private bool TryGetDefinition(Entity asteroid, out AsteroidDefinition definition)
        {
            FixedString64Bytes definitionId = entityManager
                .GetComponentData<GameplayDefinitionId>(asteroid).Value;
            // Fails when the id does not resolve or the definition has no prefab.
            return definitionCache.TryGet(definitionId, out definition) &&
                   definition.Prefab != null;
        }

        private AsteroidDefinition ResolveDefinition(string stableId)
        {
            // An unknown id yields null, which the cache reports as a failed lookup.
            return catalog.TryGetAsteroid(stableId, out AsteroidDefinition definition)
                ? definition
                : null;
        }

        private Bounds GetVisualBounds(GameObject prefab)
        {
            if (visualBounds.TryGetValue(prefab, out Bounds bounds)) return bounds;
            // Prefabs without measurable sprite bounds fall back to a unit box at the origin, so
            // they still take part in culling.
            if (!SpriteHierarchyBounds.TryCalculate(prefab, out bounds))
                bounds = new Bounds(Vector3.zero, Vector3.one);
            visualBounds.Add(prefab, bounds);
            return bounds;
        }

        private GameObject GetVisual(AsteroidDefinition definition)
        {
            if (!pools.TryGetValue(definition.Prefab, out Stack<GameObject> stack))
            {
                stack = new Stack<GameObject>();
                pools.Add(definition.Prefab, stack);
            }
            GameObject visual = null;
            while (stack.Count > 0 && visual == null) visual = stack.Pop();
            if (visual == null)
            {
                visual = Instantiate(definition.Prefab);
                ClientSceneFlowController.AttachArenaVisual(visual);
                visual.name = definition.name + " Presentation";
                // Registering the instance here is what lets ReleaseVisual pool it instead of
                // destroying it.
                sourcePrefabs.Add(visual, definition.Prefab);
            }
            // Pools are keyed by prefab, so a reused instance may last have served another
            // definition with the same prefab; emission is therefore set on every take.
            AsteroidPresentation.ApplyEmission(
                visual,
                definition.EmissionPulseMinimum,
                emissionProperties);
            visual.SetActive(true);
            return visual;
        }

        private void ReleaseInvisibleVisuals()
        {
            staleEntities.Clear();
            // Collect first and release afterwards, because ReleaseVisual removes entries from
            // activeVisuals during the pass.
            foreach (KeyValuePair<Entity, GameObject> pair in activeVisuals)
            {
                if (pair.Value == null || !visibleEntities.Contains(pair.Key))
                    staleEntities.Add(pair.Key);
            }
            for (int index = 0; index < staleEntities.Count; index++) ReleaseVisual(staleEntities[index]);
        }

        private void ReleaseVisual(Entity entity)
        {
            if (!activeVisuals.TryGetValue(entity, out GameObject visual)) return;
            activeVisuals.Remove(entity);
            ReleaseVisual(visual);
        }

        private void ReleaseVisual(GameObject visual)
        {
            if (visual == null) return;
            visual.SetActive(false);
            // Instances with no recorded prefab or no pool are destroyed rather than pooled.
            if (sourcePrefabs.TryGetValue(visual, out GameObject prefab) &&
                pools.TryGetValue(prefab, out Stack<GameObject> pool))
                pool.Push(visual);
            else
                Destroy(visual);
        }

        private void ReleaseAllActiveVisuals()
        {
            // ReleaseVisual(GameObject) does not touch activeVisuals, so enumerating and then
            // clearing is valid.
            foreach (GameObject visual in activeVisuals.Values) ReleaseVisual(visual);
            activeVisuals.Clear();
        }

        private void OnDisable() => ReleaseAllActiveVisuals();

        /// <summary>
        /// Active visuals go back to their pools first, and then every pooled instance is
        /// destroyed. The query is disposed only if Start created it and its world still exists.
        /// </summary>
        private void OnDestroy()
        {
            ReleaseAllActiveVisuals();
            foreach (Stack<GameObject> pool in pools.Values)
            {
                foreach (GameObject visual in pool)
                {
                    if (visual != null) Destroy(visual);
                }
            }
            pools.Clear();
            sourcePrefabs.Clear();
            visualBounds.Clear();
            visibleEntities.Clear();
            definitionCache?.Clear();
            if (asteroidQueryCreated && world != null && world.IsCreated)
                asteroidQuery.Dispose();
            asteroidQueryCreated = false;
        }
    }
}
