using System;
using DG.Tweening;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Intro cutscene: shows its frames one after another and raises Showed when the last one has
    /// faded out.
    /// </summary>
    public sealed class CutsceneView : GameScreen
    {
        [SerializeField] private Canvas canvas;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private CanvasGroup[] frames;
        [SerializeField] private float frameDuration = 2f;
        [SerializeField] private float fadeDuration = 0.3f;
        [SerializeField] private Ease fadeEase = Ease.OutQuad;

        private Tween _fadeTween;
        private Sequence _playSequence;

        public event Action Showed;

        public override void Show()
        {
            _fadeTween?.Kill();
            canvas.enabled = true;
            canvasGroup.alpha = 0f;

            _fadeTween = canvasGroup.DOFade(1f, fadeDuration).SetEase(fadeEase);
        }

        public override void Hide()
        {
            _fadeTween?.Kill();
            _playSequence?.Kill();
            _playSequence = null;

            _fadeTween = canvasGroup.DOFade(0f, fadeDuration).SetEase(fadeEase).OnComplete(() => canvas.enabled = false);
        }

        /// <summary>
        /// Starts from the first frame; Showed comes from the sequence's end, never from this call.
        /// </summary>
        public void Play()
        {
            _playSequence?.Kill();

            foreach (var frame in frames)
                frame.alpha = 0f;

            // The leading interval covers the screen's own fade-in, so even with no frames the
            // sequence takes time before it completes.
            var seq = DOTween.Sequence();
            seq.AppendInterval(fadeDuration);
            foreach (var frame in frames)
            {
                seq.Append(frame.DOFade(1f, fadeDuration).SetEase(fadeEase));
                seq.AppendInterval(frameDuration);
                seq.Append(frame.DOFade(0f, fadeDuration).SetEase(fadeEase));
            }
            seq.OnComplete(Finish);
            _playSequence = seq;
        }

        private void Finish()
        {
            _playSequence = null;
            Showed?.Invoke();
        }
    }
}
