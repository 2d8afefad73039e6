/*
 * Kinds of enemy that SpawnStep lists, one entry per spawned enemy.
 */
namespace Enemy
{
    public enum EnemyType
    {
        Melee,
        Ranged
    }
}
