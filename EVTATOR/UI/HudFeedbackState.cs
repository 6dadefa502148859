/*
 * Holds HUD feedback tuning. A pure mapping turns hit points into a health bar fill, color token
 * and background alpha. An asset stores timing values for the resource gain and damage indicators,
 * and its getters clamp the rise and fade values to safe minimums.
 */
namespace EVTATOR.UI
{
    using UnityEngine;

    public readonly struct HealthHudPresentation
    {
        const float WarningThreshold = 0.5f;
        const float CriticalThreshold = 0.25f;

        HealthHudPresentation(float fillAmount, UiColorToken colorToken, float backgroundAlpha)
        {
            FillAmount = fillAmount;
            ColorToken = colorToken;
            BackgroundAlpha = backgroundAlpha;
        }

        public float FillAmount { get; }
        public UiColorToken ColorToken { get; }
        public float BackgroundAlpha { get; }

        /// <summary>
        /// Fill is current divided by maximum, clamped to 0..1; a zero or negative maximum gives an
        /// empty bar instead of dividing by zero. Example: 30 of 100 gives 0.3, which is above 0.25
        /// but not above 0.5, so it is Warning with background alpha 0.18. Exactly 0.25 already
        /// counts as Negative with 0.28, and 0.6 is Positive with 0.08.
        /// </summary>
        public static HealthHudPresentation Resolve(float current, float maximum)
        {
            float safeMaximum = Mathf.Max(0f, maximum);
            float fillAmount = safeMaximum > 0f ? Mathf.Clamp01(current / safeMaximum) : 0f;
            UiColorToken colorToken = fillAmount <= CriticalThreshold ? UiColorToken.Negative
                : fillAmount <= WarningThreshold ? UiColorToken.Warning
                : UiColorToken.Positive;
            float backgroundAlpha = colorToken == UiColorToken.Warning ? 0.18f
                : colorToken == UiColorToken.Negative ? 0.28f
                : 0.08f;
            return new HealthHudPresentation(fillAmount, colorToken, backgroundAlpha);
        }
    }

    // Настройка локальной UX-логики HUD: длительность удержания и плавного затухания в секундах.
    [CreateAssetMenu(fileName = "HudFeedback", menuName = "EVTATOR/UI/HUD Feedback")]
    public sealed class HudFeedbackDefinition : ScriptableObject
    {
        [SerializeField, Min(0f), Tooltip("Время полного показа накопленного прироста ресурсов после последнего начисления, в секундах.")]
        float resourceHoldSeconds = 3.15f;
        [SerializeField, Min(0.01f), Tooltip("Длительность короткого подъёма индикатора ресурсов при начислении, в секундах.")]
        float resourceRiseSeconds = 0.22f;
        [SerializeField, Min(0f), Tooltip("Расстояние подъёма индикатора ресурсов при появлении, в пикселях.")]
        float resourceRisePixels = 5f;
        [SerializeField, Min(0f), Tooltip("Время полного показа красного участка после последнего повреждения, в секундах.")]
        float damageHoldSeconds = 1.2f;
        [SerializeField, Min(0.01f), Tooltip("Длительность плавного затухания обоих индикаторов, в секундах.")]
        float fadeSeconds = 0.35f;

        /// <summary>
        /// Hold times are returned as stored. Rise and fade durations are clamped again in code, so
        /// they stay at least 0.01 seconds even if the serialized value sits below the inspector
        /// minimum.
        /// </summary>
        public float ResourceHoldSeconds => resourceHoldSeconds;
        public float ResourceRiseSeconds => Mathf.Max(0.01f, resourceRiseSeconds);
        public float ResourceRisePixels => Mathf.Max(0f, resourceRisePixels);
        public float DamageHoldSeconds => damageHoldSeconds;
        public float FadeSeconds => Mathf.Max(0.01f, fadeSeconds);
    }
}
