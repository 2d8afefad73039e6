/*
 * A column that, when activated, rises from the origin point to the target point, holds, and sinks
 * back. Movement controllers found in a box above it at activation are launched along a ballistic
 * arc away from its center. The kinematic rigidbody is driven through MovePosition by a DOTween
 * sequence updated in FixedUpdate, with a push callback inserted partway through the rise. _state
 * tracks the phase, so deactivation only interrupts a rise or a hold, replacing the sequence with
 * a direct fall. Both paths end in OnCycleComplete, which shakes the camera, clears the contact
 * list and allows the next activation.
 */
using System.Collections.Generic;
using Movement;
using DG.Tweening;
using CameraShake;
using UnityEngine;
using Turret;

namespace Traps
{
    /// <summary>
    /// Колонна, которая поднимается, замирает и опускается обратно,
    /// отталкивая персонажей, стоящих в зоне над ней.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class RisingColumn : Activable
    {
        [Header("Rise")]
        [SerializeField] private float riseTime = 2f;
        [SerializeField] private Ease riseEase = Ease.OutQuad;

        [Header("Stay")]
        [SerializeField] private float stayTime = 1f;

        [Header("Fall")]
        [SerializeField] private float fallTime = 2f;
        [SerializeField] private Ease fallEase = Ease.InQuad;

        [Header("Push")]
        [SerializeField] private float pushRadius = 5f;
        [SerializeField] private float pushRadiusMin = 1.5f;
        [SerializeField] private float pushHeight = 3f;
        [SerializeField] private float pushDuration = 0.5f;
        [Range(0f, 1f), SerializeField] private float pushTiming = 0.85f;
        
        [Header("ShakeScreen")]
        [SerializeField] private float shakeTime = 0.07f;
        [SerializeField] private float shakeForce = 0.07f;
        
        [SerializeField] private Transform origin;             
        [SerializeField] private Transform target;             
        [SerializeField] private float pushGroundY;            
        [SerializeField] private ForceMode forceMode;

        private Vector3 _originPosition;   
        private Vector3 _targetPosition;
        private Sequence _sequence;
        private Tween _fallTween;
        
        private readonly List<BaseMovementController> _contacts = new(8);
        
        private bool _hasPushed;

        private enum State
        {
            Idle,
            Rising,
            Waiting,
            Falling
        }

        private State _state;
        
        private Vector3 _lastLandingPoint;
        private readonly List<Vector3> _debugLandingPoints = new();
        
        [SerializeField] private Vector3 _overlapOffset;
        [SerializeField] private Vector3 _overlapBoxHalfs;
        [SerializeField] private LayerMask _pushMask;
        
        private Rigidbody _rb;
        
        private void Awake()
        {
            _rb = GetComponent<Rigidbody>();
        }

        private void Start()
        {

            // Kinematic-rigidbody colonna
            _rb.useGravity = false;
            // Kinematic, so physics forces do not move it; the tweens below drive it through
            // MovePosition.
            _rb.isKinematic = true;
            _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            _rb.interpolation = RigidbodyInterpolation.Interpolate;
            _rb.constraints = RigidbodyConstraints.FreezeRotation
                              | RigidbodyConstraints.FreezePositionX
                              | RigidbodyConstraints.FreezePositionZ;

            // Both endpoints are cached once here, so moving the origin or target transforms later
            // does not change the path.
            _originPosition = origin.position;
            _targetPosition = target.position;
            _rb.position = _originPosition;
        }

        private void OnDestroy()
        {
            _sequence?.Kill();
            _fallTween?.Kill();
        }

        protected override void OnActivate()
        {
            CanBeActivated = false;
            _debugLandingPoints.Clear();
            
            _state = State.Rising;
            _rb.isKinematic = true;
            _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            _hasPushed = false;
            
            _sequence?.Kill();
            _fallTween?.Kill(); 
            _debugLandingPoints.Clear();
            // Controllers are collected only at the moment of activation, so anything arriving
            // during the rise is not pushed. SwitchToRigidBody is called on each one before the
            // push lands.
            CollectContacts();
            
            foreach (var c in _contacts)
            {
                c.SwitchToRigidBody();
            }
            
            // The steps run on the fixed update because the setters call MovePosition. The push is
            // inserted at riseTime * pushTiming (for example 2 s * 0.85 = 1.7 s), so controllers
            // are launched near the top of the rise.
            _sequence = DOTween.Sequence();
            _sequence.SetUpdate(UpdateType.Fixed); // в FixedUpdate

            // --- Rise ---
            _sequence.Append(
                DOTween.To(
                        () => _rb.position,
                        pos => _rb.MovePosition(pos),
                        _targetPosition, riseTime)
                    .SetEase(riseEase));
            
            // --- Push ---

            _sequence.InsertCallback(riseTime * pushTiming, PushAllContacts);

            // --- Stay ---
            _sequence.AppendCallback(() =>
            {
                // This shake marks the column reaching the top; OnCycleComplete shakes again when
                // the fall ends.
                CameraShakeController.Instance.Shake(shakeForce, shakeTime);
                _state = State.Waiting;
                _rb.isKinematic = true;
            }); 
            _sequence.AppendInterval(stayTime);

            // --- Fall ---
            _sequence.AppendCallback(() => { _state = State.Falling; });
            _sequence.Append(
                DOTween.To(
                        () => _rb.position,
                        pos => _rb.MovePosition(pos),
                        _originPosition, fallTime)
                    .SetEase(fallEase));
            // This is the normal end of a cycle; an interrupted cycle reaches the same handler
            // through the fall tween in OnDeactivate.
            _sequence.OnComplete(OnCycleComplete);
        }

        private void PushAllContacts()
        {
            _hasPushed = true;
            for (int i = 0; i < _contacts.Count; i++)
            {
                BaseMovementController pushed = _contacts[i];
                PushController(pushed);
            }
        }

        protected override void OnDeactivate()
        {
            // Only a rise or a hold is interrupted; a column that is already falling or idle is
            // left alone.
            if (_state == State.Rising || _state == State.Waiting)
            {
                _state = State.Falling;
                _rb.isKinematic = true;

                _sequence?.Kill();
                _fallTween?.Kill();
                // The replacement fall starts from the current height but still takes the full
                // fallTime. If the rise is cut before 1.7 s-style push timing is reached, the push
                // never fires.
                _fallTween = _rb.DOMove(_originPosition, fallTime)
                    .SetEase(fallEase)
                    .SetUpdate(UpdateType.Fixed)
                    .OnComplete(OnCycleComplete);
            }
        }

        private void OnCycleComplete()
        {
            CameraShakeController.Instance.Shake(shakeForce, shakeTime);
            _state = State.Idle;
            _rb.isKinematic = true;
            CanBeActivated = true;
            // Emptied here so that the next CollectContacts starts from an empty list.
            _contacts.Clear();
        }
        

        private void OnDrawGizmos()
        {
            Vector3 origin;

            // In play mode the cached origin is used, which matches the center PushController
            // computes.
            if (Application.isPlaying)
            {
                origin = new Vector3(_originPosition.x, pushGroundY, _originPosition.z);
            }
            else if (this.origin != null)
            {
                origin = new Vector3(this.origin.position.x, pushGroundY, this.origin.position.z);
            }
            else
            {
                return;
            }

            Gizmos.color = new Color(1f, 0.5f, 0f, 0.3f);
            // 32 segments give 11.25° steps. The previous points start at Vector3.forward, which
            // matches angle 0 (sin 0, cos 0), so the ring closes at i = 32.
            const int segments = 32;
            float angleStep = 360f / segments;

            Vector3 prevOuter = origin + Vector3.forward * pushRadius;
            Vector3 prevInner = origin + Vector3.forward * pushRadiusMin;
            for (int i = 1; i <= segments; i++)
            {
                float angle = i * angleStep * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                Vector3 outer = origin + dir * pushRadius;
                Vector3 inner = origin + dir * pushRadiusMin;
                Gizmos.DrawLine(prevOuter, outer);
                Gizmos.DrawLine(prevInner, inner);
                prevOuter = outer;
                prevInner = inner;
            }

            Gizmos.color = Color.green;
            foreach (Vector3 point in _debugLandingPoints)
            {
                Gizmos.DrawSphere(point, 0.25f);
            }

            // A zero vector counts as no landing point recorded yet.
            if (_lastLandingPoint != default)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawSphere(_lastLandingPoint, 0.3f);
            }
            
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(transform.position + _overlapOffset, _overlapBoxHalfs * 2f);
        }

