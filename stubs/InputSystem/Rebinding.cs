// Stand-in for Unity's Input System binding overrides, display strings and interactive rebinding (InputActionRebindingExtensions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            action.Bindings[bindingIndex].m_OverridePath = path;
            InputSystem.Evaluate();
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            action.Bindings[bindingIndex].m_OverridePath = null;
            InputSystem.Evaluate();
        }

        /// <summary>
        /// Short names as Unity shows them ("LMB", "Scroll Wheel", "A", "LB", "LS", "D-Pad/Up", "Cross",
        /// key characters); a composite joins its parts with "/"; "Hold " leads unless interactions are left out.
        /// </summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            var bindings = action.Bindings;
            var binding = bindings[bindingIndex];
            string text;
            if (binding.isComposite)
            {
                var parts = new List<string>();
                for (int i = bindingIndex + 1; i < bindings.Length && bindings[i].isPartOfComposite; i++)
                    parts.Add(DisplayName(bindings[i], options));
                text = string.Join("/", parts);
            }
            else
            {
                text = DisplayName(binding, options);
            }
            string interactions = string.IsNullOrEmpty(binding.interactions) ? action.interactions : binding.interactions;
            if ((options & InputBinding.DisplayStringOptions.DontIncludeInteractions) == 0 && !string.IsNullOrEmpty(interactions)
                && interactions.StartsWith("Hold", StringComparison.OrdinalIgnoreCase))
                text = "Hold " + text;
            return text;
        }

        private static readonly Dictionary<string, string> s_Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["leftButton"] = "LMB", ["rightButton"] = "RMB", ["middleButton"] = "MMB", ["scroll"] = "Scroll Wheel",
            ["position"] = "Position", ["delta"] = "Delta",
            ["buttonSouth"] = "A", ["buttonEast"] = "B", ["buttonWest"] = "X", ["buttonNorth"] = "Y",
            ["leftShoulder"] = "LB", ["rightShoulder"] = "RB", ["leftTrigger"] = "LT", ["rightTrigger"] = "RT",
            ["leftStick"] = "LS", ["rightStick"] = "RS", ["leftStickPress"] = "Left Stick Press", ["rightStickPress"] = "Right Stick Press",
            ["dpad"] = "D-Pad", ["start"] = "Start", ["select"] = "Select",
            ["space"] = " ", ["tab"] = "Tab", ["escape"] = "Esc", ["enter"] = "Enter", ["backspace"] = "Backspace",
            ["leftShift"] = "Shift", ["rightShift"] = "Right Shift", ["leftCtrl"] = "Ctrl", ["rightCtrl"] = "Right Ctrl",
            ["leftAlt"] = "Alt", ["rightAlt"] = "Right Alt", ["upArrow"] = "Up Arrow", ["downArrow"] = "Down Arrow",
            ["leftArrow"] = "Left Arrow", ["rightArrow"] = "Right Arrow", ["slash"] = "/", ["backslash"] = "\\",
            ["minus"] = "-", ["equals"] = "=", ["leftBracket"] = "[", ["rightBracket"] = "]", ["period"] = ".",
            ["comma"] = ",", ["semicolon"] = ";", ["quote"] = "'", ["backquote"] = "`",
            ["numpadPlus"] = "+", ["numpadMinus"] = "-", ["numpadMultiply"] = "*", ["numpadDivide"] = "/"
        };

        private static readonly Dictionary<string, string> s_DualShockNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["buttonSouth"] = "Cross", ["buttonEast"] = "Circle", ["buttonWest"] = "Square", ["buttonNorth"] = "Triangle",
            ["leftShoulder"] = "L1", ["rightShoulder"] = "R1", ["leftTrigger"] = "L2", ["rightTrigger"] = "R2",
            ["leftStickPress"] = "L3", ["rightStickPress"] = "R3", ["start"] = "Options", ["select"] = "Share"
        };

        private static string DisplayName(InputBinding binding, InputBinding.DisplayStringOptions options)
        {
            string path = (options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? binding.path : binding.effectivePath;
            if (string.IsNullOrEmpty(path)) return "";
            var parts = path.Split('/');
            bool dualShock = parts[0].IndexOf("DualShock", StringComparison.OrdinalIgnoreCase) >= 0;
            if (parts.Length > 1 && parts[1].StartsWith("scroll", StringComparison.OrdinalIgnoreCase)) return "Scroll Wheel";
            var names = parts.Skip(1).Select(p =>
                dualShock && s_DualShockNames.TryGetValue(p, out var ds) ? ds
                : s_Names.TryGetValue(p, out var n) ? n
                : p.Length == 1 ? p.ToUpperInvariant()
                : char.ToUpperInvariant(p[0]) + p.Substring(1));
            return string.Join("/", names);
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            return new RebindingOperation { m_Action = action, m_BindingIndex = bindingIndex < 0 ? 0 : bindingIndex };
        }

        /// <summary>Completes on the next control the host presses (InputSystem applies it at the next update).</summary>
        public sealed class RebindingOperation : IDisposable
        {
            internal InputAction m_Action;
            internal int m_BindingIndex;
            private readonly List<string> m_CancelPaths = new List<string>();
            private Action<RebindingOperation> m_OnComplete;
            private Action<RebindingOperation> m_OnCancel;

            public InputAction action => m_Action;
            public InputControl selectedControl { get; private set; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                m_CancelPaths.Add(binding);
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                m_OnCancel = callback;
                return this;
            }

            /// <summary>
            /// This stub does not check whether the action is enabled; Unity's Start throws when it
            /// is.
            /// </summary>
            public RebindingOperation Start()
            {
                started = true;
                InputSystem.s_Rebind = this;
                return this;
            }

            public void Cancel()
            {
                if (!started || completed || canceled) return;
                canceled = true;
                if (InputSystem.s_Rebind == this) InputSystem.s_Rebind = null;
                m_OnCancel?.Invoke(this);
            }

            /// <summary>Takes a pressed control: cancels on a canceling control, else overrides the binding with it.</summary>
            internal void Take(InputControl control)
            {
                if (m_CancelPaths.Any(p => InputSystem.FindControls(p).Contains(control)))
                {
                    Cancel();
                    return;
                }
                selectedControl = control;
                completed = true;
                InputSystem.s_Rebind = null;
                string path = control.path;
                m_Action.ApplyBindingOverride(m_BindingIndex, $"<{control.device.layout}>{path.Substring(path.IndexOf('/', 1))}");
                m_OnComplete?.Invoke(this);
            }

            public void Dispose()
            {
                if (InputSystem.s_Rebind == this) InputSystem.s_Rebind = null;
            }
        }
    }
}
