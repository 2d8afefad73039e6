/*
 * Plays a timed list of entries, each activating a group of Activables once its delay since the
 * previous step has passed, with optional looping. Play restarts from the first entry. Stop
 * deactivates every Activable in every entry, and Completed fires when a non-looping run ends on
 * its own.
 */
using UnityEngine;

namespace Traps
{
    /// <summary>
    /// Сценарий для отдельной ловушки: набор таймингов и вызываемых активаций.
    /// </summary>
    public class TrapScenario : MonoBehaviour
    {
        [SerializeField] private TrapScenarioEntry[] _entries;
        [SerializeField] private bool _loop;
        /// <summary>
        /// When set, Play and Stop still change IsPlaying and Stop still deactivates, but Update
        /// never activates anything.
        /// </summary>
        [SerializeField] private bool _fake;

        private int _currentIndex;
        private float _timer;
        private bool _isPlaying;

        public event System.Action Completed;

        public bool IsPlaying => _isPlaying;

        public void Play()
        {
            Stop();
            _currentIndex = 0;
            _timer = 0f;
            _isPlaying = true;
        }

        public void Stop()
        {
            if (!_isPlaying) return;
            _isPlaying = false;
            DeactivateAll();
        }

        private void Update()
        {
            if (!_isPlaying || _fake) return;

            _timer += Time.deltaTime;

            // Times are delays since the previous activation: times 1, 2 and 0.5 activate at 1, 3
            // and 3.5 s. At most one entry fires per frame.
            if (_timer >= _entries[_currentIndex].Time)
            {
                ActivateEntry(_currentIndex);
                _currentIndex++;

                if (_currentIndex >= _entries.Length)
                {
                    if (_loop)
                    {
                        // On loop, the first entry's delay counts from the last entry's
                        // activation.
                        _currentIndex = 0;
                        _timer = 0f;
                    }
                    else
                    {
                        // Ending normally calls no Deactivate.
                        _isPlaying = false;
                        Completed?.Invoke();
                    }
                }
                else
                {
                    _timer = 0f;
                }
            }
        }

        private void ActivateEntry(int index)
        {
            var entry = _entries[index];
            for (int i = 0; i < entry.Activables.Length; i++)
            {
                if (entry.Activables[i] != null)
                {
                    entry.Activables[i].Activate();
                }
            }
        }

        /// <summary>
        /// Деактивирует все ловушки без условий.
        /// </summary>
        private void DeactivateAll()
        {
            for (int e = 0; e < _entries.Length; e++)
            {
                var entry = _entries[e];

                for (int i = 0; i < entry.Activables.Length; i++)
                {
                    // Empty slots are skipped, as in ActivateEntry.
                    if (entry.Activables[i] != null)
                    {
                        entry.Activables[i].Deactivate();
                    }
                }
            }
        }
    }
}
