using System;
using UnityEngine;
using UnityEngine.Audio;

namespace Audio
{
    /// <summary>
    /// What an AudioEmitter plays: the clip, its mixer group, volume and a random pitch range.
    /// </summary>
    [Serializable]
    public class AudioConfig
    {
        public AudioClip Clip;
        public AudioMixerGroup MixerGroup;
        [Range(0f, 1f)] public float Volume = 1f;
        public float PitchMin = 1f;
        public float PitchMax = 1f;
    }
}
