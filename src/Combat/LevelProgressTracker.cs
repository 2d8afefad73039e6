/*
 * Measures level progress as the share of enemy health still alive across a set of named spawn
 * scenarios, and separately reports when every tracked scenario has finished. Track sums each
 * enemy's HP over the scenarios' steps through the enemy config, and RegisterEnemy hooks each
 * spawned enemy's death so that its max health is subtracted. Scenario completions come from the
 * spawner director's event, which Initialize subscribes to, so Initialize needs the director to
 * exist first. Two independent signals result: all enemies defeated when HP reaches zero, and all
 * waves completed when every tracked name has been reported.
 */
using System;
using System.Collections.Generic;
using EnemyIsYou.Enemy;
using UnityEngine;

namespace Combat
{
    public class LevelProgressTracker : MonoBehaviour
    {
        public static LevelProgressTracker Instance { get; private set; }
        
        [SerializeField] private EnemyConfig enemyConfig;
        
        private int totalHP;
        private int currentHP;

        private int completedScenarios;
        private List<string> trackedScenarios = new List<string>(8);
        
        public event Action<float> OnProgressChanged;
        public event Action OnAllEnemiesDefeated;
        public event Action OnAllWavesCompleted;
        
        /// <summary>
        /// Before Track runs, both HP values are zero, so this also reads true.
        /// </summary>
        public bool IsComplete => currentHP <= 0;
        
        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        public void Initialize()
        {
            SpawnerDirector.Instance.OnScenarioCompleted += OnScenarioCompleted;
        }

        /// <summary>
        /// Names are appended to the tracked list, but the HP total is rebuilt only from the names
        /// in this call. Example: one scenario with a 30 HP enemy and a 20 HP enemy gives totalHP
        /// 50 and a first progress report of 1.
        /// </summary>
        public void Track(params string[] scenarioNames)
        {
            trackedScenarios.AddRange(scenarioNames);
            completedScenarios = 0;
            totalHP = 0;
            
            foreach (var name in scenarioNames)
            {
                var scenario = SpawnerDirector.Instance.GetScenario(name);
                foreach (var step in scenario.steps)
                    foreach (var enemyType in step.enemies)
                        totalHP += enemyConfig.GetHP(enemyType);
            }
            
            currentHP = totalHP;
            if (totalHP > 0)
                OnProgressChanged?.Invoke(1f);
            Debug.Log($"[LevelProgressTracker] Initialized: totalHP={totalHP}");
        }

        private void OnScenarioCompleted(string scenarioName)
        {
            // Completions of untracked scenarios are ignored. Because the count is compared with
            // the number of tracked names, a name listed twice needs two completions.
            if (!trackedScenarios.Contains(scenarioName))
                return;
            
            completedScenarios++;
            
            if (completedScenarios >= trackedScenarios.Count)
            {
                completedScenarios = 0;
                trackedScenarios.Clear();
                OnAllWavesCompleted?.Invoke();
                Debug.Log("[LevelProgressTracker] All waves completed!");
            }
        }
        
        public void RegisterEnemy(EnemyHealth health)
        {
            // The lambda captures the component, so MaxHealth is read when the enemy dies, not
            // when it is registered.
            health.OnDeath += () => OnEnemyDied(health.MaxHealth);
        }
        
        private void OnEnemyDied(int hp)
        {
            currentHP -= hp;
            // Progress falls from 1 toward 0. For example, a 20 HP death out of 50 leaves 30,
            // giving 30/50 = 0.6.
            float progress = (float)currentHP / totalHP;
            OnProgressChanged?.Invoke(progress);
            
            if (currentHP <= 0)
            {
                OnAllEnemiesDefeated?.Invoke();
                Debug.Log("[LevelProgressTracker] All enemies defeated!");
            }
        }
        
        private void OnDestroy()
        {
            if (SpawnerDirector.Instance != null)
                SpawnerDirector.Instance.OnScenarioCompleted -= OnScenarioCompleted;
            
            if (Instance == this)
                Instance = null;
        }
    }
}
