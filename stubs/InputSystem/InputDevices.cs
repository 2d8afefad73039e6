// Stand-in for the Input System devices: Keyboard, Mouse and Pointer with the controls the game reads.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>The keys the game reads and the host types.</summary>
    public enum Key
    {
        /// <summary>
        /// Only these ten keys exist, and Space is 0; the Input System's Key starts with None at 0
        /// and lists every key.
        /// </summary>
        Space,
        Escape,
        A,
        D,
        K,
        M,
        N,
        S,
        W,
        F12,
    }

    public abstract class InputDevice
    {
        private readonly Dictionary<string, InputControl> _controls =
            new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        internal InputDevice(string name)
        {
            this.name = name;
        }

        public string name { get; }

        internal T Add<T>(T control) where T : InputControl
        {
            _controls[control.name] = control;
            return control;
        }

        /// <summary>The control named by the part of a binding path after the device, e.g. "w".</summary>
        internal InputControl FindControl(string controlName)
        {
            _controls.TryGetValue(controlName, out InputControl control);
            return control;
        }

        internal void Latch()
        {
            foreach (InputControl control in Distinct())
            {
                control.Latch();
            }
        }

        internal void ResetState()
        {
            foreach (InputControl control in Distinct())
            {
                control.ResetState();
            }
        }

        private IEnumerable<InputControl> Distinct() => new HashSet<InputControl>(_controls.Values);
    }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();

        internal Keyboard()
            : base("Keyboard")
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                string controlName = key.ToString().ToLowerInvariant();
                _keys[key] = Add(new KeyControl(this, controlName));
            }
        }

        /// <summary>
        /// This is never null here, unlike the Input System, where it is null while no keyboard is
        /// connected.
        /// </summary>
        public static Keyboard current
        {
            get
            {
                InputRuntime.Ensure();
                return InputRuntime.Keyboard;
            }
        }

        public KeyControl this[Key key] => _keys[key];

        public KeyControl aKey => _keys[Key.A];
        public KeyControl dKey => _keys[Key.D];
        public KeyControl kKey => _keys[Key.K];
        public KeyControl mKey => _keys[Key.M];
        public KeyControl nKey => _keys[Key.N];
        public KeyControl sKey => _keys[Key.S];
        public KeyControl wKey => _keys[Key.W];
        public KeyControl f12Key => _keys[Key.F12];
    }

    public class Pointer : InputDevice
    {
        internal Pointer(string name)
            : base(name)
        {
            position = Add(new Vector2Control(this, "position", accumulates: false));
            delta = Add(new Vector2Control(this, "delta", accumulates: true));
        }

        /// <summary>The pointer in use: the mouse.</summary>
        public static Pointer current
        {
            get
            {
                InputRuntime.Ensure();
                return InputRuntime.Mouse;
            }
        }

        /// <summary>Screen position in pixels, origin bottom left.</summary>
        public Vector2Control position { get; }

        /// <summary>Movement in pixels since the previous frame.</summary>
        public Vector2Control delta { get; }
    }

    public class Mouse : Pointer
    {
        internal Mouse()
            : base("Mouse")
        {
            // The mouse has only these two buttons here; the Input System's Mouse also has middle,
            // forward and back buttons and scroll.
            leftButton = Add(new ButtonControl(this, "leftButton"));
            rightButton = Add(new ButtonControl(this, "rightButton"));
        }

        public static new Mouse current
        {
            get
            {
                InputRuntime.Ensure();
                return InputRuntime.Mouse;
            }
        }

        public ButtonControl leftButton { get; }

        public ButtonControl rightButton { get; }
    }
}
