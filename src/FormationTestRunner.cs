/*
 * Runs three spawner scenarios one after another as a visual check. After a one-second real-time
 * wait it starts each scenario by name on SpawnerDirector, waits three seconds, and then destroys
 * every enemy before the next one. Destroying this object cancels the shared token, which ends the
 * sequence through the caught OperationCanceledException.
 */
using Combat;
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

public class FormationTestRunner : MonoBehaviour
{
    private CancellationTokenSource cts;

    /// <summary>
    /// The first wait uses destroyCancellationToken because cts does not exist yet at that point.
    /// </summary>
    private async UniTaskVoid Start()
    {
        // Ждём пока всё загрузится
        await UniTask.Delay(System.TimeSpan.FromSeconds(1f), DelayType.Realtime,
            cancellationToken: destroyCancellationToken);

        cts = new CancellationTokenSource();
        var token = cts.Token;

        try
        {
            await RunSquare(token);
            await RunCircle(token);
            await RunTriangle(token);

            Debug.Log("[FormationTestRunner] All formation tests complete!");
        }
        catch (System.OperationCanceledException)
        {
            Debug.Log("[FormationTestRunner] Tests cancelled.");
        }
    }

    private async UniTask RunSquare(CancellationToken token)
    {
        var director = SpawnerDirector.Instance;
        // When no director exists, the step is skipped without clearing enemies, and the next step
        // runs at once.
        if (director == null) return;

        Debug.Log("[FormationTestRunner] Testing Square formation...");
        director.StartScenario("SQ_Test");

        // This uses UniTask's default delay type, unlike the real-time wait in Start, so a changed
        // Time.timeScale stretches or shrinks it.
        await UniTask.Delay(System.TimeSpan.FromSeconds(3f), cancellationToken: token);

        ClearEnemies();
    }

    private async UniTask RunCircle(CancellationToken token)
    {
        var director = SpawnerDirector.Instance;
        if (director == null) return;

        Debug.Log("[FormationTestRunner] Testing Circle formation...");
        director.StartScenario("CR_Test");

        await UniTask.Delay(System.TimeSpan.FromSeconds(3f), cancellationToken: token);

        ClearEnemies();
    }

    private async UniTask RunTriangle(CancellationToken token)
    {
        var director = SpawnerDirector.Instance;
        if (director == null) return;

        Debug.Log("[FormationTestRunner] Testing Triangle formation...");
        director.StartScenario("TR_Test");

        await UniTask.Delay(System.TimeSpan.FromSeconds(3f), cancellationToken: token);

        ClearEnemies();
    }

    /// <summary>
    /// Nothing is kept per test, so every enemy in the scene is removed.
    /// </summary>
    private void ClearEnemies()
    {
        // Destroys the whole GameObject of each EnemyHealth; Unity applies Destroy at the end of
        // the frame.
        foreach (var enemy in FindObjectsByType<EnemyIsYou.Enemy.EnemyHealth>(FindObjectsSortMode.None))
            Destroy(enemy.gameObject);
    }

    private void OnDestroy()
    {
        // Cancel makes any pending delay throw, which Start catches and logs.
        cts?.Cancel();
        cts?.Dispose();
    }
}
