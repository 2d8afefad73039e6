// The game's assets, made once per engine run: scenarios and level configs, dialogue graphs,
// the enemy config, the audio mixer and placeholder clips, the hit stop tiers.
using Assets._EnemyIsYou.Scripts.Scenarios.Implementation;
using Enemy;
using EnemyIsYou.Scenarios;
using Esper.FeelSpeak;
using Esper.FeelSpeak.Graph;
using UnityEngine;
using UnityEngine.Audio;

namespace Host
{
    /// <summary>
    /// One shared set of assets per engine run, built on the first use of Current and discarded on
    /// Resetting, so the next run builds fresh objects.
    /// </summary>
    internal sealed class GameAssets
    {
        private static GameAssets s_current;

        static GameAssets()
        {
            // The static constructor subscribes exactly once per process; each reset clears the
            // cache.
            Engine.Resetting += () => s_current = null;
        }

        public static GameAssets Current => s_current ??= new GameAssets();

        /// <summary>
        /// The enemy hit points written into the stats entries below.
        /// </summary>
        public const int MeleeHp = 30;
        public const int RangedHp = 20;

        public readonly ScenarioList Scenarios;
        public readonly EnemyConfig Enemies;
        public readonly AudioMixer Mixer;
        public readonly AudioMixerGroup MusicGroup;
        public readonly AudioMixerGroup SoundsGroup;
        public readonly AudioClip[] Music;
        public readonly AudioClip Hover, Click, Impact;
        public readonly HitStopTier[] Tiers;

        private GameAssets()
        {
            Enemies = ScriptableObject.CreateInstance<EnemyConfig>();
            Enemies.name = "EnemyConfig";
            // Each array alternates a field name and its value, one array per stats entry: melee
            // and then ranged.
            Wire.Items(Enemies, "stats",
                new object[] { "Type", EnemyType.Melee, "HP", MeleeHp },
                new object[] { "Type", EnemyType.Ranged, "HP", RangedHp });

            // Level 1 unlocks its abilities as it goes; level 2 starts with attack and one dash and
            // grants the second charge; level 3 has two dashes and unlocks the catch at the staff.
            var first = Scenario<FirstLevelScenar>("Scenario_1", Level("LevelConfig_1", 1, 2f, false, false, false),
                Graphs(11, "lvl1",
                    new[] { "...Where am I? The walls are moving.", "The gate opens. Something is coming." },
                    new[] { "They stopped and wait for me.", "Move with W A S D. Stay away from them." },
                    new[] { "Turrets! They shoot at whatever stands in their way.", "Click a trap to throw an impulse at it." },
                    new[] { "Lure them into the line of fire.", "Use the traps. You cannot fight them yourself." },
                    new[] { "You are fast now.", "Press Space to dash through them." },
                    new[] { "More of them.", "Keep the turrets between you and them." },
                    new[] { "The statue! It is falling!" },
                    new[] { "The hall is quiet.", "The way north is open." }));
            // Level 2 starts with attack and dash, one dash charge and a 2 s recharge.
            var second = Scenario<SecondLevelScenario>("Scenario_2", Level("LevelConfig_2", 1, 2f, true, true, false),
                Graphs(21, "lvl2",
                    new[] { "A second hall. Blades everywhere.", "Watch the floor." },
                    new[] { "The turret wall rises.", "The traps wake up." },
                    new[] { "They wait at the far end.", "Let the blades do the work." },
                    new[] { "They keep coming.", "Louder now." },
                    new[] { "One more dash for you.", "Two charges: use them well." },
                    new[] { "The last door.", "Something big waits behind it." }));
            // Level 3 has two dashes with a 1.5 s recharge, and catching is still off at the
            // start.
            var third = Scenario<ThirdLevelScenario>("Scenario_3", Level("LevelConfig_3", 2, 1.5f, true, true, false),
                Graphs(31, "lvl3",
                    new[] { "So you are the one they call the enemy.", "Come closer." },
                    new[] { "Find the staff before it finds you." },
                    new[] { "The staff is yours.", "Hold the right button to catch one of them, let go to throw it at him." },
                    new[] { "It is over.", "The enemy was you all along." }));
            Scenarios = ScriptableObject.CreateInstance<ScenarioList>();
            Scenarios.name = "ScenarioList";
            // The three scenarios are listed in the order first, second, third.
            Scenarios.Scenarios = new GameScenario[] { first, second, third };

            Mixer = AudioMixer.Create("MainMixer", "Master", "Master/Music", "Master/Sounds");
            MusicGroup = Mixer.FindMatchingGroups("Music")[0];
            SoundsGroup = Mixer.FindMatchingGroups("Sounds")[0];
            // Tracks by index: 0 menu, 1 levels, 2 lose, 3 win, 4 level 2 fight, 5 boss.
            Music = new[]
            {
                Clip("music_menu", 90f), Clip("music_level", 120f), Clip("music_lose", 30f),
                Clip("music_win", 45f), Clip("music_fight", 100f), Clip("music_boss", 110f),
            };
            Hover = Clip("ui_hover", 0.1f);
            Click = Clip("ui_click", 0.15f);
            Impact = Clip("impact", 0.4f);

            // The tiers are ordered by rising damage threshold: 20, 60, 150.
            Tiers = new[]
            {
                Tier("light", 20f, 0.2f, 0.5f, 0.15f, 0.3f),
                Tier("medium", 60f, 0.5f, 1.5f, 0.3f, 0.15f),
                Tier("heavy", 150f, 1f, 3f, 0.6f, 0.05f),
            };
        }

