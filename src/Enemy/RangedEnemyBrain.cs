/*
 * Drives a ranged enemy with a per-frame state machine. It chases until the target is within
 * attackRange and then aims, standing still and turning for aimDuration. It then triggers the
 * attack and fixes the target point. Cooldown waits until the attack controller reports CanMove
 * and then for attackCooldown more seconds. A target inside minRange makes it hesitate for
 * backupDelay and then back away until it is beyond attackRange. Hit, death and catch handling
 * follow the melee brain. The exceptions are that hits while aiming are ignored and that hits
 * during cooldown release the attack controller.
 */
using Combat;

using Animation;
using Movement;

using UnityEngine;

namespace Enemy
{
    public class RangedEnemyBrain : MonoBehaviour, IEnemy
    {
        [Header("Movement")]
        [SerializeField] private float chaseSpeed = 4f;
        [SerializeField] private float rotationSpeed = 10f;
        [SerializeField] private float backupSpeed = 3f;

        [Header("References")]
        [SerializeField] private BaseMovementController movement;
        [SerializeField] private EnemyIsYou.Enemy.EnemyHealth health;
        [SerializeField] private RangedEnemyAnimatorController animator;
        [SerializeField] private Transform player;

        [Header("Combat")]
        [SerializeField] private RangedEnemyAttackController attackController;
        /// <summary>
        /// Distance bands: beyond attackRange it chases, between minRange and attackRange it aims,
        /// at minRange or closer it hesitates. With the defaults, 12 chases, 6 aims and 3
        /// hesitates.
        /// </summary>
        [SerializeField] private float attackRange = 10f;
        [SerializeField] private float minRange = 3.5f;
        /// <summary>
        /// Seconds spent hesitating before the enemy starts to back away.
        /// </summary>
        [SerializeField] private float backupDelay = 1.2f;
        [SerializeField] private float aimDuration = 1.5f;
        [SerializeField] private float attackCooldown = 2.5f;
        [SerializeField] private int damage = 20;

        [SerializeField] private float launchHeight = 2f;

        [Header("Hit Reaction")]
        [SerializeField] private float knockbackForce = 8f;
        [SerializeField] private float knockbackUpward = 2.0f;
        [SerializeField] private float stunDuration = 0.2f;

        [Header("Obstacle")]
        [SerializeField] private float avoidCommitDuration = 0.8f;

        private State state = State.Chase;
        /// <summary>
        /// Counts up in Hesitate, Aim and Cooldown; it is reset to zero on entering Hesitate or Aim
        /// and again after firing.
        /// </summary>
        private float stateTimer;
        private Vector3 _avoidDirection;
        private float _avoidCommitTimer;

        private bool isDead = false;
        private bool isCaught = false;

        private enum State
        {
            Chase,
            Hesitate,
            BackAway,
            Aim,
            Cooldown,
            Catch
        }

        private void Awake()
        {
            health.OnDamageTaken += OnHit;
            health.OnDeath += OnDied;
            // Gives the attack controller the serialized target; SetPlayerTarget repeats this when
            // the target changes.
            attackController.Setup(player);
        }

        private void OnHit(HitData hit)
        {
            // Checked before anything else, so a hit while aiming causes no push, stun or
            // animation.
            if (state == State.Aim)
                return;
            if (isDead) return;
            if (isCaught) return;

            // As in the melee brain, only a negative stun duration plays the hit animation.
            if (hit.StunDuration < 0)
            {
                animator.SetHitTrigger();
            }

            // A hit during cooldown while the controller still blocks movement forces CanMove, so
            // the cooldown timer in CooldownUpdate can start running.
            if (state == State.Cooldown && !attackController.CanMove)
            {
                attackController.ForceCanMove();
            }

            // The push uses the hit's own direction and force; the stun is the hit's positive
            // duration, otherwise the 0.2 s field value.
            Vector3 knockbackDir = hit.Direction * hit.KnockbackForce;
         
            movement.Push(
                knockbackDir,
                ForceMode.VelocityChange,
                hit.StunDuration > 0 ? hit.StunDuration : stunDuration
            );
        }

        private void OnDied()
        {
            isDead = true;
            isCaught = false;
            animator.SetCatch(false);
            animator.SetDied();
            movement.Stop();

            // Detaching and switching to a gravity rigidbody with zeroed velocity lets the corpse
            // fall from where it died.
            movement.transform.SetParent(null, true);
            movement.SwitchToRigidBody(); 

            var rb = movement.GetComponent<Rigidbody>();
            rb.linearVelocity = Vector3.zero;
            rb.useGravity = true;
            // Kept enabled so Update can run the death branch; the object is destroyed 10 s later
            // regardless.
            this.enabled = true;

            deathTimer = 0f;
            deathHandled = false;

            Destroy(gameObject, 10f);
        }

        public BaseMovementController Movement => movement;
        public bool IsDead => isDead;

        /// <summary>
        /// The attack controller is pointed at the new target as well, so the brain and its shots
        /// follow the same transform.
        /// </summary>
        public void SetPlayerTarget(Transform playerTarget)
        {
            player = playerTarget;
            attackController.Setup(player);
        }

