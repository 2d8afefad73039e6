// Stand-in for the legacy UnityEngine.Input axes, read from the same stand-in devices as the Input System.
using System;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Input
    {
        /// <summary>
        /// "Horizontal" (a/d) and "Vertical" (s/w) move toward the keys' direction at 3 units a
        /// second and back to zero at 3 (snapping through zero on reversal), as Unity's default
        /// axes; "Mouse X"/"Mouse Y" are this frame's mouse delta in pixels times 0.1.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            InputRuntime.Ensure();
            switch (axisName)
            {
                case "Horizontal":
                    return LegacyAxes.Horizontal;
                case "Vertical":
                    return LegacyAxes.Vertical;
                case "Mouse X":
                    return Mouse.current.delta.ReadValue().x * LegacyAxes.MouseSensitivity;
                case "Mouse Y":
                    return Mouse.current.delta.ReadValue().y * LegacyAxes.MouseSensitivity;
                default:
                    throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }
    }

    /// <summary>Smoothed key axes, stepped once per frame after the devices latch.</summary>
    internal static class LegacyAxes
    {
        internal const float MouseSensitivity = 0.1f;
        private const float Sensitivity = 3f;
        private const float Gravity = 3f;

        internal static float Horizontal { get; private set; }
        internal static float Vertical { get; private set; }

        internal static void Tick()
        {
            Keyboard k = InputRuntime.Keyboard;
            float dt = Time.unscaledDeltaTime;
            Horizontal = Step(Horizontal, k.dKey.ReadValue() - k.aKey.ReadValue(), dt);
            Vertical = Step(Vertical, k.wKey.ReadValue() - k.sKey.ReadValue(), dt);
        }

        internal static void Reset()
        {
            Horizontal = 0f;
            Vertical = 0f;
        }

        private static float Step(float current, float target, float dt)
        {
            if (target != 0f)
            {
                if (current != 0f && Mathf.Sign(current) != Mathf.Sign(target))
                {
                    current = 0f;
                }
                return Mathf.MoveTowards(current, target, Sensitivity * dt);
            }
            return Mathf.MoveTowards(current, 0f, Gravity * dt);
        }
    }
}
