using UnityEngine;
using UnityEngine.UI;

namespace EVTATOR.UI
{
    /// <summary>
    /// Legacy Unity UI binding к семантическому ключу. Текст не хранится в компоненте;
    /// resolver передаётся из UiLocalizationScope.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class UiLocalizedText : MonoBehaviour
    {
        [SerializeField, Tooltip("Текстовый компонент, значение которого берётся из каталога.")]
        Text label;
        [SerializeField, Tooltip("Семантический ключ отображаемой строки.")]
        UiTextKey key;

        /// <summary>
        /// Единственный setter Text.text в этом файле: вызывается при применении локализации,
        /// а не на каждом кадре.
        /// </summary>
        public void Apply(IUiTextResolver resolver)
        {
            // A missing resolver or unassigned label leaves the current text untouched.
            if (resolver != null && label != null)
            {
                label.text = resolver.Resolve(key);
            }
        }
    }
}
