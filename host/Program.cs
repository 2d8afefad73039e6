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
        /// `dotnet run --project host -- sandbox` builds the formation test scene instead.
        /// Commands are read from standard input until `quit`, the end of input, or Application.Quit.
        /// </summary>
        public static int Main(string[] args)
        {
            bool sandbox = args.Length > 0 && string.Equals(args[0], "sandbox", StringComparison.OrdinalIgnoreCase);
            var commands = new Commands(System.Console.Out);

            Start(sandbox);
            if (Engine.QuitRequested)
            {
                commands.ReportQuit();
                return 0;
            }

            commands.Run(System.Console.In);
            return 0;
        }

        /// <summary>Boots the engine and loads the first scene; also used by tests.</summary>
        public static void Start(bool sandbox)
        {
            Engine.Boot();
            SceneBuilder.Layers();
            SceneBuilder.RegisterAll();
            try
            {
                SceneManager.LoadScene(sandbox ? SceneBuilder.Sandbox : SceneBuilder.Boot);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
