/*
 * Lose panel that fades a canvas group in or out and turns button clicks into retry and
 * back-to-main events. Listeners are attached on Show and detached on Hide, so the events fire
 * only while the screen is up.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UI
{
    public sealed class LoseScreen : GameScreen
    {
        public event Action RetryClicked;
        public event Action BackToMainClicked;
        [SerializeField] private Canvas canvas;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Button retryButton;
        [SerializeField] private Button backToMainButton;
        [SerializeField] private float fadeDuration = 0.3f;
        [SerializeField] private Ease fadeEase = Ease.OutQuad;
        private Tween _fadeTween;

        public override void Show()
        {
            _fadeTween?.Kill();
            canvas.enabled = true;
            // Starting from zero makes each show fade in from transparent.
            canvasGroup.alpha = 0f;

            retryButton.onClick.AddListener(OnRetryClicked);
            backToMainButton.onClick.AddListener(OnBackToMainClicked);

            _fadeTween = canvasGroup.DOFade(1f, fadeDuration)
                .SetEase(fadeEase);
        }

        public override void Hide()
        {
            _fadeTween?.Kill();
            // Listeners are detached before the fade-out, so clicks during the fade raise nothing.
            retryButton.onClick.RemoveListener(OnRetryClicked);
            backToMainButton.onClick.RemoveListener(OnBackToMainClicked);
            // Fades from the current alpha; the canvas stays on through the fade and is disabled
            // only at its end.
            _fadeTween = canvasGroup.DOFade(0f, fadeDuration)
                .SetEase(fadeEase)
                .OnComplete(() => canvas.enabled = false);
        }

        private void OnRetryClicked()
        {
            RetryClicked?.Invoke();
        }

        private void OnBackToMainClicked()
        {
            BackToMainClicked?.Invoke();
        }
    }
}
