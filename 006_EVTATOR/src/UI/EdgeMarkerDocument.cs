using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    public sealed class EdgeMarkerDocument
    {
        const string HiddenClass = "is-hidden";

        readonly VisualElement hud;
        readonly VisualElement layer;
        readonly VisualElement bottomDock;
        readonly List<Marker> markers = new List<Marker>(10);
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
                if (marker.SeenFrame != frame
                    && !marker.Root.ClassListContains(HiddenClass))
                {
                    marker.Root.AddToClassList(HiddenClass);
                }
            }
        }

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

        Marker CreateMarker()
        {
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
