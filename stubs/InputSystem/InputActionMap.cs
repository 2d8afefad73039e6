// Stand-in for UnityEngine.InputSystem.InputActionMap and the setup calls a generated actions wrapper makes.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>A named group of actions enabled and disabled together.</summary>
    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        /// <summary>True while any of its actions is enabled, as in Unity.</summary>
        public bool enabled => _actions.Exists(a => a.enabled);

        public void Enable()
        {
            foreach (InputAction action in _actions)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in _actions)
            {
                action.Disable();
            }
        }

        internal void Add(InputAction action)
        {
            action.actionMap = this;
            _actions.Add(action);
        }
    }

    /// <summary>Building maps and bindings in code.</summary>
    public static class InputActionSetupExtensions
    {
        public static InputAction AddAction(this InputActionMap map, string name,
            InputActionType type = default, string binding = null)
        {
            var action = new InputAction(name, type, binding);
            map.Add(action);
            return action;
        }

        /// <summary>Starts a composite ("2DVector"); its parts are added with With.</summary>
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            return new CompositeSyntax(action.AddComposite(composite));
        }

        public readonly struct CompositeSyntax
        {
            private readonly InputAction.Binding _binding;

            internal CompositeSyntax(InputAction.Binding binding)
            {
                _binding = binding;
            }

            /// <summary>Adds a part ("Up", "Down", "Left", "Right") bound to a control path.</summary>
            public CompositeSyntax With(string name, string binding)
            {
                _binding.AddPart(name, binding);
                return this;
            }
        }
    }
}
