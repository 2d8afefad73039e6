using UnityEngine;
using UnityEngine.Audio;

namespace Audio
{
    /// <summary>
    /// One volume slider's value (0..1), written to an exposed mixer parameter in decibels.
    /// </summary>
    public class AudioVolume
    {
        private readonly AudioMixer mixer;
        private readonly string parameter;

        public float CurrentValue { get; private set; }

        public AudioVolume(AudioMixer mixer, string parameter, float value)
        {
            this.mixer = mixer;
            this.parameter = parameter;
            SetVolume(value);
        }

        public void SetVolume(float value)
        {
            CurrentValue = Mathf.Clamp01(value);
            // 0.0001 floors the slider's zero at -80 dB, the mixer's silence.
            mixer.SetFloat(parameter, Mathf.Log10(Mathf.Max(CurrentValue, 0.0001f)) * 20f);
        }
    }

    /// <summary>
    /// The three volumes the settings panel edits.
    /// </summary>
    public class AudioVolumes
    {
        public AudioVolume MasterVolume { get; }
        public AudioVolume MusicVolume { get; }
        public AudioVolume SoundsVolume { get; }

        public AudioVolumes(AudioVolume master, AudioVolume music, AudioVolume sounds)
        {
            MasterVolume = master;
            MusicVolume = music;
            SoundsVolume = sounds;
        }
    }
}
