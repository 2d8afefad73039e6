/*
 * Runs the third level as one long async sequence. It first sets up the level config and the
 * player. If the player did not arrive from the previous scenario, it places the player at the
 * spawn point and waits out the loading screen. Then it plays the intro dialogues and opens a trap
 * phase that lasts until the player enters the trigger zone. Next comes a paused dialogue, the
 * turret gate opens, and a wave phase runs until the boss dies. Input switches to UI actions
 * before each dialogue and back to player actions after it, and the run ends by changing the game
 * state to Win.
 */
using Assets._EnemyIsYou.Scripts.Inputs;
using Cysharp.Threading.Tasks;
using EnemyIsYou;
using EnemyIsYou.Debugging;
using EnemyIsYou.Dialogue;
using EnemyIsYou.GameStates;
using EnemyIsYou.Save;
using EnemyIsYou.Scenarios;
using Esper.FeelSpeak.Graph;
using Player;
using System;
using System.Threading;
using Triggers;
using UI;
using Audio;
using Boss;
using CameraManagement;
using Systems;
using Traps;
using UnityEngine;
using Combat;
using Movement;

namespace Assets._EnemyIsYou.Scripts.Scenarios.Implementation
{
    [CreateAssetMenu(
    menuName = "Game/Scenarios/Scenario_3",
    fileName = "Scenario_3")]
    public class ThirdLevelScenario : GameScenario
    {
        /// <summary>
        /// Indexed 0 to 3 by the sequence below, so the asset needs at least four graphs in this
        /// order: intro, second intro, staff reached, ending.
        /// </summary>
        [SerializeField] public DialogueGraph[] DialogueGraphs;

        /// <summary>
        /// Camera and trap-group names passed to CameraManager and TrapScenarioManager, which look
        /// them up by string.
        /// </summary>
        private const string cam_cutscene = "lvl3_cutscene_cam";
        private const string cam_gameplay = "lvl3_gp_cam";
        private const string TRAP_FLOOR_MAIN = "floor_traps";
        private const string TRAP_FLOOR_FAKE = "fake_floor";
        private const string BRUT_DOOM = "brut_doom";

