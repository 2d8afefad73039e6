/*
 * Runs the boss's attack patterns as awaitable sequences that stop movement, trigger an animation,
 * spawn projectiles or move the boss, and usually finish by waiting until the animator is back in
 * an idle state. Some sequences depend on animation events calling the public handlers.
 * SingleShotSequence stores the aim point in currentSingleTarget and OnSingleShotFrame fires the
 * arc projectile at it. ReloadSequence waits for OnReloadDone to set _reloadDone. JumpSequence
 * moves the transform itself, and both it and the arc projectile apply knockback damage through an
 * overlap sphere.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Threading;
using System;
using Movement;
using Animation;
using Combat;

namespace Boss
{
    public class BossAttackController : MonoBehaviour
    {
        [Header("Projectile Prefabs")]
        [SerializeField] private BossProjectile projectilePrefab;
        [SerializeField] private BossArcProjectile arcProjectilePrefab;
        [SerializeField] private Transform firePoint;

        [Header("Damage")]
        [SerializeField] private int burstDamage = 10;
        [SerializeField] private int autoDamage = 8;
        [SerializeField] private int singleShotDamage = 20;
        [SerializeField] private int jumpDamage = 30;
        [SerializeField] private int bulletsPerBurst = 1;
        [Header("Burst")]
        [SerializeField] private float burstSpreadAngle = 0f;
        [SerializeField] private float burstFireDelay = 0.15f;

        [Header("Auto Fire")]
        [SerializeField] private float autoFireStartAngle = -25f;
        [SerializeField] private float autoFireEndAngle = 25f;
        [SerializeField] private float autoFireShotInterval = 0.2f;

        [Header("Single Shot (Arc)")]
        [SerializeField] private float arcHeight = 5f;
        [SerializeField] private float arcDuration = 1.5f;

        [Header("Jump Attack")]
        [SerializeField] private float jumpSpeed = 15f;
        [SerializeField] private float jumpAOERadius = 5f;
        [SerializeField] private float jumpUpwardForce = 5f;
        [SerializeField] private float jumpKnockbackForce = 10f;
        [SerializeField] private float jumpShakePower = 0.5f;
        [SerializeField] private float jumpShakeDuration = 0.5f;

        [Header("References")]
        [SerializeField] private BossAnimatorController animController;
        [SerializeField] private BaseMovementController movement;
        [SerializeField] private Transform selfTransform;

        [Header("Layer Masks")]
        [SerializeField] private LayerMask projectileMask = ~0;
        [SerializeField] private LayerMask aoeMask = ~0;

        private Vector3 currentBurstDir;
        private Vector3 currentAutoDir;
        /// <summary>
        /// Aim point handed from SingleShotSequence to OnSingleShotFrame, which fires when the
        /// clip's event frame is reached.
        /// </summary>
        private Vector3 currentSingleTarget;
        /// <summary>
        /// Set by the reload animation event and polled by ReloadSequence.
        /// </summary>
        private bool _reloadDone;

        public Transform FirePoint => firePoint;

        public void OnBurstFireFrame()
        {
            // No-op: burst firing now handled entirely by BurstSequence
            // using per-shot delay. This stub prevents AnimationEvent errors
            // if the event is still present on the animation clip.
        }

        public void OnSingleShotFrame()
        {
            FireArcProjectile(currentSingleTarget, singleShotDamage);
        }
        public void OnAutoShotFrame() { } // No-op: handled by pattern sequence
        public void OnJumpLaunch() { } // No-op: triggered by await state
        /// <summary>
        /// Applies the same AOE damage, knockback and shake values that JumpSequence uses at
        /// landing.
        /// </summary>
        public void OnJumpLand() { PerformAOE(jumpDamage, jumpAOERadius, jumpUpwardForce, jumpKnockbackForce, jumpShakePower, jumpShakeDuration); }
        public void OnReloadDone() { _reloadDone = true; }
        public void OnStepLeft() { }
        public void OnStepRight() { }

        public async UniTask BurstSequence(Vector3 targetDir, int burstCount, float interval, CancellationToken ct)
        {
            movement.Stop();
            currentBurstDir = targetDir.normalized;
            animController.TriggerBurstShot();
            // Every shot uses the same direction, and the delay is awaited only between shots, so
            // burstCount 3 gives two waits of burstFireDelay.
            for (int i = 0; i < burstCount; i++)
            {
                SpawnProjectile(currentBurstDir, burstDamage);
                if (i < burstCount - 1)
                    await UniTask.Delay(TimeSpan.FromSeconds(burstFireDelay), cancellationToken: ct);
            }
            // Waiting for the transition to end and an idle state to be entered lets the caller
            // start its next pattern from idle.
            await UniTask.WaitUntil(() => !animController.IsInTransition() && (animController.IsInState("idle_armed 0") || animController.IsInState("idle")), cancellationToken: ct);
        }

        public async UniTask SingleShotSequence(Vector3 target, int shotCount, float interval, Transform player, CancellationToken ct)
        {
            movement.Stop();
            for (int i = 0; i < shotCount; i++)
            {
                // 각 샷마다 최신 플레이어 위치로 타겟 갱신 (조준 후 이동에 반응)
                Vector3 latestTarget = player.position;
                currentSingleTarget = latestTarget;

                // 보스가 플레이어 방향을 바라보도록 Visual 회전
                Vector3 toTarget = latestTarget - selfTransform.position;
                // Zeroing y keeps the rotation to yaw only, so the boss does not tilt toward a
                // player above or below it.
                toTarget.y = 0f;
                movement.Visual.rotation = Quaternion.LookRotation(toTarget.normalized);

                animController.TriggerSingleShot();
                // The projectile is spawned during this wait, by the animation event, so the shot
                // count follows how often the clip plays.
                await UniTask.WaitUntil(() => !animController.IsInTransition() && (animController.IsInState("idle_armed 0") || animController.IsInState("idle")), cancellationToken: ct);
                if (i < shotCount - 1)
                    await UniTask.Delay(TimeSpan.FromSeconds(interval), cancellationToken: ct);
            }
        }

        public async UniTask AutoFireSequence(Vector3 targetDir, int shotCount, CancellationToken ct)
        {
            movement.Stop();
            currentAutoDir = targetDir.normalized;
            animController.TriggerAutoShot();

            for (int i = 0; i < shotCount; i++)
            {
                // Shots are spread evenly across the angle range. With shotCount 5, t is 0, 0.25,
                // 0.5, 0.75 and 1, giving -25, -12.5, 0, 12.5 and 25 degrees. A single shot uses t
                // 0.5, the middle of the range.
                float t = shotCount > 1 ? (float)i / (shotCount - 1) : 0.5f;
                float angle = Mathf.Lerp(autoFireStartAngle, autoFireEndAngle, t);
                Vector3 dir = Quaternion.Euler(0f, angle, 0f) * currentAutoDir;
                SpawnProjectile(dir, autoDamage);
                // Unlike the burst, the delay also follows the last shot.
                await UniTask.Delay(TimeSpan.FromSeconds(autoFireShotInterval), cancellationToken: ct);
            }

            await UniTask.WaitUntil(() => !animController.IsInTransition() && (animController.IsInState("idle_armed 0") || animController.IsInState("idle")), cancellationToken: ct);
        }

        public async UniTask ReloadSequence(float animSpeedMultiplier, CancellationToken ct)
        {
            movement.Stop();
            // Reset before triggering so a true value from an earlier reload cannot end the wait
            // immediately.
            _reloadDone = false;
            animController.SetAnimatorSpeed(animSpeedMultiplier);
            animController.TriggerReload();
            try
            {
                await UniTask.WaitUntil(() => _reloadDone, cancellationToken: ct);
            }
            finally
            {
                // Restored on cancellation too, so later clips do not keep the reload speed.
                animController.SetAnimatorSpeed(1f);
            }
        }

        public async UniTask JumpSequence(Vector3 targetPos, CancellationToken ct)
        {
            movement.Stop();
            animController.TriggerJump();
            // Start position is captured after this delay, so any movement during it becomes the
            // jump's origin.
            await UniTask.Delay(TimeSpan.FromSeconds(0.3f), cancellationToken: ct);
            Vector3 startPos = selfTransform.position;
            // Only the target's x and z are used; the boss lands at its own current height.
            Vector3 landPos = new Vector3(targetPos.x, selfTransform.position.y, targetPos.z);
            float totalDistance = Vector3.Distance(startPos, landPos);
            // With jumpSpeed 15, a 6-unit jump takes 0.4 s. A 3-unit jump would take 0.2 s and is
            // raised to the 0.3 s minimum.
            float duration = Mathf.Max(totalDistance / jumpSpeed, 0.3f);
            float elapsed = 0f;
            while (elapsed < duration + 0.5f)
            {
                // The token is also checked here so cancellation stops the move even before the
                // next Yield.
                ct.ThrowIfCancellationRequested();
                float t = Mathf.Clamp01(elapsed / duration);
                Vector3 pos = Vector3.Lerp(startPos, landPos, t);
                // The arc adds at most 3 units at t=0.5 regardless of distance.
                pos.y += 3f * Mathf.Sin(t * Mathf.PI);
                selfTransform.position = pos;
                // Landing early on ground contact on the way down still snaps to landPos below;
                // the ground left at take-off does not count.
                if (t >= 1f || (t > 0.5f && movement.IsGrounded)) break;
                await UniTask.Yield(cancellationToken: ct);
                elapsed += Time.deltaTime;
            }
            // Snapping removes any remaining arc offset, so the AOE is centered on the landing
            // point.
            selfTransform.position = landPos;
            PerformAOE(jumpDamage, jumpAOERadius, jumpUpwardForce, jumpKnockbackForce, jumpShakePower, jumpShakeDuration);
            await UniTask.WaitUntil(() => !animController.IsInTransition() && (animController.IsInState("idle_armed 0") || animController.IsInState("idle")), cancellationToken: ct);
        }

        private void FireArcProjectile(Vector3 target, int damage)
        {
            // Missing references make the shot silently do nothing.
            if (arcProjectilePrefab == null || firePoint == null) return;
            float dist = Vector3.Distance(firePoint.position, target);
            // Distance is scaled against 20 units and clamped to 0..1. At 10 units, height is
            // Lerp(2,5,0.5)=3.5 with the defaults, and duration is Lerp(0.5,1.5,0.5)=1.0. At 20
            // units or more, the full arcHeight and arcDuration are used.
            float heightScale = Mathf.Lerp(2f, arcHeight, Mathf.Clamp01(dist / 20f));
            float durationScale = Mathf.Lerp(0.5f, arcDuration, Mathf.Clamp01(dist / 20f));
            Instantiate(arcProjectilePrefab, firePoint.position, Quaternion.identity).Launch(target, heightScale, durationScale, damage);
        }

        private void SpawnProjectile(Vector3 dir, int damage)
        {
            if (projectilePrefab == null || firePoint == null) return;
            // The projectile is rotated to face dir.
            Instantiate(projectilePrefab, firePoint.position, Quaternion.LookRotation(dir)).Initialize(damage, 3f);
        }

        private void PerformAOE(int damage, float radius, float upward, float knockback, float shakePower, float shakeDuration)
        {
            Vector3 pos = selfTransform.position;
            // Centered on the boss's own position and filtered by aoeMask, not projectileMask.
            Collider[] hits = Physics.OverlapSphere(pos, radius, aoeMask, QueryTriggerInteraction.Ignore);
            foreach (var hit in hits)
            {
                if (hit.CompareTag("BOSS")) continue;
                if (hit.TryGetComponent<IDamageable>(out var target))
                {
                    Vector3 dir = (hit.ClosestPoint(pos) - pos).normalized;
                    // The vertical component is overwritten, so the upward push equals the upward
                    // argument however the target sits relative to the boss.
                    dir.y = upward;
                    var data = new HitData(damage, dir, pos, -1f, true, knockback);
                    target.TakeDamage(in data);
                }
            }
            CameraShake.CameraShakeController.Instance?.Shake(shakePower, shakeDuration);
        }
    }
}
