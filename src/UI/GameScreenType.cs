/*
 * Lists the screens: menu, HUD, cutscene, lose and win.
 */
namespace UI
{
    public enum GameScreenType
    {
        MainMenu,
        GameplayHUD,
        Cutscene,
        Lose,
        Win
    }
}
