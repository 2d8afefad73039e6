/*
 * Shows a normalized value, such as health fraction, on the Slider on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    [RequireComponent(typeof(Slider))]
    public sealed class HealthBarView : MonoBehaviour
    {
        private Slider slider;

        private void Awake()
        {
            TryGetComponent(out slider);
            slider.minValue = 0f;
            slider.maxValue = 1f;
            slider.wholeNumbers = false;
        }

        /// <summary>
        /// Values outside 0–1 are clamped, so 1.2 shows as a full bar.
        /// </summary>
        public void SetValue(float normalized) => slider.value = Mathf.Clamp01(normalized);
    }
}
