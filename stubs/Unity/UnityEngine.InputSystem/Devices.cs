// Part of the Unity stand-in: Input System devices, controls and the input update (values set by a host or a test) (see README, stubs/).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public class InputSettings
    {
        public float defaultButtonPressPoint { get; set; } = 0.5f;
    }

    /// <summary>
    /// The input update. Stand-in: a host or a test queues control values with <see cref="QueueValue"/>
    /// (or Press/Release); <see cref="Update"/> (the host calls it at the start of each frame) sends
    /// one state event per device to onEvent, applies the values, then raises onAfterUpdate.
    /// </summary>
    public static class InputSystem
    {
        private static readonly List<(InputControl control, Vector2 value)> queue = new List<(InputControl, Vector2)>();
        private static readonly List<InputDevice> devices = new List<InputDevice>();

        public static InputSettings settings { get; set; } = new InputSettings();
        public static event Action<InputEventPtr, InputDevice> onEvent;
        public static event Action onAfterUpdate;

        /// <summary>Adds a device of type T; it becomes that type's current device.</summary>
        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var device = new T();
            devices.Add(device);
            device.MakeCurrent();
            return device;
        }

        /// <summary>Stand-in: queues a new value for a control (x carries a button's or axis' value).</summary>
        public static void QueueValue(InputControl control, Vector2 value)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));
            queue.Add((control, value));
        }

        /// <summary>Stand-in: queues a button press (value 1).</summary>
        public static void Press(ButtonControl button) => QueueValue(button, new Vector2(1f, 0f));

        /// <summary>Stand-in: queues a button release (value 0).</summary>
        public static void Release(ButtonControl button) => QueueValue(button, Vector2.zero);

        public static void Update()
        {
            // Delta controls (the mouse scroll) hold only what arrived since the last update, as in Unity.
            foreach (var device in devices)
                device.ResetDeltas();
            var pending = queue.ToArray();
            queue.Clear();
            var seen = new List<InputDevice>();
            foreach (var (control, _) in pending)
                if (!seen.Contains(control.device))
                    seen.Add(control.device);
            foreach (var device in seen)
            {
                var changes = new List<(InputControl control, Vector2 value)>();
                foreach (var change in pending)
                    if (change.control.device == device)
                        changes.Add(change);
                var eventPtr = new InputEventPtr(new InputEventData(StateEvent.Type, device, changes));
                onEvent?.Invoke(eventPtr, device);
                foreach (var (control, value) in changes)
                    control.Apply(value, Time.frameCount);
            }
            onAfterUpdate?.Invoke();
        }

        /// <summary>Finds the control that a binding path such as "&lt;Keyboard&gt;/w" names on the current devices.</summary>
        internal static InputControl FindControl(string path)
        {
            if (string.IsNullOrEmpty(path) || path[0] != '<')
                return null;
            int close = path.IndexOf('>');
            if (close < 0 || close + 2 > path.Length)
                return null;
            string layout = path.Substring(1, close - 1);
            string controlName = path.Substring(close + 2);
            for (int index = devices.Count - 1; index >= 0; index--)
            {
                var device = devices[index];
                if (device.layout == layout && device.FindChild(controlName) is InputControl control)
                    return control;
            }
            return null;
        }
    }

    /// <summary>A named control of a device; its value is kept as a Vector2 (x alone for buttons and axes).</summary>
    public abstract class InputControl
    {
        internal Vector2 state;

        protected InputControl(string name) { this.name = name; }

        public string name { get; }
        public InputDevice device { get; internal set; }

        /// <summary>Shown to players: single letters in upper case, other names with a capital and spaces.</summary>
        public virtual string displayName
        {
            get
            {
                if (name.Length == 1)
                    return name.ToUpperInvariant();
                var text = new System.Text.StringBuilder();
                for (int index = 0; index < name.Length; index++)
                {
                    char c = name[index];
                    if (index == 0) text.Append(char.ToUpperInvariant(c));
                    else if (char.IsUpper(c)) text.Append(' ').Append(c);
                    else text.Append(c);
                }
                return text.ToString();
            }
        }

        internal virtual void Apply(Vector2 value, int frame) => state = value;
    }

    public abstract class InputDevice : InputControl
    {
        private readonly Dictionary<string, InputControl> children = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        protected InputDevice(string layout) : base(layout) { this.layout = layout; }

        public string layout { get; }

        protected T Add<T>(T control) where T : InputControl
        {
            control.device = this;
            children[control.name] = control;
            return control;
        }

        internal void ResetDeltas()
        {
            foreach (var control in children.Values)
                if (control is Vector2Control { isDelta: true })
                    control.state = Vector2.zero;
        }

        internal InputControl FindChild(string controlName) => children.TryGetValue(controlName, out var control) ? control : null;

        internal abstract void MakeCurrent();
    }

    /// <summary>The keys of the stand-in keyboard (the bound ones and the usual others a player may rebind to).</summary>
    public enum Key
    {
        None, Space, Enter, Tab, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0, LeftShift, RightShift,
        LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    /// <summary>A keyboard with one KeyControl per Key (named like "w", "escape", "f10", "leftArrow").</summary>
    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public Keyboard() : base("Keyboard")
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None)
                    continue;
                string keyName = key.ToString();
                keys[key] = Add(new KeyControl(char.ToLowerInvariant(keyName[0]) + keyName.Substring(1), key));
            }
            anyKey = new AnyKeyControl(this);
        }

        public static Keyboard current { get; private set; }

        public KeyControl this[Key key] => keys[key];

        public ButtonControl anyKey { get; }

        internal IEnumerable<KeyControl> allKeys => keys.Values;

        internal override void MakeCurrent() => current = this;

        private sealed class AnyKeyControl : ButtonControl
        {
            private readonly Keyboard keyboard;

            internal AnyKeyControl(Keyboard keyboard) : base("anyKey")
            {
                this.keyboard = keyboard;
                device = keyboard;
            }

            public override bool isPressed
            {
                get
                {
                    foreach (var key in keyboard.allKeys)
                        if (key.isPressed) return true;
                    return false;
                }
            }
        }
    }

    public class Mouse : InputDevice
    {
        public Mouse() : base("Mouse")
        {
            position = Add(new Vector2Control("position"));
            scroll = Add(new Vector2Control("scroll") { isDelta = true });
            leftButton = Add(new ButtonControl("leftButton"));
            rightButton = Add(new ButtonControl("rightButton"));
            middleButton = Add(new ButtonControl("middleButton"));
            forwardButton = Add(new ButtonControl("forwardButton"));
            backButton = Add(new ButtonControl("backButton"));
        }

        public static Mouse current { get; private set; }

        public Vector2Control position { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public ButtonControl forwardButton { get; }
        public ButtonControl backButton { get; }

        internal override void MakeCurrent() => current = this;
    }
}
