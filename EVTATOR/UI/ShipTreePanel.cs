/*
 * Runs a ship tree browser on UI Toolkit elements supplied by the caller. Bind builds a
 * ShipTreeGraph from a catalog, RebuildNodes makes one button per node, and LayoutNodes places the
 * buttons on concentric rings by depth and passes the edge endpoints to a ShipTreeLinksElement.
 * Layout runs again whenever the host or the viewport changes geometry, and it grows the host to
 * fit the rings. The current ship and the clicked (selected) ship are tracked separately, and
 * RefreshSelection turns both into CSS classes and details text. Dragging empty space pans the
 * scroll view. Dispose undoes the constructor's registrations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    public sealed class ShipTreePanel : IDisposable
    {
        /// <summary>
        /// Half of NodeWidth and NodeHeight (54 and 64) is written out as literals in LayoutNodes
        /// to turn a node center into the button's left/top position.
        /// </summary>
        private const float NodeWidth = 108f;
        private const float NodeHeight = 128f;
        private const float NodeOuterMargin = 20f;
        /// <summary>
        /// Minimum spacing wanted between neighbouring node centers along a ring. It sets how large
        /// each ring must be and the smallest angular step in SpreadRingAngles.
        /// </summary>
        private const float NodeArcLength = 170f;

        private readonly VisualElement panel;
        private readonly ScrollView graphScroll;
        private readonly VisualElement graphHost;
        private readonly VisualElement graphViewport;
        private readonly Label title;
        private readonly Button close;
        private readonly Label detailsTitle;
        private readonly Image detailsIcon;
        private readonly Label detailsName;
        private readonly Label detailsState;
        private readonly Label detailsDescription;
        private readonly Label detailsSummary;
        private readonly Label detailsStats;
        private readonly Label detailsWeapons;
        private readonly IUiTextResolver text;
        /// <summary>
        /// Each ship may appear only once in graph.Nodes, because Dictionary.Add in RebuildNodes
        /// throws on a duplicate key.
        /// </summary>
        private readonly Dictionary<ShipDefinition, Button> buttons = new();
        /// <summary>
        /// Node centers in graphHost coordinates from the last layout that reached a nonzero host
        /// size. UpdateLinks does nothing while this is empty.
        /// </summary>
        private readonly Dictionary<ShipDefinition, Vector2> centers = new();
        private readonly List<ShipTreeLinksElement.Link> links = new();
        private readonly ShipTreeLinksElement linkElement = new ShipTreeLinksElement();
        private ShipTreeGraph graph;
        private GameBalanceCatalog catalog;
        private ShipDefinition current;
        private ShipDefinition selected;
        /// <summary>
        /// Center, outer radius and depth count cached by LayoutNodes so UpdateLinks can pass the
        /// ring geometry to linkElement.
        /// </summary>
        private Vector2 graphCenter;
        private float graphRadius;
        private int graphDepth;
        /// <summary>
        /// Set by SetVisible and cleared only once a layout runs while the viewport has a nonzero
        /// size, so centering waits for real geometry.
        /// </summary>
        private bool centerOnNextLayout;
        private bool disposed;
        /// <summary>
        /// Pointer id of the drag in progress, or -1 when no pan is active.
        /// </summary>
        private int panningPointer = -1;
        private Vector2 panStartPosition;
        private Vector2 panStartOffset;

        public event Action CloseRequested;

        public ShipTreePanel(VisualElement panel, ScrollView graphScroll, VisualElement graphHost, Label title,
            Button close, Label detailsTitle, Image detailsIcon, Label detailsName, Label detailsState,
            Label detailsDescription, Label detailsSummary, Label detailsStats, Label detailsWeapons,
            IUiTextResolver text)
        {
            this.panel = panel;
            this.graphScroll = graphScroll;
            this.graphHost = graphHost;
            graphViewport = graphScroll.contentViewport;
            this.title = title;
            this.close = close;
            this.detailsTitle = detailsTitle;
            this.detailsIcon = detailsIcon;
            this.detailsName = detailsName;
            this.detailsState = detailsState;
            this.detailsDescription = detailsDescription;
            this.detailsSummary = detailsSummary;
            this.detailsStats = detailsStats;
            this.detailsWeapons = detailsWeapons;
            this.text = text;

            linkElement.AddToClassList("ship-tree__links");
            // Clearing takes over graphHost's children. Adding linkElement first keeps the links
            // drawn beneath the node buttons added later.
            graphHost.Clear();
            graphHost.Add(linkElement);
            // Both the host and the viewport trigger layout. A viewport resize changes the minimum
            // content size, and a host resize (including one LayoutNodes causes itself) changes
            // where nodes go.
            graphHost.RegisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
            graphHost.RegisterCallback<PointerDownEvent>(HandlePanStart);
            graphHost.RegisterCallback<PointerMoveEvent>(HandlePanMove);
            graphHost.RegisterCallback<PointerUpEvent>(HandlePanEnd);
            graphHost.RegisterCallback<PointerCaptureOutEvent>(HandlePanCaptureLost);
            graphViewport.RegisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
            close.clicked += RaiseClose;
            // No graph exists yet, so this only sets the static captions and clears the details
            // pane.
            RefreshLocalizedText();
        }

        public bool IsVisible => !panel.ClassListContains("is-hidden");

        /// <summary>
        /// The previous selection is kept only if the new graph still contains it; otherwise it
        /// falls back to the current ship, then to the catalog default. A null selection stays null
        /// here.
        /// </summary>
        public void Bind(GameBalanceCatalog value)
        {
            catalog = value;
            graph = new ShipTreeGraph(catalog);
            RebuildNodes();
            if (selected != null && !buttons.ContainsKey(selected))
            {
                selected = current ?? catalog?.DefaultShip;
            }

            RefreshSelection();
        }

        /// <summary>
        /// Only seeds the selection when there is none, so a ship the user picked is not replaced
        /// when the current ship changes.
        /// </summary>
        public void SetCurrent(ShipDefinition ship)
        {
            if (current == ship)
                return;
            current = ship;
            if (selected == null)
                selected = ship ?? catalog?.DefaultShip;
            RefreshSelection();
        }

        /// <summary>
        /// Hiding skips all work. Showing requests one re-centering and lays out again so centering
        /// can run once the viewport has a size.
        /// </summary>
        public void SetVisible(bool visible)
        {
            panel.EnableInClassList("is-hidden", !visible);
            if (!visible)
                return;
            if (selected == null)
                selected = current ?? catalog?.DefaultShip;
            centerOnNextLayout = true;
            RefreshSelection();
            LayoutNodes();
        }

        /// <summary>
        /// UpdateButton refreshes each node's localized name. RefreshSelection then re-localizes
        /// the details pane.
        /// </summary>
        public void RefreshLocalizedText()
        {
            title.text = text.Resolve(UiTextKey.ShipSectionTitle);
            close.text = text.Resolve(UiTextKey.ShipTreeClose);
            detailsTitle.text = text.Resolve(UiTextKey.ShipSelectedTitle);
            foreach (KeyValuePair<ShipDefinition, Button> entry in buttons)
                UpdateButton(entry.Key, entry.Value);
            RefreshSelection();
        }

        /// <summary>
        /// graphHost.Clear drops the old buttons together with linkElement, so linkElement is
        /// re-added first to stay under the new nodes.
        /// </summary>
        private void RebuildNodes()
        {
            buttons.Clear();
            centers.Clear();
            graphHost.Clear();
            graphHost.Add(linkElement);
            if (graph == null)
                return;

            foreach (ShipTreeGraph.Node node in graph.Nodes)
            {
                ShipDefinition ship = node.Ship;
                // The per-iteration local ship is captured, so each button selects its own node.
                Button button = new Button(() => Select(ship))
                {
                    focusable = false
                };
                button.AddToClassList("ui-button");
                button.AddToClassList("ship-tree__node");
                if (node.Depth == 0)
                    button.AddToClassList("ship-tree__node--starter");
                // Ignoring picking on the icon and the name label sends pointer events to the
                // Button itself. That lets HandlePanStart recognise node presses through
                // evt.target.
                Image icon = new Image
                {
                    sprite = ship.Icon,
                    scaleMode = ScaleMode.ScaleToFit,
                    pickingMode = PickingMode.Ignore
                };
                icon.AddToClassList("ship-tree__node-icon");
                button.Add(icon);
                Label name = new Label { pickingMode = PickingMode.Ignore };
                name.AddToClassList("ship-tree__node-name");
                button.Add(name);
                graphHost.Add(button);
                buttons.Add(ship, button);
                UpdateButton(ship, button);
            }

            LayoutNodes();
        }

        private void UpdateButton(ShipDefinition ship, Button button)
        {
            // Q<Label> finds the name label added in RebuildNodes, since the icon is an Image, not
            // a Label.
            string name = text.ResolveContent(ship.StableId + ".name");
            button.Q<Label>().text = name;
            button.tooltip = name;
            button.EnableInClassList("is-current", ship == current);
            button.EnableInClassList("is-selected", ship == selected);
        }

        private void Select(ShipDefinition ship)
        {
            selected = ship;
            RefreshSelection();
        }

        /// <summary>
        /// Neighbors are ships sharing an edge with the selection in either direction. For example,
        /// with edges A→B and B→C and B selected, both A and C get is-linked.
        /// </summary>
        private void RefreshSelection()
        {
            HashSet<ShipDefinition> neighbors = new HashSet<ShipDefinition>();
            if (graph != null && selected != null)
            {
                foreach (ShipTreeGraph.Edge edge in graph.Edges)
                {
                    if (edge.From == selected)
                        neighbors.Add(edge.To);
                    if (edge.To == selected)
                        neighbors.Add(edge.From);
                }
            }

            foreach (KeyValuePair<ShipDefinition, Button> entry in buttons)
            {
                entry.Value.EnableInClassList("is-current", entry.Key == current);
                entry.Value.EnableInClassList("is-selected", entry.Key == selected);
                entry.Value.EnableInClassList("is-linked", neighbors.Contains(entry.Key));
            }

            // Links are rebuilt before the details so that edges touching the new selection are
            // highlighted even when nothing is selected.
            UpdateLinks();

            if (selected == null)
            {
                detailsIcon.sprite = null;
                detailsName.text = string.Empty;
                detailsState.text = string.Empty;
                detailsDescription.text = string.Empty;
                detailsSummary.text = string.Empty;
                detailsStats.text = string.Empty;
                detailsWeapons.text = string.Empty;
                return;
            }

            detailsIcon.sprite = selected.Icon;
            detailsName.text = text.ResolveContent(selected.StableId + ".name");
            detailsDescription.text = text.ResolveContent(selected.StableId + ".description");
            detailsSummary.text = ShipUpgradePresentationBuilder.BuildCompactCombatStats(selected, text, null);
            detailsStats.text = ShipUpgradePresentationBuilder.BuildBaseStats(selected, text);
            detailsWeapons.text = ShipUpgradePresentationBuilder.BuildLoadout(selected, text);

            // A non-current ship at depth d > 0 shows the level found at ShipUpgradeLevels[d - 1];
            // for example, depth 2 reads entry 1. Depth 0 ships, or depths beyond the list, get
            // empty text.
            if (selected == current)
                detailsState.text = text.Resolve(UiTextKey.ShipCurrentTitle);
            else if (catalog != null && catalog.TryGetShipDepth(selected, out int depth) &&
                     depth > 0 && catalog.LevelProgression != null &&
                     depth - 1 < catalog.LevelProgression.ShipUpgradeLevels.Count)
                detailsState.text = text.Resolve(UiTextKey.ShipNextSelectionLevelFormat,
                    catalog.LevelProgression.ShipUpgradeLevels[depth - 1]);
            else
                detailsState.text = string.Empty;
        }

        private void HandleGeometryChanged(GeometryChangedEvent _) => LayoutNodes();

        /// <summary>
        /// Only the primary button on empty space starts a pan, so node clicks still reach their
        /// buttons. Capturing the pointer keeps move events arriving when it leaves the host.
        /// </summary>
        private void HandlePanStart(PointerDownEvent evt)
        {
            if (evt.button != 0 || evt.target is Button)
                return;
            panningPointer = evt.pointerId;
            panStartPosition = new Vector2(evt.position.x, evt.position.y);
            panStartOffset = graphScroll.scrollOffset;
            PointerCaptureHelper.CapturePointer(graphHost, evt.pointerId);
        }

        private void HandlePanMove(PointerMoveEvent evt)
        {
            if (evt.pointerId != panningPointer)
                return;
            Vector2 position = new Vector2(evt.position.x, evt.position.y);
            // The offset moves opposite to the pointer so the content follows the drag. For
            // example, a start offset of (200,100) and a pointer moving from (500,300) to
            // (530,280) give (170,120).
            graphScroll.scrollOffset = panStartOffset + panStartPosition - position;
        }

        private void HandlePanEnd(PointerUpEvent evt)
        {
            if (evt.pointerId != panningPointer)
                return;
            panningPointer = -1;
            PointerCaptureHelper.ReleasePointer(graphHost, evt.pointerId);
        }

        /// <summary>
        /// Capture is already gone here, so the pan state is reset without calling release.
        /// </summary>
        private void HandlePanCaptureLost(PointerCaptureOutEvent _) => panningPointer = -1;

        /// <summary>
        /// Counts nodes per depth, sizes the host to fit the rings, then places nodes ring by ring
        /// from the center outward, because deeper rings take their angles from parents already
        /// placed.
        /// </summary>
        private void LayoutNodes()
        {
            if (graph == null || graph.Nodes.Count == 0)
                return;
            int maxDepth = 0;
            Dictionary<int, int> ringCounts = new Dictionary<int, int>();
            foreach (ShipTreeGraph.Node node in graph.Nodes)
            {
                ringCounts.TryGetValue(node.Depth, out int count);
                ringCounts[node.Depth] = count + 1;
                maxDepth = Mathf.Max(maxDepth, node.Depth);
            }

            // Each ring d > 0 holding n nodes needs an outer radius of n·170/2π·maxDepth/d, so
            // that its own circumference fits n arc lengths. For example, with maxDepth 2 and 8
            // nodes at depth 1, that gives about 433, which beats the 165·2 = 330 baseline.
            float requiredRadius = 165f * maxDepth;
            foreach (KeyValuePair<int, int> ring in ringCounts)
            {
                if (ring.Key > 0)
                    requiredRadius = Mathf.Max(requiredRadius,
                        ring.Value * NodeArcLength / (Mathf.PI * 2f) * maxDepth / ring.Key);
            }

            // nodeHalfReach is 128/2 + 20 = 84, so a required radius of 433 gives a diameter of
            // 1034, never less than 600.
            float nodeHalfReach = Mathf.Max(NodeWidth, NodeHeight) * 0.5f + NodeOuterMargin;
            float treeDiameter = Mathf.Max(600f, (requiredRadius + nodeHalfReach) * 2f);
            // The content is at least as large as the viewport, so small trees still sit in the
            // middle of the visible area.
            float contentWidth = Mathf.Max(graphViewport.contentRect.width, treeDiameter);
            float contentHeight = Mathf.Max(graphViewport.contentRect.height, treeDiameter);
            if (!Mathf.Approximately(graphHost.resolvedStyle.width, contentWidth))
                graphHost.style.width = contentWidth;
            if (!Mathf.Approximately(graphHost.resolvedStyle.height, contentHeight))
                graphHost.style.height = contentHeight;

            // contentRect reflects the last resolved layout, so a size just written above takes
            // effect on the geometry-changed pass that follows. A zero size means no layout has
            // happened yet.
            float width = graphHost.contentRect.width;
            float height = graphHost.contentRect.height;
            if (width <= 0f || height <= 0f)
                return;

            // Keeps every outer button plus margin inside the host. For a 1034-square host,
            // min(517-54-20, 517-64-20) = 433, which matches the required radius.
            graphRadius = Mathf.Max(
                0f,
                Mathf.Min(width * 0.5f - 54f - NodeOuterMargin, height * 0.5f - 64f - NodeOuterMargin));
            graphCenter = new Vector2(width * 0.5f, height * 0.5f);
            graphDepth = maxDepth;
            Dictionary<int, List<ShipDefinition>> rings = new Dictionary<int, List<ShipDefinition>>();
            // Records each ship's position in graph.Nodes so that equal preferred angles sort in a
            // fixed order.
            Dictionary<ShipDefinition, int> originalOrder = new Dictionary<ShipDefinition, int>();
            centers.Clear();
            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                ShipTreeGraph.Node node = graph.Nodes[i];
                if (!rings.TryGetValue(node.Depth, out List<ShipDefinition> ring))
                    rings[node.Depth] = ring = new List<ShipDefinition>();
                ring.Add(node.Ship);
                originalOrder[node.Ship] = i;
            }

            // Maps each child to every ship with an edge into it. These parents set where the
            // child prefers to sit on its ring.
            Dictionary<ShipDefinition, List<ShipDefinition>> parents = new Dictionary<ShipDefinition, List<ShipDefinition>>();
            foreach (ShipTreeGraph.Edge edge in graph.Edges)
            {
                if (!parents.TryGetValue(edge.To, out List<ShipDefinition> edgeParents))
                    parents[edge.To] = edgeParents = new List<ShipDefinition>();
                edgeParents.Add(edge.From);
            }

            Dictionary<ShipDefinition, float> angles = new Dictionary<ShipDefinition, float>();
            for (int depth = 0; depth <= maxDepth; depth++)
            {
                if (!rings.TryGetValue(depth, out List<ShipDefinition> ring))
                    continue;
                // Rings deeper than 1 are ordered by their parents' directions and then spread so
                // neighbours stay at least the minimum angle apart.
                if (depth > 1)
                {
                    Dictionary<ShipDefinition, float> preferred = new Dictionary<ShipDefinition, float>();
                    for (int i = 0; i < ring.Count; i++)
                        preferred[ring[i]] = PreferredAngle(ring[i], parents, angles, -Mathf.PI * 0.5f + Mathf.PI * 2f * i / ring.Count);
                    // SpreadRingAngles expects the ring sorted by ascending preferred angle, and
                    // it reorders this same list in place so that ring[i] matches ringAngles[i].
                    ring.Sort((a, b) =>
                    {
                        int result = preferred[a].CompareTo(preferred[b]);
                        return result == 0 ? originalOrder[a].CompareTo(originalOrder[b]) : result;
                    });
                    float ringRadius = graphRadius * depth / maxDepth;
                    float[] ringAngles = SpreadRingAngles(ring, preferred, ringRadius);
                    for (int i = 0; i < ring.Count; i++)
                        angles[ring[i]] = ringAngles[i] - Mathf.PI * 0.5f;
                }

                for (int index = 0; index < ring.Count; index++)
                {
                    ShipDefinition ship = ring[index];
                    // Depth 0 sits at the center. Depth 1 is spaced evenly from the top (y grows
                    // downward), so four nodes land at top, right, bottom and left.
                    float angle = depth > 1 ? angles[ship] : depth == 0 ? 0f : -Mathf.PI * 0.5f + Mathf.PI * 2f * index / ring.Count;
                    // Storing the angle lets the next depth read its parents' angles in
                    // PreferredAngle.
                    angles[ship] = angle;
                    // When maxDepth is 0 only the center ring exists, so the radius is forced to 0
                    // to avoid dividing by zero.
                    float radius = maxDepth == 0 ? 0f : graphRadius * depth / maxDepth;
                    Vector2 center = graphCenter + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
                    centers[ship] = center;
                    VisualElement button = buttons[ship];
                    button.style.left = center.x - 54f;
                    button.style.top = center.y - 64f;
                }
            }

            UpdateLinks();
            if (centerOnNextLayout && graphViewport.contentRect.width > 0f && graphViewport.contentRect.height > 0f)
            {
                centerOnNextLayout = false;
                // Scheduling defers centering until the host's new size has resolved. The callback
                // does nothing if the panel was disposed or hidden in the meantime.
                graphScroll.schedule.Execute(() =>
                {
                    if (disposed || !IsVisible)
                        return;
                    // Centers the content in the viewport. For example, a 1034 host in an 800
                    // viewport scrolls to 117, and a smaller host scrolls to 0.
                    graphScroll.scrollOffset = new Vector2(
                        Mathf.Max(0f, (graphHost.resolvedStyle.width - graphViewport.contentRect.width) * 0.5f),
                        Mathf.Max(0f, (graphHost.resolvedStyle.height - graphViewport.contentRect.height) * 0.5f));
                });
            }
        }

        /// <summary>
        /// Returns the circular mean of the parents' directions, shifted so the top is 0 and
        /// wrapped into [0, 2π). Parents at 0 and π/2 sum to (1,1), giving 3π/4. Parents not yet
        /// placed are skipped.
        /// </summary>
        private static float PreferredAngle(ShipDefinition ship, Dictionary<ShipDefinition, List<ShipDefinition>> parents,
            Dictionary<ShipDefinition, float> angles, float fallback)
        {
            if (!parents.TryGetValue(ship, out List<ShipDefinition> edgeParents))
                return Mathf.Repeat(fallback + Mathf.PI * 0.5f, Mathf.PI * 2f);

            Vector2 sum = Vector2.zero;
            foreach (ShipDefinition parent in edgeParents)
            {
                if (angles.TryGetValue(parent, out float parentAngle))
                    sum += new Vector2(Mathf.Cos(parentAngle), Mathf.Sin(parentAngle));
            }

            // A node may have no previous ring or may cancel out vectorially.
            // Keep the deterministic fallback instead of inventing an angle.
            if (sum.sqrMagnitude < 0.001f)
                return Mathf.Repeat(fallback + Mathf.PI * 0.5f, Mathf.PI * 2f);
            return Mathf.Repeat(Mathf.Atan2(sum.y, sum.x) + Mathf.PI * 0.5f, Mathf.PI * 2f);
        }

        /// <summary>
        /// Spaces a sorted ring so adjacent angles differ by at least minimumAngle, keeping each
        /// angle as close to its preference as that allows. The ring list is reordered to match the
        /// returned angles.
        /// </summary>
        private static float[] SpreadRingAngles(List<ShipDefinition> ring, Dictionary<ShipDefinition, float> preferred, float radius)
        {
            int count = ring.Count;
            float tau = Mathf.PI * 2f;
            // The step never exceeds an even share of the circle, and it shrinks as the ring
            // radius grows because NodeArcLength is turned into an angle.
            float minimumAngle = Mathf.Min(tau / count, NodeArcLength / Mathf.Max(1f, radius));
            int start = 0;
            float largestGap = -1f;
            for (int i = 0; i < count; i++)
            {
                // Gaps wrap from the last angle to the first plus 2π. Starting just after the
                // widest gap puts the cut in the emptiest part of the circle. For example, {0.2,
                // 0.5, 4.0} gives gaps 0.3, 3.5 and about 2.48, so the order becomes 4.0, 0.2+2π,
                // 0.5+2π.
                float gap = (i + 1 < count ? preferred[ring[i + 1]] : preferred[ring[0]] + tau) - preferred[ring[i]];
                if (gap <= largestGap)
                    continue;
                largestGap = gap;
                start = (i + 1) % count;
            }

            ShipDefinition[] orderedRing = new ShipDefinition[count];
            float[] orderedPreferred = new float[count];
            for (int i = 0; i < count; i++)
            {
                int source = (start + i) % count;
                orderedRing[i] = ring[source];
                // Entries moved past the cut get 2π added so the sequence keeps increasing.
                orderedPreferred[i] = preferred[orderedRing[i]] + (source < start ? tau : 0f);
            }

            ring.Clear();
            ring.AddRange(orderedRing);
            List<AngleBlock> blocks = new List<AngleBlock>(count);
            for (int i = 0; i < count; i++)
            {
                // Subtracting i·minimumAngle turns the spacing rule into a non-decreasing rule.
                // Adjacent blocks whose means drop are merged into their weighted mean (pool
                // adjacent violators).
                blocks.Add(new AngleBlock(i, 1, orderedPreferred[i] - i * minimumAngle));
                while (blocks.Count > 1 && blocks[blocks.Count - 2].Mean > blocks[blocks.Count - 1].Mean)
                {
                    AngleBlock right = blocks[blocks.Count - 1];
                    AngleBlock left = blocks[blocks.Count - 2];
                    blocks.RemoveAt(blocks.Count - 1);
                    blocks[blocks.Count - 1] = new AngleBlock(left.Start, left.Count + right.Count,
                        (left.Mean * left.Count + right.Mean * right.Count) / (left.Count + right.Count));
                }
            }

            float[] result = new float[count];
            foreach (AngleBlock block in blocks)
            {
                for (int offset = 0; offset < block.Count; offset++)
                    result[block.Start + offset] = block.Mean + (block.Start + offset) * minimumAngle;
            }

            // If the spread wrapped around and crowded the first node, the angles fall back to an
            // even 2π/n spacing centered on the mean preference.
            if (result[0] + tau - result[count - 1] < minimumAngle - 0.001f)
            {
                float mean = 0f;
                foreach (float preferredAngle in orderedPreferred)
                    mean += preferredAngle;
                mean /= count;
                float step = tau / count;
                for (int i = 0; i < count; i++)
                    result[i] = mean + (i - (count - 1) * 0.5f) * step;
            }

            return result;
        }

        /// <summary>
        /// A run of consecutive ordered positions sharing one fitted offset mean.
        /// </summary>
        private readonly struct AngleBlock
        {
            public readonly int Start;
            public readonly int Count;
            public readonly float Mean;

            public AngleBlock(int start, int count, float mean)
            {
                Start = start;
                Count = count;
                Mean = mean;
            }
        }

        /// <summary>
        /// Links need centers from a layout. Edges whose endpoints have no center are skipped, and
        /// edges touching the selection are flagged.
        /// </summary>
        private void UpdateLinks()
        {
            if (graph == null || centers.Count == 0)
                return;
            links.Clear();
            foreach (ShipTreeGraph.Edge edge in graph.Edges)
            {
                if (centers.TryGetValue(edge.From, out Vector2 from) && centers.TryGetValue(edge.To, out Vector2 to))
                    links.Add(new ShipTreeLinksElement.Link(from, to, edge.From == selected || edge.To == selected));
            }

            linkElement.SetLinks(links, graphCenter, graphRadius, graphDepth);
        }

        private void RaiseClose() => CloseRequested?.Invoke();

        /// <summary>
        /// Idempotent. The disposed flag also stops a pending centering callback, and the elements
        /// are left in graphHost.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            close.clicked -= RaiseClose;
            graphHost.UnregisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
            graphHost.UnregisterCallback<PointerDownEvent>(HandlePanStart);
            graphHost.UnregisterCallback<PointerMoveEvent>(HandlePanMove);
            graphHost.UnregisterCallback<PointerUpEvent>(HandlePanEnd);
            graphHost.UnregisterCallback<PointerCaptureOutEvent>(HandlePanCaptureLost);
            graphViewport.UnregisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
            buttons.Clear();
            links.Clear();
        }
    }
}
