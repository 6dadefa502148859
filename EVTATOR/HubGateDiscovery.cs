/*
 * Keeps a gate label hidden until the player ship comes within the definition's discovery
 * distance, checking every frame. The label text is filled from a localization key on enable and
 * again whenever the selected locale changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using EVTATOR.UI;

namespace EVTATOR
{
    /// <summary>Скрывает подпись кольца ворот и показывает её, когда локальный корабль оказался рядом.</summary>
    [DisallowMultipleComponent]
    public sealed class HubGateDiscovery : MonoBehaviour
    {
        const string ContentKey = "hub.relay_gate_01.status";
        [SerializeField, Tooltip("Transform локального корабля, расстояние до которого открывает подпись.")]
        Transform playerShip;
        [SerializeField, Tooltip("World-space текст подписи кольца; runtime заменяет preview локализованной строкой.")]
        TMP_Text label;
        [SerializeField, Tooltip("Параметры дистанции обнаружения кольца.")]
        ClientStartHubDefinition definition;

        void OnEnable()
        {
            // This subscription is paired with the unsubscribe in OnDisable, so a disabled
            // component does not keep receiving locale events.
            LocalizationSettings.SelectedLocaleChanged += HandleLocaleChanged;
            RefreshText();
            UpdateVisibility();
        }
        void OnDisable() { LocalizationSettings.SelectedLocaleChanged -= HandleLocaleChanged; }
        void Update() { UpdateVisibility(); }

        void UpdateVisibility()
        {
            if (label == null) return;
            // The distance uses only X and Y because both positions are converted to Vector2. A
            // missing ship or definition keeps the label hidden.
            var discovered = playerShip != null && definition != null &&
                Vector2.Distance(playerShip.position, transform.position) <= definition.GateDiscoveryDistance;
            // SetActive is called only when the state actually changes.
            if (label.gameObject.activeSelf != discovered) label.gameObject.SetActive(discovered);
        }

        void HandleLocaleChanged(UnityEngine.Localization.Locale locale) { RefreshText(); }
        void RefreshText()
        {
            if (label != null) label.text = UnityUiTextResolver.Instance.ResolveContent(ContentKey);
        }
    }
}
