/*
 * Drives a boss enemy each frame. Health changes pick one of three phases, and each phase has its
 * own movement rule and attack choice. Update first lets a running jump play out, then starts a
 * close-range jump attack, then steers and rotates for the current phase, and finally starts a
 * ranged attack once nextAttackTime has passed. Each attack runs as a fire-and-forget async task
 * that owns attackCts; phase changes and death cancel it through CancelAttack. A static Instance
 * keeps a single boss, and Init hooks the HUD health bar after Awake has subscribed to health.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Threading;
using UI;

namespace Boss
{
    /// <summary>
    /// Boss enemy. Phase management, attack loop, movement.
    /// </summary>
    public sealed class BossBrain : MonoBehaviour, Combat.IDamageable
    {
        // Singleton

        public static BossBrain Instance { get; private set; }

        // Serialized

        [Header("References")]
        [SerializeField] private Movement.BaseMovementController movement;
        [SerializeField] private Animation.BossAnimatorController animController;
        [SerializeField] private BossAttackController attackController;
        [SerializeField] private Transform player;
        [SerializeField] private Player.Health health;

        [Header("Movement")]
        [SerializeField] private float moveSpeed = 4f;
        [SerializeField] private float rotationSpeed = 6f;

        [Header("Combat Ranges")]
        [SerializeField] private float jumpReactionDistance = 4f;
        [SerializeField] private float autoFireRange = 15f;

        [Header("Phase 1 - Patrol")]
        [SerializeField] private Combat.SpawnPoint patrolSpawnPoint;
        [SerializeField, Range(0f, 1f)] private float patrolRadiusFactor = 1f;
        [SerializeField] private int burstCount = 3;
        [SerializeField] private float burstInterval = 1.5f;
        [SerializeField] private int autoFireShotsP1 = 8;

        [Header("Phase 2")]
        [SerializeField] private Combat.SpawnPoint phase2SpawnPoint;
        [SerializeField] private float phase2OptimalRange = 8f;
        [SerializeField] private float phase2MinRange = 4f;
        [SerializeField] private int singleShotCount = 3;
        [SerializeField] private float singleShotInterval = 0.8f;
        [SerializeField] private int autoFireShotsP2 = 5;

        [Header("Phase 3")]
        [SerializeField] private int autoFireShotsP3 = 8;

        [Header("Timing")]
        [SerializeField] private float postReloadIdle = 0.5f;

        [Header("Phase Configs")]
        [SerializeField]
        private BossPhaseConfig phase1 = new()
        {
            speedMultiplier = 1f,
            reloadSpeedMultiplier = 1f,
            minAttackInterval = 2f,
            maxAttackInterval = 4f
        };

        [SerializeField]
        private BossPhaseConfig phase2 = new()
        {
            speedMultiplier = 1f,
            reloadSpeedMultiplier = 1.2f,
            minAttackInterval = 1.5f,
            maxAttackInterval = 3f
        };

        [SerializeField]
        private BossPhaseConfig phase3 = new()
        {
            speedMultiplier = 1.3f,
            reloadSpeedMultiplier = 1f,
            minAttackInterval = 1f,
            maxAttackInterval = 2f
        };

        // State

        private BossPhase currentPhase;
        private BossPhaseConfig currentConfig;
        private float ccRadius;
        private bool isDead;
        private bool isAttacking;
        private bool isJumping;
        private bool phase2Arrived;
        private int attackPatternIndex;
        private float nextAttackTime;
        private Vector3 patrolTarget;
        private Vector3 currentMoveDir;
        private CancellationTokenSource attackCts;
        private Transform Visual => animController.transform;
        private CharacterHUD hud;

        // Events
        public event System.Action<float> HealthChanged;
        public event System.Action<BossPhase> PhaseChanged;
        public event System.Action BossDied;

        // Public

        public Player.Health Health => health;
        public BossPhase CurrentPhase => currentPhase;
        public bool IsDead => isDead;
        public float DistanceToPlayer => player != null ? Vector3.Distance(transform.position, player.position) : float.MaxValue;

        // Lifecycle

        private void Awake()
        {
            // A second boss destroys its own GameObject and keeps the first Instance, so its
            // OnDestroy skips cleanup because Instance is not this.
            if (Instance != null) { Destroy(gameObject); return; }
            Instance = this;

            // A CharacterController is required on this GameObject; its radius shrinks the patrol
            // area in UpdatePhase1Movement.
            ccRadius = GetComponent<CharacterController>().radius;

            // These handlers are subscribed here rather than in Init, so phase transitions and
            // death work even when Init is never called.
            health.Changed += OnHealthChanged;
            health.Dead += OnDead;

            // The starting phase is set directly without raising PhaseChanged.
            currentPhase = BossPhase.Phase1;
            currentConfig = phase1;
        }

        public void Init()
        {
            // When no HUD screen is found, only the death handler and the armed animator state are
            // set up.
            hud = UIManager.Instance.GetScreen<CharacterHUD>(GameScreenType.GameplayHUD);
            if (hud != null)
            {
                hud.ShowBossHealthBar();
                // The current value is pushed once because the Changed subscription below only
                // reports later changes.
                hud.SetBossHealth(health.Normalized);
                health.Changed += hud.SetBossHealth;
            }

            // The boss listens to its own death event so OnBossDied can remove the health bar.
            BossDied += OnBossDied;
            animController.SetIsArmed(true);
        }

        private void OnDestroy()
        {
            // Only the registered instance unsubscribes, because a rejected duplicate never
            // subscribed.
            if (Instance == this)
            {
                health.Changed -= OnHealthChanged;
                health.Dead -= OnDead;
                BossDied -= OnBossDied;

                if (hud != null)
                {
                    health.Changed -= hud.SetBossHealth;
                }

                Instance = null;
            }
        }

        private void OnBossDied()
        {
            if (hud != null)
            {
                // The bar handler is removed here and again in OnDestroy; removing a delegate that
                // is no longer subscribed does nothing.
                health.Changed -= hud.SetBossHealth;
                hud.HideBossHealthBar();
            }
        }

        // IDamageable

        public void TakeDamage(in HitData hit)
        {
            // Damage is ignored after death, so the hit trigger never plays over the die
            // animation.
            if (isDead) return;
            health.ApplyDamage(hit.Damage);
            animController.SetHitTrigger();
        }

        // Player acquisition

        public void SetPlayerTarget(Transform playerTarget)
        {
            player = playerTarget;
        }

        // Phase management

        private void OnHealthChanged(float normalized)
        {
            // Phases change only through health events. For example, health falling from 0.7 to
            // 0.5 moves the boss from Phase1 to Phase2.
            var newPhase = DeterminePhase(normalized);
            if (newPhase != currentPhase)
                OnPhaseTransition(newPhase);

            // The transition runs before HealthChanged is raised, so listeners already see the new
            // CurrentPhase.
            HealthChanged?.Invoke(normalized);
        }

        private void OnPhaseTransition(BossPhase newPhase)
        {
            var oldPhase = currentPhase;
            currentPhase = newPhase;
            currentConfig = GetPhaseConfig(currentPhase);

            PhaseChanged?.Invoke(currentPhase);

            // The running sequence is cancelled so it doesn't finish under the old phase. It still
            // reaches FinishAttack, which sets nextAttackTime from the new phase's intervals.
            CancelAttack();

            // Only the Phase1-to-Phase2 step resets phase2Arrived, which makes the boss walk to
            // phase2SpawnPoint before it starts spacing.
            if (oldPhase == BossPhase.Phase1 && newPhase == BossPhase.Phase2)
                phase2Arrived = false;
        }

        private void OnDead()
        {
            // isDead is set first, so Update and TakeDamage stop immediately.
            isDead = true;
            CancelAttack();
            movement.Stop();
            animController.TriggerDie();
            BossDied?.Invoke();
        }

        private BossPhase DeterminePhase(float normalized)
        {
            // Health is split into thirds: above 0.67 is Phase1, above 0.335 up to 0.67 is Phase2,
            // and 0.335 or below is Phase3. Exactly 0.67 gives Phase2.
            if (normalized > 0.67f) return BossPhase.Phase1;
            if (normalized > 0.335f) return BossPhase.Phase2;
            return BossPhase.Phase3;
        }

        /// <summary>
        /// Unknown enum values fall back to the phase1 settings.
        /// </summary>
        private BossPhaseConfig GetPhaseConfig(BossPhase phase) => phase switch
        {
            BossPhase.Phase1 => phase1,
            BossPhase.Phase2 => phase2,
            BossPhase.Phase3 => phase3,
            _ => phase1
        };

        private void CancelAttack()
        {
            // Cancelling before disposing lets awaiting sequences see the cancellation. Nulling
            // the source makes the ownership checks in FinishAttack and RunJumpAttack treat the
            // cancelled task as no longer owning it.
            attackCts?.Cancel();
            attackCts?.Dispose();
            attackCts = null;
            isAttacking = false;
            // Both flags are cleared so Update can steer and schedule again on the next frame.
            isJumping = false;
        }

        // Update

        private void Update()
        {
            if (isDead || player == null) return;

            UpdateAnimatorParams();

            float dt = Time.deltaTime;

            // During a jump, only the movement controller ticks. There is no steering, rotation or
            // attack scheduling while JumpSequence drives the motion.
            if (isJumping)
            {
                movement.Tick(dt);
                return;
            }

            // Jump attack:
            if (!isAttacking && CanJumpAttack())
            {
                // RunJumpAttack sets isJumping before its first await, so the next frame takes the
                // jump branch above. The return skips this frame's steering.
                RunJumpAttack(player.position).Forget();
                return;
            }

            // Movement + rotation
            if (!isAttacking)
            {
                switch (currentPhase)
                {
                    case BossPhase.Phase1: UpdatePhase1Movement(); break;
                    case BossPhase.Phase2: UpdatePhase2Movement(); break;
                    case BossPhase.Phase3: UpdatePhase3Movement(); break;
                }

                // Rotation follows the player only while idle; attacks instead snap the facing
                // once when they start.
                movement.RotateTowards(player.position, rotationSpeed);
            }
            else
            {
                movement.Stop();
            }

            // Next attack schedule
            if (!isAttacking && Time.time >= nextAttackTime)
                ScheduleNextAttack();

            // Tick runs after the steering call, applying whatever Move, MoveTowards or Stop
            // requested this frame.
            movement.Tick(dt);
        }

        // Animator

        private void UpdateAnimatorParams()
        {
            float speed = movement.Velocity.magnitude;
            animController.SetSpeed(speed);

            // The 0.01 squared threshold (0.1 length) avoids normalizing a near-zero vector. The
            // direction goes into Visual's local space, so moving along its facing gives x 0 and z
            // 1.
            if (currentMoveDir.sqrMagnitude > 0.01f)
            {
                Vector3 local = Visual.InverseTransformDirection(currentMoveDir.normalized);
                animController.SetXZ(local.x, local.z);
            }
            else
            {
                animController.SetXZ(0f, 0f);
            }

            animController.SetDistance(DistanceToPlayer);
        }

        // Jump attack

        private bool CanJumpAttack()
        {
            if (isJumping || isAttacking || isDead) return false;
            // Phase3 widens the trigger by 1.5, so the default 4 becomes 6. UpdatePhase3Movement
            // stops approaching at that same distance, so in Phase3 the boss closes in until the
            // jump fires.
            float threshold = currentPhase == BossPhase.Phase3
                ? jumpReactionDistance * 1.5f
                : jumpReactionDistance;
            return DistanceToPlayer < threshold;
        }

        private async UniTaskVoid RunJumpAttack(Vector3 targetPos)
        {
            // The flags are set before any await so Update sees them on the very next frame.
            isJumping = true;
            isAttacking = true;
            movement.Stop();
            currentMoveDir = Vector3.zero;
            SnapVisualRotation(targetPos);

            attackCts = new CancellationTokenSource();
            // The token is kept locally so the check below can tell whether this jump still owns
            // attackCts.
            var ct = attackCts.Token;

            try
            {
                await attackController.JumpSequence(targetPos, ct);
            }
            catch (System.OperationCanceledException) { }

            // Does not set nextAttackTime, so a ranged attack can follow immediately if that time
            // has already passed. Only a jump that still owns attackCts clears the flags: a
            // cancelled one was cleared by CancelAttack, and a newer attack may own them by now.
            if (attackCts != null && attackCts.Token == ct)
            {
                isJumping = false;
                isAttacking = false;
            }
        }

        // Phase movement

        private void UpdatePhase1Movement()
        {
            // Without a patrol spawn point, Phase1 issues no movement command.
            if (patrolSpawnPoint == null) return;

            var currentPos = transform.position;
            var center = patrolSpawnPoint.transform.position;

            // Half extents shrink by the scaled radius and are clamped at zero. Example: area
            // width 10, radius 0.5 and factor 1 give halfX 4.5, so targets fall within center.x
            // ±4.5.
            float halfX = Mathf.Max(0f, patrolSpawnPoint.area.size.x * 0.5f - ccRadius * patrolRadiusFactor);
            float halfZ = Mathf.Max(0f, patrolSpawnPoint.area.size.z * 0.5f - ccRadius * patrolRadiusFactor);

            // Vector3.zero doubles as "no target yet". A new random target is picked once the boss
            // comes within 1 unit, at the boss's current height.
            if (patrolTarget == Vector3.zero || Vector3.Distance(currentPos, patrolTarget) < 1f)
            {
                float rx = Random.Range(-halfX, halfX);
                float rz = Random.Range(-halfZ, halfZ);
                patrolTarget = new Vector3(center.x + rx, currentPos.y, center.z + rz);
            }

            // The direction only feeds the animator, which normalizes it again after y is zeroed.
            var dir = (patrolTarget - currentPos).normalized;
            dir.y = 0f;
            currentMoveDir = dir;

            movement.MoveTowards(patrolTarget, moveSpeed * currentConfig.speedMultiplier);
        }

        private void UpdatePhase2Movement()
        {
            float speed = moveSpeed * currentConfig.speedMultiplier;

            // The boss first walks to phase2SpawnPoint and counts as arrived within 1 unit
            // horizontally (squared length under 1). A missing point counts as arrived. Arriving
            // falls through to the spacing rule in the same frame.
            if (!phase2Arrived)
            {
                if (phase2SpawnPoint == null)
                {
                    phase2Arrived = true; return;
                }

                var target = phase2SpawnPoint.transform.position;
                var dir = target - transform.position;
                dir.y = 0f;

                if (dir.sqrMagnitude < 1f)
                    phase2Arrived = true;
                else
                {
                    currentMoveDir = dir.normalized;
                    movement.MoveTowards(target, speed);
                    return;
                }
            }

            float dist = DistanceToPlayer;

            // Defaults keep the boss between 4 and 8 units from the player. Retreat runs at 0.75
            // speed, which is 3 units/s with moveSpeed 4 and multiplier 1. Retreat only happens
            // when phase2MinRange exceeds the jump distance; otherwise Update starts a jump first.
            if (dist < phase2MinRange)
            {
                var retreatDir = (transform.position - player.position).normalized;
                retreatDir.y = 0f;
                currentMoveDir = retreatDir;
                // Retreat moves by direction rather than toward a point, so it has no end
                // position.
                movement.Move(retreatDir, speed * 0.75f);
            }
            else if (dist > phase2OptimalRange)
            {
                var approachDir = (player.position - transform.position).normalized;
                approachDir.y = 0f;
                currentMoveDir = approachDir;
                movement.MoveTowards(player.position, speed);
            }
            else
            {
                currentMoveDir = Vector3.zero;
                movement.Stop();
            }
        }

        private void UpdatePhase3Movement()
        {
            float speed = moveSpeed * currentConfig.speedMultiplier;

            // With the default 4, the boss closes in until 6 units and then stands still.
            if (DistanceToPlayer > jumpReactionDistance * 1.5f)
            {
                var dir = (player.position - transform.position).normalized;
                dir.y = 0f;
                currentMoveDir = dir;
                movement.MoveTowards(player.position, speed);
            }
            else
            {
                currentMoveDir = Vector3.zero;
                movement.Stop();
            }
        }

        // Attack scheduling

        private void SnapVisualRotation(Vector3 targetPos)
        {
            var dir = targetPos - transform.position;
            dir.y = 0f;
            movement.Visual.rotation = Quaternion.LookRotation(dir.normalized);
        }

        private void ScheduleNextAttack()
        {
            // The aim direction and target position are snapshots taken now and are not updated by
            // the sequences started here.
            var aimDir = (player.position - attackController.FirePoint.position).normalized;
            var targetPos = player.position;

            SnapVisualRotation(targetPos);
            // isAttacking is set synchronously so Update won't schedule another attack on the next
            // frame.
            isAttacking = true;
            // The index toggles between 0 and 1 before it is used and persists across phases.
            // Starting from 0, the first attack uses 1, so Phase1 opens with auto fire.
            attackPatternIndex = (attackPatternIndex + 1) % 2;

            switch (currentPhase)
            {
                case BossPhase.Phase1:
                    if (attackPatternIndex == 0) RunPhase1Burst(aimDir).Forget();
                    else RunPhase1Auto(aimDir).Forget();
                    break;

                case BossPhase.Phase2:
                    if (attackPatternIndex == 0) RunPhase2Single(targetPos).Forget();
                    else RunPhase2Auto(aimDir).Forget();
                    break;

                case BossPhase.Phase3:
                    // Phase3 ignores the index: beyond autoFireRange (default 15) it uses auto
                    // fire, otherwise two single-shot rounds.
                    if (DistanceToPlayer > autoFireRange) RunPhase3Auto(aimDir).Forget();
                    else RunPhase3Single(targetPos).Forget();
                    break;
            }
        }

        private async UniTaskVoid RunPhase1Burst(Vector3 targetDir)
        {
            currentMoveDir = Vector3.zero;
            movement.Stop();
            attackCts = new CancellationTokenSource();
            var ct = attackCts.Token;

            try
            {
                await attackController.BurstSequence(targetDir, burstCount, burstInterval, ct);
                // Checking between steps stops the sequence before reload even when a step returns
                // normally after cancellation.
                ct.ThrowIfCancellationRequested();
                await attackController.ReloadSequence(currentConfig.reloadSpeedMultiplier, ct);
                ct.ThrowIfCancellationRequested();
                // postReloadIdle (default 0.5 s) pauses before FinishAttack schedules the next
                // attack.
                await UniTask.Delay(System.TimeSpan.FromSeconds(postReloadIdle), cancellationToken: ct);
            }
            catch (System.OperationCanceledException) { }

            // FinishAttack runs after both completion and cancellation.
            FinishAttack(ct);
        }

        private async UniTaskVoid RunPhase1Auto(Vector3 targetDir)
        {
            currentMoveDir = Vector3.zero;
            movement.Stop();
            attackCts = new CancellationTokenSource();
            var ct = attackCts.Token;

            try
            {
                await attackController.AutoFireSequence(targetDir, autoFireShotsP1, ct);
                ct.ThrowIfCancellationRequested();
                await attackController.ReloadSequence(currentConfig.reloadSpeedMultiplier, ct);
                ct.ThrowIfCancellationRequested();
                await UniTask.Delay(System.TimeSpan.FromSeconds(postReloadIdle), cancellationToken: ct);
            }
            catch (System.OperationCanceledException) { }

            FinishAttack(ct);
        }

        private async UniTaskVoid RunPhase2Single(Vector3 targetPos)
        {
            currentMoveDir = Vector3.zero;
            movement.Stop();
            attackCts = new CancellationTokenSource();
            var ct = attackCts.Token;

            try
            {
                // Both the snapshot position and the live player transform are passed to
                // SingleShotSequence.
                await attackController.SingleShotSequence(targetPos, singleShotCount, singleShotInterval, player, ct);
                ct.ThrowIfCancellationRequested();
                await attackController.ReloadSequence(currentConfig.reloadSpeedMultiplier, ct);
                ct.ThrowIfCancellationRequested();
                await UniTask.Delay(System.TimeSpan.FromSeconds(postReloadIdle), cancellationToken: ct);
            }
            catch (System.OperationCanceledException) { }

            FinishAttack(ct);
        }

        private async UniTaskVoid RunPhase2Auto(Vector3 targetDir)
        {
            currentMoveDir = Vector3.zero;
            movement.Stop();
            attackCts = new CancellationTokenSource();
            var ct = attackCts.Token;

            try
            {
                await attackController.AutoFireSequence(targetDir, autoFireShotsP2, ct);
                ct.ThrowIfCancellationRequested();
                await attackController.ReloadSequence(currentConfig.reloadSpeedMultiplier, ct);
                ct.ThrowIfCancellationRequested();
                await UniTask.Delay(System.TimeSpan.FromSeconds(postReloadIdle), cancellationToken: ct);
            }
            catch (System.OperationCanceledException) { }

            FinishAttack(ct);
        }

        private async UniTaskVoid RunPhase3Single(Vector3 targetPos)
        {
            currentMoveDir = Vector3.zero;
            movement.Stop();
            attackCts = new CancellationTokenSource();
            var ct = attackCts.Token;

            try
            {
                await attackController.SingleShotSequence(targetPos, singleShotCount, singleShotInterval, player, ct);
                ct.ThrowIfCancellationRequested();
                await attackController.ReloadSequence(currentConfig.reloadSpeedMultiplier, ct);
                ct.ThrowIfCancellationRequested();
                // The second round reuses the same snapshot position taken when the attack was
                // scheduled.
                await attackController.SingleShotSequence(targetPos, singleShotCount, singleShotInterval, player, ct);
                ct.ThrowIfCancellationRequested();
                await attackController.ReloadSequence(currentConfig.reloadSpeedMultiplier, ct);
                ct.ThrowIfCancellationRequested();
                await UniTask.Delay(System.TimeSpan.FromSeconds(postReloadIdle), cancellationToken: ct);
            }
            catch (System.OperationCanceledException) { }

            FinishAttack(ct);
        }

        private async UniTaskVoid RunPhase3Auto(Vector3 targetDir)
        {
            currentMoveDir = Vector3.zero;
            movement.Stop();
            attackCts = new CancellationTokenSource();
            var ct = attackCts.Token;

            try
            {
                // Phase3 auto fire has no reload or idle, so the next attack waits only for the
                // phase interval.
                await attackController.AutoFireSequence(targetDir, autoFireShotsP3, ct);
            }
            catch (System.OperationCanceledException) { }

            FinishAttack(ct);
        }

        private void FinishAttack(CancellationToken ct)
        {
            // Only the attack that still owns attackCts clears it: a cancelled one was cleared by
            // CancelAttack, and a newer attack may own it by now.
            if (attackCts != null && attackCts.Token == ct)
            {
                attackCts.Dispose();
                attackCts = null;
                isAttacking = false;
            }
            // This runs even for a task that no longer owns attackCts. With the Phase3 defaults,
            // the next attack comes 1 to 2 s later.
            nextAttackTime = Time.time + Random.Range(currentConfig.minAttackInterval, currentConfig.maxAttackInterval);
        }

        // Nested

        [System.Serializable]
        public struct BossPhaseConfig
        {
            /// <summary>
            /// speedMultiplier scales moveSpeed, reloadSpeedMultiplier is passed to ReloadSequence,
            /// and the two intervals bound FinishAttack's random delay in seconds.
            /// </summary>
            public float speedMultiplier;
            public float reloadSpeedMultiplier;
            public float minAttackInterval;
            public float maxAttackInterval;
        }
    }
}
