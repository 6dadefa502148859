/*
 * Gives each client-side neutral debris entity a pooled GameObject fragment and keeps it in step
 * with the ECS data every LateUpdate. Start takes the default world, turns the component off
 * outside client worlds and builds the query. LateUpdate first returns fragments whose entity is
 * gone or untagged to the pool, then UpdateFragment creates or moves one fragment per matching
 * entity. The visuals and fragmentAssets maps share the entity key and are filled and cleared
 * together. OnDestroy pools every fragment, destroys the pool and disposes the cache and query.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace EVTATOR
{
    [DefaultExecutionOrder(100)]
    public sealed class DebrisPresenter : MonoBehaviour
    {
        [SerializeField, Tooltip("Каталог definitions для разрешения исходного sprite runtime-обломка.")]
        private GameBalanceCatalog catalog;
        [SerializeField, Tooltip("Общий материал и палитры команд для runtime-обломков корпуса.")]
        private TeamPresentationDefinition teamPresentation;

        /// <summary>
        /// Maps an entity to its active fragment. A live instance here is expected to have a
        /// matching fragmentAssets entry, and UpdateFragment rebuilds the fragment when it does
        /// not.
        /// </summary>
        private readonly Dictionary<Entity, GameObject> visuals = new Dictionary<Entity, GameObject>();
        private readonly Stack<GameObject> fragmentPool = new Stack<GameObject>(64);
        /// <summary>
        /// Filled once when a fragment is created and never cleared, so pooled fragments keep their
        /// view and can be indexed directly.
        /// </summary>
        private readonly Dictionary<GameObject, SpriteFragmentVisualView> fragmentViews = new Dictionary<GameObject, SpriteFragmentVisualView>();
        private readonly Dictionary<Entity, SpriteFragmentVisualCache.Asset> fragmentAssets = new Dictionary<Entity, SpriteFragmentVisualCache.Asset>();
        /// <summary>
        /// Reused scratch list: entities are collected first and released afterwards, because
        /// Release removes from visuals and a dictionary cannot change while it is enumerated.
        /// </summary>
        private readonly List<Entity> stale = new List<Entity>();
        private SpriteFragmentVisualCache fragmentCache;
        private World world;
        private EntityManager entityManager;
        private EntityQuery query;
        /// <summary>
        /// Set only when Start built the query. On non-client worlds it stays false, and OnDestroy
        /// then skips disposal.
        /// </summary>
        private bool queryCreated;

        private void Start()
        {
            world = World.DefaultGameObjectInjectionWorld;
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                enabled = false;
                return;
            }
            entityManager = world.EntityManager;
            fragmentCache = new SpriteFragmentVisualCache();
            query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<NeutralDebrisTag>(),
                ComponentType.ReadOnly<DebrisVisual>(),
                ComponentType.ReadOnly<Health>(),
                ComponentType.ReadOnly<Unity.Transforms.LocalTransform>());
            queryCreated = true;
        }

        private void LateUpdate()
        {
            if (world == null || !world.IsCreated)
            {
                ReleaseAll();
                return;
            }
            // Stale fragments go back to the pool before the query loop, so new entities this
            // frame can reuse them.
            ReleaseStale();

            using (NativeArray<Entity> entities = query.ToEntityArray(Allocator.Temp))
            {
                for (int index = 0; index < entities.Length; index++)
                {
                    Entity entity = entities[index];
                    DebrisVisual data = entityManager.GetComponentData<DebrisVisual>(entity);
                    var transformData = PhysicsPresentationTransform.Read(entityManager, entity);
                    bool isDestroyed = entityManager.GetComponentData<Health>(entity).Current <= 0f;
                    UpdateFragment(entity, in data, in transformData, isDestroyed);
                }
            }
        }

        private void UpdateFragment(Entity entity, in DebrisVisual data, in Unity.Transforms.LocalTransform transformData,
            bool isDestroyed)
        {
            // Without the cache or the team material no fragment is created or moved, and existing
            // fragments keep their last pose.
            if (fragmentCache == null
                || teamPresentation == null
                || teamPresentation.TeamSurfaceMaterial == null) return;
            SpriteFragmentVisualCache.Asset asset;
            // A tracked fragment with no recorded asset is pooled and rebuilt, which keeps the two
            // maps in step.
            if (visuals.TryGetValue(entity, out GameObject instance) && instance != null
                && !fragmentAssets.ContainsKey(entity))
            {
                Release(entity);
                instance = null;
            }
            if (instance == null)
            {
                // If the cache cannot resolve this DebrisVisual, the entity stays without a
                // fragment and is tried again next frame.
                if (!fragmentCache.TryGet(catalog, in data, out SpriteFragmentVisualCache.Key key,
                        out asset)) return;
                instance = AcquireFragment();
                visuals[entity] = instance;
                fragmentAssets[entity] = asset;
                Color teamColor = teamPresentation.TryGetPalette(new TeamId { Value = data.TeamId }, out TeamVisualPalette palette)
                    ? palette.Surface : Color.white;
                fragmentViews[instance].Configure(asset, teamPresentation.TeamSurfaceMaterial, teamColor, in data);
            }
            else if (!fragmentAssets.TryGetValue(entity, out asset)) return;
            fragmentViews[instance].SetDestroyed(isDestroyed);
            Quaternion rotation = transformData.Rotation;
            // The asset's local rotation is the right-hand operand, so it acts inside the entity's
            // own frame.
            instance.transform.SetPositionAndRotation(transformData.Position,
                rotation * asset.LocalRotation);
            instance.transform.localScale = SpriteFragmentVisualCache.ResolveVisualScale(
                asset.LocalScale, data.SourceScale);
        }

        private GameObject AcquireFragment()
        {
            GameObject fragment;
            if (fragmentPool.Count > 0) fragment = fragmentPool.Pop();
            else
            {
                // New fragments are parented under the presenter with their local values kept, and
                // their view is registered in fragmentViews once.
                fragment = new GameObject("Sprite Fragment",
                    typeof(MeshFilter), typeof(MeshRenderer), typeof(SpriteFragmentVisualView));
                fragment.transform.SetParent(transform, false);
                ClientSceneFlowController.AttachArenaVisual(fragment);
                fragmentViews[fragment] = fragment.GetComponent<SpriteFragmentVisualView>();
            }
            fragment.SetActive(true);
            return fragment;
        }

        private void ReleaseStale()
        {
            stale.Clear();
            foreach (KeyValuePair<Entity, GameObject> pair in visuals)
                if (!entityManager.Exists(pair.Key) || !entityManager.HasComponent<NeutralDebrisTag>(pair.Key))
                    stale.Add(pair.Key);
            for (int index = 0; index < stale.Count; index++) Release(stale[index]);
        }

        private void Release(Entity entity)
        {
            // Untracked entities are ignored. An entry whose GameObject was already destroyed is
            // dropped without being pooled.
            if (!visuals.Remove(entity, out GameObject instance) || instance == null) return;
            instance.SetActive(false);
            fragmentAssets.Remove(entity);
            fragmentPool.Push(instance);
        }

        private void ReleaseAll()
        {
            stale.Clear();
            stale.AddRange(visuals.Keys);
            for (int index = 0; index < stale.Count; index++) Release(stale[index]);
        }

        private void OnDestroy()
        {
            ReleaseAll();
            // ReleaseAll runs first so every live fragment is in the pool; destroying the pool
            // then removes them all.
            foreach (GameObject fragment in fragmentPool) if (fragment != null) Destroy(fragment);
            fragmentCache?.Dispose();
            fragmentCache = null;
            if (queryCreated && world != null && world.IsCreated) query.Dispose();
        }
    }
}
