/*
 * Shows the cutscene screen, hides the loading screen, plays the cutscene, and moves to gameplay
 * once the view raises Showed.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UI;

namespace EnemyIsYou.GameStates.States
{
    public class CutSceneState : IGameState
    {
        private UI.CutsceneView view;
        private CancellationTokenSource cts;

        public CutSceneState(CancellationTokenSource cts)
        {
            this.cts = cts;
        }
        
        public void Enter()
        {
            var instanceUI = UIManager.Instance;
            instanceUI.Show(GameScreenType.Cutscene, true);
            // Sets the loading progress to full before the loading screen is hidden.
            LoadingScreen.Instance.SetFakeProgress(1.0f);
            
            view = instanceUI.GetScreen<CutsceneView>(GameScreenType.Cutscene);

            LoadingScreen.Instance.Hide();
            view.Play();
            
            view.Showed += OnShowed;
        }
        
        public void Exit()
        {
            // Exit also unsubscribes, which covers leaving by another path before Showed is
            // raised.
            UIManager.Instance
                .GetScreen<CutsceneView>(GameScreenType.Cutscene).Showed -= OnShowed;
        }

        private void OnShowed()
        {
            // Unsubscribes before switching, so a second Showed cannot request gameplay again.
            UIManager.Instance.GetScreen<CutsceneView>(GameScreenType.Cutscene).Showed -= OnShowed;
            GameBootstrap.Instance.StateMachine.ChangeState(GameStateType.Gameplay);
        }
    }
}
