/*
 * Handles defeat. It stops traps and spawners, switches input to UI, clears enemy targets and
 * plays the lose music, then shows the lose screen after five seconds. Both buttons leave by
 * reloading scene index 1 behind the loading screen.
 */
using Assets._EnemyIsYou.Scripts.Inputs;
using Audio;
using Cysharp.Threading.Tasks;
using EnemyIsYou.Debugging;
using UI;
using UnityEngine.SceneManagement;
using Combat;
using Traps;

namespace EnemyIsYou.GameStates.States
{
    public class LoseState : IGameState
    {
        private LoseScreen screen;

        public void Enter()
        {
            RunSequence().Forget();
        }

        private async UniTask RunSequence()
        {
            TrapScenarioManager.Instance.StopAll();
            SpawnerDirector.Instance.StopAll();
            InputManager.Instance.EnableUIActions();
            DebugPanel.ClearPlayerTargets();
            
            AudioManager.Instance.PlayMusic(MusicType.Lose);
            
            // Waits 5000 ms before the screen appears, so its buttons take no clicks until then.
            await UniTask.Delay(5000);
            var instanceUI = UIManager.Instance;
            instanceUI.Show(GameScreenType.Lose, true);
            screen = instanceUI.GetScreen<LoseScreen>(GameScreenType.Lose);
            screen.RetryClicked += OnRetryClicked;
            screen.BackToMainClicked += OnBackToMainClicked;
        }

        public void Exit()
        {
            if (screen == null) return;
            screen.RetryClicked -= OnRetryClicked;
            screen.BackToMainClicked -= OnBackToMainClicked;
            screen = null;
        }

        private void OnRetryClicked()
        {
            // Retry is handled the same way as going back to the main menu.
            OnBackToMainClicked();
        }

        private async void OnBackToMainClicked()
        {
            // Unsubscribes first, so further clicks during the load do nothing; Exit returns early
            // once screen is null, so a second call is harmless.
            Exit();
            
            LoadingScreen.Instance.Show();
            LoadingScreen.Instance.SetFakeProgress(3f);
            
            // Lets the loading screen draw for a frame before the scene load starts.
            await UniTask.NextFrame();
            
            SceneManager.LoadScene(1);
        }
    }
}
