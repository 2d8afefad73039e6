/*
 * Receives hits on the player, playing camera shake, hit stop and an impact effect and then
 * forwarding the hit through OnDamageTaken. The debug panel's invincibility flag suppresses all
 * four.
 */
using System;
using Combat;
using CameraShake;
using UnityEngine;

namespace Player
{
    public class PlayerDamageReceiver : MonoBehaviour, IDamageable
    {
        [Header("Camera Shake")]
        [SerializeField] private float shakePower = 0.1f;
        [SerializeField] private float shakeDuration = 0.2f;

        public event Action<HitData> OnDamageTaken;

        public void TakeDamage(in HitData hit)
        {
            // Returning here skips the feedback and the event, so no health is lost.
            if (EnemyIsYou.Debugging.DebugPanel.IsInvincible) return;
            
            CameraShakeController.Instance.Shake(shakePower, shakeDuration);
            HitStopSystem.Instance.ReportDamage(hit.Damage);
            ImpactPool.Spawn(hit.Point, hit.Direction);
            OnDamageTaken?.Invoke(hit);
        }
    }
}
