/*
 * Keeps one GameObject for each live, non-prefab entity in the default client world that carries
 * BaseTag, TeamId, GameplayDefinitionId and LocalTransform. The GameObject is cloned from the base
 * prefab that the catalog gives for the entity's definition id. Start checks the world and the
 * assets, then builds the query. Each LateUpdate first destroys the visuals of entities that are
 * gone or lost a required component. It then creates any missing visuals, copies the pose, and
 * recolors renderers and lights only when the team value differs from the one last applied. The
 * visuals and appliedTeams maps share keys and are trimmed together, so a new visual always gets
 * its team colors.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Unity.Transforms;

namespace EVTATOR
{
    /// <summary>
    /// Универсальный клиентский presenter baseProxy сущностей.
    /// Снимок replicated-сервера определяет definition catalog и командный цвет.
    /// </summary>
    [DefaultExecutionOrder(90)]
    public sealed class BasePresenter : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Каталог definitions, связывающий GameplayDefinitionId базы с её клиентским presentation-prefab.")]
        private GameBalanceCatalog catalog;

        [SerializeField]
        [Tooltip("Командная палитра для корпуса и боковых volumetric-прожекторов базы.")]
        private TeamPresentationDefinition teamPresentation;

        private World world;
        private EntityManager entityManager;
        private EntityQuery baseQuery;
        /// <summary>
        /// A GameObject destroyed outside this class stays in the map but compares equal to null
        /// through Unity's overloaded equality, so UpdateVisual treats it as missing and builds a
        /// new one.
        /// </summary>
        private readonly Dictionary<Entity, GameObject> visuals = new Dictionary<Entity, GameObject>();
        /// <summary>
        /// Holds the team value last pushed to each visual's renderers and lights, so ApplyTeam
        /// runs only for a new visual or a changed team.
        /// </summary>
        private readonly Dictionary<Entity, byte> appliedTeams = new Dictionary<Entity, byte>();
        /// <summary>
        /// Scratch list reused every frame, because entries cannot be removed from the dictionary
        /// while it is being enumerated.
        /// </summary>
        private readonly List<Entity> staleEntities = new List<Entity>();
        private MaterialPropertyBlock propertyBlock;
        /// <summary>
        /// Guards the Dispose in OnDestroy, since Start can return early before the query exists.
        /// </summary>
        private bool queryCreated;

        /// <summary>Возвращает текущую world-позицию presentation-объекта.</summary>
        public bool TryGetVisualPosition(Entity entity, out Vector3 position)
        {
            if (visuals.TryGetValue(entity, out GameObject visual) && visual != null)
            {
                position = visual.transform.position;
                return true;
            }

            position = default;
            return false;
        }

        private void Start()
        {
            world = World.DefaultGameObjectInjectionWorld;
            // Outside a client world the component only disables itself; the error is logged only
            // when the world is missing or already disposed.
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                if (world == null || !world.IsCreated)
                {
                    Debug.LogError("BasePresenter requires the default client ECS World.", this);
                }

                enabled = false;
                return;
            }

            if (catalog == null)
            {
                Debug.LogError("BasePresenter requires a GameBalanceCatalog.", this);
                enabled = false;
                return;
            }

            if (teamPresentation == null || teamPresentation.TeamSurfaceMaterial == null)
            {
                Debug.LogError("BasePresenter requires a team presentation definition.", this);
                enabled = false;
                return;
            }

            propertyBlock = new MaterialPropertyBlock();
            entityManager = world.EntityManager;
            // Excluding Prefab keeps entity templates from getting a visual of their own.
            baseQuery = entityManager.CreateEntityQuery(new EntityQueryDesc
            {
                All = new[]
                {
                    ComponentType.ReadOnly<BaseTag>(),
                    ComponentType.ReadOnly<TeamId>(),
                    ComponentType.ReadOnly<GameplayDefinitionId>(),
                    ComponentType.ReadOnly<LocalTransform>()
                },
                None = new[] { ComponentType.ReadOnly<Prefab>() }
            });
            queryCreated = true;
        }

        private void LateUpdate()
        {
            // Once the world is disposed, the EntityManager can no longer be read, so all visuals
            // are torn down instead.
            if (world == null || !world.IsCreated)
            {
                DestroyAllVisuals();
                return;
            }

            // Stale visuals are dropped before the query is walked, so the map holds only entities
            // that still qualify when poses and teams are written.
            ReleaseStaleVisuals();

            using (NativeArray<Entity> entities = baseQuery.ToEntityArray(Allocator.Temp))
            {
                for (int index = 0; index < entities.Length; index++)
                {
                    UpdateVisual(entities[index]);
                }
            }
        }

        private void UpdateVisual(Entity entity)
        {
            // The appliedTeams entry is removed for a fresh instance, so the prefab's default
            // colors are replaced even when the team has not changed.
            if (!visuals.TryGetValue(entity, out GameObject visual) || visual == null)
            {
                visual = CreateVisual(entity);
                if (visual == null)
                {
                    // Nothing is stored on failure, so creation and its error log repeat each
                    // frame until the catalog resolves the definition.
                    return;
                }

                visuals[entity] = visual;
                appliedTeams.Remove(entity);
            }

            LocalTransform transform = entityManager.GetComponentData<LocalTransform>(entity);
            PresentationTransform.ApplyWorldPosePreservingDepth(visual.transform, transform.Position, transform.Rotation);

            TeamId team = entityManager.GetComponentData<TeamId>(entity);
            // Example: team 1 was applied and the server now reports 2, so ApplyTeam runs and 2 is
            // recorded; the following frames skip recoloring until the value changes again.
            if (!appliedTeams.TryGetValue(entity, out byte appliedTeam) || appliedTeam != team.Value)
            {
                ApplyTeam(visual, team);
                appliedTeams[entity] = team.Value;
            }
        }

        private void ApplyTeam(GameObject visual, TeamId team)
        {
            // For a team with no palette the prefab colors stay, and the caller still records the
            // team, so there is no retry until the team value changes.
            if (!teamPresentation.TryGetPalette(team, out TeamVisualPalette palette))
            {
                return;
            }

            // Passing true also collects inactive children, so parts enabled later already carry
            // team colors.
            SpriteRenderer[] renderers = visual.GetComponentsInChildren<SpriteRenderer>(true);
            for (int index = 0; index < renderers.Length; index++)
            {
                TeamSurfaceBinding.Apply(
                    renderers[index],
                    teamPresentation.TeamSurfaceMaterial,
                    palette.Surface,
                    propertyBlock);
            }

            Light2D[] lights = visual.GetComponentsInChildren<Light2D>(true);
            for (int index = 0; index < lights.Length; index++)
            {
                TeamLightBinding.Apply(lights[index], palette.Surface);
            }
        }

        private GameObject CreateVisual(Entity entity)
        {
            GameplayDefinitionId definition = entityManager.GetComponentData<GameplayDefinitionId>(entity);
            string definitionId = definition.Value.ToString();
            // The definition must exist, be of kind Base, and have a prefab; any other stationary
            // object kind is rejected.
            if (!catalog.TryGetStationaryObject(definitionId, out StationaryObjectDefinition stationaryDefinition)
                || stationaryDefinition.Kind != StationaryObjectKind.Base
                || stationaryDefinition.PresentationPrefab == null)
            {
                Debug.LogError($"Base presentation prefab is missing for definition '{definitionId}'.", this);
                return null;
            }

            GameObject visual = Instantiate(stationaryDefinition.PresentationPrefab);
            ClientSceneFlowController.AttachArenaVisual(visual);
            visual.name = stationaryDefinition.name + " Presentation";
            return visual;
        }

        private void ReleaseStaleVisuals()
        {
            staleEntities.Clear();
            foreach (KeyValuePair<Entity, GameObject> pair in visuals)
            {
                // An entity that still exists but has lost any of these components counts as
                // stale, and its visual is destroyed.
                if (!entityManager.Exists(pair.Key)
                    || !entityManager.HasComponent<BaseTag>(pair.Key)
                    || !entityManager.HasComponent<GameplayDefinitionId>(pair.Key)
                    || !entityManager.HasComponent<LocalTransform>(pair.Key))
                {
                    staleEntities.Add(pair.Key);
                }
            }

            for (int index = 0; index < staleEntities.Count; index++)
            {
                Entity entity = staleEntities[index];
                Destroy(visuals[entity]);
                visuals.Remove(entity);
                appliedTeams.Remove(entity);
            }
        }

        private void DestroyAllVisuals()
        {
            foreach (GameObject visual in visuals.Values)
            {
                if (visual != null)
                {
                    Destroy(visual);
                }
            }

            visuals.Clear();
            appliedTeams.Clear();
        }

        private void OnDestroy()
        {
            DestroyAllVisuals();
            // The query is disposed only while its world is still alive; queryCreated is then
            // cleared in either case.
            if (queryCreated && world != null && world.IsCreated)
            {
                baseQuery.Dispose();
            }

            queryCreated = false;
        }
    }
}
