namespace Boss
{
    /// <summary>
    /// Boss phases by remaining health, from full to low.
    /// </summary>
    public enum BossPhase
    {
        Phase1,
        Phase2,
        Phase3
    }
}
