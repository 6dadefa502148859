/*
 * Draws team-colored base boundary markers on a client world: a background ring and warning tape
 * with curved labels at each base's safe-zone radius, and pulsing beacons on its defense-zone
 * radius. Each LateUpdate queries every base entity, reuses or creates one MarkerView per entity,
 * and feeds it a position, both radii, team color, a camera-derived tape width, the current locale
 * and unscaled time. The position comes from BasePresenter when it has one, otherwise from the
 * entity's LocalTransform. Markers whose entities no longer match the query or have no palette
 * color are destroyed at the end of the same frame. MarkerView rebuilds geometry only when a
 * radius changes and re-resolves label text only when team or locale changes, while
 * WarningLabelView bends glyphs along the ring and BeaconView animates lights and emission.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using EVTATOR.UI;

namespace EVTATOR
{
    /// <summary>
    /// Renders every authoritative base boundary on the local client.
    /// Entity truth contains both radii. This presenter never participates in accepting damage.
    /// </summary>
    [DefaultExecutionOrder(100)]
    [RequireComponent(typeof(BasePresenter))]
    public sealed class TeamMarkerPresenter : MonoBehaviour
    {
        /// <summary>
        /// Supplies the palette, materials and layout numbers; Start disables the component when it
        /// is missing or fails TryValidate.
        /// </summary>
        [SerializeField]
        [Tooltip("Палитра команд и параметры визуальных границ базы.")]
        private TeamPresentationDefinition definition;
        /// <summary>
        /// May stay unassigned: Start falls back to Camera.main, and CalculateTapeWidth retries
        /// that fallback every call while it is still null.
        /// </summary>
        [SerializeField]
        [Tooltip("Gameplay-камера для экранно-стабильной толщины ленты.")]
        private Camera targetCamera;

        /// <summary>
        /// One view per base entity, keyed by Entity, so a recreated entity with a new index or
        /// version gets its own fresh view.
        /// </summary>
        private readonly Dictionary<Entity, MarkerView> markers = new();
        /// <summary>
        /// Scratch list reused every frame to avoid allocation: filled with every known key, then
        /// trimmed as entities are seen, leaving only markers to destroy.
        /// </summary>
        private readonly List<Entity> staleEntities = new();
        private World world;
        private EntityManager entityManager;
        private EntityQuery bases;
        /// <summary>
        /// Checked for null before use; a position it reports overrides the entity's
        /// LocalTransform.
        /// </summary>
        private BasePresenter basePresenter;
        /// <summary>
        /// Guards disposal in OnDestroy, because Start can return before the query exists.
        /// </summary>
        private bool queryCreated;

        /// <summary>
        /// Each failed check sets enabled to false, so LateUpdate never runs on a server world or
        /// with a missing or invalid definition.
        /// </summary>
        private void Start()
        {
            world = World.DefaultGameObjectInjectionWorld;
            if (!NetworkWorldSelection.IsClientWorld(world))
            {
                enabled = false;
                return;
            }

            if (definition == null)
            {
                Debug.LogError("TeamMarkerPresenter requires a team presentation definition.", this);
                enabled = false;
                return;
            }

            if (!definition.TryValidate(out string validationError))
            {
                Debug.LogError(validationError, this);
                enabled = false;
                return;
            }

            if (targetCamera == null)
            {
                // Camera.main can still be null here; CalculateTapeWidth handles that by using a
                // fixed thickness.
                targetCamera = Camera.main;
            }

            basePresenter = GetComponent<BasePresenter>();

            entityManager = world.EntityManager;
            // An entity is drawn only while it has all five components, so a base that loses
            // either zone drops out and its marker is swept as stale.
            bases = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<BaseTag>(),
                ComponentType.ReadOnly<BaseSafeZone>(),
                ComponentType.ReadOnly<BaseDefenseZone>(),
                ComponentType.ReadOnly<TeamId>(),
                ComponentType.ReadOnly<LocalTransform>());
            queryCreated = true;
        }

        /// <summary>
        /// Mark-and-sweep each frame: assume every existing marker is stale, clear the mark for
        /// each base found, then destroy what remains.
        /// </summary>
        private void LateUpdate()
        {
            // The world can be disposed before this component, and the query is unusable then.
            if (world == null || !world.IsCreated)
            {
                return;
            }

            // Copying the keys first also lets the sweep below remove dictionary entries without
            // modifying the dictionary while enumerating it.
            staleEntities.Clear();
            foreach (Entity entity in markers.Keys)
            {
                staleEntities.Add(entity);
            }

            // Read once per frame and handed to every marker, which compares it with its cached
            // locale to decide whether to re-resolve text.
            Locale locale = LocalizationSettings.SelectedLocale;
            // Temp allocation must be released this frame, hence the finally block.
            NativeArray<Entity> baseEntities = bases.ToEntityArray(Allocator.Temp);

            try
            {
                for (int index = 0; index < baseEntities.Length; index++)
                {
                    Entity entity = baseEntities[index];
                    TeamId team = entityManager.GetComponentData<TeamId>(entity);
                    // A team with no palette color is skipped before its stale mark is cleared, so
                    // an existing marker for it is destroyed in this frame's sweep.
                    if (!definition.TryGetColor(team, out Color color))
                    {
                        continue;
                    }

                    // IsAlive turns false when the root GameObject was destroyed elsewhere; a new
                    // view then replaces the dead one under the same key.
                    if (!markers.TryGetValue(entity, out MarkerView marker) ||
                        !marker.IsAlive)
                    {
                        marker = new MarkerView(
                            entity,
                            definition,
                            transform);
                        markers[entity] = marker;
                    }

                    LocalTransform transformData = entityManager.GetComponentData<LocalTransform>(entity);
                    Vector3 visualPosition;
                    // The presenter's visual position keeps the rings aligned with the drawn base;
                    // otherwise the simulated entity position is used.
                    if (basePresenter != null &&
                        basePresenter.TryGetVisualPosition(entity, out Vector3 remoteVisualPosition))
                    {
                        visualPosition = remoteVisualPosition;
                    }
                    else
                    {
                        visualPosition = new Vector3(
                            transformData.Position.x,
                            transformData.Position.y,
                            transformData.Position.z);
                    }

                    // The z of the visual position is the depth used to convert the pixel
                    // thickness into world width.
                    marker.Update(
                        visualPosition,
                        team,
                        color,
                        entityManager.GetComponentData<BaseSafeZone>(entity).Radius,
                        entityManager.GetComponentData<BaseDefenseZone>(entity).Radius,
                        CalculateTapeWidth(visualPosition.z),
                        locale,
                        Time.unscaledTime);
                    // Clears this entity's stale mark; entities never reached here stay in the
                    // list.
                    staleEntities.Remove(entity);
                }

                // Whatever is left had no matching entity this frame or no palette color, so its
                // GameObjects are destroyed and its entry dropped.
                for (int index = 0; index < staleEntities.Count; index++)
                {
                    Entity entity = staleEntities[index];
                    markers[entity].Dispose();
                    markers.Remove(entity);
                }
            }
            finally
            {
                // Runs even if a marker update throws, so the temp array is never leaked.
                baseEntities.Dispose();
            }
        }

        /// <summary>
        /// Returns a world-space width meant to keep the tape a constant on-screen pixel thickness
        /// at the given depth, or the definition's fixed LineThickness when no camera exists.
        /// </summary>
        private float CalculateTapeWidth(float presentationDepth)
        {
            if (targetCamera == null)
            {
                targetCamera = Camera.main;
            }

            return targetCamera == null
                ? definition.LineThickness
                : WorldSpaceLineWidth.FromCamera(
                    targetCamera,
                    definition.BaseWarningTapeThicknessPixels,
                    presentationDepth);
        }

        /// <summary>
        /// Destroys every marker's GameObjects, then disposes the query only if it was created and
        /// its world still exists.
        /// </summary>
        private void OnDestroy()
        {
            foreach (MarkerView marker in markers.Values)
            {
                marker.Dispose();
            }

            markers.Clear();
            if (queryCreated && world != null && world.IsCreated)
            {
                bases.Dispose();
            }

            queryCreated = false;
        }

        /// <summary>
        /// Owns one root GameObject under the presenter; the ring, tape, labels and beacons are all
        /// children, so destroying the root removes everything.
        /// </summary>
        private sealed class MarkerView
        {
            /// <summary>
            /// Bounds handed to the boundary math when choosing how many points approximate a full
            /// circle.
            /// </summary>
            private const int MinimumCirclePoints = 64;
            private const int MaximumCirclePoints = 256;

            private readonly GameObject root;
            private readonly TeamPresentationDefinition definition;
            private LineRenderer backgroundRing;
            private readonly List<LineRenderer> tapeSections = new();
            private readonly List<WarningLabelView> labels = new();
            private readonly List<BeaconView> beacons = new();
            /// <summary>
            /// Cached so label text is re-resolved only when the team value or the locale reference
            /// changes.
            /// </summary>
            private byte currentTeam;
            private Locale currentLocale;
            /// <summary>
            /// -1 can never equal a clamped radius, which is at least 0, so the first Update always
            /// builds both tape and beacons.
            /// </summary>
            private float currentSafeZoneRadius = -1f;
            private float currentDefenseZoneRadius = -1f;

            public MarkerView(
                Entity entity,
                TeamPresentationDefinition definition,
                Transform parent)
            {
                this.definition = definition;
                // Index and version in the name tell apart markers of recycled entities in the
                // hierarchy.
                root = new GameObject($"Base Boundaries {entity.Index}:{entity.Version}");
                root.transform.SetParent(parent, false);
                ClientSceneFlowController.AttachArenaVisual(root);
            }

            /// <summary>
            /// Uses Unity's overloaded null check, which is true for a destroyed GameObject.
            /// </summary>
            public bool IsAlive => root != null;

            /// <summary>
            /// Called every frame: moves the root, rebuilds geometry only on radius change, then
            /// restyles tape and ring and pulses the beacons.
            /// </summary>
            public void Update(
                float3 position,
                TeamId team,
                Color color,
                float safeZoneRadius,
                float defenseZoneRadius,
                float tapeWidth,
                Locale locale,
                float time)
            {
                root.transform.position = new Vector3(
                    position.x,
                    position.y,
                    position.z);
                // Negative radii clamp to 0, and a zero radius makes the rebuild clear its pieces
                // without creating new ones.
                float resolvedSafeRadius = Mathf.Max(0f, safeZoneRadius);
                float resolvedDefenseRadius = Mathf.Max(0f, defenseZoneRadius);

                // Approximately ignores float noise, so an unchanged radius never triggers a full
                // teardown and rebuild.
                if (!Mathf.Approximately(currentSafeZoneRadius, resolvedSafeRadius))
                {
                    RebuildTape(resolvedSafeRadius);
                }

                if (!Mathf.Approximately(currentDefenseZoneRadius, resolvedDefenseRadius))
                {
                    RebuildBeacons(resolvedDefenseRadius);
                }

                // Colors and width are reapplied every frame, so palette or zoom changes show
                // without rebuilding geometry; only the alpha comes from the definition.
                Color tapeColor = color;
                tapeColor.a = definition.BaseWarningOpacity;
                for (int i = 0; i < tapeSections.Count; i++)
                {
                    LineRenderer section = tapeSections[i];
                    section.startColor = tapeColor;
                    section.endColor = tapeColor;
                    section.widthMultiplier = tapeWidth;
                }

                Color backgroundColor = color;
                backgroundColor.a = definition.BaseWarningBackgroundOpacity;
                if (backgroundRing != null)
                {
                    backgroundRing.startColor = backgroundColor;
                    backgroundRing.endColor = backgroundColor;
                    backgroundRing.widthMultiplier = tapeWidth;
                }

                // Locale is compared by reference against the last locale used.
                if (currentTeam != team.Value || currentLocale != locale)
                {
                    currentTeam = team.Value;
                    currentLocale = locale;
                    // The content key is built from the raw team value, for example team 2 gives
                    // "team.2.name".
                    string teamName = UnityUiTextResolver.Instance.ResolveContent($"team.{team.Value}.name");
                    string warning = UnityUiTextResolver.Instance.Resolve(
                        UiTextKey.BaseBoundaryWarningFormat,
                        teamName);
                    for (int i = 0; i < labels.Count; i++)
                    {
                        labels[i].SetText(warning);
                    }
                }

                // The beacon's list index becomes a phase offset so neighboring beacons pulse out
                // of step.
                for (int i = 0; i < beacons.Count; i++)
                {
                    beacons[i].Update(color, time, definition, i);
                }
            }

            /// <summary>
            /// Object.Destroy takes effect at the end of the frame and also removes every child
            /// piece.
            /// </summary>
            public void Dispose()
            {
                if (root != null)
                {
                    Object.Destroy(root);
                }
            }

            /// <summary>
            /// Lays out blockCount repeating blocks around the circle. Each block has a left tape
            /// arc x, a label gap y and a right tape arc z, centered on the block angle, plus a
            /// second label halfway to the next block.
            /// </summary>
            private void RebuildTape(float radius)
            {
                currentSafeZoneRadius = radius;
                currentTeam = 0;
                Clear(tapeSections);
                Clear(labels);

                if (backgroundRing != null)
                {
                    Object.Destroy(backgroundRing.gameObject);
                    backgroundRing = null;
                }

                if (radius <= 0f)
                {
                    return;
                }

                // The point count sets the circle resolution shared by the background ring and,
                // pro rata to arc length, by each tape section.
                int pointCount = BaseDefenseBoundaryMath.CalculateBoundaryPointCount(
                    radius,
                    definition.BaseWarningCurvePointSpacing,
                    MinimumCirclePoints,
                    MaximumCirclePoints);
                int blockCount = BaseDefenseBoundaryMath.CalculateWarningBlockCount(
                    radius,
                    definition.BaseWarningTapeSectionLength,
                    definition.BaseWarningLabelPanelLength,
                    definition.BaseWarningTapeGapFraction,
                    definition.BaseWarningMinimumBlockCount);
                // Angular pitch between block centers, for example 8 blocks give π/4 radians each.
                float blockAngle = math.PI2 / blockCount;
                float3 blockArcs = BaseDefenseBoundaryMath.CalculateWarningBlockArcs(
                    blockCount,
                    definition.BaseWarningTapeSectionLength,
                    definition.BaseWarningLabelPanelLength,
                    definition.BaseWarningTapeGapFraction);
                float outerLabelArc = BaseDefenseBoundaryMath.CalculateWarningOuterLabelArc(
                    blockCount,
                    blockArcs);
                // Total angular width of one tape-gap-tape group, centered on the block angle.
                float warningLabelGap = blockArcs.x + blockArcs.y + blockArcs.z;
                int warningSortingOrder =
                    definition.GetMarkerSortingOrder(InteractionCategory.Base);
                // Built first at the base sorting order; tape sections draw one above it and
                // labels two above it.
                backgroundRing = CreateBackgroundRing(warningSortingOrder, radius, pointCount);

                for (int block = 0; block < blockCount; block++)
                {
                    // Block 0 sits at the top, π/2, and later blocks step clockwise.
                    float angle = math.PI * 0.5f - block * blockAngle;
                    // With x = 0.2, y = 0.3, z = 0.2 rad the left tape spans angle+0.35 to
                    // angle+0.15, the label gap angle+0.15 to angle-0.15, and the right tape
                    // angle-0.15 to angle-0.35.
                    float blockStart = angle + warningLabelGap * 0.5f;
                    tapeSections.Add(CreateArcSection(
                        "Warning Tape Left",
                        definition.BaseWarningTapeMaterial,
                        warningSortingOrder,
                        radius,
                        blockStart - blockArcs.x * 0.5f,
                        blockArcs.x,
                        pointCount));

                    // Moves past the left tape and the label gap, so the right section starts
                    // where the gap ends.
                    blockStart -= blockArcs.x;
                    blockStart -= blockArcs.y;
                    tapeSections.Add(CreateArcSection(
                        "Warning Tape Right",
                        definition.BaseWarningTapeMaterial,
                        warningSortingOrder,
                        radius,
                        blockStart - blockArcs.z * 0.5f,
                        blockArcs.z,
                        pointCount));

                    // The first label fills the gap between this block's two tape sections; the
                    // second is centered halfway to the next block and sized by outerLabelArc.
                    labels.Add(CreateLabel(
                        angle,
                        radius,
                        blockArcs.y,
                        warningSortingOrder + 2));
                    labels.Add(CreateLabel(
                        angle - blockAngle * 0.5f,
                        radius,
                        outerLabelArc,
                        warningSortingOrder + 2));
                }
            }

            /// <summary>
            /// Builds an open polyline arc in the root's local XY plane; TransformZ alignment makes
            /// the band lie flat in that plane instead of facing the camera.
            /// </summary>
            private LineRenderer CreateArcSection(
                string name,
                Material material,
                int sortingOrder,
                float radius,
                float centerAngle,
                float arc,
                int circlePointCount)
            {
                GameObject section = new GameObject(name);
                section.transform.SetParent(root.transform, false);
                LineRenderer renderer = section.AddComponent<LineRenderer>();
                renderer.useWorldSpace = false;
                renderer.loop = false;
                renderer.numCapVertices = 0;
                renderer.numCornerVertices = 1;
                renderer.alignment = LineAlignment.TransformZ;
                // Tile mode repeats the tape texture along the line instead of stretching it once.
                renderer.textureMode = LineTextureMode.Tile;
                renderer.textureScale = new Vector2(0.35f, 1f);
                renderer.sharedMaterial = material;
                renderer.sortingOrder = sortingOrder + 1;
                // Points scale with the arc's share of the circle, for example 128 circle points
                // and an arc of π/4 give ceil(16)+1 = 17, with at least 4.
                int points = Mathf.Max(4, Mathf.CeilToInt(circlePointCount * arc / math.PI2) + 1);
                renderer.positionCount = points;
                for (int point = 0; point < points; point++)
                {
                    float progress = point / (points - 1f);
                    // Progress 0 maps to centerAngle + arc/2 and progress 1 to centerAngle -
                    // arc/2, so points run clockwise like the ring.
                    float angle = centerAngle - (progress - 0.5f) * arc;
                    renderer.SetPosition(
                        point,
                        new Vector3(
                            Mathf.Cos(angle) * radius,
                            Mathf.Sin(angle) * radius,
                            0f));
                }

                return renderer;
            }

            /// <summary>
            /// A closed loop needs no repeated end point; the points are evenly spaced clockwise
            /// from the top, matching the tape's direction.
            /// </summary>
            private LineRenderer CreateBackgroundRing(
                int sortingOrder,
                float radius,
                int pointCount)
            {
                GameObject section = new GameObject("Warning Background Ring");
                section.transform.SetParent(root.transform, false);
                LineRenderer renderer = section.AddComponent<LineRenderer>();
                renderer.useWorldSpace = false;
                renderer.loop = true;
                renderer.numCapVertices = 0;
                renderer.numCornerVertices = 2;
                renderer.alignment = LineAlignment.TransformZ;
                renderer.textureMode = LineTextureMode.Stretch;
                renderer.sharedMaterial = definition.MarkerMaterial;
                renderer.sortingOrder = sortingOrder;
                renderer.positionCount = pointCount;
                for (int point = 0; point < pointCount; point++)
                {
                    float angle = math.PI * 0.5f - math.PI2 * point / pointCount;
                    renderer.SetPosition(
                        point,
                        new Vector3(
                            Mathf.Cos(angle) * radius,
                            Mathf.Sin(angle) * radius,
                            0f));
                }
                return renderer;
            }

            /// <summary>
            /// Places a TextMeshPro label tangent to the circle at the given angle and sizes its
            /// box to the arc it is allowed to fill.
            /// </summary>
            private WarningLabelView CreateLabel(
                float angle,
                float radius,
                float availableArc,
                int sortingOrder)
            {
                GameObject go = new GameObject("Warning Label");
                go.transform.SetParent(root.transform, false);
                // Labels never sit closer than the definition's MinimumRadius, even for a smaller
                // ring.
                float labelRadius = Mathf.Max(definition.MinimumRadius, radius);
                go.transform.localPosition = new Vector3(
                    Mathf.Cos(angle) * labelRadius,
                    Mathf.Sin(angle) * labelRadius,
                    -0.01f);
                // Subtracting 90° turns the radial angle into a tangent; DeltaAngle normalizes it
                // to (-180, 180]. At the bottom, -90° - 90° gives 180°, which is flipped to 360°
                // so the text stays upright.
                float labelAngle = Mathf.DeltaAngle(0f, angle * Mathf.Rad2Deg - 90f);
                bool flipped = labelAngle > 90f || labelAngle < -90f;
                if (flipped)
                {
                    labelAngle += 180f;
                }
                go.transform.localRotation = Quaternion.Euler(0f, 0f, labelAngle);
                TextMeshPro label = go.AddComponent<TextMeshPro>();
                label.font = TMP_Settings.defaultFontAsset;
                label.alignment = TextAlignmentOptions.Center;
                label.fontSize = definition.BaseWarningLabelSize;
                label.color = Color.white;
                label.fontStyle = FontStyles.Bold;
                // Auto sizing may shrink the text to 65% of the configured size so longer
                // translations fit the box.
                label.enableAutoSizing = true;
                label.fontSizeMin = definition.BaseWarningLabelSize * 0.65f;
                label.fontSizeMax = definition.BaseWarningLabelSize;
                label.textWrappingMode = TextWrappingModes.NoWrap;
                label.overflowMode = TextOverflowModes.Overflow;
                label.richText = false;
                label.raycastTarget = false;
                // Width is at least two font sizes, otherwise 90% of the arc length, for example
                // radius 10 and 0.3 rad give 2.7 units.
                label.rectTransform.sizeDelta = new Vector2(
                    Mathf.Max(
                        definition.BaseWarningLabelSize * 2f,
                        labelRadius * availableArc * 0.9f),
                    definition.BaseWarningLabelSize * 1.5f);
                label.sortingOrder = sortingOrder;
                // Passing the flip state lets the curvature bend the opposite way for labels
                // turned 180°.
                return new WarningLabelView(label, labelRadius, flipped);
            }

            /// <summary>
            /// Spawns one beacon prefab per ring position on the defense radius, rotating each so
            /// its local up axis points radially outward.
            /// </summary>
            private void RebuildBeacons(float radius)
            {
                currentDefenseZoneRadius = radius;
                Clear(beacons);
                if (radius <= 0f)
                {
                    return;
                }

                int beaconCount = BaseDefenseBoundaryMath.CalculateBeaconCount(
                    radius,
                    definition.BaseDefenseBeaconSpacing,
                    definition.MinimumBaseDefenseBeacons,
                    definition.MaximumBaseDefenseBeacons);
                for (int beacon = 0; beacon < beaconCount; beacon++)
                {
                    float2 beaconPosition = BaseDefenseBoundaryMath.CalculateRingPosition(
                            radius,
                            beacon,
                            beaconCount);
                    GameObject beaconObject = Object.Instantiate(
                        definition.BaseDefenseBeaconPrefab,
                        root.transform);
                    beaconObject.name = $"Defense Beacon {beacon + 1}";
                    PresentationTransform.SetLocalXyPreservingDepth(
                        beaconObject.transform,
                        beaconPosition);
                    // Rotating up by θ - 90° maps (0, 1) to (cos θ, sin θ), the outward radial
                    // direction at that beacon.
                    float beaconAngle = Mathf.Atan2(beaconPosition.y, beaconPosition.x) * Mathf.Rad2Deg - 90f;
                    beaconObject.transform.localRotation = Quaternion.Euler(0f, 0f, beaconAngle);
                    beacons.Add(new BeaconView(beaconObject));
                }
            }

            /// <summary>
            /// Handles lists of Components such as the LineRenderer tape sections; the null test
            /// also skips objects already destroyed elsewhere.
            /// </summary>
            private static void Clear<T>(List<T> views)
                where T : Component
            {
                for (int i = 0; i < views.Count; i++)
                {
                    if (views[i] != null)
                    {
                        Object.Destroy(views[i].gameObject);
                    }
                }
                views.Clear();
            }

            /// <summary>
            /// Overloads for the wrapper types delegate to each view's own Dispose, which also
            /// unhooks label callbacks.
            /// </summary>
            private static void Clear(List<BeaconView> views)
            {
                for (int i = 0; i < views.Count; i++)
                {
                    views[i].Dispose();
                }
                views.Clear();
            }

            private static void Clear(List<WarningLabelView> views)
            {
                for (int i = 0; i < views.Count; i++)
                {
                    views[i].Dispose();
                }
                views.Clear();
            }
        }

        /// <summary>
        /// Wraps one label and bends its glyphs along an arc every time TextMeshPro regenerates the
        /// mesh, through the OnPreRenderText hook.
        /// </summary>
        private sealed class WarningLabelView
        {
            private readonly TextMeshPro label;
            private readonly float radius;
            private readonly float bendDirection;
            private string currentText;

            public WarningLabelView(TextMeshPro label, float radius, bool flipped)
            {
                this.label = label;
                // Floored at 0.001 because ApplyCurvature divides by it.
                this.radius = Mathf.Max(0.001f, radius);
                // Sign of the bend: -1 curves a normal label with the ring, +1 mirrors the bend
                // for labels turned upside down.
                bendDirection = flipped ? 1f : -1f;
                label.OnPreRenderText += ApplyCurvature;
            }

            /// <summary>
            /// Skipping identical text avoids a needless mesh rebuild and curvature pass.
            /// </summary>
            public void SetText(string text)
            {
                if (currentText == text)
                {
                    return;
                }

                currentText = text;
                label.text = text;
            }

            public void Dispose()
            {
                if (label != null)
                {
                    // Unsubscribes before destroying so the label no longer references this view.
                    label.OnPreRenderText -= ApplyCurvature;
                    Object.Destroy(label.gameObject);
                }
            }

            /// <summary>
            /// Two passes: first the bounding box of all visible glyphs, then each glyph's quad
            /// placed on a circle of the given radius and rotated to follow it.
            /// </summary>
            private void ApplyCurvature(TMP_TextInfo textInfo)
            {
                float minX = float.PositiveInfinity;
                float maxX = float.NegativeInfinity;
                float minY = float.PositiveInfinity;
                float maxY = float.NegativeInfinity;
                for (int character = 0; character < textInfo.characterCount; character++)
                {
                    TMP_CharacterInfo info = textInfo.characterInfo[character];
                    if (!info.isVisible)
                    {
                        continue;
                    }

                    // Vertex 0 and vertex 2 of each glyph quad are taken as opposite corners for
                    // the bounds.
                    Vector3[] vertices = textInfo.meshInfo[info.materialReferenceIndex].vertices;
                    int vertex = info.vertexIndex;
                    minX = Mathf.Min(minX, vertices[vertex].x);
                    maxX = Mathf.Max(maxX, vertices[vertex + 2].x);
                    minY = Mathf.Min(minY, vertices[vertex].y);
                    maxY = Mathf.Max(maxY, vertices[vertex + 2].y);
                }

                // With no visible characters the bounds stay infinite, so the mesh is left
                // untouched.
                if (!float.IsFinite(minX))
                {
                    return;
                }

                float centerX = (minX + maxX) * 0.5f;
                float centerY = (minY + maxY) * 0.5f;
                for (int character = 0; character < textInfo.characterCount; character++)
                {
                    TMP_CharacterInfo info = textInfo.characterInfo[character];
                    if (!info.isVisible)
                    {
                        continue;
                    }

                    int materialIndex = info.materialReferenceIndex;
                    int vertex = info.vertexIndex;
                    Vector3[] vertices = textInfo.meshInfo[materialIndex].vertices;
                    float centerline = (vertices[vertex].x + vertices[vertex + 2].x) * 0.5f;
                    // Horizontal offset becomes an arc angle, for example a glyph 1.5 units right
                    // of center at radius 10 gives 0.15 rad, placed at x ≈ 1.494 and y ≈ 0.112 in
                    // the bend direction.
                    float angle = (centerline - centerX) / radius;
                    float sine = Mathf.Sin(angle);
                    float cosine = Mathf.Cos(angle);
                    float sideSine = Mathf.Sin(bendDirection * angle);
                    float curvedCenterX = sine * radius;
                    float curvedCenterY = bendDirection * (radius - cosine * radius);
                    // Each corner is rotated about the glyph's own centerline; measuring y from
                    // centerY recenters the curved text vertically on the label origin.
                    for (int corner = 0; corner < 4; corner++)
                    {
                        int index = vertex + corner;
                        Vector3 source = vertices[index];
                        float localX = source.x - centerline;
                        float localY = source.y - centerY;
                        vertices[index] = new Vector3(
                            curvedCenterX + localX * cosine - localY * sideSine,
                            curvedCenterY + localX * sideSine + localY * cosine,
                            source.z);
                    }
                }
            }
        }

        /// <summary>
        /// Animates one spawned beacon: pulses its child Light2D intensities and the sprite's
        /// emission through a MaterialPropertyBlock, so no per-beacon material instance is created.
        /// </summary>
        private sealed class BeaconView
        {
            private static readonly int EmissionColor =
                Shader.PropertyToID("_EmissionColor");
            private static readonly int EmissionIntensity =
                Shader.PropertyToID("_EmissionIntensity");
            private static readonly int EmissionPulseFrequency =
                Shader.PropertyToID("_EmissionPulseFrequency");
            private static readonly int EmissionPulseMinimum =
                Shader.PropertyToID("_EmissionPulseMinimum");
            private readonly GameObject root;
            private readonly SpriteRenderer surfaceRenderer;
            private readonly Light2D[] lights;
            private readonly MaterialPropertyBlock properties = new();

            public BeaconView(GameObject root)
            {
                this.root = root;
                surfaceRenderer = root.GetComponent<SpriteRenderer>();
                // Passing true includes lights on inactive children.
                lights = root.GetComponentsInChildren<Light2D>(true);
            }

            public void Update(
                Color color,
                float time,
                TeamPresentationDefinition definition,
                int index)
            {
                // The 0.37 per-index phase shift spreads neighboring beacons across the pulse
                // cycle.
                float pulse = BaseDefenseBoundaryMath.CalculateBeaconPulse(
                    time * definition.BaseDefenseBeaconPulseSpeed,
                    index * 0.37f);
                float lightIntensity = Mathf.Lerp(
                    definition.BaseDefenseBeaconMinimumLight,
                    definition.BaseDefenseBeaconMaximumLight,
                    pulse);
                for (int i = 0; i < lights.Length; i++)
                {
                    lights[i].color = color;
                    lights[i].intensity = lightIntensity;
                }

                if (surfaceRenderer == null)
                {
                    return;
                }

                // Reading the block first keeps any other per-renderer overrides already set on
                // this sprite.
                surfaceRenderer.GetPropertyBlock(properties);
                properties.SetColor(EmissionColor, color);
                properties.SetFloat(
                    EmissionIntensity,
                    Mathf.Lerp(
                        definition.BaseDefenseBeaconMinimumEmission,
                        definition.BaseDefenseBeaconMaximumEmission,
                        pulse));
                properties.SetFloat(EmissionPulseFrequency, 0f);
                properties.SetFloat(EmissionPulseMinimum, 1f);
                surfaceRenderer.SetPropertyBlock(properties);
            }

            /// <summary>
            /// Destroying the root removes the instantiated prefab with its lights.
            /// </summary>
            public void Dispose()
            {
                if (root != null)
                {
                    Object.Destroy(root);
                }
            }
        }
    }
}
