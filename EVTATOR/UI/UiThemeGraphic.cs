using UnityEngine;
using UnityEngine.UI;

namespace EVTATOR.UI
{
    /// <summary>Окрашивает конкретный Unity UI Graphic ресурсом выбранной темы без дочерних процедурных графов.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Graphic))]
    public sealed class UiThemeGraphic : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Семантическое назначение цвета этого графического элемента.")]
        private UiColorToken token = UiColorToken.Surface;

        [SerializeField]
        [Tooltip("Графический компонент, окрашиваемый темой. Если не задан, используется Graphic на этом объекте.")]
        private Graphic target;

        /// <summary>Текущий семантический цвет элемента.</summary>
        public UiColorToken Token
        {
            get { return token; }
            set { token = value; }
        }

        /// <summary>Применяет цвет из theme к Unity UI Graphic. Вызывать после назначения отступов и компоновки.</summary>
        /// <param name="theme">Единый UiTheme; null безопасно оставляет цвет без изменений.</param>
        public void ApplyTheme(UiThemeDefinition theme)
        {
            if (theme == null)
            {
                return;
            }

            // The target is resolved lazily, so the component works even when Reset never ran, for
            // example after AddComponent at runtime.
            if (target == null)
            {
                target = GetComponent<Graphic>();
            }

            // If no Graphic is found, the call does nothing and leaves the colour untouched.
            if (target != null)
            {
                target.color = theme.ResolveColor(token);
            }
        }

        /// <summary>
        /// Reset runs in the editor when the component is added or reset. It pre-fills target so
        /// the inspector shows the bound Graphic.
        /// </summary>
        private void Reset()
        {
            target = GetComponent<Graphic>();
        }
    }
}
