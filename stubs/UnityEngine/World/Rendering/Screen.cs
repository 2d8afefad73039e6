// Stand-in for UnityEngine.Screen: the game view's size in pixels, 1920 × 1080.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1920;

        public static int height => 1080;
    }
}
