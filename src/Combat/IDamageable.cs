namespace Combat
{
    /// <summary>
    /// Anything that can take a hit: the player, enemies and the boss.
    /// </summary>
    public interface IDamageable
    {
        void TakeDamage(in HitData hit);
    }
}
