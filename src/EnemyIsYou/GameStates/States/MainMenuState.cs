/*
 * Shows the main menu and starts level progress tracking; once the loading screen reports loaded,
 * it hides that screen and plays the menu music. Start goes to the cutscene and Continue goes
 * straight to gameplay, both behind the loading screen. Exit stops the music with 0.5f and
 * unsubscribes the buttons.
 */
using Audio;
using Cysharp.Threading.Tasks;
using UI;
using Combat;

namespace EnemyIsYou.GameStates.States
{
    public class MainMenuState : IGameState
    {
        private MainScreen screen;

        public void Enter()
        {
            var instanceUI = UIManager.Instance;
            instanceUI.Show(GameScreenType.MainMenu, true);
            screen = instanceUI.GetScreen<MainScreen>(GameScreenType.MainMenu);
            screen.StartClicked += OnStartClicked;
            screen.ContinueClicked += OnContinueClicked;
            LevelProgressTracker.Instance.Initialize();
            LoadingAwait().Forget();
        }

        private async UniTask LoadingAwait()
        {
            // Polls every frame until loading is done, so the loading screen stays up until then.
            await UniTask.WaitUntil(() => LoadingScreen.Instance.IsLoaded);
            LoadingScreen.Instance.Hide();
            AudioManager.Instance.PlayMusic(MusicType.MainMenu);
        }

        public void Exit()
        {
            AudioManager.Instance.StopMusic(0.5f);
            screen.StartClicked -= OnStartClicked;
            screen.ContinueClicked -= OnContinueClicked;
        }

        private void OnStartClicked()
        {
            LoadingScreen.Instance.Show();
            GameBootstrap.Instance.StateMachine.ChangeState(GameStateType.CutScene);
        }

        private void OnContinueClicked()
        {
            LoadingScreen.Instance.Show();
            // Skips the cutscene; GameplayState takes the level to run from the save.
            GameBootstrap.Instance.StateMachine.ChangeState(GameStateType.Gameplay);
        }
    }
}
