/*
 * Moves a projectile along an arc to a target point with a tween, damages the player it first
 * touches, and destroys itself on that contact or when the arc ends.
 */
using DG.Tweening;
using Player;
using Combat;
using UnityEngine;

namespace EnemyIsYou.Enemy
{
    public class RangedProjectile : MonoBehaviour
    {
        [SerializeField] private float knockbackForce = 8f;
        
        private int damage;
        private bool launched;
        private Tween tweener;

        public void LaunchWithArc(Vector3 target, float peakHeight, float duration, int damageAmount)
        {
            damage = damageAmount;
            launched = true;

            var start = transform.position;

            tweener = DOTween
                .To(p =>
                    {
                        // The tween can outlive this object, so the callback stops once the object
                        // has been destroyed.
                        if (this == null) return;

                        var pos = Vector3.Lerp(start, target, p);
                        // 4p(1-p) is 0 at both ends and 1 at p = 0.5, so with peakHeight 2 the
                        // lift is 1.5 at p = 0.25 and 2 at the midpoint.
                        pos.y += peakHeight * 4f * p * (1 - p);

                        transform.position = pos;
                    },
                    0f, 1f, duration)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    if (this != null) Destroy(gameObject);
                });
        }

        private void OnTriggerEnter(Collider other)
        {
            // Contacts before launch are ignored, and clearing the flag lets only the first
            // contact deal damage.
            if (!launched) return;
            launched = false;

            if (other.TryGetComponent<PlayerDamageReceiver>(out var dmg))
            {
                var dir = (other.transform.position - transform.position).normalized;
                
                var hitData = new HitData(damage, dir, transform.position, -1f, false, knockbackForce);
                
                dmg.TakeDamage(in hitData);
            }

            // The tween is killed before the object is destroyed, so its callbacks stop acting on
            // it.
            tweener?.Kill();
            Destroy(gameObject);
        }
    }
}
