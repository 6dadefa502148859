/*
 * Plays a one-shot shockwave on a sprite by feeding a 0..1 progress value to its material, then
 * hides the sprite and disables itself when done. A static list caps live waves at four: enabling
 * a fifth finishes the oldest first, and OnDisable removes each wave from the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVTATOR
{
    [RequireComponent(typeof(SpriteRenderer))]
    public sealed class ShipShockwaveView : MonoBehaviour
    {
        private const int MaximumWaves = 4;
        private static readonly int ProgressId = Shader.PropertyToID("_Progress");
        private static readonly List<ShipShockwaveView> Active = new List<ShipShockwaveView>(MaximumWaves);

        [SerializeField,
         Tooltip("SpriteRenderer с материалом ShipShockwave; остальные визуальные параметры редактируются в материале.")]
        private SpriteRenderer? waveRenderer;
        [SerializeField, Min(0.01f),
         Tooltip("Время прохождения волны от Progress 0 до 1, секунды.")]
        private float duration = 0.38f;

        private MaterialPropertyBlock? propertyBlock;
        private float elapsed;

        public float DurationSeconds
        {
            get => duration;
            // Kept at 0.01 s or more so Progress never divides by zero.
            set => duration = Mathf.Max(0.01f, value);
        }

        public float Progress
        {
            // For example, 0.19 s into a 0.38 s wave gives 0.5.
            get => Mathf.Clamp01(elapsed / duration);
            set
            {
                // Setting progress also moves elapsed, so Update continues from that point.
                elapsed = Mathf.Clamp01(value) * duration;
                ApplyProgress(Mathf.Clamp01(value));
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            Active.Clear();
        }

        private void Awake()
        {
            if (waveRenderer == null)
            {
                waveRenderer = GetComponent<SpriteRenderer>();
            }
            propertyBlock = new MaterialPropertyBlock();
        }

        private void OnEnable()
        {
            // Each enable restarts the wave from zero and shows the sprite again.
            elapsed = 0f;
            if (waveRenderer != null)
            {
                waveRenderer.enabled = true;
            }
            ApplyProgress(0f);
            // Finish disables the oldest wave, whose OnDisable removes it from Active before this
            // one is added.
            if (Active.Count == MaximumWaves)
            {
                Active[0].Finish();
            }
            Active.Add(this);
        }

        private void OnDisable()
        {
            Active.Remove(this);
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            float progress = Progress;
            ApplyProgress(progress);
            if (progress >= 1f)
            {
                Finish();
            }
        }

        private void Finish()
        {
            waveRenderer.enabled = false;
            enabled = false;
        }

        private void ApplyProgress(float progress)
        {
            if (waveRenderer == null || propertyBlock == null)
            {
                return;
            }

            // Reading the current block first keeps any other per-renderer values the sprite
            // already has.
            waveRenderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetFloat(ProgressId, progress);
            waveRenderer.SetPropertyBlock(propertyBlock);
        }
    }
}
