// Part of the Unity stand-in: PanelRenderer, the component that owns a panel and reports each UI reload (see README, stubs/).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Builds a panel from <see cref="visualTreeAsset"/> when enabled (or when the asset is set later)
    /// and calls the registered reload callbacks with the new root and a version that grows with each
    /// reload. A callback registered while a root exists is called at once. Without an asset no UI is
    /// loaded and no callback runs. Each Update ticks the panel (scheduler, geometry events, repaint)
    /// at Time.unscaledTime.
    /// </summary>
    public class PanelRenderer : MonoBehaviour
    {
        public delegate void VersionedUIReloadCallback(PanelRenderer panelRenderer, VisualElement rootElement, int version);

        private readonly List<VersionedUIReloadCallback> callbacks = new List<VersionedUIReloadCallback>();
        private int version;

        private VisualTreeAsset source;

        /// <summary>The UXML the panel is built from; changing it on a built panel reloads the UI.</summary>
        public VisualTreeAsset visualTreeAsset
        {
            get => source;
            set
            {
                if (source == value)
                    return;
                source = value;
                if (isActiveAndEnabled)
                    Reload();
            }
        }

        /// <summary>Stand-in: the panel, created on the first enable.</summary>
        public Panel panel { get; private set; }

        /// <summary>Stand-in: the root of the loaded UI (null until the first enable).</summary>
        public VisualElement rootVisualElement { get; private set; }

        public void RegisterUIReloadCallback(VersionedUIReloadCallback callback)
        {
            if (callback == null || callbacks.Contains(callback))
                return;
            callbacks.Add(callback);
            if (rootVisualElement != null)
                callback(this, rootVisualElement, version);
        }

        public void UnregisterUIReloadCallback(VersionedUIReloadCallback callback) => callbacks.Remove(callback);

        /// <summary>Stand-in: rebuilds the tree from visualTreeAsset, as a live reload does, and calls the callbacks.</summary>
        public void Reload()
        {
            panel ??= new Panel();
            rootVisualElement?.RemoveFromHierarchy();
            rootVisualElement = null;
            if (source == null)
                return;
            rootVisualElement = source.Instantiate();
            panel.visualTree.Add(rootVisualElement);
            version++;
            foreach (var callback in callbacks.ToArray())
                if (callbacks.Contains(callback))
                    callback(this, rootVisualElement, version);
        }

        private void OnEnable()
        {
            if (rootVisualElement == null)
                Reload();
        }

        private void Update()
        {
            panel?.Tick((long)(Time.unscaledTimeAsDouble * 1000.0));
        }
    }
}
