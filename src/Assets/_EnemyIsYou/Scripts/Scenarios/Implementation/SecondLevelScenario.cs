/*
 * Runs the second level as one scripted sequence of dialogue beats and three enemy waves, then
 * walks the player to the level-three spawn. It branches on FromPrevScenario. A fresh start does
 * its own camera switch, spawn placement, loading-screen wait and music start. An arrival from
 * level one keeps the state that scenario left. Before each dialogue it switches to UI input; from
 * the first wave on it also stops both trap scenarios and sets invincibility, undoing all of these
 * afterwards. The dash count rises to two before the last wave. At the end FromPrevScenario is set
 * again for the next scenario.
 */
using Assets._EnemyIsYou.Scripts.Inputs;
using CameraManagement;
using Combat;
using Cysharp.Threading.Tasks;
using EnemyIsYou;
using EnemyIsYou.Debugging;
using EnemyIsYou.Dialogue;
using EnemyIsYou.Save;
using EnemyIsYou.Scenarios;
using EnemyIsYou.Scenarios.Builder;
using Esper.FeelSpeak.Graph;
using Player;
using System;
using System.Threading;
using Traps;
using UI;
using UnityEngine;
using UnityEngine.AI;
using Audio;
using Systems;

namespace Assets._EnemyIsYou.Scripts.Scenarios.Implementation
{
    [CreateAssetMenu(menuName = "Game/Scenarios/Scenario_2", fileName = "Scenario_2")]
    public class SecondLevelScenario : GameScenario
    {
        const string cam_gameplay = "lvl2_gp_cam";
        const string cam_cutscene = "lvl2_cutscene_cam";

        /// <summary>
        /// The graphs are used by index, 0 through 5, so the array needs at least six entries.
        /// </summary>
        public DialogueGraph[] DialogueGraphs;

