// Stand-in entry for device input (no Unity counterpart): the host presses, releases and moves controls; applied at the next input update.
using System;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class HostInput
    {
        /// <summary>
        /// Presses a control ("&lt;Keyboard&gt;/space", "&lt;Mouse&gt;/leftButton", "&lt;Gamepad&gt;/buttonSouth") or an action
        /// ("Game/GrabUse" or "GrabUse": its first binding's control that exists). An interactive rebinding
        /// in progress takes the press instead.
        /// </summary>
        public static void Press(string actionOrControlPath)
        {
            var control = Resolve(actionOrControlPath, false);
            InputSystem.s_Queue.Enqueue(() =>
            {
                if (InputSystem.s_Rebind != null) InputSystem.s_Rebind.Take(control);
                else control.Set(new Vector2(1, 0));
            });
        }

        public static void Release(string actionOrControlPath)
        {
            var control = Resolve(actionOrControlPath, false);
            InputSystem.s_Queue.Enqueue(() => control.Set(Vector2.zero));
        }

        /// <summary>
        /// Sets a stick, axis or scroll ("&lt;Gamepad&gt;/leftStick", "&lt;Mouse&gt;/scroll"; a one-axis control takes
        /// value.x) or an action's first binding that is not a composite part (a composite gets its parts set).
        /// </summary>
        public static void SetValue(string actionOrControlPath, Vector2 value)
        {
            if (!IsControlPath(actionOrControlPath))
            {
                var action = FindAction(actionOrControlPath);
                var bindings = action.Bindings;
                int index = Array.FindIndex(bindings, b => !b.isPartOfComposite);
                if (index < 0) throw new ArgumentException($"Action '{action}' has no binding to set");
                if (bindings[index].isComposite)
                {
                    for (int i = index + 1; i < bindings.Length && bindings[i].isPartOfComposite; i++)
                    {
                        var part = FindControl(bindings[i].effectivePath);
                        float v = bindings[i].name switch
                        {
                            "up" => value.y, "down" => -value.y, "left" => -value.x, "right" => value.x,
                            "positive" => value.x, "negative" => -value.x, _ => 0
                        };
                        if (part != null) InputSystem.s_Queue.Enqueue(() => part.Set(new Vector2(Math.Max(v, 0), 0)));
                    }
                    return;
                }
                actionOrControlPath = bindings[index].effectivePath;
            }
            var control = Resolve(actionOrControlPath, true);
            InputSystem.s_Queue.Enqueue(() => control.Set(control.m_IsVector ? value : new Vector2(value.x, 0)));
        }

        /// <summary>Moves the first native mouse to a screen position (delta = the move, for this update).</summary>
        public static void SetPointer(Vector2 screenPosition)
        {
            var mouse = InputSystem.s_Devices.OfType<Mouse>().FirstOrDefault(m => m.native) ?? throw new InvalidOperationException("No native mouse");
            InputSystem.s_Queue.Enqueue(() =>
            {
                mouse.delta.Write(mouse.delta.Raw + (screenPosition - mouse.position.Raw));
                mouse.position.Set(screenPosition);
            });
        }

        private static bool IsControlPath(string text) => text.StartsWith("<") || text.StartsWith("*/");

        private static InputAction FindAction(string name)
        {
            bool Named(InputAction a) => string.Equals(a.ToString(), name, StringComparison.OrdinalIgnoreCase) || string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase);
            return InputSystem.s_Enabled.FirstOrDefault(Named)
                ?? Enumerable.Reverse(InputSystem.s_Assets).Select(a => a.FindAction(name)).FirstOrDefault(a => a != null)
                ?? throw new ArgumentException($"No input action '{name}'");
        }

        private static InputControl Resolve(string text, bool valueBinding)
        {
            if (IsControlPath(text))
                return FindControl(text) ?? throw new ArgumentException($"No control at '{text}'");
            var action = FindAction(text);
            foreach (var binding in action.Bindings)
            {
                if (binding.isComposite || valueBinding && binding.isPartOfComposite) continue;
                var control = FindControl(binding.effectivePath);
                if (control != null) return control;
            }
            throw new ArgumentException($"Action '{action}' has no bound control");
        }

        /// <summary>The control on the first device that has it (native devices come first); a gamepad is connected on first use.</summary>
        private static InputControl FindControl(string path)
        {
            var control = InputSystem.FindControls(path).FirstOrDefault();
            if (control == null && path.StartsWith("<") && path.IndexOf("Gamepad", StringComparison.OrdinalIgnoreCase) >= 0
                && !InputSystem.s_Devices.OfType<Gamepad>().Any())
            {
                bool dualShock = path.IndexOf("DualShock", StringComparison.OrdinalIgnoreCase) >= 0;
                InputSystem.AddDevice(dualShock ? new DualShock.DualShockGamepad { name = "DualShockGamepad", native = true } : new Gamepad { name = "Gamepad", native = true });
                control = InputSystem.FindControls(path).FirstOrDefault();
            }
            return control;
        }
    }
}
