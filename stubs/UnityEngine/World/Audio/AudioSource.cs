// Stand-in for UnityEngine.AudioSource: plays silent clips for their length at pitch, in unscaled time.
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// isPlaying holds from Play until the clip's length has passed at |pitch| (real time, as audio
    /// ignores Time.timeScale), or forever when loop. Stepped in the frame's Updated phase.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private float m_volume = 1f;
        private bool m_playing;
        private float m_time;

        public AudioClip clip { get; set; }

        public float volume
        {
            get => m_volume;
            set => m_volume = Mathf.Clamp01(value);
        }

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => m_playing && isActiveAndEnabled;

        public void Play()
        {
            WorldLoop.Hook();
            m_time = 0f;
            m_playing = clip != null;
        }

        public void Stop()
        {
            m_playing = false;
            m_time = 0f;
        }

        internal void Tick(float unscaledDeltaTime)
        {
            if (!m_playing || !isActiveAndEnabled)
            {
                return;
            }
            m_time += unscaledDeltaTime * Mathf.Abs(pitch);
            float length = clip != null ? clip.length : 0f;
            if (m_time >= length)
            {
                if (loop && length > 0f)
                {
                    m_time %= length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
