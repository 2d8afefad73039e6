// Stand-in for UnityEngine.Debug and Gizmos: logs go to standard output, one line each; draws are no-ops.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static void Write(string kind, object message) =>
            Console.Out.WriteLine($"[{kind}] {(message == null ? "Null" : message.ToString())}");

        public static void Log(object message) => Write("Log", message);

        public static void LogWarning(object message) => Write("Warning", message);

        public static void LogWarning(object message, Object context) => Write("Warning", message);

        public static void LogError(object message) => Write("Error", message);

        /// <summary>Prints the exception and raises Engine.ExceptionLogged.</summary>
        public static void LogException(Exception exception)
        {
            Write("Exception", exception);
            Engine.RaiseExceptionLogged(exception);
        }
    }

    /// <summary>Scene-view drawing: nothing is drawn here; the colour is kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        internal static void Reset()
        {
            color = Color.white;
        }
    }
}
