/*
 * Main menu screen that fades in and out through its CanvasGroup and forwards start and continue
 * clicks as events. Show wires up every button listener and Hide removes them, so each Show should
 * be paired with a Hide to avoid double subscriptions. The settings panel copies the audio
 * manager's current volumes into the sliders and subscribes the slider listeners only while it is
 * open. Each slider change is written straight to the volume settings, and the volumes are saved
 * when the panel closes.
 */
using System;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using EnemyIsYou.Save;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MainScreen : GameScreen
    {
        [SerializeField] private Canvas canvas;
        [SerializeField] private Button startButton, continueButton, settingsButton, exitButton;
        [SerializeField] private GameObject settingsPanel;
        [SerializeField] private GameObject mainPanel;
        [SerializeField] private Button closeSettingsButton;
        [SerializeField] private Slider masterSlider, musicSlider, soundsSlider;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float fadeDuration = 0.3f;
        [SerializeField] private Ease fadeEase = Ease.OutQuad;

        private Tween _fadeTween;

        public event Action StartClicked;
        public event Action ContinueClicked;

        public override void Show()
        {
            // Killing a running fade first keeps a half-finished hide from disabling the canvas
            // after this Show.
            _fadeTween?.Kill();
            canvas.enabled = true;
            canvasGroup.alpha = 0f;
            startButton.onClick.AddListener(OnStartClicked);
            continueButton.onClick.AddListener(OnContinueClicked);
            settingsButton.onClick.AddListener(OnSettingsClicked);
            exitButton.onClick.AddListener(OnExitClicked);
            closeSettingsButton.onClick.AddListener(OnCloseSettingsClicked);
            
            // Continue is clickable only once the saved ReachedLevel is above zero, so a value of
            // 0 leaves it disabled.
            continueButton.interactable = SaveDataProvider.Instance.CurrentSave.ReachedLevel > 0;

            _fadeTween = canvasGroup.DOFade(1f, fadeDuration).SetEase(fadeEase);
        }

        public override void Hide()
        {
            _fadeTween?.Kill();
            startButton.onClick.RemoveListener(OnStartClicked);
            continueButton.onClick.RemoveListener(OnContinueClicked);
            settingsButton.onClick.RemoveListener(OnSettingsClicked);
            exitButton.onClick.RemoveListener(OnExitClicked);
            closeSettingsButton.onClick.RemoveListener(OnCloseSettingsClicked);
            // Slider listeners are removed here as well, so hiding while settings are open leaves
            // none subscribed. The panels are reset so the next Show opens on the main panel.
            masterSlider.onValueChanged.RemoveListener(OnMasterChanged);
            musicSlider.onValueChanged.RemoveListener(OnMusicChanged);
            soundsSlider.onValueChanged.RemoveListener(OnSoundsChanged);
            settingsPanel.SetActive(false);
            mainPanel.SetActive(true);

            // The canvas is disabled only after the fade finishes. If Show kills this tween first,
            // the callback never runs.
            _fadeTween = canvasGroup.DOFade(0f, fadeDuration).SetEase(fadeEase).OnComplete(() => canvas.enabled = false);
        }

        private void OnStartClicked() => StartClicked?.Invoke();
        private void OnContinueClicked() => ContinueClicked?.Invoke();
        private void OnSettingsClicked()
        {
            var v = Audio.AudioManager.Instance.Volumes;
            // Slider values are set before the listeners are added, so this sync triggers no
            // SetVolume calls.
            masterSlider.value = v.MasterVolume.CurrentValue;
            musicSlider.value = v.MusicVolume.CurrentValue;
            soundsSlider.value = v.SoundsVolume.CurrentValue;

            masterSlider.onValueChanged.AddListener(OnMasterChanged);
            musicSlider.onValueChanged.AddListener(OnMusicChanged);
            soundsSlider.onValueChanged.AddListener(OnSoundsChanged);

            settingsPanel.SetActive(true);
            mainPanel.SetActive(false);
        }

        private void OnCloseSettingsClicked()
        {
            masterSlider.onValueChanged.RemoveListener(OnMasterChanged);
            musicSlider.onValueChanged.RemoveListener(OnMusicChanged);
            soundsSlider.onValueChanged.RemoveListener(OnSoundsChanged);
            // Volume changes are applied live while dragging, and they are persisted once, here.
            Audio.AudioManager.Instance.SaveVolumes();
            settingsPanel.SetActive(false);
            mainPanel.SetActive(true);
        }
        private void OnMasterChanged(float value) => Audio.AudioManager.Instance.Volumes.MasterVolume.SetVolume(value);
        private void OnMusicChanged(float value) => Audio.AudioManager.Instance.Volumes.MusicVolume.SetVolume(value);
        private void OnSoundsChanged(float value) => Audio.AudioManager.Instance.Volumes.SoundsVolume.SetVolume(value);
        private void OnExitClicked() => Application.Quit();
    }
}
