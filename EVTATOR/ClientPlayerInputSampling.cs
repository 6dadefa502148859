/*
 * Turns raw key states into a movement direction and decides when gameplay keys are ignored
 * because a text field has focus, so that typing doesn't move the player or trigger the
 * fire-control toggle.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace EVTATOR
{
    public static class ClientPlayerInputSampling
    {
        public static float2 CalculateMovement(bool left, bool right, bool down, bool up)
        {
            return CalculateMovement(left, right, down, up, keyboardBlocked: false);
        }

        public static float2 CalculateMovement(bool left, bool right, bool down, bool up, bool keyboardBlocked)
        {
            if (keyboardBlocked)
                return float2.zero;

            // Opposing keys cancel out: right plus up gives (1,1), which normalizes to about
            // (0.707,0.707), so diagonal speed matches straight speed, and no keys or left plus
            // right give zero, which normalizesafe returns unchanged.
            var move = new float2(
                (right ? 1f : 0f) - (left ? 1f : 0f),
                (up ? 1f : 0f) - (down ? 1f : 0f));
            return math.normalizesafe(move);
        }

        public static bool IsGameplayHotkeyBlocked(GameObject selectedObject)
        {
            return selectedObject != null && selectedObject.GetComponent<InputField>() != null;
        }

        public static bool IsGameplayKeyboardBlocked(bool uguiTextInputFocused, bool toolkitTextInputFocused)
        {
            return uguiTextInputFocused || toolkitTextInputFocused;
        }

        public static bool ShouldToggleFireControlMode(bool keyboardPressed, bool keyboardBlocked, bool uiRequested)
        {
            // A UI request toggles even while the keyboard is blocked.
            return uiRequested || (keyboardPressed && !keyboardBlocked);
        }
    }
}
