/*
 * Serializable data holding the player's maximum health and the level reached.
 */
using System;

namespace EnemyIsYou.Save
{
    [Serializable]
    public class SaveData
    {
        public int MaxHealth;
        public int ReachedLevel;
    }
}
