/*
 * Draws dash charges as a row of fill images: icons below the maximum are active, those below the
 * current count are full, and the rest are empty. While shown, changes animate as one joined
 * sequence, and a newly gained charge gets a scale punch; while hidden, fills are set directly.
 * The last current count is kept and reused by SetRecoveryProgress to find the one icon that shows
 * the recharge cycle.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public sealed class HudDashIndicator : MonoBehaviour
    {
        [SerializeField] private RectTransform chargesContainer;
        [SerializeField] private Image[] chargeIcons;
        private CanvasGroup canvasGroup;
        private Tweener fadeTween;
        private Sequence iconAnimSequence;
        private int previousCurrent;

        public bool IsShown { get; private set; }

        private void Awake()
        {
            TryGetComponent(out canvasGroup);
            // -1 marks that SetCharges has not run yet, which suppresses the punch on the first
            // call and recovery drawing before it.
            previousCurrent = -1;
        }

        public void SetCharges(int current, int max)
        {
            iconAnimSequence?.Kill();
            iconAnimSequence = DOTween.Sequence();
            bool animate = IsShown;
            for (int i = 0; i < chargeIcons.Length; i++)
            {
                Image icon = chargeIcons[i];
                if (icon == null)
                    continue;

                bool shouldBeActive = i < max;

                if (icon.gameObject.activeSelf != shouldBeActive)
                {
                    icon.gameObject.SetActive(shouldBeActive);
                }

                if (!shouldBeActive)
                    continue;

                float targetFill = i < current ? 1f : 0f;

                if (animate)
                {
                    iconAnimSequence.Join(icon.DOFillAmount(targetFill, 0.3f));
                    // Punches only the newest filled icon, and only when the count rose or stayed
                    // the same; e.g. previous 1 and current 2 punch icon 1, while going from 3 to
                    // 2 punches none because 1 < 3.
                    if (previousCurrent >= 0 && i == current - 1 && i >= previousCurrent)
                    {
                        icon.transform.localScale = Vector3.one;
                        iconAnimSequence.Join(icon.transform.DOPunchScale(Vector3.one * 0.3f, 0.3f, 5));
                    }
                }
                else
                {
                    icon.fillAmount = targetFill;
                }
            }

            previousCurrent = current;
        }

        public void SetRecoveryProgress(float progress)
        {
            // Recovery is drawn on the icon being restored, the first empty one; skipped when that
            // icon is missing or inactive.
            int index = previousCurrent;
            // When every charge is full the index equals max, and that icon is inactive or past
            // the array, so nothing is drawn.
            if (index < 0 || index >= chargeIcons.Length || chargeIcons[index] == null || !chargeIcons[index].gameObject.activeSelf)
                return;
            if (IsShown)
            {
                chargeIcons[index].DOFillAmount(Mathf.Clamp01(progress), 0.1f);
                return;
            }

            chargeIcons[index].fillAmount = Mathf.Clamp01(progress);
        }

        public void Show(bool instant = false)
        {
            // Only alpha fades; IsShown flips at once and decides whether later charge updates
            // animate.
            IsShown = true;
            fadeTween?.Kill();
            if (instant)
            {
                canvasGroup.alpha = 1f;
                return;
            }
            fadeTween = canvasGroup.DOFade(1f, 0.3f).SetEase(Ease.OutQuad);
        }

        public void Hide(bool instant = false)
        {
            IsShown = false;
            fadeTween?.Kill();
            if (instant)
            {
                canvasGroup.alpha = 0f;
                return;
            }
            fadeTween = canvasGroup.DOFade(0f, 0.3f).SetEase(Ease.InQuad);
        }
    }
}
