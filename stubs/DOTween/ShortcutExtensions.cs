// Stand-in for DOTween's shortcut extensions (DOFade, DOMove, DOScale, DOPunchScale, DOFillAmount, DOValue).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens on Unity objects. Each reads its start value when it starts and stops quietly if its
    /// target is destroyed.
    /// </summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(duration, target, () => from = target.alpha,
                p => target.alpha = from + (endValue - from) * p);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            endValue = Mathf.Clamp01(endValue);
            float from = 0f;
            return new Tweener(duration, target, () => from = target.fillAmount,
                p => target.fillAmount = from + (endValue - from) * p);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(duration, target, () => from = target.value,
                p => target.value = from + (endValue - from) * p);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return new Tweener(duration, target, () => from = target.position,
                p => target.position = from + (endValue - from) * p);
        }

        /// <summary>Moves the body with MovePosition, so it belongs in the fixed step (SetUpdate(UpdateType.Fixed)).</summary>
        public static Tweener DOMove(this Rigidbody target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return new Tweener(duration, target, () => from = target.position,
                p => target.MovePosition(from + (endValue - from) * p));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return new Tweener(duration, target, () => from = target.localScale,
                p => target.localScale = from + (endValue - from) * p);
        }

        /// <summary>Tweens localScale.x only; y and z stay as they are at each step.</summary>
        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(duration, target, () => from = target.localScale.x, p =>
            {
                var s = target.localScale;
                s.x = from + (endValue - from) * p;
                target.localScale = s;
            });
        }

        /// <summary>
        /// Shakes the scale out to start + punch and back, swinging past the start with shrinking
        /// amplitude, and ends at the start scale. The swings are (int)(vibrato * duration) equal
        /// segments, at least two.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10)
        {
            int segments = System.Math.Max(2, (int)(vibrato * duration));
            Vector3 from = default;
            return new Tweener(duration, target, () => from = target.localScale, p =>
            {
                float pos = p * segments;
                int k = System.Math.Min((int)pos, segments - 1);
                float a = PunchPoint(k, segments);
                float b = PunchPoint(k + 1, segments);
                target.localScale = from + punch * (a + (b - a) * (pos - k));
            });
        }

        /// <summary>Offset, as a fraction of punch, at segment boundary k of n: 0, 1, -(n-2)/(n-1), ..., 0.</summary>
        private static float PunchPoint(int k, int n)
        {
            if (k <= 0 || k >= n)
            {
                return 0f;
            }
            float amplitude = (float)(n - k) / (n - 1);
            return k % 2 == 1 ? amplitude : -amplitude;
        }
    }
}
