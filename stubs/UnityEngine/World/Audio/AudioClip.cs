// Stand-in for UnityEngine.AudioClip: a named, silent clip with a length.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        /// <summary>Seconds: samples / frequency.</summary>
        public float length { get; private set; }

        /// <summary>A blank clip (the host's placeholder for art it does not have), as Unity's AudioClip.Create.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }
}
