// The rules the jobs rest on that need the engine: progress, hit stop, shake, dialogue,
// trap timing, turret count, enemy death and the stun of the movement controller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CameraManagement;
using CameraShake;
using Combat;
using Cysharp.Threading.Tasks;
using Enemy;
using EnemyIsYou;
using EnemyIsYou.Dialogue;
using EnemyIsYou.Enemy;
using EnemyIsYou.Scenarios;
using Assets._EnemyIsYou.Scripts.Scenarios.Implementation;
using Host;
using Selvero.TurretSystem;
using Traps;
using Turret;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// These facts check gameplay rules that need the engine to run: timers, singletons, physics
    /// and the scene.
    /// </summary>
    public class WorldRuleTests : GameFixture
    {
        /// <summary>
        /// Counts activations and deactivations so a fact can check when the trap scenario fired
        /// each target.
        /// </summary>
        private sealed class Counter : Activable
        {
            public int On, Off;
            protected override void OnActivate() => On++;
            protected override void OnDeactivate() => Off++;
        }

        /// <summary>
        /// Boots the default scene and waits up to 3 s for both the bootstrap and the spawner
        /// singletons, then gives one more 0.1 s for their setup.
        /// </summary>
        private void GameScene()
        {
            Start();
            Assert.True(WaitUntil(() => GameBootstrap.Instance != null && SpawnerDirector.Instance != null, 3f));
            Run("wait 0.1");
        }

        [Fact]
        public void TrapScenario_EntriesTimedFromThePrevious_LoopsAndStopDeactivates()
        {
            var a = new GameObject("a").AddComponent<Counter>();
            var b = new GameObject("b").AddComponent<Counter>();
            var scenario = new GameObject("s").AddComponent<TrapScenario>();
            Wire.Fill(scenario, "_loop", true, "_entries", new[]
            {
                new TrapScenarioEntry { Time = 0.5f, Activables = new Activable[] { a } },
                new TrapScenarioEntry { Time = 1f, Activables = new Activable[] { b } },
            });
            scenario.Play();
            Run("wait 0.4");
            Assert.Equal(0, a.On);
            Run("wait 0.2");
            // At 0.6 s a has fired once and b not yet.
            Assert.Equal((1, 0), (a.On, b.On));
            Run("wait 0.8");
            Assert.Equal(0, b.On);
            Run("wait 0.3");
            // b first fires between 1.4 s and 1.7 s, which fits 0.5 + 1.
            Assert.Equal((1, 1), (a.On, b.On));
            Run("wait 0.5");
            // At 2.2 s a has fired a second time: the loop starts over 0.5 s after b.
            Assert.Equal(2, a.On);

            scenario.Stop();
            Assert.False(scenario.IsPlaying);
            // Stop deactivates each entry's target once, and no further activations happen.
            Assert.Equal((1, 1), (a.Off, b.Off));
            Run("wait 2");
            Assert.Equal(2, a.On);

            int completed = 0;
            scenario.Completed += () => completed++;
            Wire.Fill(scenario, "_loop", false);
            scenario.Play();
            Run("wait 2");
            // Without looping, one run gives a its third and b its second activation, then
            // Completed fires once and play ends.
            Assert.Equal((1, 3, 2), (completed, a.On, b.On));
            Assert.False(scenario.IsPlaying);

            Wire.Fill(scenario, "_fake", true);
            scenario.Play();
            Run("wait 2");
            Assert.True(scenario.IsPlaying);
            // With _fake set, Play keeps IsPlaying true for two seconds, but a is not activated
            // again.
            Assert.Equal(3, a.On);

            // An empty slot in an entry is skipped; the rest of the entry still fires.
            Wire.Fill(scenario, "_fake", false, "_entries", new[]
            {
                new TrapScenarioEntry { Time = 0.1f, Activables = new Activable[] { null, b } },
            });
            scenario.Play();
            Run("wait 0.2");
            Assert.Equal(3, b.On);
            // The null slot is passed over; b gets its third activation, and the single entry ends
            // play.
            Assert.False(scenario.IsPlaying);
        }

        [Fact]
        public void LevelProgressTracker_ProgressFallsByDeadEnemiesHealth_WavesCompleteOnce()
        {
            GameScene();
            var tracker = LevelProgressTracker.Instance;
            var progress = new List<float>();
            int defeated = 0, waves = 0;
            tracker.OnProgressChanged += progress.Add;
            tracker.OnAllEnemiesDefeated += () => defeated++;
            tracker.OnAllWavesCompleted += () => waves++;
            tracker.Track("lvl1_w1");
            // Track reports full progress, 1, at once, before anything spawns.
            Assert.Equal(new[] { 1f }, progress);
            Assert.False(tracker.IsComplete);

            SpawnerDirector.Instance.StartScenario("lvl1_w1");
            Run("wait 0.5");
            var enemies = All<EnemyHealth>().ToList();
            Assert.Equal(4, enemies.Count);
            enemies[0].Kill();
            // With four enemies, the first kill takes progress from 1 to 0.75.
            Assert.Equal(0.75f, progress.Last(), 3);
            // By the first kill, the waves-completed event has fired once, while IsComplete still
            // waits for the rest.
            Assert.Equal(1, waves);
            // This kills enemies[0] again too; the defeated event still fires only once.
            enemies.ForEach(e => e.Kill());
            Assert.True(tracker.IsComplete);
            Assert.Equal(0f, progress.Last(), 3);
            Assert.Equal(1, defeated);
        }

        [Fact]
        public void HitStop_TiersByDamage_LowerTierWaitsForHigherWindow_QueuedDamageReplays()
        {
            Start(SceneBuilder.Sandbox);
            Run("wait 0.1");
            var stop = HitStopSystem.Instance;
            // The tiers are read from the private field so the thresholds and windows come from
            // the scene's own settings.
            var tiers = (HitStopTier[])Wire.Get(stop, "tiers");
            int top = tiers.Length - 1;
            // The wait is the longest accumulation window plus 0.1 s, enough for any pending stop
            // to start.
            float window = tiers.Max(t => t.accumulationWindow) + 0.1f;
            int Active() => (int)Wire.Get(stop, "activeTierIndex");
            // The invariant culture keeps a "." decimal separator in the wait command on any
            // system locale.
            string Wait(float s) => Run("wait " + s.ToString(System.Globalization.CultureInfo.InvariantCulture));

            stop.ReportDamage((int)tiers[0].damageThreshold - 1);
            Wait(window);
            // One below the lowest threshold, no tier starts and time stays at 1.
            Assert.Equal((-1, 1f), (Active(), Time.timeScale));

            stop.ReportDamage((int)tiers[0].damageThreshold);
            Run("wait 0.05");
            // Damage at the lowest threshold does not stop time at once. The tier starts only
            // after its accumulation window.
            Assert.Equal(-1, Active());
            Assert.True(WaitUntil(() => Active() == 0, window, 1f / 60f));
            Run("wait 0.05");
            Assert.True(Time.timeScale < 1f);
            Assert.True(WaitUntil(() => Active() == -1, 2f));
            // That stop ends within 2 s with no tier active and time back at 1.
            Assert.Equal(1f, Time.timeScale);

            stop.ReportDamage((int)tiers[top].damageThreshold);
            // Top-tier damage activates the top tier at once, with no window to wait.
            Assert.Equal(top, Active());
            stop.ReportDamage((int)tiers[top].damageThreshold);
            Assert.True(WaitUntil(() => Active() != top, 3f, 1f / 60f));
            // A second report made during the top stop is replayed when the stop ends, and the
            // next active tier is top - 1.
            Assert.Equal(top - 1, Active());
        }

        [Fact]
        public void CameraShake_ScaledStackedCapped_DecaysLinearly_DropsShakesTooClose()
        {
            GameScene();
            var shake = CameraShakeController.Instance;
            var noise = CameraManager.Instance.ActiveNoise;
            shake.Shake(0.4f, 1f);
            shake.Shake(0.4f, 1f);
            // The second identical shake comes too close to the first and is dropped, so gain is
            // 0.4, not 0.8.
            Assert.Equal(0.4f, noise.AmplitudeGain, 3);
            Run("wait 0.5");
            // Linear decay: halfway through the 1 s shake, 0.4 has fallen to about 0.2.
            Assert.Equal(0.2f, noise.AmplitudeGain, 1);
            shake.Shake(5f, 0.2f);
            // The 5 stacks on the remaining 0.2 and is capped at 1.
            Assert.Equal(1f, noise.AmplitudeGain, 3);
            Run("wait 0.25");
            Assert.True(noise.AmplitudeGain > 0f && noise.AmplitudeGain < 0.6f);
            Run("wait 0.3");
            // At 1.05 s both shakes are over, and gain is exactly 0.
            Assert.Equal(0f, noise.AmplitudeGain);
        }

        [Fact]
        public void DialogueRunner_RefusesEmptyUnknownAndParallel_CancelClosesBox()
        {
            Start();
            Run("wait 0.2");
            var graphs = ((FirstLevelScenar)ServiceLocator.Resolve<ScenarioList>().Scenarios[0]).DialogueGraphs;
            var runner = new DialogueRunner();
            // Faults come from awaiting the result: a null graph throws ArgumentNullException; an
            // empty name, an unknown name and an unknown id throw ArgumentException.
            Assert.Throws<ArgumentNullException>(() => runner.PlayAsync((Esper.FeelSpeak.Graph.DialogueGraph)null).GetAwaiter().GetResult());
            Assert.Throws<ArgumentException>(() => runner.PlayAsync("").GetAwaiter().GetResult());
            Assert.Throws<ArgumentException>(() => runner.PlayAsync("no such graph").GetAwaiter().GetResult());
            Assert.Throws<ArgumentException>(() => runner.PlayAsync(-42).GetAwaiter().GetResult());

            var cts = new CancellationTokenSource();
            UniTask playing = runner.PlayAsync(graphs[0], cts.Token);
            UniTask node = runner.WaitForNodeAsync(graphs[0].nodes[1].id, cts.Token);
            Assert.True(runner.IsRunning);
            // A second, separate runner is refused while this one plays, so the running state is
            // shared across instances.
            Assert.Throws<InvalidOperationException>(() => new DialogueRunner().PlayAsync(graphs[1]).GetAwaiter().GetResult());
            Assert.Equal(graphs[0].nodes[0].text, DialogueLine());

            cts.Cancel();
            Run("wait 0.05");
            // Cancelling faults both the play and the node wait with OperationCanceledException.
            Assert.Throws<OperationCanceledException>(() => playing.GetAwaiter().GetResult());
            Assert.Throws<OperationCanceledException>(() => node.GetAwaiter().GetResult());
            Assert.Null(DialogueLine());
            Assert.False(runner.IsRunning);
            runner.PlayAsync(graphs[1]).Forget();
            // After cancelling, the box is closed, IsRunning is false, and a new graph can start.
            Assert.Equal(graphs[1].nodes[0].text, DialogueLine());
        }

        [Fact]
        public void TurretSystem_CountsEachTurretOnce_UnregisterOfActiveLowersCount()
        {
            GameScene();
            var system = TurretSystem.Instance;
            var turrets = All<TurretController>().Take(2).ToArray();
            int zero = 0;
            system.AllTurretsDeactivated += () => zero++;
            turrets[0].Activate();
            turrets[1].Activate();
            // Activating an already active turret counts once, and deactivating an inactive one
            // does not lower the count.
            turrets[0].Activate();
            Assert.Equal(2, system.ActiveCount);
            turrets[0].Deactivate();
            turrets[0].Deactivate();
            Assert.Equal(1, system.ActiveCount);
            system.Unregister(turrets[1]);
            // Unregistering an active turret brings the count to 0 and raises
            // AllTurretsDeactivated once.
            Assert.Equal((0, 1), (system.ActiveCount, zero));
            turrets[1].Deactivate();
            turrets[1].Activate();
            // Once unregistered, the turret's own toggles change neither the count nor the event.
            Assert.Equal((0, 1), (system.ActiveCount, zero));
            system.Register(turrets[1]);
            turrets[1].Deactivate();
            turrets[1].Activate();
            // Registered again, the turret is counted as before: its Activate brings the count to
            // 1.
            Assert.Equal(1, system.ActiveCount);
        }

        [Fact]
        public void EnemyHealth_DiesAtZero_WholeBodyOnDeadLayer_KillOnDeadDoesNothing()
        {
            Start(SceneBuilder.Sandbox);
            Run("wait 1.2");
            var enemy = All<EnemyHealth>().First();
            int deaths = 0;
            enemy.OnDeath += () => deaths++;
            enemy.TakeDamage(new HitData(enemy.MaxHealth - 1, Vector3.forward, enemy.transform.position));
            // Damage of max - 1 leaves 1 health and raises no death.
            Assert.Equal((1, 0), (enemy.CurrentHealth, deaths));
            enemy.TakeDamage(new HitData(1, Vector3.forward, enemy.transform.position));
            Assert.Equal(1, deaths);
            int dead = LayerMask.NameToLayer("Dead");
            // The final point raises OnDeath once and moves every child transform, inactive ones
            // included, to "Dead".
            Assert.All(enemy.GetComponentsInChildren<Transform>(true), t => Assert.Equal(dead, t.gameObject.layer));
            enemy.Kill();
            // Kill on an enemy that is already dead raises no second death.
            Assert.Equal(1, deaths);
        }

        [Fact]
        public void MovementStun_PushStunsUntilTimeAndGround_LaunchStunsUntilRestored()
        {
            ContinueToLevel(1);
            SkipUntil("A second hall");
            var movement = Player.Movement;
            Vector3 from = Player.transform.position;
            Player.Push(new Vector3(6f, 0f, 0f), ForceMode.VelocityChange, 0.3f);
            Assert.True(movement.IsStunned);
            Run("wait 0.2");
            // At 0.2 s the 0.3 s stun is still running.
            Assert.True(movement.IsStunned);
            // The stun ends only after its time has passed and the player is grounded. The push
            // must have carried the player more than 0.5 in x.
            Assert.True(WaitUntil(() => !movement.IsStunned, 3f));
            Assert.True(Player.transform.position.x > from.x + 0.5f);

            movement.SetLaunchVelocity(Vector3.up * 2f);
            Run("wait 0.1");
            // 0.1 s after a 2 upward launch, gravity has taken vertical speed down to between 0.5
            // and 2.
            Assert.InRange(movement.VerticalVelocity, 0.5f, 2f);
            Run("wait 2");
            // A launch stun does not end with time or landing. It stays until RestoreControl.
            Assert.True(movement.IsStunned);
            movement.RestoreControl();
            Assert.False(movement.IsStunned);
            Run("press d", "wait 0.5", "release d");
            // Once control is restored, D moves the player more than 2 past the starting x.
            Assert.True(Player.transform.position.x > from.x + 2f);

            // The visual is optional: a stun without one still ends with the controller back on.
            Wire.Fill(movement, "visual", null);
            Player.Push(new Vector3(6f, 0f, 0f), ForceMode.VelocityChange, 0.3f);
            Assert.True(WaitUntil(() => !movement.IsStunned, 3f));
            Vector3 landed = Player.transform.position;
            Run("press a", "wait 0.5", "release a");
            // After the stun without a visual, A moves the player more than 1 to the left, so
            // input is back.
            Assert.True(Player.transform.position.x < landed.x - 1f);
        }
    }
}
