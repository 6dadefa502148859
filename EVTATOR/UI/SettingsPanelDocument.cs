/*
 * Connects a UI Toolkit settings panel to ClientGameSettings and ClientInputActions. The
 * constructor looks up every named element and throws if any is missing. It wires change callbacks
 * that push each edit straight into the settings, then fills labels and values and shows the first
 * tab. Controls are split across four tab sections, and the reset button acts on whichever section
 * is showing. Rebinding a key locks the other controls and disables the event system's move,
 * submit and cancel UI actions until capture ends and no mouse button or key is held. Closing
 * saves and raises CloseRequested, while Dispose unhooks every handler and saves.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UIElements;

namespace EVTATOR.UI
{
    public sealed class SettingsPanelDocument : IDisposable
    {
        /// <summary>
        /// Frame-rate caps in the same order as the frame limit dropdown's choices, where 0 is
        /// shown as the unlimited entry. A stored FrameLimit that is not in this list is displayed
        /// as the first entry by RefreshValues.
        /// </summary>
        private static readonly int[] FrameLimits = { 0, 30, 60, 120, 144, 240 };
        /// <summary>
        /// Matched by position to VolumeKeys and to the channel index passed to
        /// ClientGameSettings.GetVolume and SetVolume, so each index must describe the same channel
        /// in both arrays.
        /// </summary>
        private static readonly string[] VolumeNames = { "settingsMaster", "settingsMusic", "settingsSfx", "settingsUi" };
        private static readonly UiTextKey[] VolumeKeys = {
            UiTextKey.SettingsMasterVolume, UiTextKey.SettingsMusicVolume, UiTextKey.SettingsSfxVolume, UiTextKey.SettingsUiVolume
        };
        /// <summary>
        /// TabNames, SectionNames and TabKeys are parallel, and a position in them is the section
        /// value that ResetSection and RefreshResetLabel switch on.
        /// </summary>
        private static readonly string[] TabNames =
        {
            "settingsAudioTab", "settingsGraphicsTab", "settingsEffectsTab", "settingsControlsTab"
        };
        private static readonly string[] SectionNames =
        {
            "settingsAudioSection", "settingsGraphicsSection", "settingsEffectsSection", "settingsControlsSection"
        };
        private static readonly UiTextKey[] TabKeys =
        {
            UiTextKey.SettingsAudioTab, UiTextKey.SettingsGraphicsTab, UiTextKey.SettingsEffectsTab, UiTextKey.SettingsControlsTab
        };
        /// <summary>
        /// BindingNames, BindingKeys, BindingIndices and bindingActions describe the same eight
        /// rows in the same order.
        /// </summary>
        private static readonly string[] BindingNames =
        {
            "settingsMoveUp", "settingsMoveDown", "settingsMoveLeft", "settingsMoveRight", "settingsFire", "settingsFireMode", "settingsUpgrades", "settingsMenu"
        };
        private static readonly UiTextKey[] BindingKeys =
        {
            UiTextKey.SettingsMoveUp, UiTextKey.SettingsMoveDown, UiTextKey.SettingsMoveLeft, UiTextKey.SettingsMoveRight, UiTextKey.SettingsFire, UiTextKey.SettingsFireMode, UiTextKey.SettingsUpgrades, UiTextKey.SettingsMenu
        };
        /// <summary>
        /// Binding index within each row's action. The four movement rows all rebind
        /// ClientInputActions.Move at indices 1 to 4, and the other rows use index 0 of their own
        /// action.
        /// </summary>
        private static readonly int[] BindingIndices = { 1, 2, 3, 4, 0, 0, 0, 0 };
        private readonly IUiTextResolver text;
        private readonly VisualElement panel;
        private readonly Button[] tabs = new Button[4];
        /// <summary>
        /// The exact delegates added to clicked events are kept so Dispose can remove those same
        /// instances; a freshly built lambda would not match and would stay attached.
        /// </summary>
        private readonly Action[] tabClicks = new Action[4];
        private readonly VisualElement[] sections = new VisualElement[4];
        private readonly Slider[] volumes = new Slider[4];
        /// <summary>
        /// Kept for the same reason as tabClicks, so UnregisterValueChangedCallback can find each
        /// volume callback.
        /// </summary>
        private readonly EventCallback<ChangeEvent<float>>[] volumeChanges = new EventCallback<ChangeEvent<float>>[4];
        private readonly DropdownField windowMode;
        private readonly DropdownField resolution;
        private readonly DropdownField frameLimit;
        private readonly DropdownField localeDropdown;
        private readonly Toggle vsync;
        private readonly Slider shake;
        private readonly Slider bloom;
        private readonly Button reset;
        private readonly Button close;
        private readonly Label title;
        private readonly Label rebindHint;
        private readonly Button[] bindings = new Button[8];
        private readonly Action[] bindingClicks = new Action[8];
        private readonly InputAction[] bindingActions = new InputAction[8];
        /// <summary>
        /// Distinct width and height pairs in the same order as resolution.choices, so a dropdown
        /// index maps directly to a size.
        /// </summary>
        private readonly List<Vector2Int> resolutions = new List<Vector2Int>();
        /// <summary>
        /// Index of the visible section, from 0 to 3, which picks both the reset label and what
        /// ResetSection resets.
        /// </summary>
        private int section;
        private InputAction uiMove;
        private InputAction uiSubmit;
        private InputAction uiCancel;
        /// <summary>
        /// These flags record whether each UI action was enabled before SuspendUiNavigation, so
        /// RestoreUiNavigation re-enables only the actions it turned off itself.
        /// </summary>
        private bool uiMoveWasEnabled;
        private bool uiSubmitWasEnabled;
        private bool uiCancelWasEnabled;
        /// <summary>
        /// Set from StartRebind until ReleaseRebindUiLock finds no button held, and blocks a second
        /// rebind from starting in the meantime.
        /// </summary>
        private bool rebindUiLocked;
        /// <summary>
        /// Checked by the rebind callback and the scheduled lock release so neither touches the
        /// panel after Dispose.
        /// </summary>
        private bool disposed;

        public SettingsPanelDocument(VisualElement root, IUiTextResolver resolver)
        {
            text = resolver ?? throw new ArgumentNullException(nameof(resolver));
            panel = Require<VisualElement>(root, "settingsPanel");
            title = Require<Label>(panel, "settingsTitle");
            close = Require<Button>(panel, "settingsClose");
            reset = Require<Button>(panel, "settingsReset");
            rebindHint = Require<Label>(panel, "settingsRebindHint");
            windowMode = Require<DropdownField>(panel, "settingsWindowMode");
            resolution = Require<DropdownField>(panel, "settingsResolution");
            frameLimit = Require<DropdownField>(panel, "settingsFrameLimit");
            localeDropdown = Require<DropdownField>(panel, "settingsLocaleDropdown");
            vsync = Require<Toggle>(panel, "settingsVsync");
            shake = Require<Slider>(panel, "settingsShake");
            bloom = Require<Slider>(panel, "settingsBloom");
            for (int index = 0; index < tabs.Length; index++)
            {
                // A per-iteration copy, because a for loop shares one variable across iterations
                // and every lambda would otherwise see the final value 4.
                int selected = index;
                tabs[index] = Require<Button>(panel, TabNames[index]);
                sections[index] = Require<VisualElement>(panel, SectionNames[index]);
                tabClicks[index] = () => ShowSection(selected);
                tabs[index].clicked += tabClicks[index];
            }
            for (int index = 0; index < volumes.Length; index++)
            {
                int volumeIndex = index;
                volumes[index] = Require<Slider>(panel, VolumeNames[index]);
                volumeChanges[index] = evt => ClientGameSettings.SetVolume(volumeIndex, evt.newValue);
                volumes[index].RegisterValueChangedCallback(volumeChanges[index]);
            }
            // All four movement rows share the Move action and differ only by their BindingIndices
            // entry.
            bindingActions[0] = bindingActions[1] = bindingActions[2] = bindingActions[3] = ClientInputActions.Move;
            bindingActions[4] = ClientInputActions.Fire;
            bindingActions[5] = ClientInputActions.FireMode;
            bindingActions[6] = ClientInputActions.Upgrades;
            bindingActions[7] = ClientInputActions.Menu;
            for (int index = 0; index < bindings.Length; index++)
            {
                int bindingIndex = index;
                bindings[index] = Require<Button>(panel, BindingNames[index]);
                bindingClicks[index] = () => StartRebind(bindingIndex);
                bindings[index].clicked += bindingClicks[index];
            }
            // Registering in the trickle-down phase lets the panel see these events before the
            // focused button or root navigation handles them.
            panel.RegisterCallback<KeyDownEvent>(ConsumeRebindKey, TrickleDown.TrickleDown);
            panel.RegisterCallback<NavigationMoveEvent>(ConsumeRebindMove, TrickleDown.TrickleDown);
            panel.RegisterCallback<NavigationSubmitEvent>(ConsumeRebindSubmit, TrickleDown.TrickleDown);
            panel.RegisterCallback<NavigationCancelEvent>(ConsumeRebindCancel, TrickleDown.TrickleDown);
            close.clicked += ClosePanel;
            reset.clicked += ResetSection;
            windowMode.RegisterValueChangedCallback(ApplyGraphicsChoice);
            resolution.RegisterValueChangedCallback(ApplyGraphicsChoice);
            frameLimit.RegisterValueChangedCallback(ApplyGraphicsChoice);
            vsync.RegisterValueChangedCallback(ApplyVSync);
            shake.RegisterValueChangedCallback(ApplyShake);
            bloom.RegisterValueChangedCallback(ApplyBloom);
            // The resolution choices and the localized dropdown choices must exist before
            // RefreshValues indexes into them.
            CollectResolutions();
            RefreshLocalizedText();
            RefreshValues();
            // Besides revealing the audio tab, this sets section to 0 and resolves the matching
            // reset label.
            ShowSection(0);
        }

        public event Action CloseRequested;

        /// <summary>
        /// Re-resolves every label and rebuilds the window mode and frame limit choice lists. It
        /// then calls RefreshValues, because the dropdowns hold choice strings and their selected
        /// text must be picked again from the new lists.
        /// </summary>
        public void RefreshLocalizedText()
        {
            title.text = text.Resolve(UiTextKey.SettingsTitle);
            close.text = text.Resolve(UiTextKey.SettingsClose);
            for (int index = 0; index < tabs.Length; index++) tabs[index].text = text.Resolve(TabKeys[index]);
            for (int index = 0; index < volumes.Length; index++) volumes[index].label = text.Resolve(VolumeKeys[index]);
            windowMode.label = text.Resolve(UiTextKey.SettingsWindowMode);
            resolution.label = text.Resolve(UiTextKey.SettingsResolution);
            vsync.label = text.Resolve(UiTextKey.SettingsVSync);
            frameLimit.label = text.Resolve(UiTextKey.SettingsFrameLimit);
            shake.label = text.Resolve(UiTextKey.SettingsShake);
            bloom.label = text.Resolve(UiTextKey.SettingsBloom);
            rebindHint.text = text.Resolve(UiTextKey.SettingsRebindHint);
            // The position of each choice here is the window mode number stored in
            // ClientGameSettings.WindowMode and passed to SetGraphics.
            windowMode.choices = new List<string> { text.Resolve(UiTextKey.SettingsWindowed), text.Resolve(UiTextKey.SettingsBorderless), text.Resolve(UiTextKey.SettingsExclusive) };
            var limits = new List<string>(FrameLimits.Length);
            // For example, 0 becomes the unlimited text, while 60 is passed as the argument to the
            // fps format key.
            for (int index = 0; index < FrameLimits.Length; index++)
                limits.Add(FrameLimits[index] == 0 ? text.Resolve(UiTextKey.SettingsUnlimited) : text.Resolve(UiTextKey.SettingsFpsFormat, FrameLimits[index]));
            frameLimit.choices = limits;
            RefreshValues();
            RefreshBindings();
            RefreshResetLabel();
        }

        public void Dispose()
        {
            // The early return makes repeated calls harmless, and setting the flag first means
            // callbacks that arrive during or after teardown return early.
            if (disposed) return;
            disposed = true;
            // Cancels any capture in progress. If its completion callback still runs, it returns
            // at once because disposed is already true.
            ClientInputActions.CancelRebinding();
            // Re-enables any UI actions that a rebind left disabled, since the scheduled lock
            // release will no longer run after disposal.
            RestoreUiNavigation();
            for (int index = 0; index < tabs.Length; index++) tabs[index].clicked -= tabClicks[index];
            for (int index = 0; index < volumes.Length; index++) volumes[index].UnregisterValueChangedCallback(volumeChanges[index]);
            for (int index = 0; index < bindings.Length; index++) bindings[index].clicked -= bindingClicks[index];
            panel.UnregisterCallback<KeyDownEvent>(ConsumeRebindKey, TrickleDown.TrickleDown);
            panel.UnregisterCallback<NavigationMoveEvent>(ConsumeRebindMove, TrickleDown.TrickleDown);
            panel.UnregisterCallback<NavigationSubmitEvent>(ConsumeRebindSubmit, TrickleDown.TrickleDown);
            panel.UnregisterCallback<NavigationCancelEvent>(ConsumeRebindCancel, TrickleDown.TrickleDown);
            close.clicked -= ClosePanel;
            reset.clicked -= ResetSection;
            windowMode.UnregisterValueChangedCallback(ApplyGraphicsChoice);
            resolution.UnregisterValueChangedCallback(ApplyGraphicsChoice);
            frameLimit.UnregisterValueChangedCallback(ApplyGraphicsChoice);
            vsync.UnregisterValueChangedCallback(ApplyVSync);
            shake.UnregisterValueChangedCallback(ApplyShake);
            bloom.UnregisterValueChangedCallback(ApplyBloom);
            ClientGameSettings.Save();
        }

        private void ClosePanel()
        {
            // Saves before listeners are notified, so whatever they do next sees the stored
            // values.
            ClientGameSettings.Save();
            CloseRequested?.Invoke();
        }

        private void CollectResolutions()
        {
            // Entries are deduplicated by width and height only. For example, 1920×1080 reported
            // at 60 Hz and at 144 Hz yields a single entry labelled "1920 × 1080".
            Resolution[] system = Screen.resolutions;
            for (int index = 0; index < system.Length; index++)
            {
                var candidate = new Vector2Int(system[index].width, system[index].height);
                if (!resolutions.Contains(candidate)) resolutions.Add(candidate);
            }
            var current = new Vector2Int(ClientGameSettings.Width, ClientGameSettings.Height);
            // Appends the size stored in settings if the system did not report it, so
            // RefreshValues can still find it in the list.
            if (!resolutions.Contains(current)) resolutions.Add(current);
            var labels = new List<string>(resolutions.Count);
            for (int index = 0; index < resolutions.Count; index++) labels.Add($"{resolutions[index].x} × {resolutions[index].y}");
            resolution.choices = labels;
        }

        private void RefreshValues()
        {
            // SetValueWithoutNotify fills the controls without firing the change callbacks, which
            // would otherwise write the same values straight back.
            for (int index = 0; index < volumes.Length; index++) volumes[index].SetValueWithoutNotify(ClientGameSettings.GetVolume(index));
            shake.SetValueWithoutNotify(ClientGameSettings.Shake);
            bloom.SetValueWithoutNotify(ClientGameSettings.Bloom);
            // WindowMode is used directly as an index into the three choices built in
            // RefreshLocalizedText.
            windowMode.SetValueWithoutNotify(windowMode.choices[ClientGameSettings.WindowMode]);
            var current = new Vector2Int(ClientGameSettings.Width, ClientGameSettings.Height);
            // IndexOf returns -1 when the size is missing from the list, and Mathf.Max turns that
            // into 0, so the first entry is shown.
            resolution.SetValueWithoutNotify(resolution.choices[Mathf.Max(0, resolutions.IndexOf(current))]);
            vsync.SetValueWithoutNotify(ClientGameSettings.VSync);
            int frame = Array.IndexOf(FrameLimits, ClientGameSettings.FrameLimit);
            frameLimit.SetValueWithoutNotify(frameLimit.choices[Mathf.Max(0, frame)]);
        }

        private void ShowSection(int index)
        {
            section = index;
            for (int i = 0; i < tabs.Length; i++)
            {
                // Every section except the chosen one gets the is-hidden class, and only the
                // matching tab gets the selected class.
                sections[i].EnableInClassList("is-hidden", i != index);
                tabs[i].EnableInClassList("settings-panel__tab--selected", i == index);
            }
            RefreshResetLabel();
        }

        private void RefreshResetLabel()
        {
            // This order must match the tab order, because section indexes into it.
            UiTextKey[] keys = { UiTextKey.SettingsResetAudio, UiTextKey.SettingsResetGraphics, UiTextKey.SettingsResetEffects, UiTextKey.SettingsResetControls };
            reset.text = text.Resolve(keys[section]);
        }

        private void ResetSection()
        {
            // Any section value other than 0, 1 or 2 resets the control bindings.
            if (section == 0) ClientGameSettings.ResetAudio();
            else if (section == 1) ClientGameSettings.ResetGraphics();
            else if (section == 2) ClientGameSettings.ResetEffects();
            else ClientInputActions.ResetBindings();
            // Both refreshes run whichever section was reset, so sliders, dropdowns and binding
            // labels all show the new state.
            RefreshValues();
            RefreshBindings();
        }

        private void ApplyGraphics()
        {
            // Does nothing while any dropdown has no valid selection, which is an index of -1 or
            // one past its list. With the third resolution selected, resolutions[2] is sent along
            // with the current window mode, vsync state and FrameLimits[frameLimit.index].
            if (windowMode.index < 0 || resolution.index < 0 || resolution.index >= resolutions.Count ||
                frameLimit.index < 0 || frameLimit.index >= FrameLimits.Length) return;
            var size = resolutions[resolution.index];
            ClientGameSettings.SetGraphics(windowMode.index, size.x, size.y, vsync.value, FrameLimits[frameLimit.index]);
        }

        /// <summary>
        /// The event itself is ignored, and all four graphics controls are re-read and applied
        /// together.
        /// </summary>
        private void ApplyGraphicsChoice(ChangeEvent<string> evt) => ApplyGraphics();

        private void ApplyVSync(ChangeEvent<bool> evt) => ApplyGraphics();

        /// <summary>
        /// Shake and bloom are always set as a pair, so the value not being changed is read back
        /// from ClientGameSettings.
        /// </summary>
        private void ApplyShake(ChangeEvent<float> evt) => ClientGameSettings.SetEffects(evt.newValue, ClientGameSettings.Bloom);

        private void ApplyBloom(ChangeEvent<float> evt) => ClientGameSettings.SetEffects(ClientGameSettings.Shake, evt.newValue);

        private void StartRebind(int index)
        {
            // Confirming or cancelling a binding is itself a pointer interaction. Keep the panel
            // pointer-inert until that input burst ends; otherwise the next command also falls
            // through the modal overlay into the title menu underneath.
            if (disposed || rebindUiLocked || ClientInputActions.IsRebinding || ClientInputActions.RebindInputConsumedThisFrame)
                return;
            // The other controls are locked while the active row stays enabled and focused, so the
            // listening text and capture attach to that row.
            rebindUiLocked = true;
            SetRebindControlsEnabled(false, index);
            bindings[index].Focus();
            bindings[index].text = text.Resolve(UiTextKey.SettingsRebindListening);
            // BeginRebinding receives the shared action and this row's binding index. The
            // completion callback ignores its argument, refreshes every label and defers the
            // unlock.
            ClientInputActions.BeginRebinding(bindingActions[index], BindingIndices[index], _ =>
            {
                if (disposed) return;
                RefreshBindings();
                // ExecuteLater takes milliseconds, so the unlock is first checked 50 ms after
                // capture finishes rather than within the same input burst.
                panel.schedule.Execute(ReleaseRebindUiLock).ExecuteLater(50L);
            });
            // Navigation actions are disabled right after capture begins and stay off until
            // ReleaseRebindUiLock or Dispose restores them.
            SuspendUiNavigation();
        }

        // Binding capture has to observe Escape, directional navigation and the selected
        // navigation action without letting the focused settings Button or UI Toolkit's root
        // navigation interpret those presses. Otherwise Escape simultaneously rebinds Menu and
        // closes the overlay, while the WASD/D-pad echoes move the title-menu selection behind it.
        private void SuspendUiNavigation()
        {
            EventSystem eventSystem = EventSystem.current;
            // A missing EventSystem, input module or action reference leaves the matching field
            // null. That action then counts as not enabled and is skipped.
            InputSystemUIInputModule module = eventSystem != null ? eventSystem.GetComponent<InputSystemUIInputModule>() : null;
            uiMove = module != null && module.move != null ? module.move.action : null;
            uiSubmit = module != null && module.submit != null ? module.submit.action : null;
            uiCancel = module != null && module.cancel != null ? module.cancel.action : null;
            uiMoveWasEnabled = uiMove != null && uiMove.enabled;
            uiSubmitWasEnabled = uiSubmit != null && uiSubmit.enabled;
            uiCancelWasEnabled = uiCancel != null && uiCancel.enabled;
            // Only actions that were enabled get disabled, which keeps each flag an exact record
            // of what must be turned back on.
            if (uiMoveWasEnabled) uiMove.Disable();
            if (uiSubmitWasEnabled) uiSubmit.Disable();
            if (uiCancelWasEnabled) uiCancel.Disable();
        }

        private void RestoreUiNavigation()
        {
            if (uiMoveWasEnabled) uiMove.Enable();
            if (uiSubmitWasEnabled) uiSubmit.Enable();
            if (uiCancelWasEnabled) uiCancel.Enable();
            // Clearing the fields and flags makes a second call do nothing, for example when
            // Dispose runs after the lock was already released.
            uiMove = uiSubmit = uiCancel = null;
            uiMoveWasEnabled = uiSubmitWasEnabled = uiCancelWasEnabled = false;
        }

        private void SetRebindControlsEnabled(bool enabled, int activeIndex)
        {
            // When enabled is false, only the row at activeIndex stays usable. Passing -1 matches
            // no row, so enabled true re-enables all of them. Sliders and the graphics dropdowns
            // are never touched here.
            for (int index = 0; index < bindings.Length; index++)
                bindings[index].SetEnabled(enabled || index == activeIndex);
            for (int index = 0; index < tabs.Length; index++) tabs[index].SetEnabled(enabled);
            reset.SetEnabled(enabled);
            close.SetEnabled(enabled);
            localeDropdown.SetEnabled(enabled);
        }

        private void ReleaseRebindUiLock()
        {
            if (disposed) return;
            var mouse = Mouse.current;
            // Keyboard.current?... == true counts a missing keyboard as not pressed, and a missing
            // mouse is likewise skipped.
            if (mouse != null && (mouse.leftButton.isPressed || mouse.rightButton.isPressed ||
                mouse.middleButton.isPressed || mouse.forwardButton.isPressed || mouse.backButton.isPressed) ||
                Keyboard.current?.anyKey.isPressed == true)
            {
                // The check repeats every 50 ms for as long as any of the five mouse buttons or
                // any keyboard key is held.
                panel.schedule.Execute(ReleaseRebindUiLock).ExecuteLater(50L);
                return;
            }
            // Navigation is restored before the controls are re-enabled, so the panel becomes
            // usable again only after all input has been released.
            RestoreUiNavigation();
            rebindUiLocked = false;
            SetRebindControlsEnabled(true, -1);
        }

        private static void ConsumeRebindKey(KeyDownEvent evt)
        {
            // These static handlers read shared state from ClientInputActions and stop the event
            // during capture and also during the frame in which capture consumed input.
            if (ClientInputActions.IsRebinding || ClientInputActions.RebindInputConsumedThisFrame) evt.StopImmediatePropagation();
        }

        private static void ConsumeRebindMove(NavigationMoveEvent evt)
        {
            if (ClientInputActions.IsRebinding || ClientInputActions.RebindInputConsumedThisFrame) evt.StopImmediatePropagation();
        }

        private static void ConsumeRebindSubmit(NavigationSubmitEvent evt)
        {
            if (ClientInputActions.IsRebinding || ClientInputActions.RebindInputConsumedThisFrame) evt.StopImmediatePropagation();
        }

        private static void ConsumeRebindCancel(NavigationCancelEvent evt)
        {
            if (ClientInputActions.IsRebinding || ClientInputActions.RebindInputConsumedThisFrame) evt.StopImmediatePropagation();
        }

        private void RefreshBindings()
        {
            for (int index = 0; index < bindings.Length; index++)
                bindings[index].text = text.Resolve(UiTextKey.SettingsBindingFormat,
                    text.Resolve(BindingKeys[index]), bindingActions[index].GetBindingDisplayString(BindingIndices[index]));
        }

        private static T Require<T>(VisualElement root, string name) where T : VisualElement
        {
            // Looks up the first descendant matching both the type and the name. A miss throws
            // with the element name, so a layout mismatch fails inside the constructor rather than
            // later.
            T element = root.Q<T>(name);
            if (element == null) throw new InvalidOperationException("Settings UI element missing: " + name);
            return element;
        }
    }
}
