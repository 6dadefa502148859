/*
 * Keeps client-side ship visuals (team colours, nickname label and hull damage) in step with the
 * ECS ship entities. Start runs first and either disables the component or creates two queries:
 * one for ships and one for player sessions. Each LateUpdate marks every tracked ship as stale,
 * then refreshes or builds a ShipVisualState for each queried ship. The states of ships left
 * unrefreshed are then disposed. All states share one MaterialPropertyBlock, and each state owns
 * its label and damage views until it is disposed.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
  public sealed class ShipTeamVisualPresenter : MonoBehaviour
  {
    [SerializeField]
    [Tooltip("Единый источник командной палитры, team-surface material и настроек ника.")]
    private TeamPresentationDefinition definition;

    [SerializeField]
    [Tooltip("Ортографическая gameplay-камера для экранно-стабильного размера ника.")]
    private Camera targetCamera;

    /// <summary>
    /// One state per ship entity; an entry is disposed before it is removed or replaced, so its
    /// label and damage views are released.
    /// </summary>
    private readonly Dictionary<Entity, ShipVisualState> visuals = new Dictionary<Entity, ShipVisualState>();
    /// <summary>
    /// Reused every frame for a mark-and-sweep pass: every tracked key goes in first, and each ship
    /// that UpdateShip fully refreshes is taken out again.
    /// </summary>
    private readonly List<Entity> staleEntities = new List<Entity>();
    /// <summary>
    /// Shared by every state and by the damage views, so renderers get their per-instance values
    /// without cloning materials.
    /// </summary>
    private MaterialPropertyBlock propertyBlock;
    private World world;
    private EntityManager entityManager;
    private EntityQuery ships;
    private EntityQuery sessions;
    private bool queriesCreated;

    private void Start()
    {
      world = World.DefaultGameObjectInjectionWorld;
      // Any world that is not a client world gets no visuals, and the disabled component never
      // reaches LateUpdate.
      if (!NetworkWorldSelection.IsClientWorld(world))
      {
        enabled = false;
        return;
      }
      if (definition == null || definition.TeamSurfaceMaterial == null)
      {
        Debug.LogError("ShipTeamVisualPresenter requires a definition with TeamSurface material.", this);
        enabled = false;
        return;
      }
      // If no camera is assigned here, CalculateWorldUnitsPerPixel tries Camera.main again on each
      // ship update.
      if (targetCamera == null)
      {
        targetCamera = Camera.main;
      }

      propertyBlock = new MaterialPropertyBlock();
      entityManager = world.EntityManager;
      // UpdateShip reads Health, TeamId, CollisionRadius and LocalTransform without checks, so the
      // query must require all of them.
      ships = entityManager.CreateEntityQuery(
        ComponentType.ReadOnly<ShipTag>(),
        ComponentType.ReadOnly<Health>(),
        ComponentType.ReadOnly<TeamId>(),
        ComponentType.ReadOnly<GhostOwner>(),
        ComponentType.ReadOnly<CollisionRadius>(),
        ComponentType.ReadOnly<LocalTransform>());
      // Handed to ShipIdentityResolver each frame so that a ship can be matched to a player's
      // name.
      sessions = entityManager.CreateEntityQuery(
        ComponentType.ReadOnly<PlayerName>(),
        ComponentType.ReadOnly<TeamId>(),
        ComponentType.ReadOnly<GhostOwner>());
      // Start can return before this point, so OnDestroy relies on this flag to avoid disposing
      // queries that were never created.
      queriesCreated = true;
    }

    private void LateUpdate()
    {
      if (world == null || !world.IsCreated)
      {
        return;
      }

      staleEntities.Clear();
      foreach (KeyValuePair<Entity, ShipVisualState> pair in visuals)
      {
        staleEntities.Add(pair.Key);
      }

      using NativeArray<Entity> sessionEntities = sessions.ToEntityArray(Allocator.Temp);
      using NativeArray<Entity> shipEntities = ships.ToEntityArray(Allocator.Temp);
      for (int index = 0; index < shipEntities.Length; index++)
      {
        UpdateShip(shipEntities[index], sessionEntities);
      }

      // Whatever is still listed was not refreshed this frame. That covers ships that left the
      // query and ships whose root or palette was unavailable. Their state is disposed now and
      // rebuilt once UpdateShip succeeds again.
      for (int index = 0; index < staleEntities.Count; index++)
      {
        Entity ship = staleEntities[index];
        visuals[ship].Dispose();
        visuals.Remove(ship);
      }
    }

    private void UpdateShip(Entity ship, NativeArray<Entity> sessionEntities)
    {
      if (!ShipPresentationRoot.TryGetTransform(ship, out Transform presentationRoot))
      {
        // View-only Entity may be created later during Presentation; keep state stale-tracked.
        return;
      }

      TeamId team = entityManager.GetComponentData<TeamId>(ship);
      // Without a palette the ship keeps its stale mark, so any existing state for it is swept at
      // the end of LateUpdate.
      if (!definition.TryGetPalette(team, out TeamVisualPalette palette))
      {
        return;
      }

      // A new presentation root for the same entity means the cached renderers and views point at
      // the old object, so the old state is disposed and a new one is built.
      if (!visuals.TryGetValue(ship, out ShipVisualState state) || state.PresentationRoot != presentationRoot)
      {
        state?.Dispose();
        state = new ShipVisualState(presentationRoot.gameObject, definition, propertyBlock, ship, team, palette);
        visuals[ship] = state;
      }
      else if (state.Team.Value != team.Value)
      {
        // The root is the same but the team changed, so the ship is recoloured in place and the
        // label and damage views are kept.
        state.ApplyTeam(definition, propertyBlock, team, palette);
      }

      if (!ShipIdentityResolver.TryResolve(entityManager, ship, sessionEntities, out FixedString64Bytes name))
      {
        // When no session matches the ship, the name is derived from the team value instead.
        name = PlayerName.CreateDefault((uint)team.Value);
      }
      state.SetIdentity(name, palette.Surface);
      state.UpdateDamage(entityManager.GetComponentData<Health>(ship), propertyBlock);

      LocalTransform shipTransform = entityManager.GetComponentData<LocalTransform>(ship);
      float collisionRadius = entityManager.GetComponentData<CollisionRadius>(ship).Value;
      // GhostOwnerIsLocal is enableable, so the component must be both present and enabled for the
      // ship to count as local.
      bool isLocal = entityManager.HasComponent<GhostOwnerIsLocal>(ship)
        && entityManager.IsComponentEnabled<GhostOwnerIsLocal>(ship);
      state.UpdateLayout(shipTransform, collisionRadius, CalculateWorldUnitsPerPixel(), definition, isLocal);
      // Only a ship that got this far is spared by the sweep in LateUpdate.
      staleEntities.Remove(ship);
    }

    private float CalculateWorldUnitsPerPixel()
    {
      if (targetCamera == null)
      {
        targetCamera = Camera.main;
      }
      // Gives the size of one screen pixel in world units, so pixel settings from the definition
      // can be turned into world sizes. It falls back to 0.01 when there is no camera.
      return targetCamera != null ? WorldSpaceLineWidth.FromCamera(targetCamera, 1f, 0f) : 0.01f;
    }

    private void OnDestroy()
    {
      foreach (ShipVisualState state in visuals.Values)
      {
        state.Dispose();
      }
      visuals.Clear();
      // The queries are disposed only if Start created them and the world still exists.
      if (queriesCreated && world != null && world.IsCreated)
      {
        ships.Dispose();
        sessions.Dispose();
      }
      queriesCreated = false;
    }

    private sealed class ShipVisualState
    {
      private readonly SpriteRenderer[] renderers;
      private readonly WorldSpaceShipLabelView label;
      private readonly ShipHullDamageView damage;
      private FixedString64Bytes playerName;
      private Color labelColor;

      public ShipVisualState(
        GameObject presentationRoot,
        TeamPresentationDefinition definition,
        MaterialPropertyBlock propertyBlock,
        Entity ship,
        TeamId team,
        TeamVisualPalette palette)
      {
        PresentationRoot = presentationRoot.transform;
        // Inactive children are included, so parts that are hidden now still get team colours.
        renderers = presentationRoot.GetComponentsInChildren<SpriteRenderer>(true);
        GameplayHullAuthoring hull = presentationRoot.GetComponentInChildren<GameplayHullAuthoring>(true);
        SpriteRenderer hullRenderer = hull != null ? hull.GetComponent<SpriteRenderer>() : null;
        // A damage view is made only when the hull has a sprite; otherwise it stays null, and
        // UpdateDamage and Dispose skip it.
        damage = hullRenderer != null && hullRenderer.sprite != null
          ? new ShipHullDamageView(hullRenderer, ship, definition.DamageSparkMaterial)
          : null;
        label = new WorldSpaceShipLabelView(definition.MarkerMaterial, definition.GetMarkerSortingOrder(InteractionCategory.Ship));
        ApplyTeam(definition, propertyBlock, team, palette);
      }

      public Transform PresentationRoot { get; }
      public TeamId Team { get; private set; }

      public void ApplyTeam(
        TeamPresentationDefinition definition,
        MaterialPropertyBlock propertyBlock,
        TeamId team,
        TeamVisualPalette palette)
      {
        Team = team;
        for (int index = 0; index < renderers.Length; index++)
        {
          TeamSurfaceBinding.Apply(renderers[index], definition.TeamSurfaceMaterial, palette.Surface, propertyBlock);
        }
        TeamVfxBinding.Configure(PresentationRoot.gameObject, palette);
      }

      public void SetIdentity(FixedString64Bytes nextName, Color color)
      {
        // Skips the label update when the name and colour match what is cached, which is the case
        // on most frames.
        if (playerName.Equals(nextName) && labelColor == color)
        {
          return;
        }
        playerName = nextName;
        labelColor = color;
        label.SetIdentity(playerName, color);
      }

      public void UpdateDamage(Health health, MaterialPropertyBlock propertyBlock)
      {
        damage?.Update(health, propertyBlock);
      }

      public void UpdateLayout(
        LocalTransform shipTransform,
        float collisionRadius,
        float worldUnitsPerPixel,
        TeamPresentationDefinition definition,
        bool isLocal)
      {
        // The padding is converted from pixels to world units. For example, 6 px at 0.02 units per
        // pixel gives 0.12 units, which keeps the gap above the ship the same on screen at any
        // zoom.
        Vector3 anchor = WorldSpaceShipLabelView.CalculateAnchor(
          shipTransform.Position,
          collisionRadius,
          definition.NicknamePaddingPixels * worldUnitsPerPixel);
        label.UpdateLayout(
          anchor,
          worldUnitsPerPixel,
          definition.NicknameHeightPixels,
          definition.NicknameOutlinePixels,
          definition.LocalAccentWidthPixels,
          isLocal);
      }

      public void Dispose()
      {
        damage?.Dispose();
        label.Dispose();
      }
    }
  }
}
