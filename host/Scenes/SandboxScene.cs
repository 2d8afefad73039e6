// Scenes 2 and 3, the test harnesses on a bare floor with a dummy for the enemies to chase and a free
// camera: the level tracker test (`host -- sandbox`) or the formation test runner (`host -- formations`).
using CameraShake;
using Combat;
using UnityEngine;
using static Enemy.EnemyType;

namespace Host
{
    internal static class SandboxScene
    {
        public static void Build(bool formations)
        {
            GameObject root = GameScene.SpawnerRoot("SpawnerDirector", out GameObject p);
            GameObject waves = Kit.Child(root, "Waves");
            SpawnPoint center = GameScene.Point(p, "sb_center", new Vector3(0f, 0f, 8f));
            SpawnPoint west = GameScene.Point(p, "sb_west", new Vector3(-12f, 0f, 10f));
            SpawnPoint east = GameScene.Point(p, "sb_east", new Vector3(12f, 0f, 10f));
            Transform rallyA = Kit.Child(p, "sb_rally_a", new Vector3(-4f, 0f, 4f)).transform;
            Transform rallyB = Kit.Child(p, "sb_rally_b", new Vector3(4f, 0f, 12f)).transform;

            if (formations)
            {
                var six = new[] { Melee, Melee, Melee, Ranged, Ranged, Ranged };
                GameScene.Wave(waves, "SQ_Test", false, null, GameScene.Step(six, FormationType.Square, center, 3f));
                GameScene.Wave(waves, "CR_Test", false, null, GameScene.Step(six, FormationType.Circle, center, 3f));
                GameScene.Wave(waves, "TR_Test", false, null, GameScene.Step(six, FormationType.Triangle, center, 2f));
            }
            else
            {
                // Held waves for TestLevelTracker: N starts the next, M releases the one waiting.
                GameScene.Wave(waves, "SB_w1", false, null,
                    GameScene.Step(new[] { Melee, Melee, Melee }, FormationType.Triangle, west, 2f, rallyA));
                GameScene.Wave(waves, "SB_w2", false, null,
                    GameScene.Step(new[] { Ranged, Ranged }, FormationType.Square, east, 2f, rallyB));
            }

            GameObject level = Kit.Root("Level");
            GameScene.Ground(level, 60f, 0f);
            GameObject dummy = Kit.Child(level, "Dummy", new Vector3(0f, 0f, -6f));
            Wire.Set(root.GetComponent<Enemy.CharacterSpawner>(), "player", dummy.transform);

            GameObject tests = Kit.Root("Tests");
            if (formations)
            {
                tests.Add<FormationTestRunner>();
            }
            else
            {
                tests.Add<TestLevelTracker>("scenarioNames", new[] { "SB_w1", "SB_w2" });
            }

            // cameraMove sets the rotation from the mouse from the first frame on, level at start.
            GameObject cam = Kit.Root("Main Camera", new Vector3(0f, 3f, -24f));
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>().fieldOfView = 60f;
            cam.AddComponent<cameraMove>();

            BootScene.Audio();
            Kit.Root("HitStopSystem").Add<HitStopSystem>("tiers", GameAssets.Current.Tiers);
            GameObject systems = Kit.Root("Systems");
            systems.Add<SoulPool>("prefab", Prefabs.Current.Soul, "player", dummy.transform);
            systems.Add<ImpactPool>("prefab", Prefabs.Current.Impact);
            systems.Add<CameraShakeController>();
        }
    }
}
