/*
 * Moves a projectile from its current position to a target along a vertical parabola using a
 * DOTween tween, then explodes it when the tween finishes or on its first trigger contact,
 * whichever comes first. Launch must be called before a trigger contact does anything, because the
 * launched flag is set only there. The explosion damages IDamageable colliders in a sphere,
 * skipping "BOSS"-tagged ones, shakes the camera and destroys the projectile.
 */
using UnityEngine;
using DG.Tweening;
using Combat;

namespace Boss
{
    public class BossArcProjectile : MonoBehaviour
    {
        [SerializeField] private float aoeRadius = 3f;
        [SerializeField] private float knockbackForce = 8f;
        [SerializeField] private float upwardForce = 3f;
        [SerializeField] private float shakePower = 0.2f;
        [SerializeField] private float shakeDuration = 0.3f;
        [SerializeField] private LayerMask mask = ~0;

        private int damage;
        private bool launched;
        private Tween tweener;

        public void Launch(Vector3 target, float peakHeight, float duration, int damageAmount)
        {
            damage = damageAmount;
            launched = true;
            Vector3 start = transform.position;

            tweener = DOTween.To(p => {
                // Unity's overloaded null check is true once the object is destroyed, so a tween
                // update after destruction returns without touching transform.
                if (this == null) return;
                Vector3 pos = Vector3.Lerp(start, target, p);
                // 4p(1-p) is 0 at both ends and 1 at p=0.5, so the height offset peaks at exactly
                // peakHeight; with peakHeight 5 and p=0.25 the offset is 5*4*0.25*0.75=3.75.
                pos.y += peakHeight * 4f * p * (1f - p);
                transform.position = pos;
            }, 0f, 1f, duration).SetEase(Ease.Linear).OnComplete(() => {
                if (this != null) Explode();
            });
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!launched) return;
            // Clearing the flag first means a second trigger contact arriving before destruction
            // does not explode again.
            launched = false;
            tweener?.Kill();
            Explode();
        }

        private void Explode()
        {
            Vector3 pos = transform.position;
            Collider[] hits = Physics.OverlapSphere(pos, aoeRadius, mask, QueryTriggerInteraction.Ignore);
            foreach (var hit in hits)
            {
                if (hit.CompareTag("BOSS")) continue;
                if (hit.TryGetComponent<IDamageable>(out var target))
                {
                    Vector3 dir = (hit.ClosestPoint(pos) - pos).normalized;
                    // The vertical component is replaced after normalizing, so the vector is no
                    // longer unit length; a horizontal (1,0,0) with upwardForce 3 becomes (1,3,0).
                    dir.y = upwardForce;
                    var data = new HitData(damage, dir, pos, -1f, true, knockbackForce);
                    target.TakeDamage(in data);
                }
            }
            CameraShake.CameraShakeController.Instance?.Shake(shakePower, shakeDuration);
            Destroy(gameObject);
        }

        /// <summary>
        /// Kills the tween on destruction so no further update or completion callbacks run for this
        /// object.
        /// </summary>
        private void OnDestroy() => tweener?.Kill();
    }
}
