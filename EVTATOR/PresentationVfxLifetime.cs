using System;
using UnityEngine;

namespace EVTATOR
{
    /// <summary>
    /// Краткоживущий presentation-VFX: спрайт затухает по альфе, после чего эффект возвращается в пул
    /// или уничтожается. Это не authoritative-механика и живет только на клиенте.
    /// </summary>
    public sealed class PresentationVfxLifetime : MonoBehaviour
    {
        [SerializeField, Min(0.01f), Tooltip("Время до удаления или возврата presentation-VFX в пул, секунды.")] private float lifetime = 0.35f;

        private SpriteRenderer spriteRenderer;
        private float elapsed;
        private Color initialColor;
        private Action returnToPool;

        public void ConfigurePoolReturn(Action callback) =>
            returnToPool = callback;

        /// <summary>
        /// Выключает все компоненты PresentationVfxLifetime в иерархии root (включая неактивные объекты),
        /// чтобы они не удалили и не вернули в пул свои объекты по истечении времени.
        /// </summary>
        public static void PreserveHierarchy(GameObject root)
        {
            if (root == null)
                return;

            // Disabling stops Update, so neither the pool return nor Destroy ever fires for these
            // objects.
            foreach (PresentationVfxLifetime vfx in root.GetComponentsInChildren<PresentationVfxLifetime>(true))
                vfx.enabled = false;
        }

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            // Captured once, so later releases from the pool restore the colour the sprite had on
            // first wake.
            initialColor = spriteRenderer != null ? spriteRenderer.color : Color.white;
        }

        private void OnEnable()
        {
            // При повторном выпуске из пула эффект начинается заново, а не продолжает прежнюю «прозрачность».
            elapsed = 0f;
            if (spriteRenderer != null)
                spriteRenderer.color = initialColor;
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            // Clamp keeps alpha from going negative when a large frame step overshoots lifetime;
            // lifetime 0.35 with elapsed 0.175 gives normalized 0.5.
            float normalized = Mathf.Clamp01(elapsed / lifetime);
            float remaining = 1f - normalized;

            if (spriteRenderer != null)
            {
                Color color = initialColor;
                // Alpha scales from the initial value, not to it: an initial alpha of 0.8 at half
                // time becomes 0.4.
                color.a *= remaining;
                spriteRenderer.color = color;
            }

            // Once the fade completes, this runs on every later frame until the object is disabled
            // or destroyed, so the pool callback must deactivate it.
            if (normalized >= 1f)
            {
                if (returnToPool != null)
                    returnToPool();
                else
                    Destroy(gameObject);
            }
        }
    }
}
