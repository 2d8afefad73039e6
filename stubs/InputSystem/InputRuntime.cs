// Stand-in for the Input System's update: latches device state and evaluates enabled actions each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    internal static class InputRuntime
    {
        internal static readonly Keyboard Keyboard;
        internal static readonly Mouse Mouse;

        private static readonly List<InputAction> s_enabled = new List<InputAction>();

        static InputRuntime()
        {
            Keyboard = new Keyboard();
            Mouse = new Mouse();
            Engine.FrameStarting += OnFrameStarting;
            Engine.Resetting += OnResetting;
        }

        /// <summary>Touching this runs the static constructor, which subscribes to the frame loop.</summary>
        internal static void Ensure()
        {
        }

        internal static void Register(InputAction action)
        {
            if (!s_enabled.Contains(action))
            {
                s_enabled.Add(action);
            }
        }

        internal static void Unregister(InputAction action) => s_enabled.Remove(action);

        /// <summary>"&lt;Keyboard&gt;/w", "&lt;Mouse&gt;/leftButton", "&lt;Pointer&gt;/position"...; null when no device has it.</summary>
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("<", StringComparison.Ordinal))
            {
                return null;
            }
            int close = path.IndexOf('>');
            int slash = path.IndexOf('/', Math.Max(close, 0));
            if (close < 0 || slash < 0)
            {
                return null;
            }
            string layout = path.Substring(1, close - 1);
            string control = path.Substring(slash + 1);
            InputDevice device = layout.ToLowerInvariant() switch
            {
                "keyboard" => Keyboard,
                "mouse" => Mouse,
                "pointer" => Mouse,
                _ => null,
            };
            return device?.FindControl(control);
        }

        private static void OnFrameStarting()
        {
            Keyboard.Latch();
            Mouse.Latch();
            LegacyAxes.Tick();
            foreach (InputAction action in s_enabled.ToArray())
            {
                if (action.enabled)
                {
                    action.Evaluate();
                }
            }
        }

        private static void OnResetting()
        {
            foreach (InputAction action in s_enabled)
            {
                action.ForceDisable();
            }
            s_enabled.Clear();
            Keyboard.ResetState();
            Mouse.ResetState();
            LegacyAxes.Reset();
        }
    }

    /// <summary>
    /// What the host uses to drive the devices between frames. Changes are seen from the next
    /// frame: Engine.Step latches them at its start.
    /// </summary>
    public static class InputSystemHost
    {
        public static void SetKey(Key key, bool down)
        {
            InputRuntime.Ensure();
            InputRuntime.Keyboard[key].Set(down);
        }

        /// <summary>Moves the mouse to a screen position in pixels; the move adds to this frame's delta.</summary>
        public static void SetMousePosition(Vector2 screenPosition)
        {
            InputRuntime.Ensure();
            Mouse mouse = InputRuntime.Mouse;
            mouse.delta.Add(screenPosition - mouse.position.Pending);
            mouse.position.Set(screenPosition);
        }

        /// <summary>"left" or "right"; false for another name.</summary>
        public static bool SetMouseButton(string button, bool down)
        {
            InputRuntime.Ensure();
            switch ((button ?? string.Empty).ToLowerInvariant())
            {
                case "left":
                case "leftbutton":
                    InputRuntime.Mouse.leftButton.Set(down);
                    return true;
                case "right":
                case "rightbutton":
                    InputRuntime.Mouse.rightButton.Set(down);
                    return true;
                default:
                    return false;
            }
        }
    }
}
