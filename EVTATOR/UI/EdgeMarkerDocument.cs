/*
 * Keeps a pool of edge markers in a UI Toolkit layer, one per integer slot, and shows or hides
 * them frame by frame. A caller brackets each frame with BeginFrame and EndFrame and calls Set in
 * between for every marker it wants shown. Set stamps the slot with the current frame number, and
 * EndFrame hides every marker not stamped this frame. Markers are created lazily and kept hidden
 * rather than removed, so slots are reused across frames. Screen and panel coordinates are
 * converted through the height of the hud element.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    public sealed class EdgeMarkerDocument
    {
        /// <summary>
        /// USS class that hides a marker's root; markers are never removed from the layer, only
        /// toggled with this class.
        /// </summary>
        const string HiddenClass = "is-hidden";

        readonly VisualElement hud;
        readonly VisualElement layer;
        readonly VisualElement bottomDock;
        /// <summary>
        /// Indexed by slot; it grows in Set to cover the highest slot requested and never shrinks.
        /// </summary>
        readonly List<Marker> markers = new List<Marker>(10);
        /// <summary>
        /// Current frame stamp; a marker counts as shown this frame only when its SeenFrame equals
        /// this value.
        /// </summary>
        uint frame;

        public EdgeMarkerDocument(
            VisualElement hud,
            VisualElement layer,
            VisualElement bottomDock)
        {
            this.hud = hud;
            this.layer = layer;
            this.bottomDock = bottomDock;
        }

        /// <summary>
        /// Space to keep clear at the bottom of the screen, in screen pixels: the bottom dock
        /// height plus 48 panel units, scaled by Screen.height over the hud height. With a 540-unit
        /// hud, a 1080-pixel screen and a 100-unit dock this gives 148 * 1080 / 540 = 296; before
        /// the hud has a height it returns 96.
        /// </summary>
        public float BottomInsetPixels
        {
            get
            {
                var panelHeight = hud.worldBound.height;
                if (panelHeight <= 0)
                {
                    return 96;
                }

                return (bottomDock.worldBound.height + 48f) * Screen.height / panelHeight;
            }
        }

        public void BeginFrame()
        {
            frame++;
        }

        public void EndFrame()
        {
            for (var index = 0; index < markers.Count; index++)
            {
                var marker = markers[index];
                // A marker not touched by Set since the last BeginFrame is hidden; the class check
                // avoids re-adding the class every frame.
                if (marker.SeenFrame != frame
                    && !marker.Root.ClassListContains(HiddenClass))
                {
                    marker.Root.AddToClassList(HiddenClass);
                }
            }
        }

        /// <summary>
        /// Hides every marker at once without touching frame stamps, so a later Set shows its slot
        /// again.
        /// </summary>
        public void Clear()
        {
            for (var index = 0; index < markers.Count; index++)
            {
                if (!markers[index].Root.ClassListContains(HiddenClass))
                {
                    markers[index].Root.AddToClassList(HiddenClass);
                }
            }
        }

        /// <summary>
        /// Shows the marker of a slot this frame at a screen position (pixels, origin bottom
        /// left), creating the slot's elements on first use. Name, kind and position are written
        /// only when they change.
        /// </summary>
        public void Set(int slot, EdgeMarkerKind kind, Vector2 screenPosition, FixedString64Bytes name, Color color)
        {
            if (slot < 0)
            {
                return;
            }

            // Creates any missing slots up to this one, so setting slot 5 on an empty pool creates
            // six hidden markers.
            while (markers.Count <= slot)
            {
                markers.Add(CreateMarker());
            }

            var marker = markers[slot];
            marker.SeenFrame = frame;
            // HasKind is needed because Kind starts at the enum's default value, which may equal
            // the requested kind before any class has been added.
            if (!marker.HasKind || marker.Kind != kind)
            {
                if (marker.HasKind)
                {
                    marker.Root.RemoveFromClassList(KindClass(marker.Kind));
                }

                marker.Root.AddToClassList(KindClass(kind));
                marker.Kind = kind;
                marker.HasKind = true;
            }

            if (!marker.CachedName.Equals(name))
            {
                marker.CachedName = name;
                marker.Name.text = name.ToString();
            }

            // Screen pixels are converted to panel units with the same scale BottomInsetPixels
            // uses the other way round; panel y grows downwards.
            var panelHeight = hud.worldBound.height;
            var scale = panelHeight > 0 && Screen.height > 0 ? panelHeight / Screen.height : 1f;
            // Example: hud height 540, Screen.height 1080, scale 0.5; screen point (200, 1000)
            // becomes panel point (100, 40). Without a laid-out hud the scale falls back to 1.
            var position = new Vector2(screenPosition.x * scale, (Screen.height - screenPosition.y) * scale);
            // Position starts as NaN, so the first call always writes left and top.
            if (marker.Position != position)
            {
                marker.Position = position;
                marker.Root.style.left = position.x;
                marker.Root.style.top = position.y;
            }

            // Colour is written on every call, unlike name, kind and position.
            marker.Icon.tintColor = color;
            marker.Name.style.color = color;
            if (marker.Root.ClassListContains(HiddenClass))
            {
                marker.Root.RemoveFromClassList(HiddenClass);
            }
        }

        static string KindClass(EdgeMarkerKind kind)
        {
            switch (kind)
            {
                case EdgeMarkerKind.OwnBase: return "hud-edge-marker--own-base";
                case EdgeMarkerKind.Friend: return "hud-edge-marker--friend";
                case EdgeMarkerKind.EnemyBase: return "hud-edge-marker--enemy-base";
                // Any kind other than the three listed maps to the own-ship class.
                default: return "hud-edge-marker--own-ship";
            }
        }

        Marker CreateMarker()
        {
            // Ignored picking keeps markers from becoming targets of pointer events; new markers
            // start hidden until Set reveals them.
            var root = new VisualElement { pickingMode = PickingMode.Ignore };
            root.AddToClassList("hud-edge-marker");
            root.AddToClassList(HiddenClass);

            var icon = new Image { pickingMode = PickingMode.Ignore };
            icon.AddToClassList("hud-edge-marker__icon");

            var name = new Label { pickingMode = PickingMode.Ignore };
            name.AddToClassList("hud-edge-marker__name");

            var warning = new Image { pickingMode = PickingMode.Ignore };
            warning.AddToClassList("hud-edge-marker__warning");

            root.Add(icon);
            root.Add(name);
            root.Add(warning);
            layer.Add(root);

            return new Marker(root, icon, name);
        }

        sealed class Marker
        {
            public readonly VisualElement Root;
            public readonly Image Icon;
            public readonly Label Name;
            public Vector2 Position = new Vector2(float.NaN, float.NaN);
            public FixedString64Bytes CachedName;
            public EdgeMarkerKind Kind;
            public uint SeenFrame;
            public bool HasKind;

            public Marker(VisualElement root, Image icon, Label name)
            {
                Root = root;
                Icon = icon;
                Name = name;
            }
        }
    }
}
