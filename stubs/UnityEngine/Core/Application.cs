// Stand-in for UnityEngine.Application: isPlaying, and Quit (which raises Engine.QuitRequested and saves prefs).
namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => true;

        /// <summary>Sets Engine.QuitRequested (the host stops) and writes changed PlayerPrefs, as Unity does on quit.</summary>
        public static void Quit()
        {
            if (!Engine.QuitRequested)
            {
                Engine.QuitRequested = true;
                PlayerPrefs.SaveIfChanged();
            }
        }
    }
}
