// Jobs 15-18 and 24-26: camera, hit stop, audio, HUD, dialogue runner, test harnesses, dead layer.
using System.Collections.Generic;
using System.Linq;
using Assets._EnemyIsYou.Scripts.Enemy;
using Audio;
using CameraManagement;
using Cysharp.Threading.Tasks;
using Enemy;
using Host;
using EnemyIsYou;
using EnemyIsYou.Dialogue;
using EnemyIsYou.Enemy;
using EnemyIsYou.Scenarios;
using Assets._EnemyIsYou.Scripts.Scenarios.Implementation;
using Player;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// These facts cover the camera, hit stop, audio, HUD, dialogue and sandbox scenes, played
    /// through the fixture's command host.
    /// </summary>
    public class SystemTests : GameFixture
    {
        /// <summary>
        /// Reads completion without awaiting, so a fact can check progress between commands.
        /// </summary>
        private static bool Done(UniTask task) => task.GetAwaiter().IsCompleted;

        /// <summary>
        /// Returns the clip names of every emitter playing now, so a fact can check which sounds
        /// are heard.
        /// </summary>
        private static IEnumerable<string> Sounds() =>
            All<AudioEmitter>().Where(e => e.IsPlaying).Select(e => e.GetComponent<AudioSource>().clip.name);

        /// <summary>
        /// Damage goes through the player's damage receiver, just as an enemy hit would, so hit
        /// reactions such as camera shake and the HUD run too.
        /// </summary>
        private static void HitPlayer(int damage) =>
            Player.GetComponent<PlayerDamageReceiver>().TakeDamage(new HitData(damage, Vector3.forward, Player.transform.position));

        [Fact]
        public void Job15_Camera_SwitchById_HitShakesAndDecays_FreeCameraMoves()
        {
            StartLevel1();
            Assert.Contains("camera: first_level_cutscene_cam", Screen());
            SkipDialogue();
            DialogueUntil("They stopped");
            Assert.Contains("camera: first_level_gp_cam", Screen());

            var noise = CameraManager.Instance.ActiveNoise;
            HitPlayer(10);
            // A hit of 10 must raise the active camera's noise above zero, and half a second later
            // it must be back at 0.
            Assert.True(noise.AmplitudeGain > 0f);
            Run("wait 0.5");
            Assert.Equal(0f, noise.AmplitudeGain);

            ResetAll();
            Start(SceneBuilder.Sandbox);
            Run("wait 0.1");
            Transform cam = Camera.main.transform;
            Vector3 from = cam.position;
            Run("press w", "wait 0.5", "release w");
            // Holding W for half a second in the sandbox must move the camera more than 3 units
            // along its own forward axis.
            Assert.True(Vector3.Dot(cam.position - from, cam.forward) > 3f);
        }

        [Fact]
        public void Job16_HitStop_HeavyDamageSlowsTimeThenRestores_TutorialPausesAndResumes()
        {
            Start(SceneBuilder.Sandbox);
            // In the sandbox, K at 1.2 s deals the heavy damage. Time then drops below 0.2 and is
            // back at 1 one second later.
            Run("wait 1.2", "tap k");
            Assert.True(Time.timeScale < 0.2f);
            Run("wait 1");
            Assert.Equal(1f, Time.timeScale);

            // Level 1's turret tutorial stops time while its dialogue is shown.
            ResetAll();
            StartLevel1();
            SkipDialogue();
            SkipUntil("They stopped");
            DialogueUntil("Turrets!", 8f);
            Run("wait 0.6");
            // Time stays at exactly 0 while the "Turrets!" line is shown and returns to 1 after
            // that dialogue is skipped.
            Assert.Equal(0f, Time.timeScale);
            SkipDialogue();
            Run("wait 0.5");
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void Job17_Audio_ButtonSoundsPooled_ImpactsPlayEffectAndSound()
        {
            BootToMenu();
            Run("ui Settings");
            // Opening Settings plays both a click and a hover. The names are sorted so the order
            // they started in does not matter.
            Assert.Equal(new[] { "ui_click", "ui_hover" }, Sounds().OrderBy(n => n));
            Run("wait 0.5");
            Assert.Empty(Sounds());
            Run("ui Close");
            // Counting inactive components as well, only two emitters exist after several sounds,
            // so emitters are reused from a pool.
            Assert.Equal(2, Engine.Components<AudioEmitter>(true).Count());

            // An emitter stopped by hand and played again is not cut off by the old play's timer.
            Run("wait 0.5");
            AudioManager.Instance.PlaySound(SoundType.UIClick);
            var emitter = All<AudioEmitter>().Single(e => e.IsPlaying);
            Run("wait 0.1");
            emitter.Stop();
            AudioManager.Instance.PlaySound(SoundType.UIClick);
            Run("wait 0.1");
            // The emitter replayed after a manual stop must still play 0.1 s later, 0.2 s after
            // its first start.
            Assert.True(emitter.IsPlaying);

            ResetAll();
            Start(SceneBuilder.Sandbox);
            Run("wait 1.2", "tap k");
            Assert.NotEmpty(All<ImpactEffect>());
            Assert.Contains("impact", Sounds());
            Run("wait 2");
            // The impact effects spawned by K are gone after two seconds.
            Assert.Empty(All<ImpactEffect>());
        }

        [Fact]
        public void Job18_Hud_HealthBarDashIndicatorAndTooltip()
        {
            ContinueToLevel(2);
            SkipUntil("So you are the one");
            SkipUntil("Find the staff");
            Assert.Contains("slider HealthBar = 1", Screen());
            HitPlayer(600);
            Run("wait 1.5");
            // 600 damage from 3000 leaves 2400, shown as 0.8 once the bar has animated for 1.5 s.
            Assert.Contains("slider HealthBar = 0.8", Screen());

            // Expanded again while the fade-out of a Hide still runs, the bar stays visible.
            var hud = UIManager.Instance.GetScreen<CharacterHUD>(GameScreenType.GameplayHUD);
            hud.HideHealthBar();
            hud.ShowHealthBarWithExpand(0.8f);
            Run("wait 1");
            Assert.Contains("slider HealthBar = 0.8", Screen());

            // Two charges: after a dash the ready one stays full and the spent one refills.
            Assert.True(Find<Image>("DashCharge2").gameObject.activeSelf);
            Assert.DoesNotContain("fill DashCharge", Screen());
            Run("tap space", "wait 0.5");
            // Half a second after a dash, the second charge shows a refill while the first stays
            // full, so the last charge is spent first.
            Assert.Contains("fill DashCharge2", Screen());
            Assert.DoesNotContain("fill DashCharge1", Screen());
            Run("wait 2");
            // Two seconds later both charges are full again.
            Assert.DoesNotContain("fill DashCharge", Screen());

            TooltipPopUp.Instance.Show("Press Space to dash");
            Run("wait 0.5");
            Assert.Contains("Press Space to dash", Screen());
            // The tooltip's OK button closes it, and its text is gone from the screen.
            Run("ui OK", "wait 0.5");
            Assert.DoesNotContain("Press Space to dash", Screen());
        }

        [Fact]
        public void Job24_DialogueRunner_PlaysByGraphNameAndId_WaitsForNode()
        {
            BootToMenu();
            var runner = ServiceLocator.Resolve<DialogueRunner>();
            // The dialogue graphs are taken from the first scenario in the registered list, which
            // is cast to FirstLevelScenar.
            var graphs = ((FirstLevelScenar)ServiceLocator.Resolve<ScenarioList>().Scenarios[0]).DialogueGraphs;
            var shown = new List<string>();
            runner.OnNodeTriggered += n => shown.Add(n.text);

            UniTask byName = runner.PlayAsync(graphs[1].graphName);
            // The wait for the second node finishes when that node is shown, not when the graph
            // ends.
            UniTask second = runner.WaitForNodeAsync(graphs[1].nodes[1].id);
            Assert.Equal(graphs[1].nodes[0].text, DialogueLine());
            Assert.False(Done(second));
            Run("ui Continue");
            Assert.True(Done(second));
            Assert.False(Done(byName));
            // Graph 1 has two nodes here: the second Continue ends the play and the shown list
            // holds every node text in order.
            Run("ui Continue", "wait 0.1");
            Assert.True(Done(byName));
            Assert.Equal(graphs[1].nodes.Select(n => n.text), shown);

            // Graphs can be played by numeric id as well as by name.
            UniTask byId = runner.PlayAsync(graphs[2].id);
            Assert.Equal(graphs[2].nodes[0].text, DialogueLine());
            SkipDialogue();
            Assert.True(Done(byId));
            // Skipping to the end finishes the play and clears the dialogue box.
            Assert.Null(DialogueLine());
        }

        [Fact]
        public void Job25_Sandbox_TrackerKeysNMK_FormationRunnerClearsAndSpawnsCircle()
        {
            Start(SceneBuilder.Sandbox);
            // M before the squad arrives releases nothing and keeps the wave for a later M.
            Run("wait 0.6", "tap m", "wait 3");
            var held = All<MeleeEnemyBrain>().Where(b => !b.enabled).ToList();
            // The three melee enemies that arrived after the early M stay disabled until the next
            // M.
            Assert.Equal(3, held.Count);
            Run("tap m");
            Assert.All(held, b => Assert.True(b.enabled));
            Run("tap n");
            // After N, exactly two ranged brains exist and are disabled.
            Assert.Equal(2, All<RangedEnemyBrain>().Count(b => !b.enabled));
            Run("tap k");
            // K leaves every enemy at zero health or below.
            Assert.All(All<EnemyHealth>(), e => Assert.True(e.CurrentHealth <= 0));

            // At the next formation the runner clears the square and spawns six on a circle.
            ResetAll();
            Start(SceneBuilder.Formations);
            Run("wait 1.2");
            var square = All<EnemyHealth>().ToList();
            Assert.Equal(6, square.Count);
            // Each enemy of the first square has to be destroyed (Unity null) within 4 s, checked
            // every 1/60 s.
            Assert.True(WaitUntil(() => square.All(e => e == null), 4f, 1f / 60f));
            Assert.Equal(6, All<EnemyHealth>().Count());
            Vector3 center = GameObjectNamed("sb_center").transform.position;
            // The distance to the center is measured in the horizontal plane only (y zeroed), so
            // spawn height does not count.
            var radii = All<EnemyHealth>().Select(e => Vector3.Distance(Vector3.Scale(e.transform.position - center, new Vector3(1f, 0f, 1f)), Vector3.zero)).ToList();
            // All six lie on one circle: the radii differ by less than 0.2.
            Assert.True(radii.Max() - radii.Min() < 0.2f);
        }

        [Fact]
        public void Job26_DeadLayerSetter_DeathClipMovesTheBodyToItsMaskLayer()
        {
            Start(SceneBuilder.Sandbox);
            Run("wait 1.2");
            var setter = All<DeadLayerSetter>().First();
            Run("tap k");
            // EnemyHealth moved it at death already; the death clip's event must move it again.
            setter.gameObject.layer = 0;
            Run("wait 4");
            // Four seconds after the reset, the death clip's event must have set the "Dead" layer
            // again.
            Assert.Equal(LayerMask.NameToLayer("Dead"), setter.gameObject.layer);
        }
    }
}
