/*
 * Shows or hides every renderer under a root GameObject as one unit. The renderer list and each
 * renderer's enabled state are captured once at construction, including inactive children, and
 * showing again re-enables only renderers that were enabled at that time. Renderers added later
 * are not affected.
 */
using UnityEngine;

namespace EVTATOR
{
    public sealed class PresentationRendererVisibility
    {
        private readonly Renderer[] renderers;
        private readonly bool[] initialEnabledStates;
        /// <summary>
        /// Starts true to match renderers as found, so an initial SetVisible(true) is a no-op and
        /// the first SetVisible(false) hides them.
        /// </summary>
        private bool isVisible = true;

        public PresentationRendererVisibility(GameObject root)
        {
            renderers = root != null
                ? root.GetComponentsInChildren<Renderer>(true)
                : new Renderer[0];
            initialEnabledStates = new bool[renderers.Length];
            for (int index = 0; index < renderers.Length; index++)
            {
                // Null renderers are recorded as disabled so they never get re-enabled.
                initialEnabledStates[index] = renderers[index] != null && renderers[index].enabled;
            }
        }

        public void SetVisible(bool visible)
        {
            if (isVisible == visible)
            {
                return;
            }

            isVisible = visible;
            for (int index = 0; index < renderers.Length; index++)
            {
                Renderer renderer = renderers[index];
                // Renderers destroyed since construction are skipped.
                if (renderer != null)
                {
                    renderer.enabled = visible && initialEnabledStates[index];
                }
            }
        }
    }
}
