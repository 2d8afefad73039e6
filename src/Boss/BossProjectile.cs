/*
 * Moves a projectile straight ahead every frame and sweeps the distance it just covered with a
 * raycast, also reacting to trigger contacts. On a hit with a collider not tagged "BOSS", it
 * passes hit data to any IDamageable on that collider and then destroys itself. Initialize should
 * be called after spawning, because damage otherwise stays 0.
 */
using UnityEngine;
using Combat;

namespace Boss
{
    public class BossProjectile : MonoBehaviour
    {
        [SerializeField] private float speed = 20f;
        [SerializeField] private float maxLifetime = 10f;
        [SerializeField] private LayerMask mask = ~0;

        private int damage;
        private float knockbackForce;
        private Transform selfTransform;

        public void Initialize(int damageAmount, float knockback = 3f)
        {
            damage = damageAmount;
            knockbackForce = knockback;
        }

        private void Awake()
        {
            selfTransform = transform;
            // The delayed Destroy caps the projectile's life at maxLifetime seconds even if it
            // never hits anything.
            Destroy(gameObject, maxLifetime);
        }

        private void Update()
        {
            float distance = speed * Time.deltaTime;
            selfTransform.Translate(Vector3.forward * distance);

            // The ray starts at the position before this frame's step and spans exactly that step,
            // so fast shots cannot skip through thin colliders. For example, at speed 20 and
            // deltaTime 0.05 it checks the 1 unit just travelled.
            if (Physics.Raycast(selfTransform.position - selfTransform.forward * distance, selfTransform.forward, out RaycastHit hit, distance, mask, QueryTriggerInteraction.Ignore))
            {
                HitTarget(hit.collider);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            HitTarget(other);
        }

        private void HitTarget(Collider other)
        {
            // Boss-tagged colliders return early without destroying the projectile, so it passes
            // through them.
            if (other.CompareTag("BOSS")) return;

            if (other.TryGetComponent<IDamageable>(out var damageable))
            {
                var selfPosition = selfTransform.position;
                var direction = (other.transform.position - selfPosition).normalized;
                
                // Порядок параметров: damage, direction, origin, stunDuration, pierceOrigin, knockbackForce
                var hitData = new HitData(damage, direction, selfPosition, 
                                        -1f, false, knockbackForce);
                damageable.TakeDamage(in hitData);
            }
            // Any other collider ends the projectile, even one without IDamageable.
            Destroy(gameObject);
        }
    }
}
