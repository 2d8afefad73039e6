namespace EnemyIsYou.GameStates
{
    public enum GameStateType
    {
        // The machine starts here, so the first ChangeState to any real state is not skipped.
        None,
        MainMenu,
        CutScene,
        Gameplay,
        Lose,
        Win
    }
}
