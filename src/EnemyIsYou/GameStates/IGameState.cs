namespace EnemyIsYou.GameStates
{
    /// <summary>
    /// One state of the GameStateMachine; Exit always runs before the next state's Enter.
    /// </summary>
    public interface IGameState
    {
        void Enter();
        void Exit();
    }
}
