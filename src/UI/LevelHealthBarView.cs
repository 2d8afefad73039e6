/*
 * Mirrors level progress on a slider: while enabled, it listens to the progress tracker's change
 * event and writes each value, clamped to 0..1, without animation.
 */
using Combat;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Полоска прогресса уровня. Значения 0..1.
    /// </summary>
    [RequireComponent(typeof(Slider))]
    public sealed class LevelHealthBarView : MonoBehaviour
    {
        private Slider slider;

        private void Awake()
        {
            TryGetComponent(out slider);
            slider.minValue = 0f;
            slider.maxValue = 1f;
            slider.wholeNumbers = false;
        }

        private void OnEnable()
        {
            // If no tracker exists when this enables, no updates arrive until the view is enabled
            // again.
            if (LevelProgressTracker.Instance != null)
                LevelProgressTracker.Instance.OnProgressChanged += SetValue;
        }

        private void OnDisable()
        {
            if (LevelProgressTracker.Instance != null)
                LevelProgressTracker.Instance.OnProgressChanged -= SetValue;
        }

        public void SetValue(float normalized)
        {
            slider.value = Mathf.Clamp01(normalized);
        }
    }
}
