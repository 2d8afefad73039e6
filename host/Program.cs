// The start: does Unity's part for the game (scenes, frames, devices) and takes typed commands.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// `dotnet run --project host` starts the game at the boot scene;
        /// `-- sandbox` builds the level tracker's test scene instead, `-- formations` the formation
        /// runner's.
        /// Commands are read from standard input until `quit`, the end of input, or Application.Quit.
        /// </summary>
        public static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0].ToLowerInvariant() : null;
            var commands = new Commands(System.Console.Out);

            Start(scene == "sandbox" ? SceneBuilder.Sandbox : scene == "formations" ? SceneBuilder.Formations : SceneBuilder.Boot);
            if (Engine.QuitRequested)
            {
                commands.ReportQuit();
                return 0;
            }

            commands.Run(System.Console.In);
            return 0;
        }

        /// <summary>Boots the engine and loads the first scene; also used by tests.</summary>
        public static void Start(int scene)
        {
            Engine.Boot();
            SceneBuilder.Layers();
            SceneBuilder.RegisterAll();
            try
            {
                SceneManager.LoadScene(scene);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