        private void CollectContacts()
        {
            // The box is axis-aligned, centred relative to the column's current position, and
            // filtered by _pushMask.
            var contacts = Physics.OverlapBox(transform.position + _overlapOffset, _overlapBoxHalfs, 
                Quaternion.identity, _pushMask);
            
            foreach (var collider in contacts)
            {
                if (collider.TryGetComponent<BaseMovementController>(out var victim))
                {
                    _contacts.Add(victim);
                }
            }
        }

        private void PushController(BaseMovementController controller)
        {
            Vector3 victimPos = controller.transform.position;
            Vector3 groundCenter = new Vector3(_originPosition.x, pushGroundY, _originPosition.z);

            Vector3 dir = victimPos - groundCenter;
            dir.y = 0;

            // The landing distance from the center is random in [pushRadiusMin, pushRadius], along
            // the horizontal line from the center through the victim, so victims fly straight
            // outward.
            float radialDistance = Random.Range(pushRadiusMin, pushRadius);
            Vector3 landingPoint = groundCenter + dir.normalized * radialDistance;
            landingPoint.y = pushGroundY;

            _lastLandingPoint = landingPoint;
            _debugLandingPoints.Add(landingPoint);

            Vector3 delta = landingPoint - victimPos;
            delta.y = 0f;

            float horizontalDistance = delta.magnitude;
            // A victim already at its landing spot would give a zero direction, so the outward
            // direction with a nominal distance of 1 is used instead.
            if (horizontalDistance < 0.01f)
            {
                delta = dir.normalized;
                horizontalDistance = 1f;
            }

            delta.Normalize();

            float gravity = Mathf.Abs(Physics.gravity.y);

            // This is the vertical speed needed to reach pushHeight. With g = 9.81 and pushHeight
            // 3, sqrt(2 * 9.81 * 3) ≈ 7.67 and the flight time is 2 * 7.67 / 9.81 ≈ 1.56 s, so a
            // 4-unit gap needs about 2.56 horizontally.
            float impulseY = Mathf.Sqrt(2f * gravity * pushHeight);

            float flightTime = 2f * impulseY / gravity;
            float horizontalSpeed = horizontalDistance / Mathf.Max(flightTime, 0.01f);

            // The vector is passed as a VelocityChange, so subtracting the current Velocity makes
            // the resulting velocity equal the computed launch velocity.
            Vector3 force =
                delta * horizontalSpeed +
                Vector3.up * impulseY -
                controller.Velocity;

            controller.Push(force, ForceMode.VelocityChange, pushDuration, true, true);
        }
    }
}
