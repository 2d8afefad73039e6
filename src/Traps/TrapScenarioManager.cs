/*
 * Keeps one instance that, in Awake, maps every TrapScenario in the scene, inactive ones included,
 * by GameObject name. Play and Stop forward to the scenario with that name or log a warning.
 * Scenarios created after Awake are never in the map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Traps
{
    /// <summary>
    /// Starts and stops the scene's TrapScenarios by their GameObject name.
    /// </summary>
    public class TrapScenarioManager : MonoBehaviour
    {
        public static TrapScenarioManager Instance { get; private set; }

        private Dictionary<string, TrapScenario> _scenarios;

        private void Awake()
        {
            // A later manager destroys its whole GameObject, including any other components on it,
            // and builds no map.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            var found = FindObjectsByType<TrapScenario>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            _scenarios = new Dictionary<string, TrapScenario>(found.Length);
            foreach (var scenario in found)
            {
                // The first scenario found keeps the name; with FindObjectsSortMode.None, which of
                // two same-named scenarios that is has no set order.
                if (!_scenarios.TryAdd(scenario.name, scenario))
                    Debug.LogWarning($"[TrapScenarioManager] Duplicate trap scenario name: {scenario.name}", this);
            }
        }

        private void OnDestroy()
        {
            // A destroyed duplicate leaves the registered instance in place.
            if (Instance == this)
                Instance = null;
        }

        public void Play(string name)
        {
            if (_scenarios.TryGetValue(name, out var scenario))
                scenario.Play();
            else
                Debug.LogWarning($"[TrapScenarioManager] No trap scenario named '{name}'");
        }

        public void Stop(string name)
        {
            if (_scenarios.TryGetValue(name, out var scenario))
                scenario.Stop();
            else
                Debug.LogWarning($"[TrapScenarioManager] No trap scenario named '{name}'");
        }

        public void StopAll()
        {
            // A scenario destroyed after Awake stays in the map; Unity's null check skips it here.
            foreach (var scenario in _scenarios.Values)
            {
                if (scenario != null)
                    scenario.Stop();
            }
        }
    }
}
