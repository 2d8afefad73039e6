namespace Combat
{
    /// <summary>
    /// Shape of a spawned group; SpawnFormation turns it into positions.
    /// </summary>
    public enum FormationType
    {
        Square,
        Circle,
        Triangle
    }
}
