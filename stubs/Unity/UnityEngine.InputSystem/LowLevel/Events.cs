// Part of the Unity stand-in: Input System events as the input update sends them (see README, stubs/).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>A four-character code naming an event type.</summary>
    public readonly struct FourCC : IEquatable<FourCC>
    {
        private readonly int code;

        public FourCC(char a, char b, char c, char d) { code = (a << 24) | (b << 16) | (c << 8) | d; }

        public bool Equals(FourCC other) => code == other.code;
        public override bool Equals(object obj) => obj is FourCC other && Equals(other);
        public override int GetHashCode() => code;
        public static bool operator ==(FourCC a, FourCC b) => a.code == b.code;
        public static bool operator !=(FourCC a, FourCC b) => a.code != b.code;
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public static class StateEvent
    {
        public static FourCC Type => new FourCC('S', 'T', 'A', 'T');
    }

    public static class DeltaStateEvent
    {
        public static FourCC Type => new FourCC('D', 'L', 'T', 'A');
    }

    /// <summary>One device's new control values in one input update.</summary>
    public sealed class InputEventData
    {
        internal InputEventData(FourCC type, InputDevice device, List<(InputControl control, Vector2 value)> changes)
        {
            this.type = type;
            this.device = device;
            this.changes = changes;
        }

        internal readonly FourCC type;
        internal readonly InputDevice device;
        internal readonly List<(InputControl control, Vector2 value)> changes;

        internal bool TryGetValue(InputControl control, out Vector2 value)
        {
            for (int index = changes.Count - 1; index >= 0; index--)
            {
                if (changes[index].control == control)
                {
                    value = changes[index].value;
                    return true;
                }
            }
            value = default;
            return false;
        }
    }

    /// <summary>
    /// Unity's InputEventPtr points at an event in unmanaged memory, while this one only holds a
    /// managed InputEventData, with no size, id or time.
    /// </summary>
    public struct InputEventPtr
    {
        internal InputEventPtr(InputEventData data) { this.data = data; }

        internal readonly InputEventData data;

        public FourCC type => data?.type ?? default;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.LowLevel;

    public static class InputControlExtensions
    {
        /// <summary>
        /// The controls whose value the event changes, each listed once, with a new magnitude at or
        /// above <paramref name="magnitudeThreshold"/>.
        /// </summary>
        public static IEnumerable<InputControl> EnumerateChangedControls(this InputEventPtr eventPtr, InputDevice device = null, float magnitudeThreshold = -1f)
        {
            if (eventPtr.data == null || (device != null && eventPtr.data.device != device))
                yield break;
            var listed = new List<InputControl>();
            foreach (var (control, _) in eventPtr.data.changes)
            {
                if (listed.Contains(control))
                    continue;
                listed.Add(control);
                eventPtr.data.TryGetValue(control, out var value);
                if (value == control.state || value.magnitude < magnitudeThreshold)
                    continue;
                yield return control;
            }
        }
    }
}
