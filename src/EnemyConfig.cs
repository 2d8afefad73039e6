/*
 * A ScriptableObject that maps each enemy type to its hit points. GetHP returns the first entry
 * with a matching type, and LINQ First throws when no entry matches.
 */
using System;
using UnityEngine;
using System.Linq;
using Enemy;

[CreateAssetMenu(menuName = "EnemyIsYou/Enemy Config", fileName = "EnemyConfig")]
public class EnemyConfig : ScriptableObject
{
    [Serializable]
    public struct EnemyStats
    {
        public Enemy.EnemyType Type;
        public int HP;
    }

    [SerializeField] private EnemyStats[] stats;

    public int GetHP(Enemy.EnemyType type)
    {
        return stats.First( t => t.Type == type).HP;
    }   
}
