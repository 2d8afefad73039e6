/*
 * Persistent single loading overlay that survives scene loads. Show and Hide fade the canvas
 * group; the canvas is enabled only while visible, and Showed is raised once the overlay is fully
 * opaque. Progress appears as cell images switched on one by one, driven either by a timed DOTween
 * sequence or by a coroutine following an AsyncOperation. Starting either mode stops the other,
 * and both end by setting IsLoaded and raising LoadingComplete. Hiding turns every cell back off
 * for the next load.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class LoadingScreen : MonoBehaviour
    {
        public static LoadingScreen Instance { get; private set; }
        public event Action LoadingComplete;
        public event Action Showed;

        [SerializeField] private float animDuration = 0.3f;
        [SerializeField] private Canvas canvas;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Slider progressSlider;
        [SerializeField] private Image[] cells;

        private Tween _tween;
        private Tween _progressTween;
        private Coroutine _routine;
        public bool IsLoaded { get; private set; }
        public bool IsHided => !canvas.enabled;

        private void Awake()
        {
            // A second copy destroys itself, so the first instance and its state persist.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            canvas.enabled = false;
            canvasGroup.alpha = 0f;
        }

        public void Show(bool withoutAnim = false)
        {
            _tween?.Kill();
            if (withoutAnim)
            {
                canvas.enabled = true;
                canvasGroup.alpha = 1f;
                Showed?.Invoke();
                return;
            }

            // Alpha is reset so an animated show always fades in from fully transparent.
            canvasGroup.alpha = 0f;
            canvas.enabled = true;

            _tween = canvasGroup.DOFade(1f, animDuration)
                .SetEase(Ease.OutQuad)
                .OnComplete(() => Showed?.Invoke());
        }

        public void Hide()
        {
            _tween?.Kill();
            // Fades from the current alpha; TurnOff disables the canvas and clears the cells only
            // after the fade ends.
            _tween = canvasGroup.DOFade(0f, animDuration)
                .SetEase(Ease.InQuad)
                .OnComplete(TurnOff);
        }

        private void TurnOff()
        {
            canvas.enabled = false;
            foreach (var image in cells)
            {
                image.enabled = false;
            }
        }

        /// <summary>
        /// Фейковая загрузка — заполняет ячейки за duration секунд.
        /// </summary>
        public void SetFakeProgress(float duration, int steps = 33)
        {
            IsLoaded = false;

            _progressTween?.Kill();
            if (_routine != null)
            {
                StopCoroutine(_routine);
                _routine = null;
            }

            // Example: duration 3 with 33 steps gives about 0.09 s per cell; with only 20 cells
            // the loop stops at 20, so filling takes about 1.8 s plus the 0.5 s pause.
            float stepDuration = duration / steps;
            var seq = DOTween.Sequence();
            for (int i = 0; i < steps && i < cells.Length; i++)
            {
                int index = i;
                seq.AppendInterval(stepDuration);
                seq.AppendCallback(() => cells[index].enabled = true);
            }

            seq.AppendInterval(0.5f);
            seq.OnComplete(() =>
            {
                IsLoaded = true;
                LoadingComplete?.Invoke();
            });
            _progressTween = seq;
        }

        public void SetProgressNotifier(AsyncOperation operation)
        {
            IsLoaded = false;
            _progressTween?.Kill();
            if (_routine != null)
            {
                StopCoroutine(_routine);
            }

            _routine = StartCoroutine(UpdateLoading(operation));
        }

        private IEnumerator UpdateLoading(AsyncOperation operation)
        {
            float smoothProgress = 0f;
            float speed = 1f / 3f;
            int lastCellIndex = -1;

            while (!operation.isDone || smoothProgress < 1f)
            {
                // Unity reports progress only up to 0.9 before activation, so dividing by 0.9
                // stretches that range to 0..1.
                float targetProgress = operation.isDone
                    ? 1f
                    : Mathf.Clamp01(operation.progress / 0.9f);

                // At a third per second the bar needs at least three seconds to fill, and the loop
                // keeps running after the load finishes until the bar reaches 1.
                smoothProgress = Mathf.MoveTowards(
                    smoothProgress,
                    targetProgress,
                    speed * Time.deltaTime
                );

                // Enables every cell up to the current one, so a large frame step skips none.
                int currentCellIndex = Mathf.FloorToInt(
                    Mathf.Clamp01(smoothProgress) * (cells.Length - 1)
                );

                // Example: 10 cells at smoothProgress 0.5 give floor(0.5 × 9) = 4, enabling cells
                // 0 through 4.
                while (lastCellIndex < currentCellIndex)
                {
                    lastCellIndex++;
                    cells[lastCellIndex].enabled = true;
                }

                yield return null;
            }

            IsLoaded = true;
            LoadingComplete?.Invoke();
        }

        private void OnDestroy()
        {
            _tween?.Kill();
            _progressTween?.Kill();
            // Only the registered instance clears the static reference, so destroying a duplicate
            // leaves it intact.
            if (Instance == this)
            {
                Instance = null;
                StopAllCoroutines();
            }
        }
    }
}
