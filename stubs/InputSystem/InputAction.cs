// Stand-in for UnityEngine.InputSystem.InputAction: bindings to the stand-in devices, evaluated each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
    }

    public enum InputActionPhase
    {
        Started,
        Performed,
        Canceled,
    }

    /// <summary>
    /// An action bound to device controls. While enabled it is evaluated at each frame start,
    /// after the devices latch: a Button goes started+performed on a press and canceled on the
    /// release; a Value goes started+performed when it leaves zero, performed on each change and
    /// canceled when it returns to zero.
    /// </summary>
    public class InputAction
    {
        private readonly List<Binding> _bindings = new List<Binding>();
        private Vector2 _value;
        private bool _inProgress;

        public InputAction(string name = null, InputActionType type = InputActionType.Value,
            string binding = null)
        {
            this.name = name;
            this.type = type;
            if (!string.IsNullOrEmpty(binding))
            {
                AddBindingPath(binding);
            }
        }

        public string name { get; }

        public InputActionType type { get; }

        public InputActionMap actionMap { get; internal set; }

        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            _inProgress = false;
            _value = Vector2.zero;
            InputRuntime.Register(this);
        }

        /// <summary>Disabling an action in progress cancels it first, as in Unity.</summary>
        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            if (_inProgress)
            {
                _inProgress = false;
                _value = Vector2.zero;
                Raise(InputActionPhase.Canceled);
            }
            enabled = false;
            _value = Vector2.zero;
            InputRuntime.Unregister(this);
        }

        internal void AddBindingPath(string path) => _bindings.Add(new Binding(path));

        internal Binding AddComposite(string composite) => Add(new Binding(composite, composite: true));

        private Binding Add(Binding binding)
        {
            _bindings.Add(binding);
            return binding;
        }

        /// <summary>Dropped by Engine.Reset: disabled without callbacks.</summary>
        internal void ForceDisable()
        {
            enabled = false;
            _inProgress = false;
            _value = Vector2.zero;
        }

        /// <summary>Runs once per frame while enabled, after the devices latched.</summary>
        internal void Evaluate()
        {
            // The strongest binding wins, as in Unity's conflict resolution.
            Vector2 value = Vector2.zero;
            float magnitude = 0f;
            bool pressEdge = false;
            bool releaseEdge = false;
            bool down = false;
            foreach (Binding b in _bindings)
            {
                if (!b.Resolved)
                {
                    continue;
                }
                Vector2 v = b.Read(out bool vector);
                float m = vector ? v.magnitude : Mathf.Abs(v.x);
                if (m > magnitude)
                {
                    magnitude = m;
                    value = v;
                }
                pressEdge |= b.WasPressed;
                releaseEdge |= b.WasReleased;
                down |= m >= 0.5f;
            }

            if (type == InputActionType.Button)
            {
                EvaluateButton(value, down, pressEdge, releaseEdge);
            }
            else
            {
                EvaluateValue(value, magnitude > 0f);
            }
        }

        private void EvaluateButton(Vector2 value, bool down, bool pressEdge, bool releaseEdge)
        {
            // Released (or released and pressed again) since the last frame ends the press.
            if (_inProgress && (!down || (releaseEdge && pressEdge)))
            {
                Cancel();
            }
            // Only a press edge starts a button: a key already held when enabling does not.
            if (!_inProgress && pressEdge && enabled)
            {
                _inProgress = true;
                _value = down ? value : new Vector2(1f, 0f);
                Raise(InputActionPhase.Started);
                if (_inProgress && enabled)
                {
                    Raise(InputActionPhase.Performed);
                }
            }
            // A press and release within one frame: the whole cycle this frame.
            if (_inProgress && !down && enabled)
            {
                Cancel();
            }
            if (_inProgress)
            {
                _value = value;
            }
        }

        private void EvaluateValue(Vector2 value, bool actuated)
        {
            if (actuated)
            {
                if (!_inProgress)
                {
                    _inProgress = true;
                    _value = value;
                    Raise(InputActionPhase.Started);
                    if (_inProgress && enabled)
                    {
                        Raise(InputActionPhase.Performed);
                    }
                }
                else if (value != _value)
                {
                    _value = value;
                    Raise(InputActionPhase.Performed);
                }
            }
            else if (_inProgress)
            {
                Cancel();
            }
        }

        private void Cancel()
        {
            _inProgress = false;
            _value = Vector2.zero;
            Raise(InputActionPhase.Canceled);
        }

        private void Raise(InputActionPhase callbackPhase)
        {
            var context = new CallbackContext(callbackPhase, _value);
            Action<CallbackContext> handler = callbackPhase switch
            {
                InputActionPhase.Started => started,
                InputActionPhase.Performed => performed,
                _ => canceled,
            };
            handler?.Invoke(context);
        }

        /// <summary>What a callback receives: the phase and the value at that moment.</summary>
        public readonly struct CallbackContext
        {
            private readonly Vector2 _value;

            internal CallbackContext(InputActionPhase phase, Vector2 value)
            {
                this.phase = phase;
                _value = value;
            }

            public InputActionPhase phase { get; }

            public bool started => phase == InputActionPhase.Started;

            public bool performed => phase == InputActionPhase.Performed;

            public bool canceled => phase == InputActionPhase.Canceled;

            /// <summary>The value as a Vector2, the only type the game reads.</summary>
            public TValue ReadValue<TValue>() where TValue : struct => (TValue)(object)_value;
        }

        /// <summary>A binding: one control, or a composite whose parts are controls.</summary>
        internal sealed class Binding
        {
            private readonly InputControl _control;
            private readonly bool _composite;
            private readonly List<(string part, InputControl control)> _parts =
                new List<(string, InputControl)>();

            public Binding(string path, bool composite = false)
            {
                _composite = composite;
                if (!composite)
                {
                    _control = InputRuntime.Resolve(path);
                }
            }

            public bool Resolved => _composite ? _parts.Exists(p => p.control != null) : _control != null;

            public void AddPart(string part, string path) => _parts.Add((part, InputRuntime.Resolve(path)));

            public bool WasPressed => !_composite && _control is Controls.ButtonControl b && b.wasPressedThisFrame;

            public bool WasReleased => !_composite && _control is Controls.ButtonControl b && b.wasReleasedThisFrame;

            public Vector2 Read(out bool isVector)
            {
                if (!_composite)
                {
                    isVector = _control.IsVector;
                    return _control.VectorValue;
                }
                isVector = true;
                float up = Part("up"), down = Part("down"), left = Part("left"), right = Part("right");
                var v = new Vector2(right - left, up - down);
                // Digital normalized: diagonals have length 1.
                return v.magnitude > 1f ? v.normalized : v;
            }

            private float Part(string part)
            {
                float max = 0f;
                foreach (var p in _parts)
                {
                    if (p.control != null && p.part.Equals(part, StringComparison.OrdinalIgnoreCase))
                    {
                        max = Mathf.Max(max, p.control.Magnitude);
                    }
                }
                return max;
            }
        }
    }
}
