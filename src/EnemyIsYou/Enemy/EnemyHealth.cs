/*
 * Tracks an enemy's health and, when it reaches zero, moves the enemy and all its descendants to
 * the dead layer and raises OnDeath. TakeDamage also reports the hit to hit stop and spawns an
 * impact before it subtracts; Kill forces death without those effects.
 */
using System;
using Combat;
using UnityEngine;

namespace EnemyIsYou.Enemy
{
    public class EnemyHealth : MonoBehaviour, IDamageable
    {
        [SerializeField] private int maxHealth = 3;
        [SerializeField] private int currentHealth = 3;
        public string deadMask = "Dead";
        
        public int CurrentHealth => currentHealth;
        public int MaxHealth => maxHealth;

        LayerMask dead;
        
        public event Action<HitData> OnDamageTaken;
        public event Action OnDeath;

        private void Awake()
        {
            // Health is reset to maximum, so the serialized currentHealth is overwritten and only
            // maxHealth sets the starting value.
            currentHealth = maxHealth;
            dead = LayerMask.NameToLayer(deadMask);
        }

        public void TakeDamage(in HitData hit)
        {
            HitStopSystem.Instance.ReportDamage(hit.Damage);
            
            ImpactPool.Spawn(hit.Point, hit.Direction);

            currentHealth -= hit.Damage;

            OnDamageTaken?.Invoke(hit);

            if (currentHealth <= 0)
            {
                gameObject.layer = dead;
                UpdateLayer(gameObject.transform);
                
                OnDeath?.Invoke();
            }
        }

        public void Kill()
        {
            // Returns at zero or below, so a dead enemy is not re-layered and OnDeath is not
            // raised again.
            if (currentHealth <= 0) return;

            currentHealth = 0;
            gameObject.layer = dead;
            UpdateLayer(transform);
            OnDeath?.Invoke();
        }

        /// <summary>
        /// Sets the layer of every descendant, depth first; the caller sets the root's own layer.
        /// </summary>
        private void UpdateLayer(Transform root)
        {
            var count = root.childCount;
            for (var i = 0; i < count; i++)
            {
                var child = root.GetChild(i);
                child.gameObject.layer = dead;
                UpdateLayer(child);
            }
        }
    }
}
