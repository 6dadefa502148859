/*
 * Builds one in-memory Input System action asset on first use, exposes its eight actions through
 * static properties, and lets a caller rebind one non-composite binding interactively. Every
 * property calls Ensure, which creates the map with default keyboard and mouse bindings, applies
 * overrides stored as JSON in PlayerPrefs, and enables the asset. BeginRebinding disables the
 * target action and hooks InputSystem.onEvent and onAfterUpdate. The event hook records the first
 * qualifying key or mouse press; the after-update hook applies it, saves all overrides and invokes
 * the caller's callback. ResetRuntime clears this static state at subsystem registration.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using System;
using System.Collections.Generic;

namespace EVTATOR
{
    public static class ClientInputActions
    {
        /// <summary>
        /// Only deleted by ResetBindings; loading and saving use BindingPreference.
        /// </summary>
        private const string LegacyBindingPreference = "evtator.input.binding-overrides";
        private const string BindingPreference = "evtator.input.binding-overrides.v2";
        private static InputActionAsset asset;
        private static InputAction move, aim, fire, zoom, fireMode, upgrades, menu, development;
        private static InputAction rebindingAction;
        /// <summary>
        /// -1 never equals Time.frameCount, so RebindInputConsumedThisFrame starts false.
        /// </summary>
        private static int rebindingIndex, rebindFinishedFrame = -1;
        private static Action<bool> rebindingFinished;
        /// <summary>
        /// False when a mouse button was already held at BeginRebinding. The capture then waits for
        /// a release before accepting a press, so the held click is not taken as the new binding.
        /// </summary>
        private static bool mouseReadyForRebind;
        /// <summary>
        /// Set by CaptureRebindingEvent and consumed by FinishPendingRebinding; while either is
        /// set, further events are ignored.
        /// </summary>
        private static string pendingRebindPath;
        private static bool pendingRebindCancel;

        public static bool GameplayBlocked { get; set; }
        public static bool IsRebinding => rebindingAction != null;
        /// <summary>
        /// True only during the frame in which a rebind completed or was cancelled, so callers can
        /// ignore the key or click that ended it.
        /// </summary>
        public static bool RebindInputConsumedThisFrame => rebindFinishedFrame == Time.frameCount;
        /// <summary>
        /// Each accessor calls Ensure, so the asset exists and is enabled before any action is
        /// returned.
        /// </summary>
        public static InputAction Move { get { Ensure(); return move; } }
        public static InputAction Aim { get { Ensure(); return aim; } }
        public static InputAction Fire { get { Ensure(); return fire; } }
        public static InputAction Zoom { get { Ensure(); return zoom; } }
        public static InputAction FireMode { get { Ensure(); return fireMode; } }
        public static InputAction Upgrades { get { Ensure(); return upgrades; } }
        public static InputAction Menu { get { Ensure(); return menu; } }
        public static InputAction Development { get { Ensure(); return development; } }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetRuntime()
        {
            // Cancelling first unhooks the Input System callbacks and reports false to any pending
            // callback before the asset is destroyed.
            CancelRebinding();
            if (asset != null) UnityEngine.Object.Destroy(asset);
            asset = null;
            GameplayBlocked = false;
            rebindFinishedFrame = -1;
        }

        private static void Ensure()
        {
            if (asset != null) return;
            asset = ScriptableObject.CreateInstance<InputActionAsset>();
            var map = new InputActionMap("Client");
            move = map.AddAction("Move", binding: null, interactions: null, processors: null, groups: null, expectedControlLayout: null);
            // Move has no direct binding: the composite sits at binding index 0 and its W, S, A
            // and D parts at indices 1 to 4. Index 0 is rejected for rebinding and loading because
            // it is composite, but the parts can be rebound by index.
            move.AddCompositeBinding("2DVector", null, null)
                .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
            aim = map.AddAction("Aim", InputActionType.Value, "<Mouse>/position");
            fire = map.AddAction("Fire", InputActionType.Button, "<Mouse>/leftButton");
            zoom = map.AddAction("Zoom", InputActionType.Value, "<Mouse>/scroll");
            fireMode = map.AddAction("FireMode", InputActionType.Button, "<Keyboard>/e");
            upgrades = map.AddAction("Upgrades", InputActionType.Button, "<Keyboard>/u");
            menu = map.AddAction("Menu", InputActionType.Button, "<Keyboard>/escape");
            development = map.AddAction("Development", InputActionType.Button, "<Keyboard>/f10");
            asset.AddActionMap(map);
            // Overrides are applied before Enable, so the first enabled state already uses the
            // saved bindings.
            LoadSavedBindings(map);
            asset.Enable();
        }

        private static void LoadSavedBindings(InputActionMap map)
        {
            string data = PlayerPrefs.GetString(BindingPreference, string.Empty);
            if (string.IsNullOrEmpty(data)) return;
            try
            {
                // A missing or empty bindings array yields no records and loads nothing.
                var records = JsonUtility.FromJson<SavedBindings>(data)?.Bindings;
                if (records == null) return;
                foreach (var record in records)
                {
                    var action = map.FindAction(record.Action, false);
                    // Records with an unknown action name, an out-of-range index, a composite
                    // target or an empty path are skipped one by one. An exception stops the
                    // remaining records and is only logged.
                    if (action == null || record.Index < 0 || record.Index >= action.bindings.Count
                        || action.bindings[record.Index].isComposite || string.IsNullOrEmpty(record.Path))
                        continue;
                    action.ApplyBindingOverride(record.Index, record.Path);
                }
            }
            catch (Exception exception)
            {
                Debug.LogWarning("Ignoring invalid input bindings: " + exception.Message);
            }
        }

        /// <summary>
        /// Rewrites the whole saved set from every binding with a non-empty overridePath. For
        /// example, Fire rebound to the right button saves
        /// {"bindings":[{"action":"Fire","index":0,"path":"&lt;Mouse&gt;/rightButton"}]}.
        /// </summary>
        private static void SaveBindings()
        {
            var records = new List<BindingRecord>();
            foreach (var map in asset.actionMaps)
            foreach (var action in map.actions)
            for (int i = 0; i < action.bindings.Count; ++i)
            {
                string path = action.bindings[i].overridePath;
                if (!string.IsNullOrEmpty(path)) records.Add(new BindingRecord(action.name, i, path));
            }
            PlayerPrefs.SetString(BindingPreference, JsonUtility.ToJson(new SavedBindings(records.ToArray())));
            PlayerPrefs.Save();
        }

        public static void BeginRebinding(InputAction action, int bindingIndex, Action<bool> finished)
        {
            Ensure();
            // A second request while rebinding returns without invoking its callback; invalid
            // arguments report false at once.
            if (IsRebinding) return;
            if (action == null || bindingIndex < 0 || bindingIndex >= action.bindings.Count
                || action.bindings[bindingIndex].isComposite)
            {
                finished?.Invoke(false);
                return;
            }

            // Disabled so the press that becomes the new binding does not also trigger the action;
            // FinishRebinding re-enables it.
            action.Disable();
            rebindingAction = action;
            rebindingIndex = bindingIndex;
            rebindingFinished = finished;
            mouseReadyForRebind = !IsMouseButtonPressed(Mouse.current);
            pendingRebindPath = null;
            pendingRebindCancel = false;
            InputSystem.onEvent += CaptureRebindingEvent;
            InputSystem.onAfterUpdate += FinishPendingRebinding;
        }

        private static void CaptureRebindingEvent(InputEventPtr eventPtr, InputDevice device)
        {
            // Only state and delta-state events carry control values; other event types are
            // ignored.
            if (!IsRebinding || pendingRebindPath != null || pendingRebindCancel
                || (eventPtr.type != StateEvent.Type && eventPtr.type != DeltaStateEvent.Type)) return;

            if (device is Keyboard)
            {
                // Only keys that moved past the default press point are enumerated, and the first
                // key found decides. Escape cancels instead of binding, so it can never be chosen.
                // Pressing Q yields "<Keyboard>/q" from the key's control name.
                foreach (var control in eventPtr.EnumerateChangedControls(device, InputSystem.settings.defaultButtonPressPoint))
                {
                    if (control is not KeyControl key) continue;
                    if (key.keyCode == Key.Escape) { pendingRebindCancel = true; return; }
                    pendingRebindPath = "<Keyboard>/" + key.name;
                    return;
                }
            }
            else if (device is Mouse mouse)
            {
                // A threshold of 0 also enumerates releases, which is how a button held at the
                // start is seen going up and arms mouseReadyForRebind. For example, with left held
                // at start, an event reading 0 arms it and a later reading at or above the press
                // point binds.
                foreach (var control in eventPtr.EnumerateChangedControls(device, 0f))
                {
                    if (control is not ButtonControl button || GetMouseButtonPath(mouse, button) is not string buttonPath
                        || !button.ReadValueFromEvent(eventPtr, out float value)) continue;
                    if (!mouseReadyForRebind)
                    {
                        if (value < InputSystem.settings.defaultButtonPressPoint) mouseReadyForRebind = true;
                    }
                    else if (value >= InputSystem.settings.defaultButtonPressPoint)
                    {
                        pendingRebindPath = buttonPath;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a generic &lt;Mouse&gt; path for the five known buttons and null for any other
        /// button, which the capture loop then skips.
        /// </summary>
        private static string GetMouseButtonPath(Mouse mouse, ButtonControl button)
        {
            if (button == mouse.leftButton) return "<Mouse>/leftButton";
            if (button == mouse.rightButton) return "<Mouse>/rightButton";
            if (button == mouse.middleButton) return "<Mouse>/middleButton";
            if (button == mouse.forwardButton) return "<Mouse>/forwardButton";
            if (button == mouse.backButton) return "<Mouse>/backButton";
            return null;
        }

        private static void FinishPendingRebinding()
        {
            // Complete from the InputSystem update loop, after ordinary Update listeners.
            if (pendingRebindCancel) CancelRebinding();
            else if (pendingRebindPath != null) CompleteRebinding(pendingRebindPath);
        }

        private static bool IsMouseButtonPressed(Mouse mouse) => mouse != null
            && (mouse.leftButton.isPressed || mouse.rightButton.isPressed
                || mouse.middleButton.isPressed || mouse.forwardButton.isPressed
                || mouse.backButton.isPressed);

        /// <summary>
        /// The guard covers a completion arriving after the rebind already ended.
        /// </summary>
        private static void CompleteRebinding(string path)
        {
            if (!IsRebinding) return;
            rebindingAction.ApplyBindingOverride(rebindingIndex, path);
            FinishRebinding(true);
        }

        /// <summary>
        /// Hooks and state are cleared before the callback, so IsRebinding is false inside it and
        /// the callback can start another rebind. Overrides are saved only on success.
        /// </summary>
        private static void FinishRebinding(bool success)
        {
            InputSystem.onEvent -= CaptureRebindingEvent;
            InputSystem.onAfterUpdate -= FinishPendingRebinding;
            var action = rebindingAction;
            var callback = rebindingFinished;
            rebindingAction = null;
            rebindingFinished = null;
            pendingRebindPath = null;
            pendingRebindCancel = false;
            rebindFinishedFrame = Time.frameCount;
            action.Enable();
            if (success) SaveBindings();
            callback?.Invoke(success);
        }

        public static void CancelRebinding()
        {
            if (IsRebinding) FinishRebinding(false);
        }

        /// <summary>
        /// Any active rebind is cancelled first, reporting false. Overrides are removed from the
        /// live asset and both preference keys are deleted.
        /// </summary>
        public static void ResetBindings()
        {
            Ensure();
            CancelRebinding();
            asset.RemoveAllBindingOverrides();
            PlayerPrefs.DeleteKey(BindingPreference);
            PlayerPrefs.DeleteKey(LegacyBindingPreference);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Wrapper that JsonUtility serializes; the private field name bindings becomes the JSON
        /// key.
        /// </summary>
        [Serializable] private sealed class SavedBindings
        {
            [SerializeField] private BindingRecord[] bindings;
            public BindingRecord[] Bindings => bindings;
            public SavedBindings(BindingRecord[] records) { bindings = records; }
        }

        /// <summary>
        /// One saved override, keyed by action name and binding index within that action.
        /// </summary>
        [Serializable] private struct BindingRecord
        {
            [SerializeField] private string action;
            [SerializeField] private int index;
            [SerializeField] private string path;
            public string Action => action; public int Index => index; public string Path => path;
            public BindingRecord(string actionName, int bindingIndex, string bindingPath) { action = actionName; index = bindingIndex; path = bindingPath; }
        }
    }
}
