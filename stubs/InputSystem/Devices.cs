// Stand-in for Unity's Input System controls and devices (UnityEngine.InputSystem): values come from HostInput or InputState.Change.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal Vector2 m_Value;
        internal Func<Vector2> m_Derive;
        internal Action<Vector2> m_WriteThrough;
        internal bool m_IsVector;
        private readonly Dictionary<string, InputControl> m_Children = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public InputControl parent { get; private set; }
        public InputDevice device => parent == null ? this as InputDevice : parent.device;
        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        internal Vector2 Raw => m_Derive != null ? m_Derive() : m_Value;
        internal float Magnitude => m_IsVector ? Raw.magnitude : Math.Abs(Raw.x);

        internal T Add<T>(string childName, T child) where T : InputControl
        {
            child.name = childName;
            child.parent = this;
            m_Children[childName] = child;
            return child;
        }

        internal virtual InputControl Child(string childName) => m_Children.TryGetValue(childName, out var c) ? c : null;

        /// <summary>Writes a value and lets the enabled actions see it.</summary>
        internal void Set(Vector2 value)
        {
            Write(value);
            device?.MakeCurrent();
            InputSystem.Evaluate();
        }

        /// <summary>A derived part (a vector's x or y) writes into its parent's value.</summary>
        internal virtual void Write(Vector2 value)
        {
            if (m_WriteThrough != null) m_WriteThrough(value);
            else m_Value = value;
        }

        public override string ToString() => $"{GetType().Name}:{path}";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        internal abstract Vector2 ToRaw(TValue value);
    }

    public static class InputControlExtensions
    {
        public static bool IsPressed(this InputControl control, float buttonPressPoint = 0)
        {
            return control.Magnitude >= (buttonPressPoint > 0 ? buttonPressPoint : InputSystem.settings.defaultButtonPressPoint);
        }
    }

    public class InputDevice : InputControl
    {
        public bool native { get; internal set; }
        public bool added { get; internal set; }
        public bool enabled { get; internal set; } = true;

        internal virtual void MakeCurrent()
        {
        }

        internal bool IsLayout(string layout)
        {
            if (string.Equals(layout, name, StringComparison.OrdinalIgnoreCase)) return true;
            for (var t = GetType(); t != typeof(InputControl); t = t.BaseType)
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>Layout name used in binding paths: "Keyboard", "Mouse", "Gamepad", "DualShockGamepad".</summary>
        internal string layout => GetType().Name;

        internal virtual string Usage(string usage) => null;

        internal override InputControl Child(string childName)
        {
            if (childName.StartsWith("{")) childName = Usage(childName.Trim('{', '}'));
            return childName == null ? null : base.Child(childName);
        }

        public void CopyState<TState>(out TState state) where TState : struct, IInputStateTypeInfo
        {
            // Only a Mouse asked for a MouseState gets real data, and any other device or state
            // type gives a default state. Unity copies the device's actual state memory.
            state = this is Mouse m && typeof(TState) == typeof(MouseState) ? (TState)(object)m.GetState() : default;
        }

        public override string ToString() => $"{layout}:/{name}";
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        public Vector2Control delta { get; }

        public Pointer()
        {
            position = Add("position", new Vector2Control());
            delta = Add("delta", new Vector2Control());
        }
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; internal set; }

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }

        public Mouse()
        {
            leftButton = Add("leftButton", new ButtonControl());
            rightButton = Add("rightButton", new ButtonControl());
            middleButton = Add("middleButton", new ButtonControl());
            scroll = Add("scroll", new Vector2Control());
        }

        internal override void MakeCurrent() => current = this;

        internal MouseState GetState()
        {
            var s = new MouseState { position = position.ReadValue(), delta = delta.ReadValue(), scroll = scroll.ReadValue() };
            s.WithButton(MouseButton.Left, leftButton.isPressed).WithButton(MouseButton.Right, rightButton.isPressed);
            return s.WithButton(MouseButton.Middle, middleButton.isPressed);
        }
    }

    /// <summary>
    /// Any key name asked for becomes a new key on first use, even one that Unity's Keyboard does
    /// not have, whereas Unity's Keyboard has a fixed set of keys.
    /// </summary>
    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; }

        internal override void MakeCurrent() => current = this;

        internal override string Usage(string usage) => usage == "Cancel" ? "escape" : usage == "Submit" ? "enter" : null;

        /// <summary>Keys are made on first use of their name ("space", "a", "leftShift" ...).</summary>
        internal override InputControl Child(string childName) => base.Child(childName) ?? (childName.StartsWith("{") ? null : Add(childName, new KeyControl()));
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public DpadControl dpad { get; }

        public Gamepad()
        {
            buttonSouth = Add("buttonSouth", new ButtonControl());
            buttonEast = Add("buttonEast", new ButtonControl());
            buttonWest = Add("buttonWest", new ButtonControl());
            buttonNorth = Add("buttonNorth", new ButtonControl());
            leftShoulder = Add("leftShoulder", new ButtonControl());
            rightShoulder = Add("rightShoulder", new ButtonControl());
            leftTrigger = Add("leftTrigger", new ButtonControl());
            rightTrigger = Add("rightTrigger", new ButtonControl());
            startButton = Add("start", new ButtonControl());
            selectButton = Add("select", new ButtonControl());
            leftStickButton = Add("leftStickPress", new ButtonControl());
            rightStickButton = Add("rightStickPress", new ButtonControl());
            leftStick = Add("leftStick", new StickControl());
            rightStick = Add("rightStick", new StickControl());
            dpad = Add("dpad", new DpadControl());
        }

        internal override void MakeCurrent() => current = this;

        internal override string Usage(string usage) => usage == "Cancel" ? "buttonEast" : usage == "Submit" ? "buttonSouth" : null;
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        public override float ReadValue() => Raw.x;
        internal override Vector2 ToRaw(float value) => new Vector2(value, 0);
    }

    public class ButtonControl : AxisControl
    {
        private int _pressedUpdate, _releasedUpdate;

        public bool isPressed => this.IsPressed();
        public bool wasPressedThisFrame => _pressedUpdate == InputSystem.s_UpdateCount;
        public bool wasReleasedThisFrame => _releasedUpdate == InputSystem.s_UpdateCount;

        internal override void Write(Vector2 value)
        {
            bool was = isPressed;
            base.Write(value);
            if (isPressed != was)
            {
                if (was) _releasedUpdate = InputSystem.s_UpdateCount;
                else _pressedUpdate = InputSystem.s_UpdateCount;
            }
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; }
        public AxisControl y { get; }

        public Vector2Control()
        {
            m_IsVector = true;
            x = Add("x", new AxisControl { m_Derive = () => new Vector2(Raw.x, 0), m_WriteThrough = v => Write(new Vector2(v.x, Raw.y)) });
            y = Add("y", new AxisControl { m_Derive = () => new Vector2(Raw.y, 0), m_WriteThrough = v => Write(new Vector2(Raw.x, v.x)) });
        }

        public override Vector2 ReadValue() => Raw;
        internal override Vector2 ToRaw(Vector2 value) => value;
    }

    /// <summary>A stick: its up/down/left/right buttons follow its value.</summary>
    public class StickControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        /// <summary>
        /// No deadzone is applied to the stick value here. In Unity, a StickControl's value passes
        /// through a stickDeadzone processor by default.
        /// </summary>
        public StickControl()
        {
            up = Add("up", new ButtonControl { m_Derive = () => new Vector2(Math.Max(Raw.y, 0), 0) });
            down = Add("down", new ButtonControl { m_Derive = () => new Vector2(Math.Max(-Raw.y, 0), 0) });
            left = Add("left", new ButtonControl { m_Derive = () => new Vector2(Math.Max(-Raw.x, 0), 0) });
            right = Add("right", new ButtonControl { m_Derive = () => new Vector2(Math.Max(Raw.x, 0), 0) });
        }
    }

    /// <summary>A d-pad: its value follows its four buttons.</summary>
    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        public DpadControl()
        {
            up = Add("up", new ButtonControl());
            down = Add("down", new ButtonControl());
            left = Add("left", new ButtonControl());
            right = Add("right", new ButtonControl());
            // The four buttons combine without normalization, so up plus right gives (1, 1).
            // Unity's DpadControl normalizes a diagonal to about (0.71, 0.71).
            m_Derive = () => new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue());
        }

        internal override void Write(Vector2 value)
        {
            up.Write(new Vector2(Math.Max(value.y, 0), 0));
            down.Write(new Vector2(Math.Max(-value.y, 0), 0));
            left.Write(new Vector2(Math.Max(-value.x, 0), 0));
            right.Write(new Vector2(Math.Max(value.x, 0), 0));
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] _array;

        public ReadOnlyArray(TValue[] array)
        {
            _array = array ?? Array.Empty<TValue>();
        }

        public int Count => _array?.Length ?? 0;
        public TValue this[int index] => _array[index];

        public int IndexOf(Predicate<TValue> predicate)
        {
            for (int i = 0; i < Count; i++)
                if (predicate(_array[i])) return i;
            return -1;
        }

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(_array ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
