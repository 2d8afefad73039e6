/*
 * Drives a melee enemy with a per-frame state machine. It chases until the target is within
 * attackRange and roughly in front, fires the attack animation, waits out a cooldown, then attacks
 * again or goes back to chasing. EnemyHealth events feed it. A hit pushes and stuns the enemy
 * through BaseMovementController. Death turns the body into a falling rigidbody, and once it lands
 * or 3 s pass, collisions are turned off and the component disables itself. While caught, all AI
 * is frozen. Every frame that runs AI ends with movement.Tick, which applies what the state logic
 * asked for.
 */
using Combat;
using EnemyIsYou.Enemy;
using UnityEngine;
using Movement;
using Animation;

namespace Enemy
{
    public class MeleeEnemyBrain : MonoBehaviour, IEnemy
    {
        [Header("Movement")]
        [SerializeField] private float chaseSpeed = 5f;
        [SerializeField] private float orbitSpeed = 3.5f;
        [SerializeField] private float rotationSpeed = 10f;

        [Header("References")]
        [SerializeField] private BaseMovementController movement;
        [SerializeField] private EnemyHealth health;
        [SerializeField] private MeleeEnemyAnimatorController animator;
        [SerializeField] private Transform player;

        [Header("Combat")]
        [SerializeField] private MeleeAttackController attackController;
        [SerializeField] private float attackRange = 2f;
        [SerializeField] private float attackCooldown = 1.5f;
        /// <summary>
        /// Minimum dot product between movement.Forward and the direction to the player; 0.7 means
        /// within about 45 degrees either side.
        /// </summary>
        [SerializeField] private float faceAttackAngle = 0.7f;

        [Header("Hit Reaction")]
        [SerializeField] private float stunDuration = 0.35f;

        private State state = State.Chase;
        /// <summary>
        /// Counts down the remaining cooldown seconds in the Cooldown state.
        /// </summary>
        private float stateTimer;
        private Vector3 lastKnownPlayerPosition;
        /// <summary>
        /// Sign chooses which way the Orbit state circles: 1 or -1.
        /// </summary>
        private float orbitDirection = 1f;
        /// <summary>
        /// Alternates the hit animation index between 0 and 1.
        /// </summary>
        private int hitCount = 0;

        private bool isDead = false;
        private bool isCaught = false;

        private enum State { Chase, Attack, Cooldown, Orbit,Catch }

        private void Awake()
        {
            // Subscriptions happen in Awake, so health must be assigned in the inspector before
            // the object wakes.
            health.OnDamageTaken += OnHit;
            health.OnDeath += OnDied;
        }

        private void OnHit(HitData hit)
        {
            if (isDead) return;
            if (isCaught) return;

                // Knockback is the hit direction scaled by its force; a unit direction with force
                // 5 gives a velocity change of 5. The stun is the hit's own duration when
                // positive, otherwise the field value of 0.35 s.
                Vector3 flatKnockback = hit.Direction * hit.KnockbackForce;

                movement.Push(
                    flatKnockback,
                    ForceMode.VelocityChange,
                    hit.StunDuration > 0 ? hit.StunDuration : stunDuration
                );

            // The hit animation plays only for a negative StunDuration: hitCount 0 gives index 0,
            // then 1, then 0 again. A zero duration still pushes but plays nothing.
            if (hit.StunDuration < 0)
            {
                int anim = hitCount % 2;
                hitCount++;

                animator.SetHitTrigger(anim);
            }
        }

        private void OnDied()
        {
            isDead = true;
            isCaught = false;
            animator.SetCatch(false);
            animator.SetDied();
            movement.Stop();

            // Detaching with world position kept and switching to a gravity rigidbody with zero
            // velocity lets the body fall straight from where it died.
            movement.transform.SetParent(null, true);
            movement.SwitchToRigidBody(); 

            var rb = movement.GetComponent<Rigidbody>();
            rb.linearVelocity = Vector3.zero;
            rb.useGravity = true;
            // Forces the component on so Update keeps running the death branch below.
            this.enabled = true;

            deathTimer = 0f;
            deathHandled = false;

            // The object is destroyed 10 s after death whether or not the landing check has run.
            Destroy(gameObject, 10f);
        }

        public BaseMovementController Movement => movement;
        public bool IsDead => isDead;

        public void SetPlayerTarget(Transform playerTarget) => player = playerTarget;

        /// <summary>
        /// Catching stops movement and, through isCaught, skips all AI in Update; releasing always
        /// returns to Chase, not to the previous state.
        /// </summary>
        public void SetCatchState(bool value)
        {
            isCaught = value;
            animator.SetCatch(value);

            if (value)
            {
               state = State.Catch;
                movement.Stop();
            }
            else
            {
               state = State.Chase;
            }
        }

