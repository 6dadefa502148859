/*
 * Fades a debris sprite over its lifetime, and faster once it is marked destroyed. Awake records
 * the authored colour, and Initialize resets the timers and picks a sprite variant. Update
 * combines the two fades and scales the authored alpha by the result.
 */
using UnityEngine;

namespace EVTATOR
{
    public sealed class DebrisVisualView : MonoBehaviour
    {
        [SerializeField, Tooltip("Варианты внешнего вида обломка; сетевой индекс выбирает один из них.")]
        private Sprite[] variants;
        [SerializeField, Range(0f, 1f), Tooltip("Доля времени жизни, после которой обломок начинает растворяться.")]
        private float fadeStartFraction = 0.7f;
        [SerializeField, Min(0.05f), Tooltip("Длительность растворения уничтоженного попаданием обломка, секунды.")]
        private float destroyedFadeSeconds = 0.35f;

        private SpriteRenderer spriteRenderer;
        private Color authoredColor;
        private float elapsed;
        private float lifetime;
        private float destroyedFadeElapsed;
        private bool destroyed;

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            authoredColor = spriteRenderer != null ? spriteRenderer.color : Color.white;
        }

        public void Initialize(float lifetimeSeconds, byte variant)
        {
            elapsed = 0f;
            // Floored at 0.1 s so the lifetime fraction never divides by zero.
            lifetime = Mathf.Max(0.1f, lifetimeSeconds);
            destroyedFadeElapsed = 0f;
            destroyed = false;
            if (spriteRenderer != null)
            {
                if (variants != null && variants.Length > 0)
                    spriteRenderer.sprite = variants[variant % variants.Length];
                spriteRenderer.color = authoredColor;
            }
        }

        public void SetDestroyed(bool value)
        {
            // Latches: false never clears it, and a repeated true does not restart the fade.
            if (!value || destroyed) return;
            destroyed = true;
            destroyedFadeElapsed = 0f;
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            if (spriteRenderer == null) return;
            float normalized = Mathf.Clamp01(elapsed / lifetime);
            // With fadeStartFraction 0.7 and 85% of the lifetime gone, InverseLerp gives 0.5, so
            // alpha is 0.5.
            float alpha = normalized <= fadeStartFraction
                ? 1f
                : 1f - Mathf.InverseLerp(fadeStartFraction, 1f, normalized);
            if (destroyed)
            {
                destroyedFadeElapsed += Time.deltaTime;
                // The lower of the two fades wins. With 0.35 s, alpha is at most 0.5 once 0.175 s
                // have passed since destruction.
                alpha = Mathf.Min(alpha, 1f - Mathf.Clamp01(
                    destroyedFadeElapsed / Mathf.Max(0.05f, destroyedFadeSeconds)));
            }
            Color color = authoredColor;
            color.a *= alpha;
            spriteRenderer.color = color;
        }
    }
}
