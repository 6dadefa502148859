/*
 * Static helpers for asteroid visuals. One sets a visual's scale relative to its source prefab's
 * authored scale. The other writes a per-renderer emission minimum without discarding other
 * overrides on each renderer.
 */
using UnityEngine;

namespace EVTATOR
{
    /// <summary>Size and depth contract for interest-culled asteroid visuals.</summary>
    public static class AsteroidPresentation
    {
        private static readonly int EmissionPulseMinimum = Shader.PropertyToID("_EmissionPulseMinimum");

        public static void ApplyScale(GameObject visual, GameObject prefab, float multiplier)
        {
            // The prefab's scale is multiplied component-wise, e.g. prefab (2, 2, 1) with
            // multiplier 1.5 gives (3, 3, 1.5).
            visual.transform.localScale = prefab.transform.localScale * multiplier;
        }

        public static void ApplyEmission(GameObject visual, float minimum, MaterialPropertyBlock properties)
        {
            // The true argument includes inactive children, so renderers on disabled child objects
            // are configured too.
            foreach (SpriteRenderer renderer in visual.GetComponentsInChildren<SpriteRenderer>(true))
            {
                Material material = renderer.sharedMaterial;
                if (material == null || !material.HasProperty(EmissionPulseMinimum)) continue;
                // One block is shared across all renderers, so it is cleared and then reloaded
                // from this renderer before one value is changed. Other per-renderer overrides are
                // kept, and nothing leaks in from the previous renderer.
                properties.Clear();
                renderer.GetPropertyBlock(properties);
                properties.SetFloat(EmissionPulseMinimum, minimum);
                renderer.SetPropertyBlock(properties);
            }
        }
    }
}
