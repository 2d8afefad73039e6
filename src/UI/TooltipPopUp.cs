/*
 * Persistent singleton modal that shows a text message with a fade-and-scale animation and runs an
 * optional callback once it closes. Show stores the text and callback. Hide animates out, then
 * invokes and clears the callback. PopUpActive tracks the open state between the two calls.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TooltipPopUp : MonoBehaviour
    {
        [SerializeField] private Canvas canvas;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Image overlay;
        [SerializeField] private RectTransform container;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private Button closeButton;
        [SerializeField] private float animDuration = 0.3f;
        [SerializeField] private Ease showEase = Ease.OutBack;
        [SerializeField] private Ease hideEase = Ease.InBack;

        public static TooltipPopUp Instance { get; private set; }
        public bool PopUpActive { get; private set; }

        private Action _onClose;
        private Tween _tween;

        private void Awake()
        {
            // A second instance destroys itself, keeping the first one, which survives scene
            // loads.
            if (Instance != null) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);

            closeButton.onClick.AddListener(Hide);
            canvas.enabled = false;
        }

        public void Show(string text, Action onClose = null)
        {
            // Opening over an active pop-up closes it instantly first, so the previous caller's
            // callback still runs before being replaced.
            if (PopUpActive) Hide(instant: true);

            _onClose = onClose;
            label.text = text;

            _tween?.Kill();
            // The container starts scaled to zero and transparent so the joined tweens grow and
            // fade it in together over animDuration.
            container.localScale = Vector3.zero;
            canvasGroup.alpha = 0f;
            canvas.enabled = true;
            PopUpActive = true;

            _tween = DOTween.Sequence()
                .Join(canvasGroup.DOFade(1f, animDuration).SetEase(Ease.OutQuad))
                .Join(container.DOScale(1f, animDuration).SetEase(showEase));
        }

        public void Hide() => Hide(instant: false);

        private void Hide(bool instant)
        {
            // Hiding an inactive pop-up does nothing. PopUpActive stays true during the hide
            // animation, so a repeat call restarts the hide from the current fade and scale.
            if (!PopUpActive) return;

            _tween?.Kill();

            if (instant)
            {
                canvas.enabled = false;
                PopUpActive = false;
                _onClose?.Invoke();
                // Clearing the callback makes it run at most once per Show.
                _onClose = null;
                return;
            }

            _tween = DOTween.Sequence()
                .Join(canvasGroup.DOFade(0f, animDuration).SetEase(Ease.InQuad))
                .Join(container.DOScale(0f, animDuration).SetEase(hideEase))
                .OnComplete(() =>
                {
                    canvas.enabled = false;
                    PopUpActive = false;
                    _onClose?.Invoke();
                    _onClose = null;
                });
        }

        private void OnDestroy()
        {
            _tween?.Kill();
            // Only the registered instance clears the static reference, so a destroyed duplicate
            // does not null out the live one.
            if (Instance == this)
            {
                closeButton?.onClick.RemoveListener(Hide);
                Instance = null;
            }
        }
    }
}
