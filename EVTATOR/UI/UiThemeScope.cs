/*
 * Pushes the assigned theme into every descendant, inactive ones included, whenever the component
 * is enabled or ApplyTheme is called. UiThemeGraphic components get their token color,
 * UiGradientGraphic components get the elevated-surface and backdrop colors, and legacy Text
 * components get the theme font.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EVTATOR.UI
{
    /// <summary>Применяет одну UI-тему ко всем оформляемым элементам своей prefab-иерархии.</summary>
    [DisallowMultipleComponent]
    public sealed class UiThemeScope : MonoBehaviour
    {
        [SerializeField] [Tooltip("Единая тема, применяемая только внутри этой prefab-иерархии.")] private UiThemeDefinition theme;

        /// <summary>Тема, назначенная этому scope.</summary>
        public UiThemeDefinition Theme { get { return theme; } }

        /// <summary>Окрашивает графику, градиенты и тексты иерархии по текущей теме.</summary>
        public void ApplyTheme()
        {
            if (theme == null)
            {
                return;
            }

            foreach (UiThemeGraphic graphic in GetComponentsInChildren<UiThemeGraphic>(true))
            {
                graphic.ApplyTheme(theme);
            }

            foreach (UiGradientGraphic gradient in GetComponentsInChildren<UiGradientGraphic>(true))
            {
                // Gradients always run from the tinted SurfaceElevated color to the tinted
                // Backdrop color.
                gradient.SetColors(theme.ResolveColor(UiColorToken.SurfaceElevated), theme.ResolveColor(UiColorToken.Backdrop));
            }

            // Without a font, colors are still applied, but existing Text fonts stay as they are.
            if (theme.Font == null)
            {
                return;
            }

            foreach (Text text in GetComponentsInChildren<Text>(true))
            {
                text.font = theme.Font;
            }
        }

        private void OnEnable()
        {
            ApplyTheme();
        }
    }
}
