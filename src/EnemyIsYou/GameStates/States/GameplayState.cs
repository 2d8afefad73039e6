/*
 * Runs the level scenarios in order while the player is alive, starting from the level stored in
 * the save. Enter hands the player's transforms to the soul pool, turret system and spawner
 * director, shows the HUD, subscribes to player death and starts the run. A death cancels the run
 * and switches to the lose state.
 */
using System;
using System.Threading;
using Combat;
using Cysharp.Threading.Tasks;
using EnemyIsYou.Scenarios;
using EnemyIsYou.Save;
using UI;
using Player;

namespace EnemyIsYou.GameStates.States
{
    public class GameplayState : IGameState
    {
        private readonly CancellationTokenSource cts;
        private CancellationTokenSource runCts;

        public GameplayState(CancellationTokenSource cts)
        {
            this.cts = cts;
        }
        
        public void Enter()
        {
            SoulPool.Instance.SetPlayer(PlayerFeature.Instance.Brain.TurretTarget.transform);
            TurretSystem.Instance.SetPlayer(PlayerFeature.Instance.Brain.TurretTarget.transform);
            SpawnerDirector.Instance.SetPlayer(PlayerFeature.Instance.Brain.transform);
            
            LoadingScreen.Instance.SetFakeProgress(1.0f);
            UIManager.Instance.Show(GameScreenType.GameplayHUD, true);
            PlayerFeature.Instance.PlayerDied += OnPlayerDied;
            // Each run gets its own token linked to the shared one, so a death stops only this run.
            runCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token);
            Run(runCts.Token).Forget();
        }

        private async UniTask Run(CancellationToken token)
        {
            var currentLevel = SaveDataProvider.Instance.CurrentSave.ReachedLevel;
            var scenarios = ServiceLocator.Resolve<ScenarioList>();
            
            var maxLevels = scenarios.Scenarios.Length;

            // Starting at the saved index lets Continue resume mid-game; a saved index at or past
            // the scenario count runs no level.
            for (var i = currentLevel; i < maxLevels; i++)
            {
                var scenario = scenarios.Scenarios[i];

                try
                {
                    await scenario.ExecuteAsync(token);

                    // The next level is recorded once this one completes, so Continue opens it;
                    // after the last one the save keeps it, so a won game starts it again.
                    if (i + 1 < maxLevels)
                    {
                        SaveDataProvider.Instance.CurrentSave.ReachedLevel = i + 1;
                        SaveDataProvider.Instance.Save();
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation, from a death or from the shared token, ends the loop, so no
                    // further level starts.
                    break;
                }
                catch (Exception e)
                {
                    // Any other failure is logged and the loop moves on to the next level, so one
                    // failing scenario does not stop the run.
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        private void OnPlayerDied()
        {
            // The run is cancelled before the switch to the lose state, which then stops traps and
            // spawners.
            runCts.Cancel();
            GameBootstrap.Instance.StateMachine.ChangeState(GameStateType.Lose);
        }
        
        public void Exit()
        {
            PlayerFeature.Instance.PlayerDied -= OnPlayerDied;
        }
    }
}
