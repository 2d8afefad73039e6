/*
 * Runs the first level as one scripted sequence, from the intro cutscene through four enemy waves
 * to the walk into level two. It first sets the gates, the level config and the player at the
 * spawn point with the brain off, then waits for the loading screen to finish and hide. After that
 * it alternates dialogue beats and waves. Around each dialogue it switches input to UI actions and
 * usually stops the turrets and sets invincibility, then reverses all of these afterwards. Attack,
 * and then dash with one charge, are unlocked through LevelConfigProvider flags that PlayerBrain
 * reads. At the end it walks the player by navmesh to the level-two spawn and sets
 * FromPrevScenario, which SecondLevelScenario checks to skip its own setup.
 */
using CameraManagement;
using Combat;
using Cysharp.Threading.Tasks;
using EnemyIsYou;
using EnemyIsYou.Dialogue;
using EnemyIsYou.Debugging;
using EnemyIsYou.Save;
using EnemyIsYou.Scenarios;
using EnemyIsYou.Scenarios.Builder;
using Esper.FeelSpeak.Graph;
using System;
using System.Threading;
using UI;
using UnityEngine;
using Player;
using Audio;
using Systems;
using Assets._EnemyIsYou.Scripts.Inputs;
using Traps;

namespace Assets._EnemyIsYou.Scripts.Scenarios.Implementation
{
    [CreateAssetMenu(menuName = "Game/Scenarios/Scenario_1", fileName = "Scenario_1")]
    public class FirstLevelScenar : GameScenario
    {
        private const string cam_cutscene = "first_level_cutscene_cam";
        private const string cam_gameplay = "first_level_gp_cam";
        /// <summary>
        /// The graphs are played by index, 0 through 7, in story order, so the array needs at least
        /// eight entries.
        /// </summary>
        public DialogueGraph[] DialogueGraphs;

        /// <summary>
        /// Every await takes the token, so cancelling stops the sequence at the current step.
        /// </summary>
        public async override UniTask ExecuteAsync(CancellationToken token = default)
        {
            // prepare enviroment
            _ = LevelGateManager.Instance.TryGetGate("lvl1_gate", out var out_gate);

            out_gate.Lower();

            // This config holds the CanSpendHP, CanUseAttack, CanUseDash and MaxDashes flags that
            // are switched on later in this sequence.
            LevelConfigProvider.Instance.Initialize(LevelConfig);

            PlayerFeature.Instance.Initialize(SaveDataProvider.Instance.CurrentSave);

            var camManager = CameraManager.Instance;

            PlayerFeature.Instance.Brain.Staff.SetActive(false);

            // The player cannot move until EnableBrain runs after the second dialogue.
            PlayerFeature.Instance.DisableBrain();

            var player_spawn = SpawnPointController.Instance.GetPoint("level1_player_spawn").transform;

            PlayerFeature.Instance.Movement.ApplyPositionAndRotation(player_spawn.position, player_spawn.rotation);

            // Input starts on UI actions. Player actions are first enabled after the second
            // dialogue.
            InputManager.Instance.EnableUIActions();

            // The screen must finish loading before Hide is called. The second wait stops the
            // intro from starting while the screen is still fading.
            await UniTask.WaitUntil(() => LoadingScreen.Instance.IsLoaded, cancellationToken: token);

            LoadingScreen.Instance.Hide();

            await UniTask.WaitUntil(() => LoadingScreen.Instance.IsHided, cancellationToken: token);

            _ = LevelGateManager.Instance.TryGetGate("lvl1_in_gate", out var intro_gate);

            intro_gate.Raise();

            camManager.SwitchTo(cam_cutscene);

            var dialogueRunner = ServiceLocator.Resolve<DialogueRunner>();

            AudioManager.Instance.PlayMusic(1, 1.0f);

            await dialogueRunner.PlayAsync(DialogueGraphs[0], token);


            // spawn enemies
            UIManager.Instance.Show(GameScreenType.GameplayHUD, hideAllOthers: true);

            LevelConfigProvider.Instance.CanSpendHP = true;

            // Track is called before each StartScenario so that AwaitWave polls completion of the
            // wave just started.
            LevelProgressTracker.Instance.Track(nameof(WaveNames.lvl1_w1));

            // This first wave passes explicit flags, unlike the later waves. Its handle is awaited
            // for arrival and only released after the second dialogue, once the player has
            // control.
            var handle = SpawnerDirector.Instance.StartScenario(nameof(WaveNames.lvl1_w1), true, false);

            await handle.WaitArrival();

            // camera animation

            camManager.SwitchTo(cam_gameplay);

            intro_gate.Lower();

            await dialogueRunner.PlayAsync(DialogueGraphs[1], token);


            PlayerFeature.Instance.EnableBrain();

            InputManager.Instance.EnablePlayerActions();

            handle.Release();

            // Five seconds of free play follow. Then time pauses while the turret dialogue plays.
            await UniTask.Delay(TimeSpan.FromSeconds(5), cancellationToken: token);

            HitStopSystem.Instance.PauseTime();

            InputManager.Instance.EnableUIActions();

            // spawn first turret

            await dialogueRunner.PlayAsync(DialogueGraphs[2], token);

            // The turrets and the attack unlock come in right after the third dialogue, before
            // time resumes.
            TURRETS_ON();

            LevelConfigProvider.Instance.CanUseAttack = true;

            InputManager.Instance.EnablePlayerActions();

            HitStopSystem.Instance.ResumeTime();

            await UniTask.Delay(TimeSpan.FromSeconds(5), cancellationToken: token);

            InputManager.Instance.EnableUIActions();

            HitStopSystem.Instance.PauseTime();

            // Invincibility plus stopped turrets keep the player from taking damage during the
            // dialogue. Both are restored right after it.
            DebugPanel.IsInvincible = true;

            TURRETS_OFF();

            await dialogueRunner.PlayAsync(DialogueGraphs[3], token);

            DebugPanel.IsInvincible = false;

            TURRETS_ON();

            InputManager.Instance.EnablePlayerActions();

            HitStopSystem.Instance.ResumeTime();

            LevelConfigProvider.Instance.CanSpendHP = true;


            await AwaitWave(token);

            intro_gate.Raise();

            LevelProgressTracker.Instance.Track(nameof(WaveNames.lvl1_w2));

            // This call uses a literal id, so it must stay equal to the WaveNames.lvl1_w2 name
            // tracked just above.
            SpawnerDirector.Instance.StartScenario("lvl1_w2");

            await AwaitWave(token);

            // dialogue

            DebugPanel.IsInvincible = true;

            TURRETS_OFF();

            InputManager.Instance.EnableUIActions();

            await dialogueRunner.PlayAsync(DialogueGraphs[4], token);

            DebugPanel.IsInvincible = false;

            InputManager.Instance.EnablePlayerActions();

            // Dash unlocks here with a single charge. Level two raises MaxDashes to 2.
            LevelConfigProvider.Instance.CanUseDash = true;

            LevelConfigProvider.Instance.MaxDashes = 1;

            TURRETS_ON();

            await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: token);

