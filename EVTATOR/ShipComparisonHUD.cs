/*
 * Holds two read-only value snapshots for ship attribute rows, and a short sprite flash that
 * grows, fades out and destroys its GameObject. The snapshot constructors turn null strings into
 * empty strings, so UI code can bind the values without null checks. The flash reads its starting
 * scale and color from its renderer in Awake and interpolates from them on every frame.
 */
using TMPro;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR
{
    /// <summary>
    /// Короткий immutable снимок для UITK; UI не обращается к Entities API.
    /// </summary>
    public readonly struct ShipAttributeComparisonPresentation
    {
        public ShipAttributeComparisonPresentation(
            string currentValue,
            string candidateValue,
            float currentProgress,
            float candidateProgress)
        {
            CurrentValue = currentValue ?? string.Empty;
            CandidateValue = candidateValue ?? string.Empty;
            CurrentProgress = currentProgress;
            CandidateProgress = candidateProgress;
        }

        public string CurrentValue { get; }
        public string CandidateValue { get; }
        public float CurrentProgress { get; }
        public float CandidateProgress { get; }
    }

    /// <summary>One attribute row: a metric and its formatted value.</summary>
    public readonly struct ShipAttributePresentation
    {
        public ShipAttributePresentation(float metric, string value)
        {
            Metric = metric;
            Value = value ?? string.Empty;
        }

        public float Metric { get; }
        public string Value { get; }
    }

    /// <summary>
    /// Малый короткий effect вспышки, который удаляет себя по завершении.
    /// </summary>
    public sealed class ShipCriticalFlashView : MonoBehaviour
    {
        [Tooltip("SpriteRenderer малой вспышки; исходные цвет и scale берутся из prefab.")]
        [SerializeField] private SpriteRenderer flash;
        [Min(0.01f)]
        [Tooltip("Продолжительность малой вспышки до удаления prefab, секунды.")]
        [SerializeField] private float duration = 0.2f;
        [Min(1f)]
        [Tooltip("Множитель размера вспышки в конце её существования.")]
        [SerializeField] private float finalScale = 1.5f;

        private float elapsed;
        private Vector3 initialScale;
        private Color initialColor;

        /// <summary>
        /// The setters repeat the inspector minimums. Duration stays at least 0.01 s so elapsed /
        /// duration stays finite, and the end scale stays at least 1 so the flash only grows.
        /// </summary>
        public float DurationSeconds
        {
            get => duration;
            set => duration = Mathf.Max(0.01f, value);
        }

        public float FinalScaleMultiplier
        {
            get => finalScale;
            set => finalScale = Mathf.Max(1f, value);
        }

        private void Awake()
        {
            if (flash == null)
            {
                flash = GetComponentInChildren<SpriteRenderer>();
            }
            // Without a renderer the component disables itself, so Update never runs and this
            // script never destroys the object.
            if (flash == null)
            {
                enabled = false;
                return;
            }

            initialScale = flash.transform.localScale;
            initialColor = flash.color;
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            // Example with the defaults of 0.2 s and 1.5: after 0.1 s, t = 0.5, the scale is 1.25
            // times the initial scale and alpha is half the initial alpha. Once t reaches 1, the
            // fully faded frame is applied and the GameObject is destroyed.
            var t = Mathf.Clamp01(elapsed / duration);
            flash.transform.localScale = initialScale * Mathf.Lerp(1f, finalScale, t);
            var color = initialColor;
            color.a *= 1f - t;
            flash.color = color;
            if (t >= 1f)
            {
                Destroy(gameObject);
            }
        }
    }
}
