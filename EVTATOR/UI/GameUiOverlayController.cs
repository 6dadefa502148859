/*
 * Connects player input and the composite HUD view. Each frame, Update reads the menu and
 * development actions and turns them into visibility changes on the view or the upgrades panel. It
 * skips this while a key is being rebound or the rebind used this frame's input. Button events
 * raised by the view are subscribed in OnEnable and raised again as this component's own events,
 * so outside code listens here rather than on the view. The sessionActive flag is shared by Escape
 * handling and the development toggle, and clearing it closes every modal panel and the major
 * event screen.
 */
namespace EVTATOR.UI
{
    using System;
    using UnityEngine;

    // Координатор игрового UI-overlay: HUD, системное меню, панель разработки и экран крупного события.
    [DisallowMultipleComponent]
    public sealed class GameUiOverlayController : MonoBehaviour
    {
        /// <summary>
        /// Taken from the same GameObject in Awake when left unassigned; every use below tolerates
        /// it staying null.
        /// </summary>
        [SerializeField, Tooltip("UI Toolkit view составного игрового HUD и его modal-панелей.")]
        PlayerHudView view;
        [SerializeField, Tooltip("Контроллер игровой панели улучшений, закрываемой Escape до открытия системного меню.")]
        PlayerProgressionHudController progressionHud;

        /// <summary>
        /// These events are raised only from the view's buttons, through the private handlers at
        /// the end of the class.
        /// </summary>
        public event Action LeaveSessionRequested;
        public event Action QuitRequested;
        public event Action MajorEventPrimaryRequested;
        public event Action MajorEventExitRequested;

        /// <summary>
        /// Changed only through SetSessionActive; it gates the development hotkey and is passed to
        /// the Escape policy.
        /// </summary>
        bool sessionActive;

        public bool IsSessionActive => sessionActive;

        void Awake()
        {
            if (view == null)
            {
                // Awake runs before OnEnable, so a view found here is already available when
                // OnEnable subscribes to it.
                view = GetComponent<PlayerHudView>();
            }

            if (progressionHud == null)
            {
                progressionHud = GetComponent<PlayerProgressionHudController>();
            }
        }

        public void SetSessionActive(bool active)
        {
            sessionActive = active;
            view?.SetSessionVisible(active);
            // Ending a session closes the system menu, the development drawer, the event screen
            // and the upgrades panel, so none of them stays open once the session is hidden.
            if (!active)
            {
                view?.SetSystemMenuVisible(false);
                view?.SetDevelopmentVisible(false);
                view?.HideMajorEvent();
                progressionHud?.CloseUpgradesPanel();
            }
        }

        public void SetApplicationMetadata(string productName, string version, string serverDisplayName)
        {
            view?.SetApplicationMetadata(productName, version, serverDisplayName);
        }

        public void ShowMajorEvent(in MajorEventPresentation presentation)
        {
            view?.ShowMajorEvent(presentation);
        }

        public void HideMajorEvent()
        {
            view?.HideMajorEvent();
        }

        void OnEnable()
        {
            if (view != null)
            {
                // The handler set must match OnDisable one for one; otherwise a disable and enable
                // cycle leaves a duplicate or stale subscription on the view.
                view.ContinueRequested += CloseSystemMenu;
                view.LeaveSessionRequested += RequestLeaveSession;
                view.QuitRequested += RequestQuit;
                view.DevelopmentCloseRequested += CloseDevelopmentDrawer;
                view.MajorPrimaryRequested += RequestMajorEventPrimary;
                view.MajorExitRequested += RequestMajorEventExit;
            }
        }

        void OnDisable()
        {
            if (view != null)
            {
                view.ContinueRequested -= CloseSystemMenu;
                view.LeaveSessionRequested -= RequestLeaveSession;
                view.QuitRequested -= RequestQuit;
                view.DevelopmentCloseRequested -= CloseDevelopmentDrawer;
                view.MajorPrimaryRequested -= RequestMajorEventPrimary;
                view.MajorExitRequested -= RequestMajorEventExit;
            }
        }

        void Update()
        {
            // While a key is being rebound, or the rebind already consumed this frame's input, the
            // same press must not also open or close panels.
            if (ClientInputActions.IsRebinding || ClientInputActions.RebindInputConsumedThisFrame)
            {
                return;
            }

            if (ClientInputActions.Menu.WasPressedThisFrame())
            {
                ApplyEscape();
            }

            // Outside a session the development key is ignored, even if the drawer is somehow
            // visible.
            if (ClientInputActions.Development.WasPressedThisFrame() && sessionActive)
            {
                ToggleDevelopmentDrawer();
            }
        }

        // Политика меняет только наблюдаемое состояние представления; подписки View не знают о вводе.
        void ApplyEscape()
        {
            // The policy picks one action from the session flag and the open panels; the upgrades
            // flag counts as false when no progression controller exists.
            switch (GameUiEscapePolicy.Resolve(
                sessionActive,
                view?.IsSystemMenuVisible ?? false,
                view?.IsDevelopmentVisible ?? false,
                progressionHud != null && progressionHud.IsUpgradesPanelVisible))
            {
                case GameUiEscapeAction.None:
                    return;
                case GameUiEscapeAction.CloseSystemMenu:
                    // Escape first asks the view to close nested system settings. When that
                    // returns false, or the view is missing and the comparison sees null, the
                    // whole system menu is closed instead.
                    if (view?.CloseSystemSettings() != true)
                    {
                        CloseSystemMenu();
                    }

                    return;
                case GameUiEscapeAction.CloseDevelopmentDrawer:
                    CloseDevelopmentDrawer();
                    return;
                case GameUiEscapeAction.CloseUpgradesPanel:
                    progressionHud?.CloseUpgradesPanel();
                    return;
                case GameUiEscapeAction.OpenSystemMenu:
                    view?.SetSystemMenuVisible(true);
                    return;
            }
        }

        void ToggleDevelopmentDrawer()
        {
            if (view == null)
            {
                return;
            }

            view.SetDevelopmentVisible(!view.IsDevelopmentVisible);
        }

        void CloseSystemMenu()
        {
            view?.SetSystemMenuVisible(false);
        }

        void CloseDevelopmentDrawer()
        {
            view?.SetDevelopmentVisible(false);
        }

        void RequestLeaveSession()
        {
            // The menu is hidden before listeners run, so handlers that end the session find it
            // already closed.
            CloseSystemMenu();
            LeaveSessionRequested?.Invoke();
        }

        void RequestQuit()
        {
            QuitRequested?.Invoke();
        }

        void RequestMajorEventPrimary()
        {
            MajorEventPrimaryRequested?.Invoke();
        }

        void RequestMajorEventExit()
        {
            MajorEventExitRequested?.Invoke();
        }
    }
}
