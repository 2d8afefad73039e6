/*
 * Drives a test level by hand. Start logs the tracker's progress events and starts the first named
 * scenario half a second later. Each later scenario starts when N is pressed. Waves spawn and are
 * held at their rally points, and M releases the held wave through its stored handle. K deals
 * heavy damage to every enemy found in the scene.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Combat;
using EnemyIsYou.Enemy;

public class TestLevelTracker : MonoBehaviour
{
    [SerializeField] private string[] scenarioNames;
    
    private int currentIndex;
    private SquadHandle pendingWave;

    void Start()
    {        
        if (LevelProgressTracker.Instance != null)
        {
            LevelProgressTracker.Instance.OnProgressChanged += p => Debug.Log($"[Test] HP remaining: {p:P}");
            LevelProgressTracker.Instance.OnAllEnemiesDefeated += () => Debug.Log("[Test] ALL ENEMIES DEFEATED!");
            LevelProgressTracker.Instance.OnAllWavesCompleted += () => Debug.Log("[Test] All waves done spawning!");
        }
        
        LevelProgressTracker.Instance.Initialize();
        Invoke(nameof(StartNext), 0.5f);
    }

    void StartNext()
    {
        // Setup progress tracking on first wave
        if (currentIndex == 0)
        {
            // The whole list of names is registered once, just before the first scenario starts.
            LevelProgressTracker.Instance.Track(scenarioNames);
        }
        
        // Once past the last name, pressing N does nothing.
        if (currentIndex < scenarioNames.Length)
        {
            string scenario = scenarioNames[currentIndex];
            Debug.Log($"[Test] Starting: {scenario}");
            
            // Squads march to their rally points and wait there, no auto-release
            pendingWave = SpawnerDirector.Instance.StartScenario(scenario, 
                useSquads: true, 
                autoRelease: false);
            
            currentIndex++;
            Debug.Log("[Test] Wave started, press M to release when ready");
        }
    }

    void Update()
    {
        // With no keyboard device, all shortcuts are skipped this frame.
        if (Keyboard.current == null) return;

        if (Keyboard.current.kKey.wasPressedThisFrame)
        {
            var enemies = FindObjectsByType<EnemyHealth>(FindObjectsSortMode.None);
            
            // One shared hit of 9999 damage is applied to each enemy.
            HitData hit = new HitData(9999, Vector3.zero, Vector3.zero, -1f, false, 0f);
            foreach (var enemy in enemies)
            {
                enemy.TakeDamage(hit);
            }
            
            Debug.Log($"[Test] Killed {enemies.Length} enemies via damage");
        }

        // N = Next wave
        if (Keyboard.current.nKey.wasPressedThisFrame)
        {
            StartNext();
        }

        // M = Release the held wave
        if (Keyboard.current.mKey.wasPressedThisFrame && pendingWave != null)
        {
            pendingWave.Release();
            // Before arrival nothing is released, so the handle stays for a later M.
            if (pendingWave.WaitArrival().GetAwaiter().IsCompleted)
                pendingWave = null;
            Debug.Log("[Test] Wave released");
        }
    }
}
