// The project's build settings: the layer table and the scenes by build index.
using UnityEngine;

namespace Host
{
    public static class SceneBuilder
    {
        public const int Boot = 0, Game = 1, Sandbox = 2, Formations = 3;

        /// <summary>Unity's built-in layers and the ones the scenes and the game use.</summary>
        public static void Layers()
        {
            string[] names =
            {
                "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI",
                "Ground", "Player", "Enemy", "Dead", "Boss", "Trap", "Projectile", "Obstacle",
            };
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] != null)
                {
                    Engine.SetLayerName(i, names[i]);
                }
            }
        }

        public static void RegisterAll()
        {
            Engine.RegisterScene(Boot, "Boot", BootScene.Build);
            Engine.RegisterScene(Game, "Game", GameScene.Build);
            Engine.RegisterScene(Sandbox, "Sandbox", () => SandboxScene.Build(formations: false));
            Engine.RegisterScene(Formations, "Formations", () => SandboxScene.Build(formations: true));
        }
    }
}
