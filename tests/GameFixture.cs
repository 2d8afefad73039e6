// Shared set-up for the tests: a fresh engine, fresh prefs file and fresh game statics per test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EnemyIsYou;
using EnemyIsYou.GameStates;
using Combat;
using Host;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class GameFixture : IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();
        protected readonly Commands Cmd;
        protected readonly List<Exception> Errors = new List<Exception>();
        private readonly string prefsFile;

        protected GameFixture()
        {
            ResetAll();
            prefsFile = Path.Combine(Path.GetTempPath(), $"eiy-tests-{Guid.NewGuid():N}.json");
            PlayerPrefs.FilePath = prefsFile;
            Engine.ExceptionLogged += Errors.Add;
            Cmd = new Commands(Output);
        }

        public void Dispose()
        {
            Engine.ExceptionLogged -= Errors.Add;
            ResetAll();
            File.Delete(prefsFile);
            Assert.True(Errors.Count == 0, "the game logged: " + string.Join("\n", Errors));
        }

        /// <summary>Engine state, and the game's statics that outlive Engine.Reset.</summary>
        protected static void ResetAll()
        {
            Engine.Reset();
            Assembly game = typeof(GameBootstrap).Assembly;
            foreach (Type type in game.GetTypes())
            {
                PropertyInfo instance = type.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public);
                if (instance != null && instance.SetMethod != null && typeof(UnityEngine.Object).IsAssignableFrom(instance.PropertyType))
                {
                    instance.SetValue(null, null);
                }
            }
            SetStatic(typeof(EnemyIsYou.Save.SaveDataProvider), "_instance", null);
            SetStatic(typeof(EnemyIsYou.Scenarios.LevelConfigProvider), "_instance", null);
            SetStatic(typeof(EnemyIsYou.Dialogue.DialogueRunner), "_isAnyRunning", false);
            EnemyIsYou.Debugging.DebugPanel.IsInvincible = false;
            ServiceLocator.Clear();
            Time.timeScale = 1f;
        }

        private static void SetStatic(Type type, string field, object value) =>
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);

        // ---- Driving the host ---------------------------------------------------------------

        protected void Start(int scene = SceneBuilder.Boot) => Program.Start(scene);

        /// <summary>Runs host commands as typed; returns what they printed.</summary>
        protected string Run(params string[] lines)
        {
            int from = Output.GetStringBuilder().Length;
            foreach (string line in lines)
            {
                Cmd.Execute(line);
            }
            return Output.ToString().Substring(from);
        }

        protected static string Screen() => ScreenPrinter.Text();

        /// <summary>Runs waits of step seconds until the condition holds or the seconds pass.</summary>
        protected bool WaitUntil(Func<bool> condition, float seconds, float step = 0.1f)
        {
            for (float t = 0f; t < seconds; t += step)
            {
                if (condition()) return true;
                Cmd.Execute("wait " + step.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            return condition();
        }

        protected static T Find<T>(string name = null) where T : Component =>
            Engine.Components<T>(true).FirstOrDefault(c => name == null || c.name == name);

        protected static GameObject GameObjectNamed(string name) => Engine.Components<Transform>().First(t => t.name == name).gameObject;

        protected static IEnumerable<T> All<T>() where T : Component => Engine.Components<T>();

        protected static GameStateType State => GameBootstrap.Instance?.StateMachine?.CurrentState ?? GameStateType.None;

        /// <summary>Saves a reached level before the game starts, as an earlier session would.</summary>
        protected static void SaveReachedLevel(int level)
        {
            var save = EnemyIsYou.Save.SaveDataProvider.Instance;
            save.CurrentSave.ReachedLevel = level;
            save.Save();
            ResetAll();
        }

        /// <summary>Ends this session and starts the program again on the same prefs file.</summary>
        protected void Restart()
        {
            ResetAll();
            BootToMenu();
        }

        /// <summary>Boots the game and waits for the main menu to be shown and usable.</summary>
        protected void BootToMenu()
        {
            Start();
            Assert.True(WaitUntil(() => Screen().Contains("music: music_menu") && Screen().Contains("button Start"), 8f), Screen());
        }

        /// <summary>From the menu: Continue into the saved level, past the loading screen.</summary>
        protected void ContinueToLevel(int level)
        {
            SaveReachedLevel(level);
            BootToMenu();
            Run("wait 0.5", "ui Continue");
            Assert.Equal(GameStateType.Gameplay, State);
        }

        /// <summary>Runs frames until the dialogue box shows a line containing the text.</summary>
        protected void DialogueUntil(string text, float seconds = 20f)
        {
            Assert.True(WaitUntil(() => DialogueLine()?.Contains(text) == true, seconds), Screen());
        }

        protected static string DialogueLine()
        {
            var box = Esper.FeelSpeak.UI.UGUI.DialogueBox.Instance;
            return box != null && box.IsDialogueRunning ? box.CurrentText : null;
        }

        protected void SkipUntil(string text, float seconds = 20f)
        {
            DialogueUntil(text, seconds);
            SkipDialogue();
        }

        protected void StartLevel1()
        {
            BootToMenu();
            Run("ui Start", "wait 0.5");
            DialogueUntil("Where am I");
        }

        /// <summary>Kills every enemy from the debug panel until the dialogue line with the text shows.</summary>
        protected void KillUntil(string text, float seconds = 40f)
        {
            if (!Find<EnemyIsYou.Debugging.DebugPanel>().canvas.enabled)
            {
                Run("tap f12");
            }
            bool Killed()
            {
                if (Living.Any()) Run("ui KillAllEnemies");
                return false;
            }
            Assert.True(WaitUntil(() => DialogueLine()?.Contains(text) == true || Killed(), seconds), Screen());
        }

        protected static PlayerFeature Player => PlayerFeature.Instance;

        protected static IEnumerable<EnemyIsYou.Enemy.EnemyHealth> Living => All<EnemyIsYou.Enemy.EnemyHealth>().Where(e => e.CurrentHealth > 0);

        protected static Vector3 PointAt(string name) => SpawnPointController.Instance.GetPoint(name).transform.position;

        /// <summary>Walks the player there with the movement keys, one axis at a time.</summary>
        protected void WalkTo(Vector3 target)
        {
            for (int i = 0; i < 3; i++)
            {
                Vector3 d = target - Player.transform.position;
                Walk(d.x > 0 ? "d" : "a", Mathf.Abs(d.x) / 5f);
                Walk(d.z > 0 ? "w" : "s", Mathf.Abs(d.z) / 5f);
            }
        }

        private void Walk(string key, float seconds)
        {
            if (seconds >= 0.05f)
            {
                Run($"press {key}", $"wait {seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)}", $"release {key}");
            }
        }

        /// <summary>Level 2 from its start into its second wave, which holds the exit gate.</summary>
        protected void PlayLevel2ToExitGateWave()
        {
            SkipUntil("A second hall");
            SkipUntil("The turret wall rises", 8f);
            SkipUntil("They wait at the far end", 15f);
            KillUntil("They keep coming");
            SkipDialogue();
            Run("wait 1");
            Assert.Contains("lvl2_exit_gate lowered", Screen());
        }

        /// <summary>Level 3 from a saved game, through its dialogues, to the staff's zone.</summary>
        protected void PlayLevel3ToStaff(Action beforeWalk = null)
        {
            ContinueToLevel(2);
            SkipUntil("So you are the one");
            SkipUntil("Find the staff");
            beforeWalk?.Invoke();
            WalkTo(Find<Triggers.PlayerTriggerZone>().transform.position);
            DialogueUntil("The staff is yours");
        }

        /// <summary>Level 3 to the Win screen: the boss dies from thrown enemies.</summary>
        protected void PlayLevel3ToWin()
        {
            PlayLevel3ToStaff();
            SkipDialogue();
            KillBossByThrows();
            SkipUntil("It is over", 10f);
            Assert.True(WaitUntil(() => State == GameStateType.Win, 5f));
            Run("wait 0.5");
        }

        /// <summary>Catches the nearest living enemy with the right button and throws it at the boss; false when none was caught.</summary>
        protected bool ThrowEnemyAt(Boss.BossBrain boss)
        {
            var enemy = Living.OrderBy(e => Vector3.Distance(e.transform.position, Player.transform.position)).FirstOrDefault();
            if (enemy == null || Vector3.Distance(enemy.transform.position, Player.transform.position) > 12f) return false;
            Aim(enemy.transform.position);
            Run("hold right", "wait 0.4");
            bool caught = Find<CatchAbility>().IsSucking;
            Aim(boss.transform.position);
            Run("drop right", "wait 1");
            return caught;
        }

        protected void KillBossByThrows()
        {
            var boss = Boss.BossBrain.Instance;
            for (int i = 0; i < 300 && !boss.IsDead; i++)
            {
                if (!ThrowEnemyAt(boss)) Run("wait 0.2");
            }
            Assert.True(boss.IsDead, Screen());
        }

        protected string Aim(Vector3 p) => Run($"aim {p.x.ToString(System.Globalization.CultureInfo.InvariantCulture)} {p.z.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

        /// <summary>Clicks through every line of the dialogue that is shown.</summary>
        protected void SkipDialogue()
        {
            for (int i = 0; i < 10 && DialogueLine() != null; i++)
            {
                Run("ui Continue", "wait 0.05");
            }
        }
    }
}
