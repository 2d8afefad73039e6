/*
 * Owns the game state machine and a shared CancellationTokenSource, registers five states and
 * starts in MainMenu. When a second instance starts, it restarts the first one's state machine
 * from MainMenu after rebuilding UI screens, then destroys itself. Destruction exits the current
 * state and cancels the shared token.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using EnemyIsYou.Dialogue;
using EnemyIsYou.GameStates;
using EnemyIsYou.GameStates.States;
using UI;
using UnityEngine;

namespace EnemyIsYou
{
    /// <summary>
    /// Order 1000 makes this Start run after scripts with the default order.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public class GameBootstrap : MonoBehaviour
    {
        public static GameBootstrap Instance { get; private set; }

        private GameStateMachine _stateMachine;
        private CancellationTokenSource cts;
        private DialogueRunner dialogueRunner;
        public GameStateMachine StateMachine => _stateMachine;

        private void Start()
        {
            if (Instance != null)
            {
                //перезагрузка если у нас 2 geameBootstrap'а.
                // Останавливаем старый стейт, чтобы он отписался и сбросил кэш (например _uiComponents = null)
                Instance._stateMachine?.ExitCurrentState();

                // Принудительно сносим старые UI-экраны (ибо у них сломаны ссылки), чтобы новые корректно проинициализировались
                if (UIManager.Instance != null)
                {
                    UIManager.Instance.RebuildScreens();
                }

                // Запускаем спавн заново
                Instance._stateMachine?.Initialize(GameStateType.MainMenu);

                // Уничтожаем мусор, который наспавнил сам Start() при перезапуске Main
                Destroy(gameObject);
                return;
            }

            Instance = this;

            dialogueRunner = new DialogueRunner();
            // Registered before any state is created or entered.
            ServiceLocator.Register(dialogueRunner);

            // The same source is given to CutSceneState and GameplayState, so cancelling it in
            // OnDestroy reaches both.
            cts = new CancellationTokenSource();
            _stateMachine = new GameStateMachine();


            StateMachine.Register(GameStateType.MainMenu, new MainMenuState());
            StateMachine.Register(GameStateType.CutScene, new CutSceneState(cts));
            StateMachine.Register(GameStateType.Gameplay, new GameplayState(cts));
            StateMachine.Register(GameStateType.Lose, new LoseState());
            StateMachine.Register(GameStateType.Win, new WinState());

            StateMachine.Initialize(GameStateType.MainMenu);
        }

        private void OnDestroy()
        {
            // A duplicate destroyed in Start leaves the original Instance untouched.
            if (Instance == this)
            {
                Instance = null;
            }
            dialogueRunner = null;
            _stateMachine?.ExitCurrentState();
            _stateMachine = null;
            cts?.Cancel();
        }
    }
}
