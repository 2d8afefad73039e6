// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup: named groups and stored float parameters.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>
    /// The host makes one with <c>AudioMixer.Create("Main", "Master", "Master/Music", "Master/SFX")</c>
    /// (Unity loads mixers as assets). SetFloat stores any named parameter and GetFloat reads it back.
    /// </summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

        private AudioMixer()
        {
        }

        /// <summary>Host: a mixer with groups given by path ("Master/Music"); a group's name is its last part.</summary>
        public static AudioMixer Create(string name, params string[] groupPaths)
        {
            var mixer = new AudioMixer { name = name };
            foreach (string path in groupPaths)
            {
                int slash = path.LastIndexOf('/');
                mixer.m_groups.Add(new AudioMixerGroup(path.Substring(slash + 1), path));
            }
            return mixer;
        }

        public bool SetFloat(string name, float value)
        {
            m_floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => m_floats.TryGetValue(name, out value);

        /// <summary>The groups whose path contains subPath.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            m_groups.FindAll(g => g.m_path.Contains(subPath ?? string.Empty)).ToArray();
    }

    public class AudioMixerGroup : Object
    {
        internal readonly string m_path;

        internal AudioMixerGroup(string name, string path)
        {
            this.name = name;
            m_path = path;
        }
    }
}