        private static T Scenario<T>(string name, LevelConfig config, DialogueGraph[] graphs) where T : GameScenario
        {
            // Creates the given scenario subclass, then sets its level config and dialogue graphs
            // through named fields.
            var scenario = ScriptableObject.CreateInstance<T>();
            scenario.name = name;
            Wire.Set(scenario, "levelConfig", config);
            Wire.Set(scenario, "DialogueGraphs", graphs);
            return scenario;
        }

        private static LevelConfig Level(string name, int dashes, float recharge, bool attack, bool dash, bool catching)
        {
            var config = ScriptableObject.CreateInstance<LevelConfig>();
            config.name = name;
            // Level 1 starts with the health bar hidden and shows it from its own script.
            Wire.Fill(config, "maxDashes", dashes, "rechargeTime", recharge, "canUseAttack", attack,
                "canUseDash", dash, "canUseCatch", catching, "canSpendHP", attack);
            return config;
        }

        /// <summary>Graphs named prefix_1..n with ids firstId.., registered with FeelSpeak.</summary>
        private static DialogueGraph[] Graphs(int firstId, string prefix, params string[][] lines)
        {
            var graphs = new DialogueGraph[lines.Length];
            for (int i = 0; i < lines.Length; i++)
            {
                // Graphs(21, "lvl2", six arrays) gives lvl2_1..lvl2_6 with ids 21..26, each
                // registered as soon as it is created.
                graphs[i] = DialogueGraph.Create($"{prefix}_{i + 1}", firstId + i, lines[i]);
                FeelSpeak.RegisterGraph(graphs[i]);
            }
            return graphs;
        }

        private static AudioClip Clip(string name, float seconds) =>
            AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

        private static HitStopTier Tier(string name, float threshold, float window, float cooldown, float duration, float lowest) =>
            new HitStopTier
            {
                name = name,
                damageThreshold = threshold,
                accumulationWindow = window,
                cooldown = cooldown,
                slowdownDuration = duration,
                timeScaleCurve = new AnimationCurve(new Keyframe(0f, lowest), new Keyframe(0.7f, lowest * 2f), new Keyframe(1f, 1f)),
            };
    }
}
