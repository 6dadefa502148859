/*
 * Drives one debris fragment's MeshRenderer from a cached Asset. Configure must run first: it
 * fetches and keeps the components, resets the timers, and sets textures, team color, surface
 * color and damage values through one MaterialPropertyBlock, leaving the shared material itself
 * unchanged. Each Update then rewrites only the surface color. Its alpha fades over the last 30%
 * of the lifetime, and after SetDestroyed(true) also over a 0.35 s fade; whichever of the two is
 * lower wins.
 */
using UnityEngine;

namespace EVTATOR
{
    public sealed class SpriteFragmentVisualView : MonoBehaviour
    {
        /// <summary>
        /// Shader property IDs are resolved once per type instead of by name on every set.
        /// </summary>
        private static readonly int MainTextureId = Shader.PropertyToID("_MainTex");
        private static readonly int TeamMaskTextureId =
            Shader.PropertyToID("_TeamMask");
        private static readonly int NormalTextureId = Shader.PropertyToID("_NormalMap");
        private static readonly int EmissionTextureId =
            Shader.PropertyToID("_EmissionMap");
        private static readonly int SurfaceColorId = Shader.PropertyToID("_Color");
        private static readonly int DamageAmountId =
            Shader.PropertyToID("_DamageAmount");
        private static readonly int DamagePatternSeedId =
            Shader.PropertyToID("_DamagePatternSeed");
        private static readonly int DamagePointCId =
            Shader.PropertyToID("_DamagePointC");

        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        private MaterialPropertyBlock propertyBlock;
        private Color surfaceColor;
        private float elapsed;
        private float lifetime;
        private float destroyedElapsed;
        private bool destroyed;

        public void Configure(
            SpriteFragmentVisualCache.Asset asset,
            Material material,
            Color teamColor,
            in DebrisVisual data)
        {
            // Components and the block are fetched or created only once, so Configure can run
            // again on the same object without new lookups or allocations.
            if (meshFilter == null)
            {
                meshFilter = GetComponent<MeshFilter>();
            }
            if (meshRenderer == null)
            {
                meshRenderer = GetComponent<MeshRenderer>();
            }
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
            }

            meshFilter.sharedMesh = asset.Mesh;
            meshRenderer.sharedMaterial = material;
            meshRenderer.sortingLayerID = asset.SortingLayerId;
            meshRenderer.sortingOrder = asset.SortingOrder;
            surfaceColor = asset.SurfaceColor;
            elapsed = 0f;
            // Floored at 0.1 s so the fade range in Update always has positive width.
            lifetime = Mathf.Max(0.1f, data.LifetimeSeconds);
            destroyedElapsed = 0f;
            destroyed = false;

            // Clearing removes textures from an earlier Configure, so an asset with no team mask,
            // normal or emission map doesn't inherit the previous one.
            propertyBlock.Clear();
            propertyBlock.SetTexture(MainTextureId, asset.Diffuse);
            if (asset.TeamMask != null)
            {
                propertyBlock.SetTexture(TeamMaskTextureId, asset.TeamMask);
            }
            if (asset.Normal != null)
            {
                propertyBlock.SetTexture(NormalTextureId, asset.Normal);
            }
            if (asset.Emission != null)
            {
                propertyBlock.SetTexture(EmissionTextureId, asset.Emission);
            }
            propertyBlock.SetColor(TeamSurfaceBinding.TeamColorPropertyId, teamColor);
            propertyBlock.SetColor(SurfaceColorId, surfaceColor);
            // Player debris is drawn fully damaged; all other debris is drawn undamaged.
            propertyBlock.SetFloat(
                DamageAmountId,
                data.SourceKind == DestructionTargetKind.Player ? 1f : 0f);
            // Maps the seed into 1..4095, e.g. seed 5000 gives 1 + 905 = 906.
            propertyBlock.SetFloat(
                DamagePatternSeedId,
                1f + (data.LayoutSeed % 4095u));
            propertyBlock.SetVector(DamagePointCId, Vector4.zero);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }

        /// <summary>
        /// Latches: only the first true starts the timer, later calls don't restart it, and false
        /// never clears it.
        /// </summary>
        public void SetDestroyed(bool value)
        {
            if (value && !destroyed)
            {
                destroyed = true;
                destroyedElapsed = 0f;
            }
        }

        private void Update()
        {
            // Does nothing until Configure has run, because the renderer and property block are
            // only assigned there.
            if (meshRenderer == null)
            {
                return;
            }

            elapsed += Time.deltaTime;
            // With a lifetime of 10 s the factor stays 1 until 7 s, then falls linearly to 0 at 10
            // s (0.5 at 8.5 s). InverseLerp clamps, so the factor stays 0 after that.
            float fade = elapsed <= lifetime * 0.7f
                ? 1f
                : 1f - Mathf.InverseLerp(lifetime * 0.7f, lifetime, elapsed);
            if (destroyed)
            {
                destroyedElapsed += Time.deltaTime;
                // After destruction the factor reaches 0 within 0.35 s, e.g. 0.5 at 0.175 s, and
                // never rises above the lifetime fade.
                fade = Mathf.Min(fade, 1f - Mathf.Clamp01(destroyedElapsed / 0.35f));
            }

            // Starts from the stored color every frame so the alpha scaling doesn't compound.
            Color color = surfaceColor;
            color.a *= fade;
            propertyBlock.SetColor(SurfaceColorId, color);
            meshRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
