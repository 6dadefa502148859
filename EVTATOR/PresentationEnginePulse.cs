/*
 * Makes the sprite on this GameObject pulse by scaling its alpha between minimumAlpha and its
 * original alpha with a sine wave over game time; without a SpriteRenderer it does nothing.
 */
using UnityEngine;

namespace EVTATOR
{
    public sealed class PresentationEnginePulse : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float frequency = 7f;
        [SerializeField, Range(0f, 1f)] private float minimumAlpha = 0.55f;

        private SpriteRenderer spriteRenderer;
        private Color baseColor;

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            baseColor = spriteRenderer != null ? spriteRenderer.color : Color.white;
        }

        private void Update()
        {
            if (spriteRenderer == null)
            {
                return;
            }

            // Sine argument is in radians, so a frequency of 7 gives a period of about 0.9
            // seconds; wave runs from 0 to 1.
            float wave = 0.5f + 0.5f * Mathf.Sin(Time.time * frequency);
            float alpha = Mathf.Lerp(minimumAlpha, 1f, wave);
            Color color = baseColor;
            // Scales the alpha captured in Awake, so with base alpha 1 the default range is 0.55
            // to 1, and color changes made by others after Awake are overwritten every frame.
            color.a = color.a * alpha;
            spriteRenderer.color = color;
        }
    }
}
