/*
 * Drives the saw's spin speed through a DOTween sequence. Activation ramps _currentSpeed from zero
 * up to maxSpeed, holds it, then ramps it back to zero. Deactivation eases from whatever speed the
 * saw has down to zero. CanBeActivated blocks re-activation until one of these sequences
 * completes.
 */
using DG.Tweening;
using UnityEngine;

namespace Traps
{
    public class CircularSaw : SawBase
    {
        [Header("Cycle")] 
        [SerializeField] private float sustainTime = 3f;

        private Sequence _sequence;

        private void OnDestroy()
        {
            _sequence?.Kill();
        }

        protected override void OnActivate()
        {
            CanBeActivated = false;
            _sequence?.Kill();
            // With sustainTime 3, speed climbs from 0 to maxSpeed over accelerationTime, stays
            // there for 3 s, then falls over decelerationTime, so one cycle lasts the sum of the
            // three.
            _sequence = DOTween.Sequence()
                .Append(DOVirtual.Float(0f, maxSpeed, accelerationTime, v => _currentSpeed = v)
                    .SetEase(Ease.InQuad))
                .AppendInterval(sustainTime)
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
            _sequence?.Kill();
            // This starts from the current speed, so stopping mid-ramp at, say, half of maxSpeed
            // eases down from there instead of jumping.
            _sequence = DOTween.Sequence()
                .Append(DOVirtual.Float(_currentSpeed, 0f, decelerationTime, v => _currentSpeed = v)
                    .SetEase(Ease.OutCubic))
                .OnComplete(() =>
                {
                    _currentSpeed = 0f;
                    CanBeActivated = true;
                });
        }
    }
}
