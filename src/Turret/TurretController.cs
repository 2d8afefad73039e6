using Boss;
using Player;
using Turret;
using UnityEngine;

namespace Selvero.TurretSystem
{
    /// <summary>
    /// Turret switched on by a trap scenario: while active it turns to its enemy and fires a
    /// projectile every fireInterval seconds, as long as the enemy's TurretGate is open. Stays on
    /// until deactivated, or for activeDuration seconds when that is above zero.
    /// </summary>
    public class TurretController : Activable
    {
        [Header("Aim")]
        [Tooltip("Part that turns toward the enemy; this transform when empty")]
        [SerializeField] private Transform rotor;
        [SerializeField] private float turnRate = 10f;
        [Tooltip("Fires only when the dot of the rotor's forward and the direction to the enemy reaches this")]
        [SerializeField] private float fireDot = 0.97f;

        [Header("Fire")]
        [SerializeField] private BossProjectile projectilePrefab;
        [Tooltip("Spawn point of the shots, outside the turret's own colliders; the rotor when empty")]
        [SerializeField] private Transform muzzle;
        [SerializeField] private float fireInterval = 1f;
        [SerializeField] private int damage = 10;
        [SerializeField] private float knockbackForce = 3f;

        [Header("Cycle")]
        [Tooltip("Seconds the turret stays on; 0 keeps it on until deactivated")]
        [SerializeField] private float activeDuration = 0f;

        private GameObject enemy;
        private TurretGate enemyGate;
        private bool isActive;
        private float fireTimer;
        private float activeTimer;

        private Transform Rotor => rotor != null ? rotor : transform;
        private Transform Muzzle => muzzle != null ? muzzle : Rotor;

        /// <summary>
        /// A target without a TurretGate in its parents is always fired at.
        /// </summary>
        public void SetEnemy(GameObject enemy)
        {
            this.enemy = enemy;
            enemyGate = enemy != null ? enemy.GetComponentInParent<TurretGate>() : null;
        }

        protected override void OnActivate()
        {
            CanBeActivated = false;
            isActive = true;
            activeTimer = 0f;
            // The first shot comes one interval after switching on, which gives a warning.
            fireTimer = fireInterval;
        }

        protected override void OnDeactivate()
        {
            isActive = false;
            CanBeActivated = true;
        }

        private void Update()
        {
            if (!isActive) return;

            float dt = Time.deltaTime;

            if (activeDuration > 0f)
            {
                activeTimer += dt;
                if (activeTimer >= activeDuration)
                {
                    Deactivate();
                    return;
                }
            }

            fireTimer -= dt;

            if (enemy == null || !enemy.activeInHierarchy) return;

            Vector3 targetPos = enemy.transform.position;
            bool facing = TurnTowards(targetPos, dt);

            if (fireTimer > 0f || !facing) return;
            if (enemyGate != null && !enemyGate.IsOpen) return;

            Fire(targetPos);
            fireTimer = fireInterval;
        }

        /// <summary>
        /// Turns around the vertical axis only; returns true once facing the target within fireDot.
        /// </summary>
        private bool TurnTowards(Vector3 targetPos, float dt)
        {
            Transform body = Rotor;
            Vector3 flat = targetPos - body.position;
            flat.y = 0f;
            if (flat.sqrMagnitude < 0.0001f) return true;

            Quaternion look = Quaternion.LookRotation(flat.normalized);
            body.rotation = Quaternion.Slerp(body.rotation, look, turnRate * dt);

            Vector3 forward = body.forward;
            forward.y = 0f;
            return Vector3.Dot(forward.normalized, flat.normalized) >= fireDot;
        }

        private void Fire(Vector3 targetPos)
        {
            if (projectilePrefab == null) return;

            Vector3 origin = Muzzle.position;
            Vector3 dir = targetPos - origin;
            if (dir.sqrMagnitude < 0.0001f) return;

            // The projectile flies along its forward, straight at where the enemy is now.
            BossProjectile shot = Instantiate(projectilePrefab, origin, Quaternion.LookRotation(dir.normalized));
            shot.Initialize(damage, knockbackForce);
        }
    }
}
