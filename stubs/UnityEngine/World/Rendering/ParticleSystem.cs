// Stand-in for UnityEngine.ParticleSystem: plays for main.duration seconds of scaled time; no particles.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private float m_duration = 5f;
        private bool m_playing;
        private float m_time;

        /// <summary>A view onto the system's main settings, like Unity's MainModule.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system)
            {
                m_system = system;
            }

            public float duration
            {
                get => m_system.m_duration;
                set => m_system.m_duration = Mathf.Max(0.05f, value);
            }
        }

        public MainModule main => new MainModule(this);

        public bool isPlaying => m_playing && gameObject.activeInHierarchy;

        public void Play()
        {
            WorldLoop.Hook();
            if (!isPlaying)
            {
                m_playing = true;
                m_time = 0f;
            }
        }

        internal void Tick(float dt)
        {
            if (!m_playing || !gameObject.activeInHierarchy)
            {
                return;
            }
            m_time += dt;
            // Playback always stops once duration has passed. A Unity system loops by default and
            // keeps playing until it is stopped.
            if (m_time >= m_duration)
            {
                m_playing = false;
            }
        }
    }
}
