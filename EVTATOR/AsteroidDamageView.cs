/*
 * Drives a damage shader on an asteroid's sprite renderers. The constructor keeps only the child
 * renderers whose shared material has both damage properties. Bind sets the pattern seed and shows
 * zero damage. Update turns Health into a 0..1 damage value and writes it only when it changes.
 * All writes go through a MaterialPropertyBlock that the caller passes in, so the shared materials
 * themselves are not edited.
 */
using System;
using Unity.Transforms;
using UnityEngine;

namespace EVTATOR
{
    public sealed class AsteroidDamageView
    {
        private static readonly int DamageAmountId = Shader.PropertyToID("_DamageAmount");
        private static readonly int DamageSeedId = Shader.PropertyToID("_DamageSeed");

        private readonly SpriteRenderer[] renderers;
        private float seed;
        private float lastDamage = float.NaN;

        public AsteroidDamageView(GameObject visual)
        {
            // Inactive children are included. Accepted renderers are packed into the front of the
            // same array, and only that prefix is copied into the final array.
            var discoveredRenderers = visual.GetComponentsInChildren<SpriteRenderer>(true);
            var accepted = 0;
            for (var i = 0; i < discoveredRenderers.Length; i++)
            {
                var material = discoveredRenderers[i].sharedMaterial;
                if (material != null && material.HasProperty(DamageAmountId) && material.HasProperty(DamageSeedId))
                    discoveredRenderers[accepted++] = discoveredRenderers[i];
            }

            renderers = new SpriteRenderer[accepted];
            Array.Copy(discoveredRenderers, renderers, accepted);
        }

        /// <summary>
        /// Damage is 1 minus the clamped health ratio. For example, Current 25 and Maximum 100 give
        /// 0.75, and overheal gives 0. A Maximum of zero or less always gives 0, which also avoids
        /// dividing by zero.
        /// </summary>
        public static float DamageFromHealth(Health health) =>
            health.Maximum <= 0f ? 0f : 1f - Mathf.Clamp01(health.Current / health.Maximum);

        public void Bind(float patternSeed, MaterialPropertyBlock properties)
        {
            seed = patternSeed;
            // Seeding lastDamage with 0 means a following Update at full health does not rewrite
            // the block.
            lastDamage = 0f;
            Apply(0f, properties);
        }

        public void Update(Health health, MaterialPropertyBlock properties)
        {
            var damage = DamageFromHealth(health);
            if (Mathf.Approximately(damage, lastDamage))
                return;

            lastDamage = damage;
            Apply(damage, properties);
        }

        private void Apply(float damage, MaterialPropertyBlock properties)
        {
            for (var i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                if (renderer == null)
                    continue;

                // Reading the renderer's block first keeps its other per-renderer properties when
                // the shared block is reused across renderers.
                renderer.GetPropertyBlock(properties);
                properties.SetFloat(DamageAmountId, damage);
                properties.SetFloat(DamageSeedId, seed);
                renderer.SetPropertyBlock(properties);
            }
        }
    }
}
