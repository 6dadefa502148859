/*
 * Keeps a pooled GameObject visual in step with every ECS resource pickup in the client world, and
 * plays pickup audio from notification buffers. Each LateUpdate first drains the notification
 * buffers into the audio director. It then returns the visuals of pickups that vanished or lost a
 * required component to per-prefab pools. Finally it places a visual, taken from the pool or newly
 * instantiated, at each pickup's transform. Prefabs are resolved from the pickup's visual
 * definition id through a cache backed by the catalog, and sourcePrefabs records which prefab each
 * instance came from so that release can find its pool.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Удалённый accepted pickup может быть уничтожен до появления первого package,
    /// поэтому audio читается из ordered notification buffer независимо от visuals.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public sealed class ResourcePickupPresenter : MonoBehaviour
    {
        [Tooltip("Каталог игровых определений, связывающий pickup stable ID с presentation prefab.")]
        [SerializeField] private GameBalanceCatalog catalog;
        [Tooltip("Сценовый аудиодиректор, воспроизводящий cue подбора только для локального собравшего игрока.")]
        [SerializeField] private AudioDirector audioDirector;

        /// <summary>
        /// Maps each pickup entity to the visual currently shown for it. An entry may point to a
        /// destroyed object, which later code detects with Unity's null comparison.
        /// </summary>
        private readonly Dictionary<Entity, GameObject> activeVisuals = new Dictionary<Entity, GameObject>();
        /// <summary>
        /// Free instances per source prefab, reused before anything new is instantiated.
        /// </summary>
        private readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
        // Не допускает ложного попадания destroyed visual обратно в inactive pool.
        private readonly Dictionary<GameObject, GameObject> sourcePrefabs = new Dictionary<GameObject, GameObject>();
        private readonly List<Entity> staleEntities = new List<Entity>();
        private FixedStringDefinitionCache<GameObject> prefabCache;
        private World world;
        private EntityManager entityManager;
        private EntityQuery pickupQuery;
        private EntityQuery notificationQuery;
        private bool pickupQueryCreated;
        private bool notificationQueryCreated;

        private void Start()
        {
            world = World.DefaultGameObjectInjectionWorld;
            // Any failed check disables the component so LateUpdate never runs; the created flags
            // stay false and OnDestroy skips disposal.
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                enabled = false;
                return;
            }

            if (catalog == null)
            {
                Debug.LogError($"{nameof(ResourcePickupPresenter)} requires a {nameof(GameBalanceCatalog)}.", this);
                enabled = false;
                return;
            }
            if (audioDirector == null)
            {
                Debug.LogError($"{nameof(ResourcePickupPresenter)} requires an {nameof(AudioDirector)}.", this);
                enabled = false;
                return;
            }

            prefabCache = new FixedStringDefinitionCache<GameObject>(ResolvePrefab);
            entityManager = world.EntityManager;
            pickupQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<ResourcePickupTag>(),
                ComponentType.ReadOnly<ResourcePickup>(),
                ComponentType.ReadOnly<LocalTransform>());
            pickupQueryCreated = true;
            // Read-write because PlayCollectedPickupAudio clears the buffers after playing them.
            notificationQuery = entityManager.CreateEntityQuery(
                ComponentType.ReadWrite<ClientResourcePickupNotification>());
            notificationQueryCreated = true;
        }

        private void LateUpdate()
        {
            // With the world gone, all visuals are returned to their pools so that none is left
            // showing.
            if (world == null || !world.IsCreated)
            {
                ReleaseAllActiveVisuals();
                return;
            }

            PlayCollectedPickupAudio();
            ReleaseStaleVisuals();

            using var pickups = pickupQuery.ToEntityArray(Allocator.Temp);
            for (var i = 0; i < pickups.Length; i++)
            {
                var pickupEntity = pickups[i];
                var pickup = entityManager.GetComponentData<ResourcePickup>(pickupEntity);
                // A pickup whose visual id resolves to no prefab gets no visual, and any visual it
                // held is released.
                if (!prefabCache.TryGet(pickup.VisualDefinitionId, out var prefab))
                {
                    ReleaseVisual(pickupEntity);
                    continue;
                }

                // A visual destroyed outside this class is dropped from the map and replaced from
                // the pool.
                if (!activeVisuals.TryGetValue(pickupEntity, out var visual) || visual == null)
                {
                    activeVisuals.Remove(pickupEntity);
                    visual = GetVisual(prefab);
                    activeVisuals.Add(pickupEntity, visual);
                }

                var worldTransform = entityManager.GetComponentData<LocalTransform>(pickupEntity);
                PresentationTransform.ApplyWorldPosePreservingDepth(
                    visual.transform,
                    worldTransform.Position,
                    worldTransform.Rotation);
            }
        }

        private GameObject ResolvePrefab(string stableId)
        {
            return catalog.TryGetResourcePickupPrefab(stableId, out var prefab) ? prefab : null;
        }

        private void PlayCollectedPickupAudio()
        {
            using var notifications = notificationQuery.ToEntityArray(Allocator.Temp);
            for (var i = 0; i < notifications.Length; i++)
            {
                var notificationEntity = notifications[i];
                var buffer = entityManager.GetBuffer<ClientResourcePickupNotification>(notificationEntity);
                // Each buffered notification plays once; clearing the buffer afterwards keeps the
                // next frame from replaying it.
                for (var item = 0; item < buffer.Length; item++)
                {
                    var notification = buffer[item];
                    audioDirector.PlayPickup(notification.Position, notification.EmitterId);
                }
                buffer.Clear();
            }
        }

        /// <summary>
        /// Pops the prefab's pool, discarding any instances destroyed while pooled, and
        /// instantiates only when none is usable. New instances are attached to the arena, named,
        /// and mapped back to their prefab.
        /// </summary>
        private GameObject GetVisual(GameObject prefab)
        {
            if (!pools.TryGetValue(prefab, out var free))
            {
                free = new Stack<GameObject>();
                pools.Add(prefab, free);
            }

            GameObject visual = null;
            while (free.Count > 0 && visual == null)
            {
                visual = free.Pop();
            }
            if (visual == null)
            {
                visual = Instantiate(prefab);
                ClientSceneFlowController.AttachArenaVisual(visual);
                visual.name = prefab.name + " Presentation";
                sourcePrefabs.Add(visual, prefab);
            }

            visual.SetActive(true);
            return visual;
        }

        /// <summary>
        /// Collects first and releases after the loop, because ReleaseVisual removes entries from
        /// activeVisuals, which cannot change during enumeration. A pickup missing any one of the
        /// three queried components counts as stale.
        /// </summary>
        private void ReleaseStaleVisuals()
        {
            staleEntities.Clear();
            foreach (var pair in activeVisuals)
            {
                if (!entityManager.Exists(pair.Key) ||
                    !entityManager.HasComponent<ResourcePickupTag>(pair.Key) ||
                    !entityManager.HasComponent<ResourcePickup>(pair.Key) ||
                    !entityManager.HasComponent<LocalTransform>(pair.Key))
                {
                    staleEntities.Add(pair.Key);
                }
            }
            for (var i = 0; i < staleEntities.Count; i++)
            {
                ReleaseVisual(staleEntities[i]);
            }
        }

        /// <summary>
        /// An unknown pickup or an already destroyed visual is only unmapped. A live visual is
        /// deactivated and pushed to its prefab's pool; if no source prefab or pool is known, the
        /// instance is destroyed instead.
        /// </summary>
        private void ReleaseVisual(Entity pickup)
        {
            if (!activeVisuals.Remove(pickup, out var visual) || visual == null)
            {
                return;
            }

            visual.SetActive(false);
            if (sourcePrefabs.TryGetValue(visual, out var prefab) && pools.TryGetValue(prefab, out var free))
            {
                free.Push(visual);
            }
            else
            {
                sourcePrefabs.Remove(visual);
                Destroy(visual);
            }
        }

        private void ReleaseAllActiveVisuals()
        {
            staleEntities.Clear();
            // Keys are copied first because ReleaseVisual removes entries from the dictionary
            // being read.
            staleEntities.AddRange(activeVisuals.Keys);
            for (var i = 0; i < staleEntities.Count; i++)
            {
                ReleaseVisual(staleEntities[i]);
            }
        }

        private void OnDestroy()
        {
            // Releasing first moves live visuals into their pools, so the pool loop below destroys
            // them as well.
            ReleaseAllActiveVisuals();
            foreach (var free in pools.Values)
            {
                foreach (var visual in free)
                {
                    if (visual != null)
                    {
                        Destroy(visual);
                    }
                }
            }
            pools.Clear();
            sourcePrefabs.Clear();
            // prefabCache is null when Start exited early.
            prefabCache?.Clear();

            if (pickupQueryCreated && world != null && world.IsCreated)
            {
                pickupQuery.Dispose();
            }
            if (notificationQueryCreated && world != null && world.IsCreated)
            {
                notificationQuery.Dispose();
            }
            pickupQueryCreated = false;
            notificationQueryCreated = false;
        }
    }
}
