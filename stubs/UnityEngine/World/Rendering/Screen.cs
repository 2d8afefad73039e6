// Stand-in for UnityEngine.Screen: the game view's size in pixels (1920 × 1080 unless the host sets it).
namespace UnityEngine
{
    public static class Screen
    {
        private static int s_width = 1920;
        private static int s_height = 1080;

        public static int width => s_width;

        public static int height => s_height;

        /// <summary>Host: sets the size every Camera projects onto.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            WorldLoop.Hook();
            s_width = Mathf.Max(1, width);
            s_height = Mathf.Max(1, height);
        }

        internal static void ResetStatics()
        {
            s_width = 1920;
            s_height = 1080;
        }
    }
}
