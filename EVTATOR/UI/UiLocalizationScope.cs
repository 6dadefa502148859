/*
 * Re-applies text to every UiLocalizedText under this object when it is enabled and whenever the
 * selected Unity locale changes, listening only while enabled. Resolve forwards a key and format
 * arguments to the same resolver for code that builds its own strings.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;

namespace EVTATOR.UI
{
    /// <summary>
    /// Область локализации оболочки: подписывается на смену Unity locale и обновляет
    /// вложенные UI text field.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class UiLocalizationScope : MonoBehaviour
    {
        public IUiTextResolver Resolver => UnityUiTextResolver.Instance;

        void OnEnable()
        {
            // Subscribing before Apply means no locale switch after this point is missed;
            // OnDisable removes the handler so a disabled scope stops updating.
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            Apply();
        }

        void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        public void Apply()
        {
            // Passing true includes inactive children, so hidden panels already show the current
            // language when opened.
            UiLocalizedText[] items = GetComponentsInChildren<UiLocalizedText>(true);
            for (int i = 0; i < items.Length; i++)
            {
                items[i].Apply(Resolver);
            }
        }

        public string Resolve(UiTextKey key, params object[] arguments)
        {
            return Resolver.Resolve(key, arguments);
        }

        void OnLocaleChanged(Locale locale)
        {
            Apply();
        }
    }
}
