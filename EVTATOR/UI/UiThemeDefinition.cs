/*
 * Holds one UI tree's shared font, base sprite, ten semantic colors and a five-step pixel spacing
 * scale as an editable ScriptableObject asset. Callers read the font, sprite and spacing through
 * read-only properties and ask ResolveColor for a color by UiColorToken. Only the Backdrop,
 * Surface and SurfaceElevated colors are tinted: their RGB is multiplied channel by channel by
 * largeSurfaceTone, while alpha stays that of the base color. The asset keeps no runtime state, so
 * the same token resolves to the same color until its serialized values change.
 */
using UnityEngine;

namespace EVTATOR.UI
{
    /// <summary>Единственный источник общих интерфейсных ресурсов, поверхностей и шкалы отступов для одного UI-дерева.</summary>
    [CreateAssetMenu(fileName = "UiTheme", menuName = "SE DOTS3/UI/Theme")]
    public sealed class UiThemeDefinition : ScriptableObject
    {
        [Header("Общие ресурсы")]
        [SerializeField]
        [Tooltip("Основной шрифт uGUI, централизованно назначаемый всем текстам внутри UiThemeScope.")]
        private Font font;

        [SerializeField]
        [Tooltip("Белый базовый sprite, окрашиваемый темой для поверхностей и линий.")]
        private Sprite baseSprite;

        [Header("Крупные поверхности")]
        [SerializeField]
        [Tooltip("Общий RGB-тон фона и крупных панелей. Альфа отдельных цветов сохраняется.")]
        private Color largeSurfaceTone = new Color(0.72f, 0.86f, 1f, 1f);

        [SerializeField]
        [Tooltip("Базовый цвет полноэкранной подложки до применения общего тона.")]
        private Color backdropColor = new Color(0.035f, 0.045f, 0.065f, 1f);

        [SerializeField]
        [Tooltip("Базовый цвет обычной крупной поверхности до применения общего тона.")]
        private Color surfaceColor = new Color(0.09f, 0.11f, 0.15f, 0.92f);

        [SerializeField]
        [Tooltip("Базовый цвет поднятой или модальной поверхности до применения общего тона.")]
        private Color surfaceElevatedColor = new Color(0.13f, 0.16f, 0.21f, 0.96f);

        /// <summary>
        /// Every color in this group is returned by ResolveColor exactly as stored, with no tone
        /// applied.
        /// </summary>
        [Header("Семантические цвета")]
        [SerializeField]
        [Tooltip("Цвет границ, разделителей и неактивных функциональных линий.")]
        private Color borderColor = new Color(0.43f, 0.55f, 0.66f, 0.72f);

        [SerializeField]
        [Tooltip("Основной цвет обязательного текста.")]
        private Color textPrimaryColor = new Color(0.90f, 0.94f, 0.97f, 1f);

        [SerializeField]
        [Tooltip("Цвет пояснений, placeholder и вторичного текста.")]
        private Color textSecondaryColor = new Color(0.58f, 0.67f, 0.74f, 1f);

        [SerializeField]
        [Tooltip("Основной функциональный акцент кнопок, фокуса и активного состояния.")]
        private Color accentColor = new Color(0.26f, 0.78f, 0.86f, 1f);

        [SerializeField]
        [Tooltip("Цвет подтверждённого или успешного состояния.")]
        private Color positiveColor = new Color(0.36f, 0.82f, 0.62f, 1f);

        [SerializeField]
        [Tooltip("Цвет предупреждения и состояния, требующего внимания.")]
        private Color warningColor = new Color(0.94f, 0.70f, 0.30f, 1f);

        [SerializeField]
        [Tooltip("Цвет ошибки, опасного или отклонённого действия.")]
        private Color negativeColor = new Color(0.92f, 0.37f, 0.40f, 1f);

        /// <summary>
        /// The Min attribute keeps inspector entries at zero or above, but nothing keeps the five
        /// steps in ascending order; 4 &lt; 8 &lt; 12 &lt; 20 &lt; 32 holds only for the defaults.
        /// </summary>
        [Header("Шкала отступов")]
        [SerializeField, Min(0f)]
        [Tooltip("Минимальный отступ в пикселях для плотных групп.")]
        private float spacingExtraSmall = 4f;

