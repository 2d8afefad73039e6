/*
 * A saw trap that, when activated, spins up, moves its blade through a list of waypoints for a
 * fixed time, then spins down and can be activated again. A spin sequence controls the timeline.
 * Its ramps write _currentSpeed, and the inherited Update uses that value for both rotation and
 * damage. Its callbacks start and stop a separate patrol sequence that chains itself from waypoint
 * to waypoint. Each sequence is killed before it is replaced and again on destroy, so at most one
 * of each runs at a time.
 */
using DG.Tweening;
using UnityEngine;

namespace Traps
{
    /// <summary>
    /// Пила, которая патрулирует между точками маршрута.
    /// Крутится ускоряясь, движется между точками, останавливаясь на каждой цели.
    /// </summary>
    public class PatrolSaw : SawBase
    {
        [Header("Patrol")]
        [SerializeField] private Transform[] waypoints;

        [Header("Cycle")]
        [SerializeField] private float workTime = 5f;
        [SerializeField] private float moveSpeed = 3f;
        [SerializeField] private float waitTime = 1f;

        private Sequence _patrolSequence;
        private Sequence _spinSequence;
        private int _currentIndex;

        private void OnDestroy()
        {
            _patrolSequence?.Kill();
            _spinSequence?.Kill();
        }

        protected override void OnActivate()
        {
            // Activation stays blocked for the whole cycle. It is re-enabled in the OnComplete of
            // this sequence or of the deactivation ramp.
            CanBeActivated = false;
            _patrolSequence?.Kill();
            _spinSequence?.Kill();

            // Фаза разгона -> старт патруля -> работа -> финиш
            _spinSequence = DOTween.Sequence();
            // Patrolling lasts only for the workTime window. StopPatrol kills the move mid-path,
            // so the blade stays wherever it was. Damage continues through the slow-down because
            // it follows _currentSpeed.
            _spinSequence
                .Append(DOVirtual.Float(0f, maxSpeed, accelerationTime, v => _currentSpeed = v)
                    .SetEase(Ease.InQuad))
                .AppendCallback(StartPatrol)
                .AppendInterval(workTime)
                .AppendCallback(StopPatrol)
                .Append(DOVirtual.Float(maxSpeed, 0f, decelerationTime, v => _currentSpeed = v)
                    .SetEase(Ease.OutCubic))
                .OnComplete(() =>
                {
                    _currentSpeed = 0f;
                    CanBeActivated = true;
                });
        }

        protected override void OnDeactivate()
        {
            _patrolSequence?.Kill();
            _spinSequence?.Kill();

            // Принудительно замедляем и отключаем
            _spinSequence = DOTween.Sequence();
            // The ramp starts from the current speed rather than maxSpeed, but always lasts the
            // full decelerationTime, so a saw stopped halfway through spin-up still takes that
            // long to halt.
            _spinSequence
                .Append(DOVirtual.Float(_currentSpeed, 0f, decelerationTime, v => _currentSpeed = v)
                    .SetEase(Ease.OutCubic))
                .OnComplete(() =>
                {
                    _currentSpeed = 0f;
                    CanBeActivated = true;
                });
        }

        private void StartPatrol()
        {
            _currentIndex = 0;
            MoveToNext();
        }

        private void StopPatrol()
        {
            _patrolSequence?.Kill();
        }

        private void MoveToNext()
        {
            if (waypoints == null || waypoints.Length == 0) return;

            Transform target = waypoints[_currentIndex];
            // Travel time is derived from distance, which keeps speed constant: 6 units at
            // moveSpeed 3 gives a 2 s move, followed by a waitTime pause at the point.
            float duration = Vector3.Distance(blade.position, target.position) / moveSpeed;

            _patrolSequence?.Kill();
            _patrolSequence = DOTween.Sequence();
            _patrolSequence
                .Append(blade.DOMove(target.position, duration).SetEase(Ease.Linear))
                .AppendInterval(waitTime)
                .OnComplete(() =>
                {
                    // The index wraps to the start; with 3 waypoints, index 2 becomes 0. The loop
                    // runs until StopPatrol or a deactivation kills the sequence.
                    _currentIndex = (_currentIndex + 1) % waypoints.Length;
                    MoveToNext();
                });
        }

        protected override void OnDrawGizmosSelected()
        {
            base.OnDrawGizmosSelected();

            if (waypoints == null) return;

            Gizmos.color = Color.cyan;
            for (int i = 0; i < waypoints.Length; i++)
            {
                if (waypoints[i] == null) continue;
                Gizmos.DrawSphere(waypoints[i].position, 0.3f);
                if (i > 0 && waypoints[i - 1] != null)
                    Gizmos.DrawLine(waypoints[i - 1].position, waypoints[i].position);
            }

            // This closing segment shows the wrap from the last waypoint back to the first that
            // MoveToNext performs.
            if (waypoints.Length > 1 && waypoints[0] != null && waypoints[waypoints.Length - 1] != null)
                Gizmos.DrawLine(waypoints[waypoints.Length - 1].position, waypoints[0].position);
        }
    }
}
