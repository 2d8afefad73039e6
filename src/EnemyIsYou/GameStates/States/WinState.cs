/*
 * Shows the win screen and plays the win music; both of its buttons unsubscribe and reload scene
 * index 1 behind the loading screen.
 */
using Audio;
using UI;
using UnityEngine.SceneManagement;

namespace EnemyIsYou.GameStates.States
{
    public class WinState : IGameState
    {
        private WinScreen screen;

        public void Enter()
        {
            var instanceUI = UIManager.Instance;
            instanceUI.Show(GameScreenType.Win, true);
            screen = instanceUI.GetScreen<WinScreen>(GameScreenType.Win);
            screen.RestartClicked += OnRestartClicked;
            screen.BackToMainClicked += OnBackToMainClicked;
            AudioManager.Instance.PlayMusic(MusicType.Win);
        }

        public void Exit()
        {
            if (screen == null) return;
            screen.RestartClicked -= OnRestartClicked;
            screen.BackToMainClicked -= OnBackToMainClicked;
            screen = null;
        }

        private void OnRestartClicked()
        {
            // Restart is handled the same way as going back to the main menu.
            OnBackToMainClicked();
        }

        private void OnBackToMainClicked()
        {
            // Unsubscribes before loading, so repeated clicks do nothing; unlike LoseState, no
            // frame is awaited before SceneManager.LoadScene.
            Exit();

            LoadingScreen.Instance.Show();
            LoadingScreen.Instance.SetFakeProgress(3f);

            SceneManager.LoadScene(1);
        }
    }
}
