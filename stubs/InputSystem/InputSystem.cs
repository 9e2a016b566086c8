// Stand-in for Unity's Input System static API (UnityEngine.InputSystem): devices, per-frame update on Engine.EarlyUpdate, low-level state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled
    }

    public class InputSettings
    {
        public float defaultHoldTime { get; set; } = 0.4f;
        public float defaultButtonPressPoint { get; set; } = 0.5f;
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        internal static readonly List<InputAction> s_Enabled = new List<InputAction>();
        internal static readonly List<InputActionAsset> s_Assets = new List<InputActionAsset>();
        internal static readonly Queue<Action> s_Queue = new Queue<Action>();
        internal static InputActionRebindingExtensions.RebindingOperation s_Rebind;
        internal static int s_UpdateCount = 1;
        internal static double s_Time;
        private static bool s_Evaluating, s_Dirty;

        public static event Action onAfterUpdate;
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static InputSettings settings { get; set; } = new InputSettings();
        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(s_Devices.ToArray());

        static InputSystem()
        {
            Engine.EarlyUpdate += Update;
            Engine.Resetting += Reset;
            AddDefaultDevices();
        }

        /// <summary>Touching the class subscribes it to the frame loop.</summary>
        internal static void EnsureInitialized()
        {
        }

        /// <summary>A desktop: a native keyboard and mouse. A gamepad is added when the host first uses one.</summary>
        private static void AddDefaultDevices()
        {
            AddDevice(new Keyboard { name = "Keyboard", native = true });
            AddDevice(new Mouse { name = "Mouse", native = true });
        }

        public static InputDevice AddDevice(string layout)
        {
            // The layout is picked by substring ("MyMouse" gives a Mouse), and a new Mouse,
            // Keyboard or Gamepad becomes current; in Unity the name must match a registered
            // layout.
            InputDevice device = layout.Contains("Mouse") ? new Mouse()
                : layout.Contains("Keyboard") ? new Keyboard()
                : layout.Contains("DualShock") ? new DualShock.DualShockGamepad()
                : layout.Contains("Gamepad") ? new Gamepad()
                : throw new ArgumentException($"Cannot find layout '{layout}'");
            device.name = layout;
            return AddDevice(device);
        }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            return AddDevice(new TDevice { name = name ?? typeof(TDevice).Name });
        }

        internal static TDevice AddDevice<TDevice>(TDevice device) where TDevice : InputDevice
        {
            device.added = true;
            s_Devices.Add(device);
            device.MakeCurrent();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (!s_Devices.Remove(device)) return;
            device.added = false;
            if (Mouse.current == device) Mouse.current = s_Devices.OfType<Mouse>().LastOrDefault();
            if (Keyboard.current == device) Keyboard.current = s_Devices.OfType<Keyboard>().LastOrDefault();
            if (Gamepad.current == device) Gamepad.current = s_Devices.OfType<Gamepad>().LastOrDefault();
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
            Evaluate();
        }

        public static void EnableDevice(InputDevice device)
        {
            if (device.enabled) return;
            device.enabled = true;
            onDeviceChange?.Invoke(device, InputDeviceChange.Enabled);
        }

        /// <summary>
        /// Controls named by a binding path: "&lt;Layout&gt;/control/child", "*/{Usage}", on every added device.
        /// </summary>
        internal static List<InputControl> FindControls(string path)
        {
            var result = new List<InputControl>();
            if (string.IsNullOrEmpty(path)) return result;
            var parts = path.Split('/');
            string layout = parts[0].Trim('<', '>');
            foreach (var device in s_Devices)
            {
                if (!device.enabled || layout != "*" && !device.IsLayout(layout)) continue;
                InputControl control = device;
                for (int i = 1; i < parts.Length && control != null; i++)
                    control = control.Child(parts[i]);
                if (control != null && control != device) result.Add(control);
            }
            return result;
        }

        /// <summary>
        /// Lets every enabled action see the current control values, firing its callbacks. A change made
        /// from inside a callback is seen on a further pass.
        /// </summary>
        internal static void Evaluate()
        {
            s_Dirty = true;
            if (s_Evaluating) return;
            s_Evaluating = true;
            try
            {
                while (s_Dirty)
                {
                    s_Dirty = false;
                    foreach (var action in s_Enabled.ToArray())
                        action.Evaluate();
                }
            }
            finally
            {
                s_Evaluating = false;
            }
        }

        /// <summary>One input update: deltas back to zero, host input applied, hold times checked, onAfterUpdate.</summary>
        private static void Update()
        {
            s_UpdateCount++;
            // Input time grows by a fixed 1/60 s per update, so hold interactions and
            // InputState.currentTime count updates. In Unity they follow the real clock.
            s_Time += 1.0 / 60;
            foreach (var pointer in s_Devices.OfType<Pointer>())
            {
                pointer.delta.Write(Vector2.zero);
                if (pointer is Mouse mouse) mouse.scroll.Write(Vector2.zero);
            }
            Evaluate();
            while (s_Queue.Count > 0)
                s_Queue.Dequeue()();
            Evaluate();
            foreach (var action in s_Enabled.ToArray())
                action.CheckHold();
            onAfterUpdate?.Invoke();
        }

        private static void Reset()
        {
            foreach (var action in s_Enabled.ToArray())
                action.ResetState();
            s_Enabled.Clear();
            s_Assets.Clear();
            s_Devices.Clear();
            s_Queue.Clear();
            s_Rebind = null;
            s_UpdateCount = 1;
            s_Time = 0;
            onAfterUpdate = null;
            onDeviceChange = null;
            Mouse.current = null;
            Keyboard.current = null;
            Gamepad.current = null;
            settings = new InputSettings();
            AddDefaultDevices();
        }
    }

    public interface IInputInteraction
    {
    }
}

