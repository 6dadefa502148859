using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// The drawn beam of a continuous laser: an instance of the definition's beam prefab, coloured
    /// for the team, whose LineRenderer runs from the muzzle to the end point with the authored
    /// wobble and a scrolling texture. Used live by WeaponPresenter and by the replay player.
    /// </summary>
    public sealed class ContinuousLaserVfxView
    {
        static readonly int MainTexturePropertyId = Shader.PropertyToID("_MainTex");
        static readonly int MainTextureScaleOffsetPropertyId = Shader.PropertyToID("_MainTex_ST");

        readonly ContinuousLaserEffectDefinition effect;
        readonly GameObject instance;
        readonly LineRenderer line;
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        bool paused;
        float pausedTime;

        ContinuousLaserVfxView(ContinuousLaserEffectDefinition effect, GameObject instance, LineRenderer line)
        {
            this.effect = effect;
            this.instance = instance;
            this.line = line;
        }

        /// <summary>
        /// Null when there is no definition, no beam prefab or no LineRenderer in it.
        /// </summary>
        public static ContinuousLaserVfxView Create(ContinuousLaserEffectDefinition effect, TeamVisualPalette palette)
        {
            if (effect == null || effect.BeamVfxPrefab == null)
                return null;
            GameObject instance = Object.Instantiate(effect.BeamVfxPrefab);
            LineRenderer line = instance.GetComponentInChildren<LineRenderer>(true);
            if (line == null)
            {
                Object.Destroy(instance);
                return null;
            }

            line.useWorldSpace = true;
            line.positionCount = Mathf.Clamp(effect.VisualSegments, 2, 64);
            foreach (TeamVfxColorTarget target in instance.GetComponentsInChildren<TeamVfxColorTarget>(true))
                target.Apply(palette);
            return new ContinuousLaserVfxView(effect, instance, line);
        }

        public void Apply(PresentationReplayLaserSample sample, float timeSeconds)
        {
            Apply(sample.Start, sample.End, sample.IsFiring, sample.HasContact, timeSeconds);
        }

        /// <summary>
        /// Places the beam between start and end; a beam that is not firing is hidden. While
        /// paused, the wobble and texture stay where they were at the pause.
        /// </summary>
        public void Apply(Vector3 start, Vector3 end, bool isFiring, bool hasContact, float timeSeconds)
        {
            if (instance == null)
                return;
            SetActive(isFiring);
            if (!isFiring)
                return;

            float time = paused ? pausedTime : timeSeconds;
            if (!paused)
                pausedTime = timeSeconds;

            Vector3 along = end - start;
            float length = along.magnitude;
            Vector3 normal = length > 0.0001f ? new Vector3(-along.y, along.x, 0f) / length : Vector3.zero;
            int count = line.positionCount;
            for (int index = 0; index < count; index++)
            {
                float fraction = index / (float)(count - 1);
                // The wobble is zero at both ends, so the beam stays fixed to the muzzle and to the
                // contact point.
                float envelope = Mathf.Sin(fraction * Mathf.PI);
                float wave = Mathf.Sin((fraction * length * effect.VisualFrequency - time * effect.VisualScrollSpeed) *
                                       2f * Mathf.PI);
                line.SetPosition(index, start + along * fraction + normal * (effect.VisualAmplitude * envelope * wave));
            }

            if (effect.BeamTexture != null)
            {
                line.GetPropertyBlock(block);
                block.SetTexture(MainTexturePropertyId, effect.BeamTexture);
                float tiles = length * effect.BeamTextureTilesPerUnit;
                float offset = Mathf.Repeat(time * effect.BeamUvScrollSpeed, 1f);
                block.SetVector(MainTextureScaleOffsetPropertyId, new Vector4(tiles, 1f, offset, 0f));
                line.SetPropertyBlock(block);
            }
        }

        public void SetActive(bool active)
        {
            if (instance != null && instance.activeSelf != active)
                instance.SetActive(active);
        }

        public void SetPaused(bool isPaused)
        {
            paused = isPaused;
        }

        public void Destroy()
        {
            if (instance != null)
                Object.Destroy(instance);
        }
    }
}
