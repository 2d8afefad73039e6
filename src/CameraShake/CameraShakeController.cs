/*
 * Drives the Cinemachine Perlin noise of whichever camera the camera manager reports as active,
 * through one shared instance. Shake adds power scaled against maxPower, capped at 1, and extends
 * the remaining time. Calls closer together than minInterval are ignored. Update counts that time
 * down and fades power linearly to zero. Every change is written to the noise through ApplyShake,
 * and StopAll clears everything at once.
 */
using CameraManagement;
using Unity.Cinemachine;
using UnityEngine;

namespace CameraShake
{
    public class CameraShakeController : MonoBehaviour
    {
        public static CameraShakeController Instance { get; private set; }

        /// <summary>
        /// This is looked up again on every access, so shaking follows camera switches; when it is
        /// null, nothing is written.
        /// </summary>
        private CinemachineBasicMultiChannelPerlin Noise => CameraManager.Instance?.ActiveNoise;

        [Header("Settings")]
        [SerializeField] private float maxPower = 1f;
        [SerializeField] private float frequencyGain = 1f;
        [SerializeField] private float minInterval = 0.05f;

        private float _currentPower;
        private float _remainingTime;
        private float _lastShakeTime = -100f;

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            ApplyShake();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Shake(float power, float duration)
        {
            // _lastShakeTime starts at -100 so the very first call always passes this check.
            if (Time.time < _lastShakeTime + minInterval)
                return;

            // For example, power 0.5 with maxPower 1 gives 0.5; a second such shake adds another
            // 0.5, and the sum stays capped at 1.
            var normalized = Mathf.Clamp01(power / maxPower);
            _currentPower = Mathf.Min(_currentPower + normalized, 1f);
            // Durations do not add: the longer of the current and new time wins.
            _remainingTime = Mathf.Max(_remainingTime, duration);
            _lastShakeTime = Time.time;
            ApplyShake();
        }

        public void StopAll()
        {
            _currentPower = 0f;
            _remainingTime = 0f;
            ApplyShake();
        }

        private void Update()
        {
            // While no noise is available, the timer is frozen rather than run down.
            if (Noise == null) return;

            if (_remainingTime <= 0f)
            {
                if (_currentPower > 0f)
                {
                    _currentPower = 0f;
                    ApplyShake();
                }

                return;
            }

            var delta = Time.deltaTime;
            _remainingTime -= delta;

            if (_remainingTime <= 0f)
            {
                _currentPower = 0f;
                _remainingTime = 0f;
                ApplyShake();
                return;
            }

            // This keeps power proportional to the time left. For example, 0.6 with 0.3s left
            // becomes 0.6 × 0.2 / 0.3 = 0.4 after a 0.1s frame.
            _currentPower *= _remainingTime / (_remainingTime + delta);
            ApplyShake();
        }

        private void ApplyShake()
        {
            if (Noise == null) return;

            Noise.AmplitudeGain = _currentPower;
            Noise.FrequencyGain = _currentPower * frequencyGain;
        }
    }
}
