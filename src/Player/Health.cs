/*
 * Tracks a player's integer hit points, reporting changes as a 0–1 fraction and raising Dead once
 * when they first reach zero; Init overwrites both values without raising events.
 */
using System;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Plain C# health model — no Unity lifecycle dependency. Owned by PlayerFeature.
    /// </summary>
    [Serializable]
    public sealed class Health
    {
        [SerializeField] private int maxHealth = 3000;
        [SerializeField] private int currentHealth = 3000;

        public event Action<float> Changed;
        public event Action Dead;

        public float Normalized => (float)currentHealth / maxHealth;
        public int Current => currentHealth;
        public int Max => maxHealth;
        public bool IsDead => currentHealth <= 0;

        public void ApplyDamage(int damage)
        {
            // Non-positive damage and hits on an already dead player are ignored, so Dead cannot
            // fire twice.
            if (damage <= 0 || IsDead) return;

            // With 3000 current and 3500 damage, health clamps to 0, Changed(0) is raised, then
            // Dead.
            currentHealth = Mathf.Max(0, currentHealth - damage);
            Changed?.Invoke(Normalized);

            if (IsDead) Dead?.Invoke();
        }
        
        public void Reset()
        {
            int previousHealth = currentHealth;
            currentHealth = maxHealth;
            // Listeners are only told when healing actually changed the value.
            if (currentHealth != previousHealth) Changed?.Invoke(Normalized);
        }

        internal void Init(int playerHealthLevel, int max)
        {
            // The first argument becomes current health and the second the maximum.
            currentHealth = playerHealthLevel;
            maxHealth = max;
        }
    }
}