        private void Update()
        {
            // After death, waits until the body is grounded or DEATH_TIMEOUT passes, then once
            // turns off collisions and disables this component, which stops further Update calls.
            if (isDead)
            {
                deathTimer += Time.deltaTime;
                if (movement.IsGrounded || deathTimer > DEATH_TIMEOUT)
                {
                    if (!deathHandled)
                    {
                        movement.TurnOffAllCollisions();
                        animator.SetDied();
                        deathHandled = true;

                        this.enabled = false;
                    }
                }
                return;
            }

            if (isCaught) return;

            UpdateAnimationStates();
            UpdateAnimatorSpeed();

            // With no target, the animator idles and movement is not ticked this frame.
            if (player == null)
            {
                animator.SetSpeed(0f);
                return;
            }

            // While stunned, the AI is skipped so the knockback push is not overridden by AI
            // movement; Tick still runs so the stun counts down and ends.
            if(movement.IsStunned)
            {
                movement.Tick(Time.deltaTime);
                return;
            }

            // The Catch state has no case here; Update has already returned while caught.
            switch (state)
            {
                case State.Chase:
                    ChaseUpdate();
                    break;
                case State.Attack:
                    AttackUpdate();
                    break;
                case State.Cooldown:
                    CooldownUpdate();
                    break;
                case State.Orbit:
                    OrbitUpdate();
                    break;
            }

            movement.Tick(Time.deltaTime);
        }

        private void UpdateAnimationStates()
        {
            animator.SetStun(movement.IsStunned);
        }

        /// <summary>
        /// Only Chase and Orbit report a speed; Attack and Cooldown show zero.
        /// </summary>
        private void UpdateAnimatorSpeed()
        {
            float speed = 0f;
            switch (state)
            {
                case State.Chase:
                    speed = chaseSpeed;
                    break;
                case State.Orbit:
                    speed = orbitSpeed;
                    break;
            }
            animator.SetSpeed(speed);
        }

        private void ChaseUpdate()
        {
            float dist = Vector3.Distance(transform.position, player.position);

            // With attackRange 2, a target 1.5 away at a dot of 0.9 switches to Attack next frame;
            // at a dot of 0.5 the enemy stops and turns in place; at 3 away it walks and turns.
            if (dist <= attackRange && IsFacingPlayer())
            {
                state = State.Attack;
            }
            else if (dist <= attackRange)
            {
                movement.Stop();
                movement.RotateTowards(player.position, rotationSpeed);
            }
            else
            {
                movement.MoveTowards(player.position, chaseSpeed);
                movement.RotateTowards(player.position, rotationSpeed);
            }
        }

        /// <summary>
        /// Lasts one frame: it starts the attack animation and a cooldown of attackCooldown
        /// seconds. The damage itself is not dealt here.
        /// </summary>
        private void AttackUpdate()
        {
            movement.Stop();
            PerformAttack();
            stateTimer = attackCooldown;
            state = State.Cooldown;
        }

        /// <summary>
        /// The enemy holds still until the timer runs out, then attacks again at once if the target
        /// is still close and in front; otherwise it chases.
        /// </summary>
        private void CooldownUpdate()
        {
            stateTimer -= Time.deltaTime;
            movement.Stop();

            if (stateTimer <= 0f)
            {
                float dist = Vector3.Distance(transform.position, player.position);
                if (dist <= attackRange && IsFacingPlayer())
                    state = State.Attack;
                else
                    state = State.Chase;
            }
        }

        /// <summary>
        /// Steps one unit along the flat tangent to the vector from lastKnownPlayerPosition, so the
        /// enemy circles that point while facing the player. It goes back to chasing once nothing
        /// blocks the line of sight.
        /// </summary>
        private void OrbitUpdate()
        {
            Vector3 direction = (transform.position - lastKnownPlayerPosition);
            direction.y = 0;

            Vector3 tangent = Vector3.Cross(Vector3.up, direction).normalized;
            tangent *= orbitDirection;

            Vector3 orbitTarget = transform.position + tangent;

            movement.MoveTowards(orbitTarget, orbitSpeed);
            movement.RotateTowards(player.position, rotationSpeed);

            if (HasLineOfSightToPlayer())
            {
                state = State.Chase;
            }
        }

        /// <summary>
        /// The ray starts 0.5 above the enemy's pivot and runs the full distance to the player; a
        /// hit on any collider along the way counts as blocked.
        /// </summary>
        private bool HasLineOfSightToPlayer()
        {
            Vector3 direction = (player.position - transform.position).normalized;
            float distance = Vector3.Distance(transform.position, player.position);

            if (Physics.Raycast(transform.position + Vector3.up * 0.5f, direction, distance))
                return false;

            return true;
        }

        private void PerformAttack()
        {
            animator.SetAttackTrigger();
        }

        /// <summary>
        /// Compares against faceAttackAngle using the unit vector toward the player, which includes
        /// any height difference.
        /// </summary>
        private bool IsFacingPlayer()
        {
            Vector3 toPlayer = (player.position - transform.position).normalized;
            return Vector3.Dot(movement.Forward, toPlayer) >= faceAttackAngle;
        }

        /// <summary>
        /// Used only by the death branch of Update.
        /// </summary>
        private const float DEATH_TIMEOUT = 3f;
        private float deathTimer;
        private bool deathHandled;
    }
}
