/*
 * Binds hover, press and submit handlers to every Button in a PanelRenderer's UI tree, calling
 * AudioDirector cues and UiPointerCursor. The tree root arrives only through the renderer's UI
 * reload callback; each reload stores the new root and rebinds every Button found under it. The
 * callback is registered in Awake and OnEnable and again one frame after Start, and each attempt
 * removes the previous registration first. cursorOwner remembers the button last hovered, so
 * disabling or rebinding can restore its cursor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    /// <summary>Подключает hover/click UiToolkit-кнопок к чистой клиентской аудио-границе без gameplay-эффектов.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(PanelRenderer))]
    public sealed class UiToolkitActionFeedback : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Panel Renderer с action-кнопками.")]
        private PanelRenderer panelRenderer;

        [SerializeField]
        [Tooltip("Общий клиентский AudioDirector для hover и click cue.")]
        private AudioDirector audioDirector;

        /// <summary>
        /// Doubles as the record of bound buttons, so UnbindButtons removes handlers from exactly
        /// the elements RefreshButtons registered them on.
        /// </summary>
        private readonly List<Button> buttons = new List<Button>();
        private VisualElement root;
        private VisualElement cursorOwner;
        private bool panelCallbackRegistered;

        private void Awake()
        {
            if (panelRenderer == null)
                panelRenderer = GetComponent<PanelRenderer>();
            RefreshPanelCallback();
        }

        private IEnumerator Start()
        {
            // Waits one frame before registering again.
            yield return null;
            RefreshPanelCallback();
        }

        private void OnEnable()
        {
            RefreshPanelCallback();
        }

        private void OnDisable()
        {
            RestoreCursor();
        }

        private void OnDestroy()
        {
            if (panelRenderer != null && panelCallbackRegistered)
                panelRenderer.UnregisterUIReloadCallback(HandleUiReload);
            UnbindButtons();
        }

        private void RefreshPanelCallback()
        {
            if (panelRenderer == null)
                panelRenderer = GetComponent<PanelRenderer>();
            if (panelRenderer == null)
                return;
            // Removing before adding keeps a single registration, so one reload does not run
            // HandleUiReload twice.
            if (panelCallbackRegistered)
                panelRenderer.UnregisterUIReloadCallback(HandleUiReload);
            panelCallbackRegistered = true;
            panelRenderer.RegisterUIReloadCallback(HandleUiReload);
        }

        private void HandleUiReload(PanelRenderer _, VisualElement newRoot, int __)
        {
            root = newRoot;
            RefreshButtons();
        }

        /// <summary>Пересоздаёт callbacks после смены visual-state либо динамического обновления кнопочного состава.</summary>
        public void RefreshButtons()
        {
            // Buttons from the previous tree lose their handlers first; with no root, nothing is
            // bound afterward.
            UnbindButtons();
            if (root == null)
                return;

            buttons.Clear();
            // Collects every Button under the root, nested ones included, into the same list used
            // for unbinding.
            root.Query<Button>().ToList(buttons);
            for (int index = 0; index < buttons.Count; index++)
            {
                Button button = buttons[index];
                button.RegisterCallback<PointerEnterEvent>(HandlePointerEnter, TrickleDown.NoTrickleDown);
                button.RegisterCallback<PointerLeaveEvent>(HandlePointerLeave, TrickleDown.NoTrickleDown);
                // This handler is registered for the TrickleDown phase, and UnbindButtons must
                // pass that same phase or the removal does not match.
                button.RegisterCallback<PointerDownEvent>(HandlePointerDown, TrickleDown.TrickleDown);
                button.RegisterCallback<NavigationSubmitEvent>(HandleNavigationSubmit, TrickleDown.NoTrickleDown);
            }
        }

        private void UnbindButtons()
        {
            for (int index = 0; index < buttons.Count; index++)
            {
                Button button = buttons[index];
                button.UnregisterCallback<PointerEnterEvent>(HandlePointerEnter, TrickleDown.NoTrickleDown);
                button.UnregisterCallback<PointerLeaveEvent>(HandlePointerLeave, TrickleDown.NoTrickleDown);
                button.UnregisterCallback<PointerDownEvent>(HandlePointerDown, TrickleDown.TrickleDown);
                button.UnregisterCallback<NavigationSubmitEvent>(HandleNavigationSubmit, TrickleDown.NoTrickleDown);
            }
            RestoreCursor();
            buttons.Clear();
        }

        private void RestoreCursor()
        {
            if (cursorOwner != null)
                UiPointerCursor.Restore(cursorOwner);
            cursorOwner = null;
        }

        private void HandlePointerEnter(PointerEnterEvent pointerEvent)
        {
            // A hover while this component is inactive, or on a disabled button, changes neither
            // the cursor nor the audio.
            if (!isActiveAndEnabled || !(pointerEvent.currentTarget is Button hoveredButton) || !hoveredButton.enabledInHierarchy)
                return;

            cursorOwner = hoveredButton;
            UiPointerCursor.Show(hoveredButton);
            audioDirector?.PlayUiHover();
        }

        private void HandlePointerLeave(PointerLeaveEvent pointerEvent)
        {
            if (!(pointerEvent.currentTarget is Button leftButton))
                return;

            // Restores the cursor even while this component is disabled, and clears cursorOwner
            // only when it is the button being left.
            UiPointerCursor.Restore(leftButton);
            if (ReferenceEquals(cursorOwner, leftButton))
                cursorOwner = null;
        }

        private void HandlePointerDown(PointerDownEvent pointerEvent)
        {
            if (isActiveAndEnabled && pointerEvent.currentTarget is Button button && button.enabledInHierarchy)
                audioDirector?.PlayUiClick();
        }

        private void HandleNavigationSubmit(NavigationSubmitEvent navigationEvent)
        {
            // Keyboard or gamepad submits get the same click cue as a pointer press.
            if (isActiveAndEnabled && navigationEvent.currentTarget is Button button && button.enabledInHierarchy)
                audioDirector?.PlayUiClick();
        }
    }
}
