/*
 * Health bar that fades through its canvas group and animates a 0..1 slider. Animated value
 * changes are accepted only while the bar is shown, but instant sets always apply. ShowWithExpand
 * sets the value instantly and grows the bar horizontally from zero width, while Show and Hide
 * fade alpha; each kills the tweens it competes with before starting its own.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Slider), typeof(CanvasGroup))]
    public sealed class HudHealthBar : MonoBehaviour
    {
        public Slider slider;
        public CanvasGroup canvasGroup;
        public RectTransform selfRect;
        private Tweener valueTween;
        private Tweener fadeTween;
        private Tween scaleTween;
        public bool IsShown { get; private set; }

        private void Awake()
        {
            TryGetComponent(out slider);
            TryGetComponent(out canvasGroup);
            selfRect = transform as RectTransform;
            // Fixing the range to 0..1 lets normalized health map straight to the slider value.
            slider.minValue = 0f;
            slider.maxValue = 1f;
            slider.wholeNumbers = false;
        }

        public void SetValue(float normalized)
        {
            if (!IsShown)
                return;
            valueTween?.Kill();
            valueTween = slider.DOValue(Mathf.Clamp01(normalized), 0.25f).SetEase(Ease.OutQuad);
        }

        public void SetValueInstant(float normalized)
        {
            slider.value = Mathf.Clamp01(normalized);
        }

        public void ShowWithExpand(float targetNormalized)
        {
            IsShown = true;
            // A fade-out still running from Hide is killed too, so it cannot override the alpha
            // set below.
            scaleTween?.Kill();
            fadeTween?.Kill();
            slider.value = Mathf.Clamp01(targetNormalized);

            // Width starts at zero and, with OutBack at amplitude 1.5, overshoots on the way to
            // full scale.
            selfRect.localScale = new Vector3(0, 1, 1);
            canvasGroup.alpha = 1;
            scaleTween = selfRect.DOScaleX(1, 0.8f).SetEase(Ease.OutBack, 1.5f);
        }

        public void Show(bool instant = false)
        {
            IsShown = true;
            // Restores full width in case Hide cut an expand short and left the bar partly scaled.
            selfRect.localScale = Vector3.one;
            fadeTween?.Kill();
            if (instant)
            {
                canvasGroup.alpha = 1f;
                return;
            }

            fadeTween = canvasGroup.DOFade(1f, 0.3f)
                .SetEase(Ease.OutQuad);
        }

        public void Hide(bool instant = false)
        {
            IsShown = false;
            scaleTween?.Kill();
            fadeTween?.Kill();
            if (instant)
            {
                canvasGroup.alpha = 0f;
                return;
            }

            fadeTween = canvasGroup.DOFade(0f, 0.3f)
                .SetEase(Ease.InQuad);
        }
    }
}
