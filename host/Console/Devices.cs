// The host's keyboard and mouse: typed key and button names set the Input System stand-in's devices.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Host
{
    internal static class Devices
    {
        /// <summary>
        /// Only these names are accepted; they are lowercase because Commands lowers the typed name
        /// before looking it up.
        /// </summary>
        private static readonly Dictionary<string, Key> Keys = new Dictionary<string, Key>
        {
            ["w"] = Key.W,
            ["a"] = Key.A,
            ["s"] = Key.S,
            ["d"] = Key.D,
            ["space"] = Key.Space,
            ["escape"] = Key.Escape,
            ["f12"] = Key.F12,
            ["k"] = Key.K,
            ["n"] = Key.N,
            ["m"] = Key.M,
        };

        public static IEnumerable<string> KeyNames => Keys.Keys;

        public static bool HasKey(string name) => Keys.ContainsKey(name);

        public static void SetKey(string name, bool down)
        {
            // The indexer throws for an unknown name, which is why Commands checks HasKey first.
            InputSystemHost.SetKey(Keys[name], down);
        }

        public static void SetButton(string name, bool down)
        {
            // Commands only ever passes "left" or "right" here.
            InputSystemHost.SetMouseButton(name, down);
        }

        public static void SetPointer(Vector2 position)
        {
            InputSystemHost.SetMousePosition(position);
        }
    }
}
