/*
 * Spikes that, when activated, slide from a retracted position up to their authored position, deal
 * periodic damage while held there, then retract. One DOTween sequence drives the extend, hold and
 * retract. It toggles _isExtended, which gates the damage loop in Update. Deactivation replaces
 * the sequence with a direct retract tween, and both paths end in OnCycleComplete, which
 * re-enables activation.
 */
using Combat;
using DG.Tweening;
using CameraShake;
using UnityEngine;
using Turret;

namespace Traps
{
    /// <summary>
    /// Шипы, которые выдвигаются из пола, держатся, и втягиваются обратно.
    /// </summary>
    public class SpikesTrap : Activable
    {
        [Header("Animation")]
        [SerializeField] private float extendTime = 0.5f;
        [SerializeField] private Ease extendEase = Ease.OutQuad;
        [SerializeField] private float stayTime = 1f;
        [SerializeField] private float retractTime = 0.5f;
        [SerializeField] private Ease retractEase = Ease.InQuad;
        
        [Header("ShakeScreen")]
        [SerializeField] private float shakeTime = 0.1f;
        [SerializeField] private float shakeForce = 0.1f;

        [Header("Damage")]
        [SerializeField] private int damage = 50;
        [SerializeField] private float damageInterval = 0.5f;

        [Header("OverlapBox")]
        [SerializeField] private Vector3 overlapOffset;
        [SerializeField] private Vector3 overlapHalfExtents = Vector3.one * 0.5f;
        [SerializeField] private LayerMask damageMask;
        [SerializeField] private Transform origin;
        [SerializeField] private Transform _spikes;

        
        private Vector3 _originPosition;   
        private Vector3 _targetPosition;

        private Sequence _sequence;
        private Tween _retractTween;

        private float _damageTimer;
        private bool _isExtended;

        private readonly Collider[] _overlapResults = new Collider[16];

        private void Awake()
        {
            // The spikes' scene position is taken as the extended pose and origin as the retracted
            // one. The spikes are then snapped down, so the trap is authored in its extended
            // state.
            _originPosition = origin.position;
            _targetPosition = _spikes.position;
            _spikes.position = _originPosition;
        }

        private void OnDestroy()
        {
            _sequence?.Kill();
            _retractTween?.Kill();
        }

        private void Update()
        {
            // Damage runs only during the hold. With stayTime 1 and damageInterval 0.5, hits land
            // near 0 s and 0.5 s, plus one near 1 s only if that frame runs before the flag is
            // cleared.
            if (!_isExtended) return;

            _damageTimer -= Time.deltaTime;
            if (_damageTimer > 0f) return;

            _damageTimer = damageInterval;
            ApplyDamage();
        }

        private void ApplyDamage()
        {
            // The box follows the moving spikes but is never rotated, and at most 16 colliders are
            // processed per tick.
            int count = Physics.OverlapBoxNonAlloc(
                _spikes.position + overlapOffset,
                overlapHalfExtents,
                _overlapResults,
                Quaternion.identity,
                damageMask);

            for (int i = 0; i < count; i++)
            {
                if (!_overlapResults[i].TryGetComponent<IDamageable>(out var damageable)) continue;

                // This is a fixed upward hit with knockback 5 and stunDuration -1; how a negative
                // stun is handled is up to the IDamageable receiver.
                var hitData = new HitData(
                    damage: damage,
                    direction: Vector3.up,
                    point: _spikes.position,
                    stunDuration: -1f,
                    isRotate: false,
                    knockbackForce: 5
                );

                damageable.TakeDamage(in hitData);
            }
        }

        protected override void OnActivate()
        {
            CanBeActivated = false;
            _isExtended = false;
            _sequence?.Kill();
            _retractTween?.Kill();

            _sequence = DOTween.Sequence();
            _sequence
                .Append(_spikes.DOMove(_targetPosition, extendTime).SetEase(extendEase))
                .AppendCallback(() =>
                {
                    _isExtended = true;
                    // Zeroing the timer makes the first hit happen on the next Update after the
                    // spikes are fully out.
                    _damageTimer = 0f;
                    CameraShakeController.Instance.Shake(shakeForce, shakeTime);
                })
                .AppendInterval(stayTime)
                .AppendCallback(() => { _isExtended = false; })
                .Append(_spikes.DOMove(_originPosition, retractTime).SetEase(retractEase))
                .OnComplete(OnCycleComplete);
        }

        protected override void OnDeactivate()
        {
            _isExtended = false;
            _sequence?.Kill();
            _retractTween?.Kill();

            // The spikes retract from wherever they are, over the full retractTime. This runs even
            // when the trap is already idle and ends in OnCycleComplete either way.
            _retractTween = _spikes.DOMove(_originPosition, retractTime)
                .SetEase(retractEase)
                .OnComplete(OnCycleComplete);
        }

        private void OnCycleComplete()
        {
            _isExtended = false;
            CanBeActivated = true;
        }

        private void OnDrawGizmos()
        {
            // In edit mode the box is drawn relative to the trap root rather than the spikes.
            Vector3 center = Application.isPlaying
                ? _spikes.position + overlapOffset
                : transform.position + overlapOffset;

            Gizmos.color = new Color(1f, 0f, 0f, 0.4f);
            Gizmos.DrawWireCube(center, overlapHalfExtents * 2f);
        }
    }
}
