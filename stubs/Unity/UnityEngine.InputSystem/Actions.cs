// Part of the Unity stand-in: Input System actions, maps and bindings read from the device controls (see README, stubs/).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
    }

    /// <summary>
    /// An action over its bindings: while enabled it reads the bound controls of the current devices
    /// (a "2DVector" composite from its Up/Down/Left/Right parts).
    /// </summary>
    public class InputAction
    {
        private readonly List<InputBinding> bindingList = new List<InputBinding>();

        internal InputAction(string name, string binding)
        {
            this.name = name;
            if (!string.IsNullOrEmpty(binding))
                bindingList.Add(new InputBinding { path = binding });
        }

        public string name { get; }
        public bool enabled { get; private set; }
        public IReadOnlyList<InputBinding> bindings => bindingList;

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        /// <summary>
        /// This stub ignores interactions and processors, whereas the Input System applies them to
        /// the composite.
        /// </summary>
        public CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
        {
            bindingList.Add(new InputBinding { name = composite, path = composite, isComposite = true });
            return new CompositeSyntax(this, bindingList.Count - 1);
        }

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            var binding = bindingList[bindingIndex];
            binding.overridePath = path;
            bindingList[bindingIndex] = binding;
        }

        internal void RemoveAllBindingOverrides()
        {
            for (int index = 0; index < bindingList.Count; index++)
                ApplyBindingOverride(index, null);
        }

        public string GetBindingDisplayString(int bindingIndex)
        {
            var binding = bindingList[bindingIndex];
            if (binding.isComposite)
            {
                var parts = new List<string>();
                for (int index = bindingIndex + 1; index < bindingList.Count && bindingList[index].isPartOfComposite; index++)
                    parts.Add(GetBindingDisplayString(index));
                return string.Join("/", parts);
            }
            return DisplayPath(binding.effectivePath);
        }

        private static string DisplayPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            var control = InputSystem.FindControl(path);
            if (control != null)
                return control.displayName;
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 value = enabled ? ReadVector() : Vector2.zero;
            if (typeof(TValue) == typeof(Vector2))
                return (TValue)(object)value;
            // The Input System throws when a Vector2 value is read as float. This stub instead
            // gives x, or the vector's length when y is non-zero.
            if (typeof(TValue) == typeof(float))
                return (TValue)(object)(value.y == 0f ? value.x : value.magnitude);
            throw new InvalidOperationException("Cannot read value of type " + typeof(TValue).Name + " from action '" + name + "'.");
        }

        /// <summary>True when a bound button (or composite part) went down this frame.</summary>
        public bool WasPressedThisFrame()
        {
            if (!enabled)
                return false;
            foreach (var binding in bindingList)
                if (!binding.isComposite && InputSystem.FindControl(binding.effectivePath) is ButtonControl button && button.wasPressedThisFrame)
                    return true;
            return false;
        }

        private Vector2 ReadVector()
        {
            Vector2 best = Vector2.zero;
            for (int index = 0; index < bindingList.Count; index++)
            {
                var binding = bindingList[index];
                Vector2 value;
                if (binding.isComposite)
                {
                    value = Vector2.zero;
                    int part = index + 1;
                    for (; part < bindingList.Count && bindingList[part].isPartOfComposite; part++)
                    {
                        float amount = InputSystem.FindControl(bindingList[part].effectivePath) is ButtonControl button && button.isPressed ? 1f : 0f;
                        switch (bindingList[part].name)
                        {
                            case "Up": value.y += amount; break;
                            case "Down": value.y -= amount; break;
                            case "Left": value.x -= amount; break;
                            case "Right": value.x += amount; break;
                        }
                    }
                    // Diagonals are normalized, so no direction moves faster.
                    if (value.sqrMagnitude > 1f)
                        value = value.normalized;
                    index = part - 1;
                }
                else if (binding.isPartOfComposite)
                    continue;
                else
                {
                    var control = InputSystem.FindControl(binding.effectivePath);
                    value = control is ButtonControl button ? new Vector2(button.ReadValue(), 0f) : control?.state ?? Vector2.zero;
                }
                if (value.sqrMagnitude > best.sqrMagnitude)
                    best = value;
            }
            return best;
        }

        public struct CompositeSyntax
        {
            private readonly InputAction action;
            private readonly int compositeIndex;

            internal CompositeSyntax(InputAction action, int compositeIndex)
            {
                this.action = action;
                this.compositeIndex = compositeIndex;
            }

            /// <summary>
            /// This stub ignores groups and processors, whereas the Input System keeps them on the
            /// part binding.
            /// </summary>
            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                action.bindingList.Add(new InputBinding { name = name, path = binding, isPartOfComposite = true });
                return this;
            }
        }
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public IReadOnlyList<InputAction> actions => actionList;

        /// <summary>
        /// Only name and binding are kept here. The type, interactions, processors, groups and
        /// expected layout are dropped, unlike the Input System, which stores them on the action.
        /// </summary>
        public InputAction AddAction(string name, InputActionType type = default, string binding = null, string interactions = null,
            string processors = null, string groups = null, string expectedControlLayout = null)
        {
            if (FindAction(name) != null)
                throw new InvalidOperationException("Action '" + name + "' already exists in map '" + this.name + "'.");
            var action = new InputAction(name, binding);
            actionList.Add(action);
            return action;
        }

        /// <summary>
        /// This stub matches only action names, ignoring case. The Input System also finds an
        /// action by its id.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            foreach (var action in actionList)
                if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
                    return action;
            if (throwIfNotFound)
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'.");
            return null;
        }

        internal void Enable()
        {
            foreach (var action in actionList)
                action.Enable();
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => maps;

        public void AddActionMap(InputActionMap map) => maps.Add(map);

        public void Enable()
        {
            foreach (var map in maps)
                map.Enable();
        }

        public void RemoveAllBindingOverrides()
        {
            foreach (var map in maps)
                foreach (var action in map.actions)
                    action.RemoveAllBindingOverrides();
        }
    }

    /// <summary>A reference to an action, as components hold them.</summary>
    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
    }
}