            LevelProgressTracker.Instance.Track(nameof(WaveNames.lvl1_w3));

            SpawnerDirector.Instance.StartScenario(nameof(WaveNames.lvl1_w3));

            await AwaitWave(token);

            /// dialogue

            InputManager.Instance.EnableUIActions();

            DebugPanel.IsInvincible = true;

            TURRETS_OFF();

            await dialogueRunner.PlayAsync(DialogueGraphs[5], token);

            InputManager.Instance.EnablePlayerActions();

            DebugPanel.IsInvincible = false;

            TURRETS_ON();


            LevelProgressTracker.Instance.Track(nameof(WaveNames.lvl1_w4));
            SpawnerDirector.Instance.StartScenario(nameof(WaveNames.lvl1_w4));
            // This task is not awaited. Its five-second delay runs inside the eight-second wait
            // below, so the statue gate rises before the sixth dialogue.
            FallDownStatue().Forget();

            await UniTask.Delay(TimeSpan.FromSeconds(8), cancellationToken: token);

            HitStopSystem.Instance.PauseTime();

            InputManager.Instance.EnableUIActions();

            await dialogueRunner.PlayAsync(DialogueGraphs[6], token);

            InputManager.Instance.EnablePlayerActions();

            HitStopSystem.Instance.ResumeTime();

            await AwaitWave(token);

            DebugPanel.IsInvincible = true;

            TURRETS_OFF();

            InputManager.Instance.EnableUIActions();

            // dialogue

            await dialogueRunner.PlayAsync(DialogueGraphs[7], token);

            DebugPanel.IsInvincible = false;

            // These gate calls open the level-two entrance and the outer gate and close the intro
            // gate, which clears the path for the walk below.
            _ = LevelGateManager.Instance.TryGetGate("lvl2_in_gate", out var m_gate);

            m_gate.Raise();

            intro_gate.Lower();
            out_gate.Raise();
            
            await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: token);

            // camera switch to player
            PlayerFeature.Instance.DisableBrain();
            // This camera id equals SecondLevelScenario's gameplay camera, so that scenario can
            // keep it when arriving from here.
            camManager.SwitchTo("lvl2_gp_cam");

            var dest = SpawnPointController.Instance.GetPoint("level2_player_spawn").transform.position;


            await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: token);

            PlayerFeature.Instance.MoveToNavDestination(dest, 12f);

            // The condition is polled every frame until the navmesh walk ends.
            await UniTask.WaitUntil(() => PlayerFeature.Instance.HasReachedDestination, cancellationToken: token);

            // clean nav agent

            PlayerFeature.Instance.SwitchFromNavMesh();

            // SecondLevelScenario reads this flag to skip its spawn placement, loading-screen wait
            // and music start.
            PlayerFeature.Instance.FromPrevScenario = true;

            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Both helpers use the same trap-scenario id, so each Play is matched by a Stop of the
        /// same scenario.
        /// </summary>
        private static void TURRETS_ON() =>
            TrapScenarioManager.Instance.Play("lvl1_tps");

        private static void TURRETS_OFF() =>
            TrapScenarioManager.Instance.Stop("lvl1_tps");

        /// <summary>
        /// Raises the statue gate five seconds after it starts. The wave-four step launches it
        /// without waiting for it.
        /// </summary>
        private async UniTask FallDownStatue()
        {
            await UniTask.Delay(TimeSpan.FromSeconds(5));

            _ = LevelGateManager.Instance.TryGetGate("lvl1_statue", out var out_gate);

            out_gate.Raise();
        }
        /// <summary>
        /// Polls until the tracked waves are complete; cancelling the scenario ends the wait.
        /// </summary>
        private async static UniTask AwaitWave(CancellationToken token) =>
            await UniTask.WaitUntil(() => LevelProgressTracker.Instance.IsComplete, cancellationToken: token);



    }
}