        /// <summary>
        /// Releasing always resumes Chase; stateTimer keeps whatever value it had.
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
            // After death, waits for the ground or DEATH_TIMEOUT, then once turns off collisions
            // and disables the component.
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

            animator.SetStunned(movement.IsStunned);

            // The null check precedes every state update, so DistanceToPlayer is only read with a
            // target set.
            if (player == null)
            {
                animator.SetSpeed(0f);
                return;
            }

            // While stunned, the AI is skipped so the knockback push is not overridden by AI
            // movement; Tick still runs so the stun counts down and ends.
            if (movement.IsStunned)
            {
                movement.Tick(Time.deltaTime);
                return;
            }

            // The Catch state has no case; Update has already returned while caught.
            switch (state)
            {
                case State.Chase:
                    ChaseUpdate();
                    break;
                case State.Hesitate:
                    HesitateUpdate();
                    break;
                case State.BackAway:
                    BackAwayUpdate();
                    break;
                case State.Aim:
                    AimUpdate();
                    break;
                case State.Cooldown:
                    CooldownUpdate();
                    break;
            }

            movement.Tick(Time.deltaTime);
        }

        private void UpdateAnimationStates()
        {
            animator.SetStunned(movement.IsStunned);
        }

        /// <summary>
        /// Only Chase and BackAway report a speed; Hesitate, Aim and Cooldown show zero.
        /// </summary>
        private void UpdateAnimatorSpeed()
        {
            float speed = 0f;

            switch (state)
            {
                case State.Chase:
                    speed = chaseSpeed;
                    break;
                case State.BackAway:
                    speed = backupSpeed;
                    break;
            }

            animator.SetSpeed(speed);
        }

        /// <summary>
        /// A full 3D distance, so height difference counts toward the range bands.
        /// </summary>
        private float DistanceToPlayer => Vector3.Distance(transform.position, player.position);

        private void ChaseUpdate()
        {
            float dist = DistanceToPlayer;

            // minRange is tested first, so a target inside both bands makes the enemy hesitate
            // rather than aim.
            if (dist <= minRange)
            {
                state = State.Hesitate;
                stateTimer = 0f;
            }
            else if (dist <= attackRange)
            {
                state = State.Aim;
                stateTimer = 0f;
            }
            else
            {
                movement.MoveTowards(player.position, chaseSpeed);
                movement.RotateTowards(player.position, rotationSpeed);
            }
        }

        /// <summary>
        /// No move is requested while hesitating. Leaving minRange returns to Chase at once;
        /// otherwise after 1.2 s by default the enemy backs away.
        /// </summary>
        private void HesitateUpdate()
        {
            if (DistanceToPlayer > minRange)
            {
                state = State.Chase;
                return;
            }

            stateTimer += Time.deltaTime;

            if (stateTimer >= backupDelay)
            {
                state = State.BackAway;
            }
        }

        /// <summary>
        /// Backing away continues through the aim band and stops only beyond attackRange, so the
        /// enemy withdraws fully before chasing again.
        /// </summary>
        private void BackAwayUpdate()
        {
            if (DistanceToPlayer > attackRange)
            {
                state = State.Chase;
                return;
            }

            Vector3 awayDir = (transform.position - player.position).normalized;
            awayDir.y = 0f;

            // Aims at a point 5 units further from the player on a flattened line, while the enemy
            // keeps facing the player.
            Vector3 retreatTarget = transform.position + awayDir * 5f;

            movement.MoveTowards(retreatTarget, backupSpeed);
            movement.RotateTowards(player.position, rotationSpeed);
        }

        /// <summary>
        /// Aim progress restarts whenever the band is left: too close goes to Hesitate with the
        /// timer cleared, too far goes to Chase, and Chase clears the timer on re-entry. With the
        /// defaults, it fires after 1.5 s of staying between 3.5 and 10.
        /// </summary>
        private void AimUpdate()
        {
            float dist = DistanceToPlayer;

            if (dist <= minRange)
            {
                state = State.Hesitate;
                stateTimer = 0f;
            }
            else if (dist > attackRange)
            {
                state = State.Chase;
            }
            else
            {
                movement.Stop();
                movement.RotateTowards(player.position, rotationSpeed);

                stateTimer += Time.deltaTime;

                if (stateTimer >= aimDuration)
                {
                    animator.SetAttackTrigger();
                    // Fixes the target position right after the trigger, so the shot goes to where
                    // the target stood at that moment.
                    attackController.FixTargetPosition();
                    state = State.Cooldown;
                    stateTimer = 0f;
                }
            }
        }

        /// <summary>
        /// The timer advances only while the controller allows movement, and range is not checked.
        /// If CanMove returns 0.5 s after firing, chasing resumes about 3 s after the shot.
        /// </summary>
        private void CooldownUpdate()
        {
            if (attackController.CanMove)
            {
                stateTimer += Time.deltaTime;

                if (stateTimer >= attackCooldown)
                {
                    state = State.Chase;
                }
            }
        }

        /// <summary>
        /// Used only by the death branch of Update.
        /// </summary>
        private const float DEATH_TIMEOUT = 3f;
        private float deathTimer;
        private bool deathHandled;
    }
}
