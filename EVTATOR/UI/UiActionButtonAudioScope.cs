using UnityEngine;

namespace EVTATOR.UI
{
    /// <summary>
    /// Границы дочернего дерева с очень похожими кнопками. Дополнительного звука или состояния
    /// канал не создаёт: компонент лишь связывает вложенные кнопки с общим AudioDirector сцены.
    /// </summary>
    public sealed class UiActionButtonAudioScope : MonoBehaviour
    {
        [SerializeField, Tooltip("Общий клиентский AudioDirector, воспроизводящий UI cue через группу UI микшера.")]
        AudioDirector audioDirector;

        public AudioDirector AudioDirector => audioDirector;

        /// <summary>
        /// Called from both Awake and OnEnable; Install skips buttons that already have the
        /// component, so the second pass only rebinds.
        /// </summary>
        void Awake()
        {
            RefreshBindings();
        }

        void OnEnable()
        {
            RefreshBindings();
        }

        /// <summary>
        /// Добавляет новые дочерние кнопки в ту же группу. Существующие bindings повторно не
        /// добавляются; компонент не имеет gameplay состояния и безопасен при повторном входе.
        /// </summary>
        public void RefreshBindings()
        {
            // Without a director nothing is installed, so buttons under this scope stay silent
            // until it is assigned and RefreshBindings runs again.
            if (audioDirector == null)
            {
                Debug.LogError($"{nameof(UiActionButtonAudioScope)} requires an AudioDirector.", this);
                return;
            }

            UiActionButtonAudio.Install(transform, audioDirector);
        }
    }
}
