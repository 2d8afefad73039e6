// Stand-in for the Input System controls: buttons, keys and 2D vectors whose state the host sets.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>One control of a device (a key, a button, the pointer position).</summary>
    public abstract class InputControl
    {
        internal InputControl(InputDevice device, string name)
        {
            this.device = device;
            this.name = name;
        }

        public string name { get; }

        public InputDevice device { get; }

        /// <summary>Size of the latched value; a control is actuated when this is above zero.</summary>
        internal abstract float Magnitude { get; }

        /// <summary>The latched value as a vector (buttons give (value, 0)).</summary>
        internal abstract Vector2 VectorValue { get; }

        internal abstract bool IsVector { get; }

        /// <summary>Moves the state set since the last frame into the frame's readable state.</summary>
        internal abstract void Latch();

        internal abstract void ResetState();

        public override string ToString() => $"/{device.name}/{name}";
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// A button: the host sets it down or up between frames; at the frame start the press and
    /// release edges since the last frame become this frame's wasPressed/wasReleased.
    /// </summary>
    public class ButtonControl : InputControl
    {
        private bool _raw;
        private bool _pressedSinceLatch;
        private bool _releasedSinceLatch;

        internal ButtonControl(InputDevice device, string name)
            : base(device, name)
        {
        }

        public bool isPressed { get; private set; }

        public bool wasPressedThisFrame { get; private set; }

        public bool wasReleasedThisFrame { get; private set; }

        public float ReadValue() => isPressed ? 1f : 0f;

        internal override float Magnitude => isPressed ? 1f : 0f;

        internal override Vector2 VectorValue => new Vector2(ReadValue(), 0f);

        internal override bool IsVector => false;

        internal void Set(bool down)
        {
            if (down == _raw)
            {
                return;
            }
            _raw = down;
            if (down)
            {
                _pressedSinceLatch = true;
            }
            else
            {
                _releasedSinceLatch = true;
            }
        }

        internal override void Latch()
        {
            wasPressedThisFrame = _pressedSinceLatch;
            wasReleasedThisFrame = _releasedSinceLatch;
            isPressed = _raw;
            _pressedSinceLatch = false;
            _releasedSinceLatch = false;
        }

        internal override void ResetState()
        {
            _raw = false;
            _pressedSinceLatch = false;
            _releasedSinceLatch = false;
            Latch();
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Keyboard keyboard, string name)
            : base(keyboard, name)
        {
        }
    }

    /// <summary>
    /// A 2D value. Absolute controls (position) latch the last value set; accumulating controls
    /// (delta) latch the sum of the changes since the last frame and then start again from zero.
    /// </summary>
    public class Vector2Control : InputControl
    {
        private readonly bool _accumulates;
        private Vector2 _raw;
        private Vector2 _value;

        internal Vector2Control(InputDevice device, string name, bool accumulates)
            : base(device, name)
        {
            _accumulates = accumulates;
        }

        public Vector2 ReadValue() => _value;

        internal override float Magnitude => _value.magnitude;

        internal override Vector2 VectorValue => _value;

        internal override bool IsVector => true;

        internal void Set(Vector2 value) => _raw = value;

        /// <summary>The value set since the last latch (what the next frame will read).</summary>
        internal Vector2 Pending => _raw;

        internal void Add(Vector2 change) => _raw += change;

        internal override void Latch()
        {
            _value = _raw;
            if (_accumulates)
            {
                _raw = Vector2.zero;
            }
        }

        internal override void ResetState()
        {
            _raw = Vector2.zero;
            _value = Vector2.zero;
        }
    }
}
