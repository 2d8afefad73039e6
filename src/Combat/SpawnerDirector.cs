/*
 * Runs named spawn scenarios found in the scene one at a time, since starting a scenario cancels
 * the previous run. Each run lowers the scenario's gate, walks its steps with their delays, and
 * spawns enemies in formation at each step's spawn point. With squads on, it also sends the
 * enemies marching to the step's rally point through the squad director. Gates are
 * reference-counted, so overlapping runs lower and raise a shared gate only once. When squads must
 * wait for an explicit release, arrivals are counted down until a completion source resolves,
 * which callers await through a SquadHandle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Enemy;
using Movement;
using Systems;
using UnityEngine;

namespace Combat
{
    public class SpawnerDirector : MonoBehaviour
    {
        public static SpawnerDirector Instance { get; private set; }

        [SerializeField] private CharacterSpawner spawner;
        [SerializeField] private SquadDirector squadDirector;
        
        private Dictionary<string, SpawnScenario> scenarios;
        private CancellationTokenSource cts;
        
        /// <summary>
        /// The number of rally-point steps in the current manual-release run whose squads have not
        /// yet arrived; OnSquadArrived counts it down.
        /// </summary>
        private int pendingArrivals;
        /// <summary>
        /// Resolved when all squads arrive, on a stop, or on an error. Each manual-release start
        /// replaces it, and TrySetResult makes repeated resolution harmless.
        /// </summary>
        private UniTaskCompletionSource releaseSignal;
        
        /// <summary>
        /// How many runs currently hold each gate lowered.
        /// </summary>
        private readonly Dictionary<LevelGate, int> _gateRefCount = new();
        
        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            
            Instance = this;
            scenarios = new Dictionary<string, SpawnScenario>();
            // The director persists across scene loads, while the scenario map is filled only
            // once, in Start.
            DontDestroyOnLoad(gameObject);
        }

        private void Start()
        {
            var found = FindObjectsByType<SpawnScenario>(FindObjectsSortMode.None);
            foreach (var s in found)
            {
                // Unnamed scenarios are skipped, and the first scenario found with a given name
                // keeps it.
                if (!string.IsNullOrEmpty(s.Name) && !scenarios.ContainsKey(s.Name))
                    scenarios[s.Name] = s;
            }
        }

        public void SetPlayer(Transform transform)
        {
            spawner.SetPlayer(transform);
        }
        
        /// <summary>
        /// Returns a handle only when squads are used, automatic release is off, and at least one
        /// step has a rally point; otherwise the run is fired and forgotten and the method returns
        /// null. Example: useSquads true, autoRelease false, and 3 steps of which 2 have rally
        /// points means the handle's wait completes after 2 arrivals.
        /// </summary>
        public SquadHandle StartScenario(string name, bool useSquads = false, bool autoRelease = true)
        {
            if (!scenarios.TryGetValue(name, out var scenario))
            {
                Debug.LogError($"[SpawnerDirector] Scenario '{name}' not found.");
                return null;
            }

            // Stopping first also resolves any earlier release signal, so anything awaiting a
            // previous handle is freed.
            StopScenario();
            cts = new CancellationTokenSource();
            
            // Only this combination needs counted arrivals; with autoRelease on, the squad
            // director hands the units back by itself.
            bool needsRelease = useSquads && !autoRelease;
            if (!needsRelease)
            {
                RunScenario(scenario, cts.Token, useSquads).Forget();
                return null;
            }
            
            int arrivalCount = 0;
            foreach (var step in scenario.steps)
                if (step.rallyPoint != null) arrivalCount++;

            // With no rally points nothing would ever count down, so the run starts without a
            // release signal.
            if (arrivalCount == 0)
            {
                RunScenario(scenario, cts.Token, useSquads).Forget();
                return null;
            }
            
            pendingArrivals = arrivalCount;
            releaseSignal = new UniTaskCompletionSource();
            
            RunScenario(scenario, cts.Token, useSquads, false).Forget();
            return new SquadHandle(squadDirector, releaseSignal);
        }
        
        /// <summary>
        /// An awaitable form of StartScenario. It is cancelled by either the caller's token or this
        /// object's destruction, and it returns no handle. In manual-release mode the signal
        /// therefore resolves only through arrivals, a stop, or an error.
        /// </summary>
        public async UniTask RunScenarioAsync(string name, CancellationToken cancellationToken, bool useSquads = false, bool autoRelease = true)
        {
            if (!scenarios.TryGetValue(name, out var scenario))
            {
                Debug.LogError($"[SpawnerDirector] Scenario '{name}' not found.");
                return;
            }

            StopScenario();
            cts = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken, destroyCancellationToken);

            bool needsRelease = useSquads && !autoRelease;
            if (!needsRelease)
            {
                await RunScenario(scenario, cts.Token, useSquads);
                return;
            }

            int arrivalCount = 0;
            foreach (var step in scenario.steps)
                if (step.rallyPoint != null) arrivalCount++;

            if (arrivalCount == 0)
            {
                await RunScenario(scenario, cts.Token, useSquads);
                return;
            }
            
            pendingArrivals = arrivalCount;
            releaseSignal = new UniTaskCompletionSource();
            await RunScenario(scenario, cts.Token, useSquads, false);
        }
        
        public event Action<string> OnScenarioCompleted;

        /// <summary>
        /// The indexer throws for an unknown name; TryGetScenario is the non-throwing form.
        /// </summary>
        public SpawnScenario GetScenario(string name) => scenarios[name];
        public bool TryGetScenario(string name, out SpawnScenario scenario) => scenarios.TryGetValue(name, out scenario);
        
        public void StopAll()
        {
            StopScenario();
            if (squadDirector != null)
                squadDirector.StopAll();
        }
        
        /// <summary>
        /// With nothing running, this only resolves any leftover release signal.
        /// </summary>
        public void StopScenario()
        {
            if (cts != null)
            {
                cts.Cancel();
                cts.Dispose();
                cts = null;
            }
            
            releaseSignal?.TrySetResult();
        }

        /// <summary>
        /// The gate stays lowered for the whole run, and is let go however the run ends.
        /// </summary>
        private async UniTask RunScenario(SpawnScenario scenario, CancellationToken token, bool useSquads = false, bool autoRelease = true)
        {
            Debug.Log($"[SpawnerDirector] Scenario started: {scenario.Name}");
            // The gate is lowered before the first step, so it is held through delays as well as
            // spawns. Each exit path below closes it once, keeping the reference count balanced.
            OpenGate(scenario.gate);
            
            try
            {
                do
                {
                    foreach (var step in scenario.steps)
                    {
                        token.ThrowIfCancellationRequested();

                        if (step.delayBefore > 0)
                            await UniTask.Delay(TimeSpan.FromSeconds(step.delayBefore), cancellationToken: token);
                        
                        token.ThrowIfCancellationRequested();

                        // A step with no enemies only waits its delayBefore, and its delayAfter is
                        // skipped as well.
                        if (step.enemies.Length > 0)
                        {
                            // The returned units are passed straight to MarchAll when squads are
                            // on. Every step with enemies needs a spawn point, whether or not
                            // squads are used.
                            var centers = spawner.SpawnInFormation(
                                step.enemies, 
                                step.formation,
                                step.spawnPoint.transform.position, 
                                step.size);

                            if (useSquads)
                            {
                                // Thrown only after enemies have spawned. The general catch closes
                                // the gate and resolves the release signal; the completion event
                                // does not fire.
                                if (step.rallyPoint == null)
                                    throw new InvalidOperationException(
                                        $"[SpawnerDirector] Step in '{scenario.Name}' has no rallyPoint");
                                
                                // With manual release, each arrival calls OnSquadArrived. With
                                // automatic release no callback is passed, because nothing is
                                // being counted.
                                squadDirector.MarchAll(
                                    centers, 
                                    step.rallyPoint.transform.position, 
                                    spawner.PlayerTarget,
                                    onArrived: autoRelease ? null : new Action(OnSquadArrived),
                                    autoRelease: autoRelease);
                            }

                            if (step.delayAfter > 0)
                                await UniTask.Delay(TimeSpan.FromSeconds(step.delayAfter), cancellationToken: token);
                        }
                    }

                    // A loop waits a frame after each pass, so steps without delays do not spawn
                    // without end in one frame.
                    if (scenario.loop)
                        await UniTask.Yield(token);
                } while (scenario.loop && !token.IsCancellationRequested);

                // A looping run normally leaves through cancellation, which goes to the catch
                // below, so the completion event here comes from runs that end on their own.
                Debug.Log($"[SpawnerDirector] Scenario completed: {scenario.Name}");
                CloseGate(scenario.gate);
                OnScenarioCompleted?.Invoke(scenario.Name);
            }
            catch (OperationCanceledException)
            {
                // A stopped run closes its gate but raises no completion event, so the progress
                // tracker does not count it as finished.
                Debug.Log($"[SpawnerDirector] Scenario stopped: {scenario.Name}");
                CloseGate(scenario.gate);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                CloseGate(scenario.gate);
                releaseSignal?.TrySetResult();
            }
        }

        /// <summary>
        /// The first holder lowers the gate; later holders only raise the count. Example: two
        /// overlapping runs sharing one gate give a count of 2 and a single Lower call.
        /// </summary>
        private void OpenGate(LevelGate gate)
        {
            if (gate == null) return;

            if (_gateRefCount.TryGetValue(gate, out int count))
            {
                _gateRefCount[gate] = count + 1;
                return;          // гейт уже поднят — не вызываем Lower() повторно
            }

            _gateRefCount[gate] = 1;
            gate.Lower();
        }
        
        /// <summary>
        /// The last holder removes the entry and raises the gate. A gate with no entry at all is
        /// still raised.
        /// </summary>
        private void CloseGate(LevelGate gate)
        {
            if (gate == null) return;

            if (_gateRefCount.TryGetValue(gate, out int count) && count > 1)
            {
                _gateRefCount[gate] = count - 1;
                return;         // ещё есть живые сценарии — не закрываем
            }

            _gateRefCount.Remove(gate);
            gate.Raise();
        }

        /// <summary>
        /// Pre-decrement: with 2 pending, the first arrival leaves 1 and the second reaches 0 and
        /// resolves the signal. Any extra arrivals only call TrySetResult again.
        /// </summary>
        private void OnSquadArrived()
        {
            if (--pendingArrivals <= 0)
            {
                releaseSignal?.TrySetResult();
            }
        }

        /// <summary>
        /// Raises every gate still held when the director is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance == this)
            {
                StopScenario();
                foreach (var kvp in _gateRefCount)
                    if (kvp.Key != null)
                        kvp.Key.Raise();
                _gateRefCount.Clear();
                Instance = null;
            }
        }
    }
}
