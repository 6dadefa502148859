// Part of the Unity stand-in: Input System button, key and vector controls (see README, stubs/).
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button: pressed at or above the press point; remembers the frames it went down and up.</summary>
    public class ButtonControl : InputControl
    {
        private int pressFrame = -1;

        public ButtonControl(string name) : base(name) { }

        public float ReadValue() => state.x;
        public virtual bool isPressed => state.x >= InputSystem.settings.defaultButtonPressPoint;
        public bool wasPressedThisFrame => pressFrame == Time.frameCount;

        internal override void Apply(Vector2 value, int frame)
        {
            bool before = isPressed;
            base.Apply(value, frame);
            if (!before && isPressed) pressFrame = frame;
        }

        /// <summary>Reads this button's value as the event carries it; false when the event is of another device.</summary>
        public bool ReadValueFromEvent(InputEventPtr inputEvent, out float value)
        {
            if (inputEvent.data == null || inputEvent.data.device != device)
            {
                value = 0f;
                return false;
            }
            value = inputEvent.data.TryGetValue(this, out var changed) ? changed.x : state.x;
            return true;
        }
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(string name, Key keyCode) : base(name) { this.keyCode = keyCode; }

        public Key keyCode { get; }
    }

    public class Vector2Control : InputControl
    {
        public Vector2Control(string name) : base(name) { }

        /// <summary>A delta (such as the scroll wheel) goes back to zero at the next update.</summary>
        internal bool isDelta;

        public Vector2 ReadValue() => state;
    }
}