        public async override UniTask ExecuteAsync(CancellationToken token = default)
        {
            LevelConfigProvider.Instance.Initialize(LevelConfig);

            var camManager = CameraManager.Instance;

            PlayerFeature.Instance.Initialize(SaveDataProvider.Instance.CurrentSave);

            // FirstLevelScenar sets this flag at the end of its walk. In that case the camera,
            // player position and music are already in place, so this block is skipped.
            if (!PlayerFeature.Instance.FromPrevScenario)
            {
                camManager.SwitchTo(cam_gameplay);

                PlayerFeature.Instance.Brain.Staff.SetActive(false);

                var player_init_position = SpawnPointController.Instance.GetPoint("level2_player_spawn").transform;

                PlayerFeature.Instance.Movement.ApplyPositionAndRotation(player_init_position.position, player_init_position.rotation);

                PlayerFeature.Instance.DisableBrain();

                await UniTask.WaitUntil(() => LoadingScreen.Instance.IsLoaded, cancellationToken: token);

                LoadingScreen.Instance.Hide();

                await UniTask.WaitUntil(() => LoadingScreen.Instance.IsHided, cancellationToken: token);

                AudioManager.Instance.PlayMusic(1, 1.0f);
            }

            // The brain is enabled on both paths before the first dialogue, while input stays on
            // UI actions until that dialogue ends.
            PlayerFeature.Instance.EnableBrain();

            InputManager.Instance.EnableUIActions();

            var dialogueRunner = ServiceLocator.Resolve<DialogueRunner>();

            await dialogueRunner.PlayAsync(DialogueGraphs[0], token);

            InputManager.Instance.EnablePlayerActions();

            await UniTask.Delay(TimeSpan.FromSeconds(5), cancellationToken: token);

            InputManager.Instance.EnableUIActions();

            // The bool result is discarded, so the turret gate id must be registered.
            _ = LevelGateManager.Instance.TryGetGate("lvl2_turret_gate", out var t_gate);

            t_gate.Raise();

            await dialogueRunner.PlayAsync(DialogueGraphs[1], token);

            TRAPS_ON();

            InputManager.Instance.EnablePlayerActions();

            await UniTask.Delay(TimeSpan.FromSeconds(5), cancellationToken: token);

            // Invincibility and stopped traps cover the wave-one arrival and the dialogue that
            // follows. They are restored just before the handle is released.
            DebugPanel.IsInvincible = true;

            TRAPS_OFF();

            InputManager.Instance.EnableUIActions();

            LevelProgressTracker.Instance.Track(nameof(WaveNames.lvl2_w1));

            // The explicit flags and the handle mirror level one's first wave. The wave is awaited
            // for arrival and held until after the third dialogue.
            var handle = SpawnerDirector.Instance.StartScenario(nameof(WaveNames.lvl2_w1), true, false);

            await handle.WaitArrival();

            await dialogueRunner.PlayAsync(DialogueGraphs[2], token);

            TRAPS_ON();

            InputManager.Instance.EnablePlayerActions();

            DebugPanel.IsInvincible = false;

            handle.Release();

            await AwaitWave(token);

            DebugPanel.IsInvincible = true;

            TRAPS_OFF();

            InputManager.Instance.EnableUIActions();

            await dialogueRunner.PlayAsync(DialogueGraphs[3], token);

            // The music changes once the fourth dialogue ends, before the second wave starts.
            AudioManager.Instance.PlayMusic(4, 1.0f);

            DebugPanel.IsInvincible = false;

            InputManager.Instance.EnablePlayerActions();

            TRAPS_ON();

            LevelProgressTracker.Instance.Track(nameof(WaveNames.lvl2_w2));

            SpawnerDirector.Instance.StartScenario(nameof(WaveNames.lvl2_w2));

            await AwaitWave(token);

            DebugPanel.IsInvincible = true;

            TRAPS_OFF();

            InputManager.Instance.EnableUIActions();

            await dialogueRunner.PlayAsync(DialogueGraphs[4], token);

            // This grants a second dash charge on top of the single charge set in level one.
            LevelConfigProvider.Instance.MaxDashes = 2;

            DebugPanel.IsInvincible = false;

            InputManager.Instance.EnablePlayerActions();

            TRAPS_ON();

            LevelProgressTracker.Instance.Track(nameof(WaveNames.lvl2_w3));

            SpawnerDirector.Instance.StartScenario(nameof(WaveNames.lvl2_w3));

            await AwaitWave(token);

            DebugPanel.IsInvincible = true;

            TRAPS_OFF();

            InputManager.Instance.EnableUIActions();

            await dialogueRunner.PlayAsync(DialogueGraphs[5], token);

            // The music fades out before the scripted walk to the next level.
            AudioManager.Instance.StopMusic(0.5f);

            DebugPanel.IsInvincible = false;

            // The brain is turned off so that the navmesh move below drives the player.
            PlayerFeature.Instance.DisableBrain();

            var dest = SpawnPointController.Instance.GetPoint("lvl3_plaer_spawn").transform.position;

            PlayerFeature.Instance.MoveToNavDestination(dest, 12f);

            await UniTask.WaitUntil(() => PlayerFeature.Instance.HasReachedDestination, cancellationToken: token);

            PlayerFeature.Instance.SwitchFromNavMesh();

            // The flag is set again, as level one does, for the next scenario to read.
            PlayerFeature.Instance.FromPrevScenario = true;

            await UniTask.CompletedTask;
        }

        /// <summary>
        /// The fake and main trap scenarios are always started and stopped together.
        /// </summary>
        private static void TRAPS_ON()
        {
            TrapScenarioManager.Instance.Play("lvl2_tps_fake");
            TrapScenarioManager.Instance.Play("lvl2_tps_main");
        }

        private static void TRAPS_OFF()
        {
            TrapScenarioManager.Instance.Stop("lvl2_tps_fake");
            TrapScenarioManager.Instance.Stop("lvl2_tps_main");
        }

        /// <summary>
        /// This polls the tracker each frame until the wave last passed to Track completes.
        /// </summary>
        private async static UniTask AwaitWave(CancellationToken token) =>
            await UniTask.WaitUntil(() => LevelProgressTracker.Instance.IsComplete, cancellationToken: token);
    }
}
