/*
 * Base for spinning saw traps. Subclasses set _currentSpeed from their activation logic, and
 * Update turns that value into blade rotation and periodic area damage. While the speed is
 * positive, DealDamage runs every damageInterval seconds and sends a HitData to each IDamageable
 * collider overlapping a sphere around the blade.
 */
using Combat;
using UnityEngine;
using Turret;

namespace Traps
{
    /// <summary>
    /// Циркулярная пила, которая разгоняется, работает, замедляется и выключается.
    /// Крутится с ускорением и торможением при старте/остановке + наносит урон в радиусе.
    /// </summary>

        public abstract class SawBase : Activable
    {
        [Header("Rotation")]
        [SerializeField] protected float maxSpeed = 720f;
        [SerializeField] protected float accelerationTime = 0.5f;
        [SerializeField] protected float decelerationTime = 1.5f;
        [SerializeField] protected Vector3 rotationAxis = Vector3.forward;

        [Header("Damage")]
        [SerializeField] protected int damage = 30;
        [SerializeField] protected float damageInterval = 0.3f;
        [SerializeField] protected float knockbackForce = 10f;
        [SerializeField] protected float stunDuration = 0.5f;
        [SerializeField] protected float attackRadius = 1f;
        [SerializeField] protected Transform blade;
        [SerializeField] protected LayerMask damageMask;

        protected float _currentSpeed;
        protected float _damageTimer;
        protected readonly Collider[] _overlapResults = new Collider[16];

        protected virtual void Update()
        {
            // Вращение
            if (_currentSpeed > 0f && blade != null)
            {
                // Transform.Rotate takes degrees, so maxSpeed 720 means two turns per second about
                // rotationAxis in the blade's local space.
                blade.Rotate(_currentSpeed * Time.deltaTime * rotationAxis, Space.Self);
            }

            // Урон по таймеру
            if (_currentSpeed <= 0f) return;

            _damageTimer -= Time.deltaTime;
            if (_damageTimer > 0f) return;

            // The timer is reset rather than accumulated, so there is at most one hit per frame.
            // It starts at 0, so the first activation hits on its first spinning frame; later runs
            // continue from the leftover value.
            _damageTimer = damageInterval;
            DealDamage();
        }

        protected void DealDamage()
        {
            if (blade == null) return;

            // The 16-slot buffer caps how many colliders are hit per tick.
            int count = Physics.OverlapSphereNonAlloc(blade.position, attackRadius, _overlapResults, damageMask);
            for (int i = 0; i < count; i++)
            {
                if (!_overlapResults[i].TryGetComponent<IDamageable>(out var damageable)) continue;

                // The direction runs from the saw root, not the blade, to the victim, and is
                // flattened after normalizing. The hit point is the victim collider's closest
                // point to the root.
                Vector3 hitNormal = (_overlapResults[i].transform.position - transform.position).normalized;
                hitNormal.y = 0;

                var hitData = new HitData(
                    damage: damage,
                    direction: hitNormal,
                    point: _overlapResults[i].ClosestPoint(transform.position),
                    stunDuration: stunDuration,
                    isRotate: false,
                    knockbackForce: knockbackForce
                );

                damageable.TakeDamage(in hitData);
            }
        }

        protected virtual void OnDrawGizmosSelected()
        {
            Vector3 center = blade != null ? blade.position : transform.position;
            Gizmos.color = new Color(1f, 0.3f, 0f, 0.3f);
            Gizmos.DrawWireSphere(center, attackRadius);
        }
    }
}