namespace UnityEngine.InputSystem.Interactions
{
    /// <summary>Performed once the control has been held for duration (settings.defaultHoldTime if 0); canceled on an earlier release.</summary>
    public class HoldInteraction : IInputInteraction
    {
        public float duration;
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        /// <summary>
        /// Empty in this stub; Unity's Enable turns on enhanced touch tracking.
        /// </summary>
        public static void Enable()
        {
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public interface IInputStateTypeInfo
    {
    }

    public enum MouseButton
    {
        Left,
        Right,
        Middle,
        Forward,
        Back
    }

    public struct MouseState : IInputStateTypeInfo
    {
        public Vector2 position;
        public Vector2 delta;
        public Vector2 scroll;
        public ushort buttons;

        /// <summary>Changes this state (and returns it), like Unity's.</summary>
        public MouseState WithButton(MouseButton button, bool state = true)
        {
            if (state) buttons |= (ushort)(1 << (int)button);
            else buttons &= (ushort)~(1 << (int)button);
            return this;
        }
    }

    public static class InputState
    {
        /// <summary>Seconds of input time: 1/60 s per input update.</summary>
        public static double currentTime => InputSystem.s_Time;

        public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct
        {
            control.Set(control.ToRaw(value));
        }

        /// <summary>
        /// Only a Mouse given a MouseState is written. Any other device or state is ignored here,
        /// where Unity writes the state to any device. Only bits 0 to 2 of buttons (left, right,
        /// middle) are applied, so the forward and back buttons are dropped.
        /// </summary>
        public static void Change<TState>(InputDevice device, TState state) where TState : struct, IInputStateTypeInfo
        {
            if (device is Mouse mouse && state is MouseState s)
            {
                mouse.position.Write(s.position);
                mouse.delta.Write(s.delta);
                mouse.scroll.Write(s.scroll);
                mouse.leftButton.Write(new Vector2(s.buttons & 1, 0));
                mouse.rightButton.Write(new Vector2((s.buttons >> 1) & 1, 0));
                mouse.middleButton.Set(new Vector2((s.buttons >> 2) & 1, 0));
            }
        }
    }
}
