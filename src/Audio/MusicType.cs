namespace Audio
{
    /// <summary>
    /// Each value is the track's index in AudioManager's music list; the levels play the unnamed
    /// tracks 1, 4 and 5 by index.
    /// </summary>
    public enum MusicType
    {
        MainMenu = 0,
        Lose = 2,
        Win = 3
    }
}
