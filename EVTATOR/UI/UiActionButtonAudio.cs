/*
 * Plays hover and click sounds for Unity UI buttons through a shared AudioDirector, and gives each
 * bound button the pointer cursor behaviour. Install walks a hierarchy and binds every button
 * under it. OnEnable lets a button added later pick up the director from the nearest
 * UiActionButtonAudioScope above it. Sounds play only while the bound Button reports itself
 * interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EVTATOR.UI
{
    /// <summary>
    /// Добавляет семантические звуки общим Unity UI кнопкам. Конкретный TextMeshPro компонент не
    /// влияет на поведение: важна стандартная интерактивность кнопки.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Button))]
    public sealed class UiActionButtonAudio : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, ISubmitHandler
    {
        Button button;
        AudioDirector audioDirector;

        /// <summary>
        /// Подключает кнопки нужному AudioDirector; существующие кнопки дочернего дерева
        /// настраиваются один раз, а новые кнопки получают тот же компонент.
        /// </summary>
        public static int Install(Transform root, AudioDirector director)
        {
            if (root == null || director == null)
            {
                return 0;
            }

            // Passing true includes buttons on inactive objects, so a hidden menu is wired before
            // it is first shown; the return value counts every button found, whether new or
            // already bound.
            Button[] buttons = root.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button current = buttons[i];
                UiActionButtonAudio behaviour = current.GetComponent<UiActionButtonAudio>();
                if (behaviour == null)
                {
                    // If the object is active, AddComponent runs OnEnable at once, which may bind
                    // from a parent scope; the Initialize call below then sets the passed director
                    // in either case.
                    behaviour = current.gameObject.AddComponent<UiActionButtonAudio>();
                }

                behaviour.Initialize(director);
                UiPointerCursor.Install(current.gameObject);
            }

            return buttons.Length;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (button != null && button.IsInteractable())
            {
                audioDirector?.PlayUiHover();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            PlayClick();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            PlayClick();
        }

        void OnEnable()
        {
            // Passing true includes inactive parents in the search. With no scope above, the
            // fields keep their values, and a button that was never initialized stays silent
            // because button is null.
            UiActionButtonAudioScope scope = GetComponentInParent<UiActionButtonAudioScope>(true);
            if (scope != null)
            {
                Initialize(scope.AudioDirector);
            }
        }

        void Initialize(AudioDirector director)
        {
            button = GetComponent<Button>();
            audioDirector = director;
        }

        void PlayClick()
        {
            if (button != null && button.IsInteractable())
            {
                audioDirector?.PlayUiClick();
            }
        }
    }
}
