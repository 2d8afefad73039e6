/*
 * End-of-level screen that fades in with restart and back-to-main buttons and exposes each click
 * as an event. Show adds the button listeners. Hide removes them and fades out, after which the
 * canvas is disabled.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public sealed class WinScreen : GameScreen
    {
        [SerializeField] private Canvas canvas;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Button restartButton;
        [SerializeField] private Button backToMainButton;
        [SerializeField] private float fadeDuration = 0.3f;
        [SerializeField] private Ease fadeEase = Ease.OutQuad;

        private Tween _fadeTween;

        public event Action RestartClicked;
        public event Action BackToMainClicked;

        public override void Show()
        {
            // Killing any running fade keeps a pending hide from disabling the canvas after the
            // screen is shown again.
            _fadeTween?.Kill();
            canvas.enabled = true;
            canvasGroup.alpha = 0f;
            restartButton.onClick.AddListener(OnRestartClicked);
            backToMainButton.onClick.AddListener(OnBackToMainClicked);

            _fadeTween = canvasGroup.DOFade(1f, fadeDuration).SetEase(fadeEase);
        }

        public override void Hide()
        {
            _fadeTween?.Kill();
            restartButton.onClick.RemoveListener(OnRestartClicked);
            backToMainButton.onClick.RemoveListener(OnBackToMainClicked);

            // Listeners are removed before the fade starts, so clicks during the fade-out raise no
            // events.
            _fadeTween = canvasGroup.DOFade(0f, fadeDuration).SetEase(fadeEase).OnComplete(() => canvas.enabled = false);
        }

        private void OnRestartClicked() => RestartClicked?.Invoke();
        private void OnBackToMainClicked() => BackToMainClicked?.Invoke();
    }
}