        [SerializeField, Min(0f)]
        [Tooltip("Малый отступ в пикселях между тесно связанными элементами.")]
        private float spacingSmall = 8f;

        [SerializeField, Min(0f)]
        [Tooltip("Основной отступ в пикселях внутри компонентов.")]
        private float spacingMedium = 12f;

        [SerializeField, Min(0f)]
        [Tooltip("Крупный отступ в пикселях между логическими группами.")]
        private float spacingLarge = 20f;

        [SerializeField, Min(0f)]
        [Tooltip("Максимальный системный отступ в пикселях для экранных полей.")]
        private float spacingExtraLarge = 32f;

        /// <summary>Общий шрифт UI.</summary>
        public Font Font { get { return font; } }

        /// <summary>Общий белый sprite UI.</summary>
        public Sprite BaseSprite { get { return baseSprite; } }

        /// <summary>Минимальный системный отступ.</summary>
        public float SpacingExtraSmall { get { return spacingExtraSmall; } }

        /// <summary>Малый системный отступ.</summary>
        public float SpacingSmall { get { return spacingSmall; } }

        /// <summary>Основной системный отступ.</summary>
        public float SpacingMedium { get { return spacingMedium; } }

        /// <summary>Крупный системный отступ.</summary>
        public float SpacingLarge { get { return spacingLarge; } }

        /// <summary>Максимальный системный отступ.</summary>
        public float SpacingExtraLarge { get { return spacingExtraLarge; } }

        /// <summary>Возвращает итоговый цвет с применением общего RGB-тона к крупным поверхностям.</summary>
        /// <param name="token">Семантический цвет.</param>
        /// <returns>Цвет, готовый к назначению compatible-Unity UI элементу.</returns>
        public Color ResolveColor(UiColorToken token)
        {
            Color baseColor;
            // Each listed token maps to exactly one serialized field; a new token needs a case
            // here or it falls through to white.
            switch (token)
            {
                case UiColorToken.Backdrop: baseColor = backdropColor; break;
                case UiColorToken.Surface: baseColor = surfaceColor; break;
                case UiColorToken.SurfaceElevated: baseColor = surfaceElevatedColor; break;
                case UiColorToken.Border: baseColor = borderColor; break;
                case UiColorToken.TextPrimary: baseColor = textPrimaryColor; break;
                case UiColorToken.TextSecondary: baseColor = textSecondaryColor; break;
                case UiColorToken.Accent: baseColor = accentColor; break;
                case UiColorToken.Positive: baseColor = positiveColor; break;
                case UiColorToken.Warning: baseColor = warningColor; break;
                case UiColorToken.Negative: baseColor = negativeColor; break;
                // An unlisted value, such as an integer cast to UiColorToken, yields opaque white,
                // and because IsLargeSurface rejects it, that white is returned untinted.
                default: baseColor = Color.white; break;
            }

            // Text, border, accent and state colors skip the tone, so their RGB and alpha come
            // back unchanged.
            if (!IsLargeSurface(token))
            {
                return baseColor;
            }

            // Example with the defaults: Surface (0.09, 0.11, 0.15, 0.92) times the tone (0.72,
            // 0.86, 1) gives (0.0648, 0.0946, 0.15, 0.92).
            return MultiplyRgb(baseColor, largeSurfaceTone);
        }

        /// <summary>
        /// Defines the set of tinted tokens; a new surface-type token must be added here as well as
        /// to the switch in ResolveColor.
        /// </summary>
        private static bool IsLargeSurface(UiColorToken token)
        {
            return token == UiColorToken.Backdrop
                || token == UiColorToken.Surface
                || token == UiColorToken.SurfaceElevated;
        }

        private static Color MultiplyRgb(Color source, Color tone)
        {
            // For channels in 0..1, each product is no brighter than the source channel; alpha is
            // taken from source, so a translucent panel keeps its transparency.
            return new Color(source.r * tone.r, source.g * tone.g, source.b * tone.b, source.a);
        }
    }
}
