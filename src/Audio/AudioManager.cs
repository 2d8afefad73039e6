using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Pool;

namespace Audio
{
    /// <summary>
    /// Persistent singleton: music on one source with fades, sounds through pooled emitters, the
    /// saved volumes and the hit stop filter on the mixer.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        // Exposed mixer parameters; the volume names are also the PlayerPrefs keys.
        private const string MasterVolumeParam = "MasterVolume";
        public const string MusicVolumeParam = "MusicVolume";
        private const string SoundsVolumeParam = "SoundsVolume";
        private const string HitStopCutoffParam = "HitStopCutoff";

        [Serializable]
        public struct SoundEntry
        {
            public SoundType type;
            public AudioConfig config;
        }

        [Header("Mixer")]
        [SerializeField] private AudioMixer mixer;
        [SerializeField] private float normalCutoff = 22000f;
        [SerializeField] private float hitStopCutoff = 800f;

        [Header("Music")]
        [SerializeField] private AudioSource musicSource;
        [SerializeField] private AudioClip[] musicTracks;

        [Header("Sounds")]
        [SerializeField] private AudioEmitter emitterPrefab;
        [SerializeField] private SoundEntry[] sounds;
        [SerializeField] private int maxEmitters = 20;

        public static AudioManager Instance { get; private set; }

        public AudioVolumes Volumes { get; private set; }

        private Dictionary<SoundType, AudioConfig> soundMap;
        private IObjectPool<AudioEmitter> emitterPool;
        private Action<AudioEmitter> releaseEmitter;
        private Tween musicTween;

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // With duplicate types the first entry wins.
            soundMap = new Dictionary<SoundType, AudioConfig>(sounds.Length);
            foreach (var entry in sounds)
            {
                if (!soundMap.ContainsKey(entry.type))
                    soundMap[entry.type] = entry.config;
            }

            // Emitters are children of this object, so they survive scene loads with it.
            emitterPool = new ObjectPool<AudioEmitter>(
                createFunc: () => Instantiate(emitterPrefab, transform),
                actionOnGet: e => e.gameObject.SetActive(true),
                actionOnRelease: e => e.gameObject.SetActive(false),
                actionOnDestroy: e => Destroy(e.gameObject),
                collectionCheck: false,
                defaultCapacity: 10,
                maxSize: maxEmitters);
            releaseEmitter = e => emitterPool.Release(e);
        }

        private void Start()
        {
            // Applied in Start, since Unity ignores mixer SetFloat made during Awake.
            Volumes = new AudioVolumes(
                new AudioVolume(mixer, MasterVolumeParam, PlayerPrefs.GetFloat(MasterVolumeParam, 1f)),
                new AudioVolume(mixer, MusicVolumeParam, PlayerPrefs.GetFloat(MusicVolumeParam, 1f)),
                new AudioVolume(mixer, SoundsVolumeParam, PlayerPrefs.GetFloat(SoundsVolumeParam, 1f)));
            SetHitStopEffect(0f);
        }

        public void SaveVolumes()
        {
            PlayerPrefs.SetFloat(MasterVolumeParam, Volumes.MasterVolume.CurrentValue);
            PlayerPrefs.SetFloat(MusicVolumeParam, Volumes.MusicVolume.CurrentValue);
            PlayerPrefs.SetFloat(SoundsVolumeParam, Volumes.SoundsVolume.CurrentValue);
            PlayerPrefs.Save();
        }

        public void PlayMusic(MusicType type) => PlayMusic((int)type);

        /// <summary>
        /// Switches to the track at index and fades it in over fade seconds; the track already
        /// playing is not restarted.
        /// </summary>
        public void PlayMusic(int index, float fade = 0f)
        {
            musicTween?.Kill();

            var clip = musicTracks[index];
            if (musicSource.clip != clip || !musicSource.isPlaying)
            {
                musicSource.clip = clip;
                musicSource.volume = 0f;
                musicSource.Play();
            }

            musicTween = FadeMusic(1f, fade);
        }

        public void StopMusic(float fade)
        {
            musicTween?.Kill();
            musicTween = FadeMusic(0f, fade).OnComplete(() => musicSource.Stop());
        }

        // Unscaled, so fades go on while dialogues pause time.
        private Tween FadeMusic(float target, float duration) =>
            DOTween.To(() => musicSource.volume, v => musicSource.volume = v, target, duration)
                .SetUpdate(true);

        public void PlaySound(SoundType type, Vector3? position = null)
        {
            if (!soundMap.TryGetValue(type, out var config))
            {
                Debug.LogWarning($"[AudioManager] No sound for {type}");
                return;
            }

            var emitter = emitterPool.Get();
            emitter.Setup(config, releaseEmitter);
            emitter.Play(position);
        }

        /// <summary>
        /// 0 is no effect, 1 the full low-pass of a hit stop.
        /// </summary>
        public void SetHitStopEffect(float amount)
        {
            mixer.SetFloat(HitStopCutoffParam, Mathf.Lerp(normalCutoff, hitStopCutoff, Mathf.Clamp01(amount)));
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                musicTween?.Kill();
                Instance = null;
            }
        }
    }
}
