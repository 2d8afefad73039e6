using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Audio
{
    /// <summary>
    /// Pooled sound player that applies one config per play and hands itself back to the pool when
    /// done or stopped.
    /// </summary>
    public class AudioEmitter : MonoBehaviour
    {
        [SerializeField] private AudioSource source;
        
        private Action<AudioEmitter> onRelease;
        private AudioConfig config;
        private bool isReleased;
        private int playCount;
        
        public bool IsPlaying { get; private set; }
        public float CurrentVolume => source.volume;
        
        public void Setup(AudioConfig config, Action<AudioEmitter> onRelease)
        {
            this.config = config;
            this.onRelease = onRelease;
            // Clearing the released flag on each Setup is what lets a pooled emitter be stopped
            // and released again.
            isReleased = false;
        }
        
        public void Play(Vector3? position = null)
        {
            if (position.HasValue)
                transform.position = position.Value;

            source.clip = config.Clip;
            source.outputAudioMixerGroup = config.MixerGroup;
            source.volume = config.Volume;
            
            // An empty or inverted pitch range uses PitchMin exactly rather than a random value.
            if (config.PitchMax > config.PitchMin)
                source.pitch = UnityEngine.Random.Range(config.PitchMin, config.PitchMax);
            else
                source.pitch = config.PitchMin;

            IsPlaying = true;
            source.Play();
            
            WaitForEnd(++playCount).Forget();
        }

        public void Stop()
        {
            // Guard keeps a manual Stop and the end timer from both returning the emitter to the
            // pool.
            if (isReleased) return;

            IsPlaying = false;
            source.Stop();
            Release();
        }

        private async UniTaskVoid WaitForEnd(int play)
        {
            // Real time is used so the wait matches clip length even with time scale changed, such
            // as during hit stop; the pitch scales how long the clip plays.
            await UniTask.Delay(TimeSpan.FromSeconds(source.clip.length / source.pitch), DelayType.Realtime, PlayerLoopTiming.Update, default, cancelImmediately: true);
            
            // A manual stop clears IsPlaying first, and a later play counts up, so the timer of a
            // stopped play does nothing.
            if (IsPlaying && play == playCount)
                Stop();
        }
        
        private void Release()
        {
            isReleased = true;
            onRelease?.Invoke(this);
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, filling in the
        /// sibling AudioSource.
        /// </summary>
        private void Reset()
        {
            source = GetComponent<AudioSource>();
        }
    }
}