        public override async UniTask ExecuteAsync(CancellationToken token = default)
        {
            LevelConfigProvider.Instance.Initialize(LevelConfig);
            PlayerFeature.Instance.Initialize(SaveDataProvider.Instance.CurrentSave);

            // Set by the trigger-zone event and polled by the WaitUntil further down; the lambda
            // captures this local, so the event and the await share it.
            bool staffREached = false;

            // Subscribed before the first await so an entry into the zone during the cutscenes is
            // still recorded.
            PlayerTriggerZone.Instance.PlayerEntered += () => { staffREached = true; };

            var camManager = CameraManager.Instance;

            // The staff is hidden and the brain disabled only in this branch; a player carried
            // over from the previous scenario keeps its position and skips the loading-screen
            // wait.
            if(!PlayerFeature.Instance.FromPrevScenario)
            {
                // CUTSCENE BLOCK
                camManager.SwitchTo(cam_gameplay);

                PlayerFeature.Instance.Brain.Staff.SetActive(false);
                PlayerFeature.Instance.DisableBrain();


                var playerTransform = SpawnPointController.Instance.GetPoint("lvl3_plaer_spawn").transform;
                PlayerFeature.Instance.Movement.ApplyPositionAndRotation(playerTransform.position, playerTransform.rotation);

                // Waits for the load to finish, hides the screen, then waits for the hide to
                // complete so the dialogue does not start underneath it.
                await UniTask.WaitUntil(()=> LoadingScreen.Instance.IsLoaded, cancellationToken: token);

                LoadingScreen.Instance.Hide();

                await UniTask.WaitUntil(()=> LoadingScreen.Instance.IsHided, cancellationToken: token);

            }

            {

                var dialogueRunner = ServiceLocator.Resolve<DialogueRunner>();
               
                // UI actions are enabled so the dialogues below can be driven by input.
                InputManager.Instance.EnableUIActions();
              
                AudioManager.Instance.PlayMusic(1);

                camManager.SwitchTo(cam_cutscene);

                // The first graph plays on the cutscene camera; the second plays on the gameplay
                // camera after a one-second pause.
                await dialogueRunner.PlayAsync(DialogueGraphs[0], token);

                camManager.SwitchTo(cam_gameplay);

                await UniTask.Delay(TimeSpan.FromSeconds(1f), cancellationToken: token);

                await dialogueRunner.PlayAsync(DialogueGraphs[1], token);

                // The fight phase begins: player control, boss, fight music, floor traps and
                // damage to the player are all switched on before the boss is given the player's
                // turret target.
                PlayerFeature.Instance.EnableBrain();

                BossBrain.Instance.Init();

                AudioManager.Instance.PlayMusic(5);

                InputManager.Instance.EnablePlayerActions();

                DebugPanel.IsInvincible = false;

                TRAPS_ON(TRAP_FLOOR_MAIN);
                TRAPS_ON(TRAP_FLOOR_FAKE);

                BossBrain.Instance.SetPlayerTarget(PlayerFeature.Instance.Brain.TurretTarget.transform);

                // Suspends until the player enters the trigger zone; cancelling the token throws
                // OperationCanceledException out of ExecuteAsync, skipping every later step.
                await UniTask.WaitUntil(() => staffREached, cancellationToken: token);

                // Reward for reaching the zone: full health, the staff becomes visible and the
                // catch ability is allowed.
                PlayerFeature.Instance.FullHeal();
                PlayerFeature.Instance.Brain.Staff.SetActive(true);
                LevelConfigProvider.Instance.CanUseCatch = true;

                // The zone is deactivated so it fires only once; time is paused and traps stop
                // while the player is made invincible for the dialogue.
                PlayerTriggerZone.Instance.gameObject.SetActive(false);
                HitStopSystem.Instance.PauseTime();

                TRAPS_OFF(TRAP_FLOOR_MAIN);
                TRAPS_OFF(TRAP_FLOOR_FAKE);

                DebugPanel.IsInvincible = true;

                InputManager.Instance.EnableUIActions();

                await dialogueRunner.PlayAsync(DialogueGraphs[2], token);

                // Time resumes only after dialogue 2 ends, then the gate named BOSS_TURRETS is
                // raised.
                HitStopSystem.Instance.ResumeTime();
                LevelGateManager.Instance.TryGetGate("BOSS_TURRETS", out LevelGate turretsGate);
                turretsGate.Raise();


                DebugPanel.IsInvincible = false;
                InputManager.Instance.EnablePlayerActions();

                // The third trap group, BRUT_DOOM, runs only in this final phase alongside both
                // floor groups.
                TRAPS_ON(TRAP_FLOOR_MAIN);
                TRAPS_ON(TRAP_FLOOR_FAKE);
                TRAPS_ON(BRUT_DOOM);

                // The waves come straight at the player: no squads march to rally points and
                // nothing is held for a release.
                SpawnerDirector.Instance.StartScenario("lvl3_infinite_waves", useSquads: false, autoRelease: true);

                // The fight lasts until the boss dies or the scenario is cancelled.
                await UniTask.WaitUntil(() => BossBrain.Instance.IsDead, cancellationToken: token);

                // After the boss dies, all traps and spawners stop, the debug player targets are
                // cleared and the player is invincible again for the ending.
                TrapScenarioManager.Instance.StopAll();
                SpawnerDirector.Instance.StopAll();

                InputManager.Instance.EnableUIActions();
                DebugPanel.ClearPlayerTargets();
                DebugPanel.IsInvincible = true;

                // A three-second pause, a music change, the ending dialogue and one more second
                // come before the switch to the Win state.
                await UniTask.Delay(TimeSpan.FromSeconds(3), cancellationToken: token);

                AudioManager.Instance.PlayMusic(1);

                await dialogueRunner.PlayAsync(DialogueGraphs[3], token);

                await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: token);
                
                GameBootstrap.Instance.StateMachine.ChangeState(GameStateType.Win);
                await UniTask.CompletedTask;
            }
        }
    
        /// <summary>
        /// Thin wrappers that start or stop a trap group by name through TrapScenarioManager.
        /// </summary>
        private static void TRAPS_ON(string name)
        {
            TrapScenarioManager.Instance.Play(name);
        }

        private static void TRAPS_OFF(string name)
        {
            TrapScenarioManager.Instance.Stop(name);
        }
    }
}
