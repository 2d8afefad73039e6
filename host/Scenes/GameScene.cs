// Scene 1: the game. Three halls on one flat ground (level 1 around z 0, level 2 around z 40,
// level 3 around z 80), the UI, cameras, spawner, traps, the player and the boss.
//
// What persists: UIManager, CameraManager and SpawnerDirector call DontDestroyOnLoad, so their
// roots survive Retry, Restart and Delete save. Each root therefore holds everything it refers
// to: the screens under UIManager, the virtual cameras and the main camera under CameraManager,
// the wave scenarios with their points and gate (and the LevelProgressTracker the HUD's level
// bar listens to) under SpawnerDirector. A reload builds these roots again; the copies destroy
// themselves in Awake. Everything else (the player, the boss, the level and its singletons) is
// rebuilt. GameBootstrap stays on a root of its own that goes with the scene: a reload then
// starts a fresh state machine with a fresh cancellation token, instead of the second-instance
// path that would keep the old machine.
using Boss;
using CameraManagement;
using CameraShake;
using Combat;
using EnemyIsYou;
using EnemyIsYou.Debugging;
using Enemy;
using Selvero.TurretSystem;
using Systems;
using Traps;
using Triggers;
using Turret;
using UI;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using static Enemy.EnemyType;

namespace Host
{
    /// <summary>
    /// Builds the whole game scene in code. Positions are offsets from the three hall centres
    /// below.
    /// </summary>
    internal static class GameScene
    {
        /// <summary>
        /// The three hall centres sit 40 units apart along z, all at y 0 on the same ground.
        /// </summary>
        public static readonly Vector3 Level1 = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 Level2 = new Vector3(0f, 0f, 40f);
        public static readonly Vector3 Level3 = new Vector3(0f, 0f, 80f);

        /// <summary>
        /// The order matters here. The player is built before the Systems root because SoulPool
        /// takes the player's transform.
        /// </summary>
        public static void Build()
        {
            // Created first, so the tracker is awake when the HUD's level bar subscribes.
            Spawner();
            Screens();
            Cameras();

            Kit.Root("GameBootstrap").Add<GameBootstrap>();
            // The camera shake controller is capped at a maxPower of 1.
            Kit.Root("CameraShake").Add<CameraShakeController>("maxPower", 1f);
            Pause();
            DebugTools();

            GameObject level = Kit.Root("Level");
            Ground(level);
            Gates(level);
            Points(level);
            Traps(level);
            Zones(level);
            // The player starts at Level1 + (0,0,-8). That is the same spot as the
            // level1_player_spawn point made in Points.
            GameObject player = PlayerRig.Build(Level1 + new Vector3(0f, 0f, -8f));
            BossBody(level);

            GameObject systems = Kit.Root("Systems");
            systems.Add<LevelGateManager>();
            systems.Add<SpawnPointController>();
            systems.Add<TrapScenarioManager>();
            systems.Add<TurretSystem>();
            // SoulPool needs player.transform, so this must stay after PlayerRig.Build.
            systems.Add<SoulPool>("prefab", Prefabs.Current.Soul, "player", player.transform);
            systems.Add<ImpactPool>("prefab", Prefabs.Current.Impact);
        }

        // ---- Spawner, waves and the level progress -----------------------------------------

        /// <summary>Director, spawner, squads and the progress tracker, with every wave they run.</summary>
        public static GameObject SpawnerRoot(string name, out GameObject points)
        {
            // The spawner, squad director, spawner director and progress tracker all share this
            // one root. Only the "WavePoints" child comes back through points, so callers place
            // their spawn points under the same root.
            GameObject root = Kit.Root(name);
            var spawner = root.Add<CharacterSpawner>();
            // One prefab entry is given for each enemy type the waves use: Melee and Ranged.
            Wire.Items(spawner, "enemyPrefabs",
                new object[] { "type", Melee, "prefab", Prefabs.Current.Melee },
                new object[] { "type", Ranged, "prefab", Prefabs.Current.Ranged });
            // Squads march with speed 5 and count as arrived within radius 1 of their target.
            var squads = root.Add<SquadDirector>("marchSpeed", 5f, "arrivalRadius", 1f);
            root.Add<SpawnerDirector>("spawner", spawner, "squadDirector", squads);
            root.Add<LevelProgressTracker>("enemyConfig", GameAssets.Current.Enemies);
            points = Kit.Child(root, "WavePoints");
            return root;
        }

        private static void Spawner()
        {
            // All wave points are children of WavePoints under this root. That keeps them with the
            // spawner director and away from the Level root.
            GameObject root = SpawnerRoot("SpawnerDirector", out GameObject p);
            GameObject waves = Kit.Child(root, "Waves");

            // At x = -26 the first wave spawns west of lvl1_in_gate (x = -18) and still inside the
            // west wall (x = -30.5). It then marches to the rally point at (-9, 0, 2).
            SpawnPoint l1Gate = Point(p, "lvl1_w1_spawn", Level1 + new Vector3(-26f, 0f, 0f));
            Transform l1Rally = Kit.Child(p, "lvl1_w1_rally", Level1 + new Vector3(-9f, 0f, 2f)).transform;
            SpawnPoint l1West = Point(p, "lvl1_spawn_west", Level1 + new Vector3(-13f, 0f, 4f));
            SpawnPoint l1East = Point(p, "lvl1_spawn_east", Level1 + new Vector3(13f, 0f, 4f));
            SpawnPoint l1North = Point(p, "lvl1_spawn_north", Level1 + new Vector3(0f, 0f, 13f));
            // This point is Level2 + (-26,0,6), which is (-26, 0, 46) in world space. Both steps
            // of lvl2_w1 start here.
            SpawnPoint l2Far = Point(p, "lvl2_w1_spawn", Level2 + new Vector3(-26f, 0f, 6f));
            Transform l2RallyA = Kit.Child(p, "lvl2_w1_rally_a", Level2 + new Vector3(-5f, 0f, 12f)).transform;
            Transform l2RallyB = Kit.Child(p, "lvl2_w1_rally_b", Level2 + new Vector3(5f, 0f, 12f)).transform;
            SpawnPoint l2West = Point(p, "lvl2_spawn_west", Level2 + new Vector3(-14f, 0f, -2f));
            SpawnPoint l2East = Point(p, "lvl2_spawn_east", Level2 + new Vector3(14f, 0f, 2f));
            SpawnPoint l3West = Point(p, "lvl3_spawn_west", Level3 + new Vector3(-16f, 0f, 2f));
            SpawnPoint l3East = Point(p, "lvl3_spawn_east", Level3 + new Vector3(16f, 0f, 2f));

            // Held by lvl2_w2 and lvl2_w3: lowered while they run, raised when the last ends.
            LevelGate exit = Gate(root, "lvl2_exit_gate", Level2 + new Vector3(0f, 1.5f, 20f), new Vector3(8f, 3f, 1f), true);

            // The Step arguments are enemies, formation, spawn point, formation size, rally point,
            // delay before and delay after. This wave spawns four Melee in a Square at l1Gate,
            // size 2, and sends them to l1Rally with no delays.
            Wave(waves, "lvl1_w1", false, null,
                Step(new[] { Melee, Melee, Melee, Melee }, FormationType.Square, l1Gate, 2f, l1Rally));
            // The second step waits 2 before spawning its two Ranged in a Triangle at the east
            // point. Neither step has a rally point.
            Wave(waves, "lvl1_w2", false, null,
                Step(new[] { Melee, Melee, Melee }, FormationType.Circle, l1West, 2f),
                Step(new[] { Ranged, Ranged }, FormationType.Triangle, l1East, 2f, null, 2f));
            Wave(waves, "lvl1_w3", false, null,
                Step(new[] { Melee, Melee, Melee, Melee }, FormationType.Square, l1East, 2f),
                Step(new[] { Ranged, Ranged }, FormationType.Triangle, l1North, 2f, null, 3f));
            Wave(waves, "lvl1_w4", false, null,
                Step(new[] { Melee, Melee, Ranged }, FormationType.Triangle, l1North, 2f),
                Step(new[] { Melee, Melee, Ranged, Ranged }, FormationType.Square, l1West, 2f, null, 4f));
            // Both steps come from the same far point but march to different rally points, A and
            // B. The Ranged step waits 1 before it starts.
            Wave(waves, "lvl2_w1", false, null,
                Step(new[] { Melee, Melee, Melee }, FormationType.Triangle, l2Far, 2f, l2RallyA),
                Step(new[] { Ranged, Ranged }, FormationType.Square, l2Far, 2f, l2RallyB, 1f));
            // Only lvl2_w2 and lvl2_w3 are given a gate, and they share the same exit gate object.
            Wave(waves, "lvl2_w2", false, exit,
                Step(new[] { Melee, Melee, Melee, Melee }, FormationType.Circle, l2West, 3f),
                Step(new[] { Ranged, Ranged, Ranged }, FormationType.Triangle, l2East, 2f, null, 3f));
            Wave(waves, "lvl2_w3", false, exit,
                Step(new[] { Melee, Melee, Melee }, FormationType.Square, l2East, 2f),
                Step(new[] { Melee, Ranged, Ranged }, FormationType.Circle, l2West, 2f, null, 3f),
                Step(new[] { Melee, Melee }, FormationType.Square, l2East, 2f, null, 3f));
            // This is the only wave with loop set to true. Each cycle waits 2, spawns two Melee in
            // the west and waits 6. It then spawns Melee and Ranged in the east with no wait and
            // waits 6 again.
            Wave(waves, "lvl3_infinite_waves", true, null,
                Step(new[] { Melee, Melee }, FormationType.Square, l3West, 2f, null, 2f, 6f),
                Step(new[] { Melee, Ranged }, FormationType.Circle, l3East, 2f, null, 0f, 6f));
        }

        /// <summary>
        /// The spawn area is square on x and z and 1 high. The default area of 4 gives (4, 1, 4);
        /// the boss patrol point passes 16.
        /// </summary>
        public static SpawnPoint Point(GameObject parent, string name, Vector3 position, float area = 4f)
        {
            // The point's Name is set to the object's name. The same string labels both.
            var point = Kit.Child(parent, name, position).Add<SpawnPoint>("Name", name);
            point.area = new SpawnPointArea { size = new Vector3(area, 1f, area) };
            return point;
        }

        /// <summary>
        /// Maps the arguments one to one onto SpawnStep fields. An omitted rally stays null and
        /// omitted delays stay 0.
        /// </summary>
        public static SpawnStep Step(EnemyType[] enemies, FormationType formation, SpawnPoint at, float size,
            Transform rally = null, float before = 0f, float after = 0f) =>
            new SpawnStep
            {
                enemies = enemies, formation = formation, spawnPoint = at, size = size,
                rallyPoint = rally, delayBefore = before, delayAfter = after,
            };

        /// <summary>
        /// Each wave is its own child of the Waves object. Its Name is set to the object's name,
        /// and a null gate means the wave holds no gate.
        /// </summary>
        public static void Wave(GameObject parent, string name, bool loop, LevelGate gate, params SpawnStep[] steps)
        {
            var wave = Kit.Child(parent, name).Add<SpawnScenario>();
            wave.Name = name;
            wave.steps = steps;
            wave.loop = loop;
            wave.gate = gate;
        }

        // ---- UI ------------------------------------------------------------------------------

        private static void Screens()
        {
            // The screens are built as children of this root before UIManager is added at the end.
            // UIManager's list can then refer to them.
            GameObject root = Kit.Root("UIManager", default, 5);
            MainScreen menu = MainMenu(root);
            CharacterHUD hud = Hud(root);

            GameObject cut = Hidden(root, "Cutscene", out Canvas canvas, out CanvasGroup group);
            // There are three frames, each with its own CanvasGroup at alpha 0. Frame i gets
            // story[i] as its caption, so the array order is the story order.
            var frames = new CanvasGroup[3];
            string[] story = { "Long ago, the halls were sealed.", "Something woke inside them.", "It is you." };
            for (int i = 0; i < frames.Length; i++)
            {
                GameObject frame = Kit.Ui(cut, $"Frame{i + 1}");
                frames[i] = frame.AddComponent<CanvasGroup>();
                frames[i].alpha = 0f;
                Kit.Text(frame, "Caption", story[i]);
            }
            // CutsceneView is given the frames in that order, with a frameDuration of 2.
            var cutscene = cut.Add<CutsceneView>("canvas", canvas, "canvasGroup", group, "frames", frames,
                "frameDuration", 2f);

            GameObject lose = Hidden(root, "LoseScreen", out canvas, out group);
            Kit.Text(lose, "Title", "You died");
            // The Lose screen's buttons are made inline in the Add call. The "Back" button gets
            // "Main menu" as its own text.
            var loseScreen = lose.Add<LoseScreen>("canvas", canvas, "canvasGroup", group,
                "retryButton", Kit.Button(lose, "Retry"), "backToMainButton", Kit.Button(lose, "Back", "Main menu"));

            GameObject win = Hidden(root, "WinScreen", out canvas, out group);
            Kit.Text(win, "Title", "Victory");
            var winScreen = win.Add<WinScreen>("canvas", canvas, "canvasGroup", group,
                "restartButton", Kit.Button(win, "Restart"), "backToMainButton", Kit.Button(win, "Back", "Main menu"));

            // Each of the five GameScreenType values is mapped to exactly one screen built above.
            root.Add<UIManager>("screens", new[]
            {
                new GameScreenEntry { type = GameScreenType.MainMenu, screen = menu },
                new GameScreenEntry { type = GameScreenType.GameplayHUD, screen = hud },
                new GameScreenEntry { type = GameScreenType.Cutscene, screen = cutscene },
                new GameScreenEntry { type = GameScreenType.Lose, screen = loseScreen },
                new GameScreenEntry { type = GameScreenType.Win, screen = winScreen },
            });
        }

        /// <summary>A screen canvas, off until its screen shows it.</summary>
        private static GameObject Hidden(GameObject parent, string name, out Canvas canvas, out CanvasGroup group)
        {
            GameObject go = Kit.Canvas(parent, name, out canvas, out group);
            // Both the canvas and the alpha are turned off. Showing the screen needs both turned
            // back on.
            canvas.enabled = false;
            group.alpha = 0f;
            return go;
        }

        private static MainScreen MainMenu(GameObject root)
        {
            GameObject go = Hidden(root, "MainMenu", out Canvas canvas, out CanvasGroup group);
            GameObject main = Kit.Ui(go, "MainPanel");
            Kit.Text(main, "Title", "ENEMY IS YOU");
            Button start = Kit.Button(main, "Start", "New game");
            Button resume = Kit.Button(main, "Continue");
            Button settings = Kit.Button(main, "Settings");
            Button exit = Kit.Button(main, "Exit");

            GameObject panel = Kit.Ui(go, "SettingsPanel");
            Kit.Text(panel, "Title", "Settings");
            Slider master = Kit.Slider(panel, "Master", 1f);
            Slider music = Kit.Slider(panel, "Music", 1f);
            Slider sounds = Kit.Slider(panel, "Sounds", 1f);
            Button close = Kit.Button(panel, "Close");
            // The settings panel starts inactive while the main panel stays active. MainScreen
            // receives both panels along with the close button.
            panel.SetActive(false);

            return go.Add<MainScreen>("canvas", canvas, "canvasGroup", group, "startButton", start,
                "continueButton", resume, "settingsButton", settings, "exitButton", exit,
                "settingsPanel", panel, "mainPanel", main, "closeSettingsButton", close,
                "masterSlider", master, "musicSlider", music, "soundsSlider", sounds);
        }

        private static CharacterHUD Hud(GameObject root)
        {
            // The HUD does not use Hidden. Its canvas stays enabled, but the group has alpha 0, is
            // not interactable and blocks no raycasts, so it neither shows nor catches clicks
            // until the group is raised.
            GameObject go = Kit.Canvas(root, "HUD", out _, out CanvasGroup group);
            group.alpha = 0f;
            group.interactable = false;
            group.blocksRaycasts = false;

            HudHealthBar health = Bar(go, "HealthBar", "Health");
            HudHealthBar boss = Bar(go, "BossHealthBar", "Boss");

            GameObject dash = Kit.Ui(go, "DashIndicator");
            // The dash indicator has its own CanvasGroup at alpha 0, separate from the HUD's
            // group.
            dash.AddComponent<CanvasGroup>().alpha = 0f;
            GameObject charges = Kit.Ui(dash, "Charges");
            // Two charge icons are made, DashCharge1 and DashCharge2, in that order.
            Image[] icons = { Kit.Image(charges, "DashCharge1"), Kit.Image(charges, "DashCharge2") };
            var indicator = dash.Add<HudDashIndicator>("chargesContainer", charges.transform, "chargeIcons", icons);

            GameObject level = Kit.Ui(go, "LevelBar");
            // The level bar starts full at value 1. LevelHealthBarView sits on the same object and
            // is not passed to CharacterHUD.
            level.AddComponent<Slider>().value = 1f;
            level.AddComponent<LevelHealthBarView>();
            Kit.Text(level, "Label", "Enemies");

            return go.Add<CharacterHUD>("healthBar", health, "bossHealthBar", boss, "dashIndicator", indicator,
                "canvasGroup", group);
        }

        private static HudHealthBar Bar(GameObject parent, string name, string label)
        {
            GameObject go = Kit.Ui(parent, name);
            // Each bar starts full at value 1 with alpha 0. The Slider, CanvasGroup and label
            // exist before HudHealthBar is added as the last component.
            go.AddComponent<Slider>().value = 1f;
            go.AddComponent<CanvasGroup>().alpha = 0f;
            Kit.Text(go, "Label", label);
            return go.AddComponent<HudHealthBar>();
        }

        private static void Pause()
        {
            GameObject root = Kit.Root("PauseManager");
            GameObject panel = Kit.Canvas(root, "PausePanel", out _, out _);
            Kit.Text(panel, "Title", "Paused");
            Button resume = Kit.Button(panel, "Resume");
            // The pause panel starts inactive and is passed to PauseManager as "_pausePanel".
            panel.SetActive(false);
            var pause = root.Add<PauseManager>("_pausePanel", panel);
            // The Resume button is wired here in code, since PauseManager gets no reference to the
            // button.
            resume.onClick.AddListener(pause.Resume);
        }

        private static void DebugTools()
        {
            // The debug canvas is created with a null parent, like the tooltip and loading screen.
            GameObject go = Kit.Canvas(null, "DebugPanel", out Canvas canvas, out _);
            GameObject panel = Kit.Ui(go, "Panel");
            Kit.Text(panel, "Title", "Debug (F12)");
            var god = Kit.Ui(panel, "GodMode").AddComponent<Toggle>();
            Kit.Text(god.gameObject, "Label", "God mode");
            var levels = Kit.Ui(panel, "Level").AddComponent<TMPro.TMP_Dropdown>();
            // The dropdown options are added in level order, so index 0 is Level 1 and index 2 is
            // Level 3.
            levels.AddOptions(new System.Collections.Generic.List<string> { "Level 1", "Level 2", "Level 3" });
            go.Add<DebugPanel>("canvas", canvas, "panelRoot", panel, "godModeToggle", god, "levelDropdown", levels,
                "killPlayerButton", Kit.Button(panel, "KillPlayer", "Kill player"),
                "killAllEnemiesButton", Kit.Button(panel, "KillAllEnemies", "Kill all enemies"),
                "deleteSaveButton", Kit.Button(panel, "DeleteSave", "Delete save"),
                "clearPlayerTargetButton", Kit.Button(panel, "ClearTargets", "Clear player targets"),
                "setPlayerTargetButton", Kit.Button(panel, "SetTargets", "Set player targets"));
        }

        // ---- Cameras -------------------------------------------------------------------------

        private static void Cameras()
        {
            GameObject root = Kit.Root("CameraManager");
            // Each gameplay camera sits 24 units up and 16 units south of its hall's centre and
            // looks at that centre. For example, lvl2_gp_cam is at (0, 24, 24) and looks at (0, 0,
            // 40).
            Vector3 up = new Vector3(0f, 24f, -16f);
            // Each cutscene camera has its own hand-set position and look target inside its hall.
            Vcam(root, "first_level_cutscene_cam", Level1 + new Vector3(-4f, 7f, -14f), Level1 + new Vector3(-12f, 1f, 0f));
            Vcam(root, "first_level_gp_cam", Level1 + up, Level1);
            Vcam(root, "lvl2_cutscene_cam", Level2 + new Vector3(0f, 8f, -12f), Level2 + new Vector3(0f, 1f, 10f));
            Vcam(root, "lvl2_gp_cam", Level2 + up, Level2);
            Vcam(root, "lvl3_cutscene_cam", Level3 + new Vector3(0f, 6f, -4f), Level3 + new Vector3(0f, 2f, 10f));
            Vcam(root, "lvl3_gp_cam", Level3 + up, Level3);

            // The game view: one camera above the middle hall, looking straight down with +z to the
            // screen's right. It sees all three halls, each point within the 100 units the game's
            // pointer rays reach.
            GameObject main = Kit.Child(root, "Main Camera", new Vector3(0f, 75f, 40f));
            main.tag = "MainCamera";
            main.transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.left);
            main.AddComponent<Camera>().fieldOfView = 60f;
            // CameraManager is added after all of its cameras already exist under this root.
            root.Add<CameraManager>();
        }

        private static void Vcam(GameObject parent, string id, Vector3 position, Vector3 lookAt)
        {
            GameObject go = Kit.Child(parent, id, position);
            // The camera is aimed from its position toward lookAt, with world up as the up vector.
            go.transform.rotation = Quaternion.LookRotation(lookAt - position);
            go.AddComponent<CinemachineCamera>();
            // Both noise gains start at 0, so the virtual camera starts without noise. The same
            // noise component is handed to CameraEntry.
            var noise = go.Add<CinemachineBasicMultiChannelPerlin>("AmplitudeGain", 0f, "FrequencyGain", 0f);
            // The camera's id is the same string as its object name, such as "lvl2_gp_cam".
            go.Add<CameraEntry>("_id", id, "_noise", noise);
        }

        // ---- The halls -----------------------------------------------------------------------

        public static void Ground(GameObject parent, float length = 130f, float centerZ = 40f)
        {
            // The layers are looked up by name. The ground goes on "Ground" and the four walls on
            // "Obstacle".
            int ground = LayerMask.NameToLayer("Ground");
            int wall = LayerMask.NameToLayer("Obstacle");
            // The ground is centred at y = -0.5 and is 1 thick, so its top is at y 0. With the
            // defaults it spans z from 40 - 65 = -25 to 105, and x from -30 to 30.
            Kit.Box(Kit.Child(parent, "Ground", new Vector3(0f, -0.5f, centerZ), ground), new Vector3(60f, 1f, length));
            // Side walls centred at x = ±30.5 and 1 thick have inner faces at ±30, flush with the
            // ground's edges.
            Kit.Box(Kit.Child(parent, "WallWest", new Vector3(-30.5f, 1.5f, centerZ), wall), new Vector3(1f, 3f, length));
            Kit.Box(Kit.Child(parent, "WallEast", new Vector3(30.5f, 1.5f, centerZ), wall), new Vector3(1f, 3f, length));
            // The end walls sit half a unit past each ground end. With the defaults that is z =
            // -25.5 and z = 105.5. They are 62 wide so they cover the side walls' corners.
            Kit.Box(Kit.Child(parent, "WallSouth", new Vector3(0f, 1.5f, centerZ - length / 2f - 0.5f), wall), new Vector3(62f, 3f, 1f));
            Kit.Box(Kit.Child(parent, "WallNorth", new Vector3(0f, 1.5f, centerZ + length / 2f + 0.5f), wall), new Vector3(62f, 3f, 1f));
        }

        /// <summary>Lowered is closed (down, blocking), raised is open (lifted out of the way).</summary>
        private static void Gates(GameObject level)
        {
            GameObject gates = Kit.Child(level, "Gates");
            // This gate is thin in x and 8 long in z, so it closes a passage on the west side of
            // hall 1 at x = -18.
            Gate(gates, "lvl1_in_gate", Level1 + new Vector3(-18f, 1.5f, 0f), new Vector3(1f, 3f, 8f));
            // The gates between halls are thin in z. lvl1_gate at z 18.5 and lvl2_in_gate at z
            // 21.5 close the way between halls 1 and 2.
            Gate(gates, "lvl1_gate", Level1 + new Vector3(0f, 1.5f, 18.5f), new Vector3(8f, 3f, 1f));
            Gate(gates, "lvl2_in_gate", Level2 + new Vector3(0f, 1.5f, -18.5f), new Vector3(8f, 3f, 1f));
            Gate(gates, "lvl2_turret_gate", Level2 + new Vector3(0f, 1.5f, 17f), new Vector3(16f, 3f, 1f));
            Gate(gates, "BOSS_TURRETS", Level3 + new Vector3(0f, 1.5f, 17f), new Vector3(24f, 3f, 1f));
            // The statue stands in the first hall; raising it brings it down.
            var statue = Gate(gates, "lvl1_statue", Level1 + new Vector3(12f, 2f, 12f), new Vector3(2f, 4f, 2f));
            // The statue's raised position is overridden to y = -1.6. That is 3.6 below its
            // lowered y of 2 instead of 3.6 above, so raising it sinks it.
            Wire.Set(statue, "raisedPosition", Level1 + new Vector3(12f, -1.6f, 12f));
        }

        private static LevelGate Gate(GameObject parent, string name, Vector3 lowered, Vector3 size, bool startRaised = false)
        {
            // Every gate's raised position is its lowered one plus 3.6 in y. A gate lowered at y
            // 1.5 is raised at y 5.1. startRaised only picks which of the two it starts at.
            Vector3 raised = lowered + new Vector3(0f, 3.6f, 0f);
            // Each gate body goes on the "Obstacle" layer, the same layer as the walls.
            GameObject go = Kit.Child(parent, name, startRaised ? raised : lowered, LayerMask.NameToLayer("Obstacle"));
            Kit.Box(go, size);
            var gate = go.Add<LevelGate>("raisedPosition", raised, "loweredPosition", lowered);
            // Name matches the object's name. The spawner's exit gate is named the same way.
            gate.Name = name;
            return gate;
        }

        private static void Points(GameObject level)
        {
            GameObject points = Kit.Child(level, "PlayerPoints");
            // All three player points are ordinary SpawnPoints with the default area of 4, placed
            // under PlayerPoints.
            Point(points, "level1_player_spawn", Level1 + new Vector3(0f, 0f, -8f));
            Point(points, "level2_player_spawn", Level2 + new Vector3(0f, 0f, -14f));
            Point(points, "lvl3_plaer_spawn", Level3 + new Vector3(0f, 0f, -16f));
        }

        private static void Traps(GameObject level)
        {
            // The traps parent is created on the "Trap" layer.
            GameObject t = Kit.Child(level, "Traps", default, LayerMask.NameToLayer("Trap"));
            // Every damaging trap below is given this mask, so they hurt both the player and
            // enemies.
            int victims = Kit.Mask("Player", "Enemy");

            // Level 1: two turrets on a loop; two saws the player sets off with the impulse.
            Activable turretA = Turret(t, "lvl1_turret_a", Level1 + new Vector3(-16f, 0f, 16f), true, 4f);
            Activable turretB = Turret(t, "lvl1_turret_b", Level1 + new Vector3(16f, 0f, 16f), true, 4f);
            Saw(t, "lvl1_saw_a", Level1 + new Vector3(-7f, 0f, 7f), victims);
            Saw(t, "lvl1_saw_b", Level1 + new Vector3(7f, 0f, -1f), victims);
            // Each tuple is (time, traps). The scenario loops through turretA at 1 and turretB at
            // 2.
            Scenario(t, "lvl1_tps", true, false, (1f, new[] { turretA }), (2f, new[] { turretB }));

            // Level 2: saws, a patrol saw, spikes and a rising column on a loop; the turrets behind
            // their gate belong to the fake scenario, so stopping it switches them off.
            Activable sawA = Saw(t, "lvl2_saw_a", Level2 + new Vector3(-8f, 0f, -4f), victims);
            Activable sawB = Saw(t, "lvl2_saw_b", Level2 + new Vector3(8f, 0f, 4f), victims);
            Activable patrol = Patrol(t, "lvl2_patrol_saw", Level2 + new Vector3(-10f, 0f, 10f), Level2 + new Vector3(10f, 0f, 10f), victims);
            Activable spikesA = Spikes(t, "lvl2_spikes_a", Level2 + new Vector3(-4f, 0f, 0f), victims);
            Activable spikesB = Spikes(t, "lvl2_spikes_b", Level2 + new Vector3(4f, 0f, 0f), victims);
            Activable column = Column(t, "lvl2_column", Level2 + new Vector3(0f, 0f, 6f), victims);
            Activable turretC = Turret(t, "lvl2_turret_a", Level2 + new Vector3(-6f, 0f, 19f), false, 5f);
            Activable turretD = Turret(t, "lvl2_turret_b", Level2 + new Vector3(6f, 0f, 19f), false, 5f);
            // lvl2_tps_main loops over five entries in the order given. One entry switches both
            // spike plates at once.
            Scenario(t, "lvl2_tps_main", true, false, (1f, new[] { sawA }), (1f, new[] { spikesA, spikesB }),
                (1.5f, new[] { patrol }), (1.5f, new[] { column }), (1f, new[] { sawB }));
            // This is the only scenario with loop false and fake true. It has a single entry at
            // time 0 that holds both lvl2 turrets.
            Scenario(t, "lvl2_tps_fake", false, true, (0f, new[] { turretC, turretD }));

            // Level 3: the floor traps, a fake floor, and the boss turrets behind BOSS_TURRETS.
            Activable s1 = Spikes(t, "lvl3_spikes_a", Level3 + new Vector3(-6f, 0f, -2f), victims);
            Activable s2 = Spikes(t, "lvl3_spikes_b", Level3 + new Vector3(6f, 0f, -2f), victims);
            Activable s3 = Spikes(t, "lvl3_spikes_c", Level3 + new Vector3(0f, 0f, 4f), victims);
            Activable c3 = Column(t, "lvl3_column", Level3 + new Vector3(-8f, 0f, 6f), victims);
            Activable fake = Spikes(t, "lvl3_spikes_fake", Level3 + new Vector3(8f, 0f, 6f), victims);
            // The boss turrets stay on for 2. They do 40 damage every 1.5 instead of the default
            // 60 every 1.2.
            Activable bossA = Turret(t, "boss_turret_a", Level3 + new Vector3(-10f, 0f, 19f), true, 2f, 40, 1.5f);
            Activable bossB = Turret(t, "boss_turret_b", Level3 + new Vector3(10f, 0f, 19f), true, 2f, 40, 1.5f);
            Scenario(t, "floor_traps", true, false, (1.5f, new[] { s1, s3 }), (1.5f, new[] { s2 }), (2f, new[] { c3 }));
            Scenario(t, "fake_floor", true, true, (1f, new[] { fake }));
            // brut_doom alternates the two boss turrets, each entry with a time of 3, and loops.
            Scenario(t, "brut_doom", true, false, (3f, new[] { bossA }), (3f, new[] { bossB }));
        }

        private static void Scenario(GameObject parent, string name, bool loop, bool fake,
            params (float time, Activable[] traps)[] steps)
        {
            // Turns the tuples into TrapScenarioEntry objects one to one, keeping their order.
            var entries = new TrapScenarioEntry[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                entries[i] = new TrapScenarioEntry { Time = steps[i].time, Activables = steps[i].traps };
            }
            Kit.Child(parent, name).Add<TrapScenario>("_entries", entries, "_loop", loop, "_fake", fake);
        }

        /// <summary>A turret on a stand; it fires the boss's straight shot from its muzzle.</summary>
        private static Activable Turret(GameObject parent, string name, Vector3 position, bool refuseImpulse, float onFor,
            int damage = 60, float interval = 1.2f)
        {
            GameObject go = Kit.Child(parent, name, position);
            // The stand is 1.6 tall and centred 0.8 up, so it rests on y 0. The head sits 1.2 up
            // and the muzzle 1.1 in front of it.
            Kit.Box(go, new Vector3(1.2f, 1.6f, 1.2f), new Vector3(0f, 0.8f, 0f));
            GameObject head = Kit.Child(go, "Head", new Vector3(0f, 1.2f, 0f));
            GameObject muzzle = Kit.Child(head, "Muzzle", new Vector3(0f, 0f, 1.1f));
            // The head is passed as the rotor, and the muzzle is a child of the head, so the
            // muzzle follows the head's turn.
            return go.Add<TurretController>("rotor", head.transform, "muzzle", muzzle.transform,
                "projectilePrefab", Prefabs.Current.BossShot, "fireInterval", interval, "damage", damage,
                "activeDuration", onFor, "blockRaycastActivation", refuseImpulse);
        }

        private static Activable Saw(GameObject parent, string name, Vector3 position, int mask)
        {
            GameObject go = Kit.Child(parent, name, position);
            Kit.Box(go, new Vector3(1.6f, 1.6f, 0.4f), new Vector3(0f, 0.8f, 0f), true);
            GameObject blade = Kit.Child(go, "Blade", new Vector3(0f, 0.8f, 0f));
            // Fixed saws always deal 150 damage within a radius of 1.5. Only the position and mask
            // vary.
            return go.Add<CircularSaw>("blade", blade.transform, "damage", 150, "attackRadius", 1.5f, "damageMask", mask);
        }

        private static Activable Patrol(GameObject parent, string name, Vector3 from, Vector3 to, int mask)
        {
            GameObject go = Kit.Child(parent, name, from);
            Kit.Box(go, new Vector3(1.6f, 1.6f, 0.4f), new Vector3(0f, 0.8f, 0f), true);
            GameObject blade = Kit.Child(go, "Blade", new Vector3(0f, 0.8f, 0f));
            // The waypoints are raised 0.8, the same height as the blade. They are children of the
            // traps parent, not of the saw, so they stay in place while the saw moves.
            Transform a = Kit.Child(parent, name + "_point_a", from + Vector3.up * 0.8f).transform;
            Transform b = Kit.Child(parent, name + "_point_b", to + Vector3.up * 0.8f).transform;
            // The saw starts at from, which is waypoint a, so b is listed first as its first
            // target.
            return go.Add<PatrolSaw>("blade", blade.transform, "damage", 150, "attackRadius", 1.5f, "damageMask", mask,
                "waypoints", new[] { b, a }, "moveSpeed", 4f);
        }

        /// <summary>Spikes hidden under a floor plate: Origin is their hidden place, Spikes their raised one.</summary>
        private static Activable Spikes(GameObject parent, string name, Vector3 position, int mask)
        {
            GameObject go = Kit.Child(parent, name, position);
            Kit.Box(go, new Vector3(2f, 0.2f, 2f), new Vector3(0f, 0.1f, 0f), true);
            // Origin is 1 below the plate and Spikes 0.5 above it. The overlap half extents of (1,
            // 0.6, 1) give a 2 × 1.2 × 2 box, as wide as the plate.
            GameObject origin = Kit.Child(go, "Origin", new Vector3(0f, -1f, 0f));
            GameObject spikes = Kit.Child(go, "Spikes", new Vector3(0f, 0.5f, 0f));
            return go.Add<SpikesTrap>("origin", origin.transform, "_spikes", spikes.transform, "damage", 200,
                "overlapHalfExtents", new Vector3(1f, 0.6f, 1f), "damageMask", mask);
        }

        /// <summary>A pillar that rises from under the floor and throws off whatever stands on it.</summary>
        private static Activable Column(GameObject parent, string name, Vector3 position, int mask)
        {
            // The low and high markers are 2 below and 2 above the given position. They sit under
            // the traps parent so they stay put while the column moves.
            Transform low = Kit.Child(parent, name + "_origin", position + Vector3.down * 2f).transform;
            Transform high = Kit.Child(parent, name + "_top", position + Vector3.up * 2f).transform;
            // The 4-tall column starts at the low marker, so at first it lies under the floor.
            GameObject go = Kit.Child(parent, name, low.position);
            Kit.Box(go, new Vector3(2f, 4f, 2f));
            // The Rigidbody is kinematic, so physics does not move the column.
            go.AddComponent<Rigidbody>().isKinematic = true;
            // pushGroundY is 0, the ground's top. The overlap box is centred 2.5 above the
            // column's origin with half extents (1.2, 1, 1.2), slightly wider than the 2 × 2
            // column.
            return go.Add<RisingColumn>("origin", low, "target", high, "pushGroundY", 0f,
                "_overlapOffset", new Vector3(0f, 2.5f, 0f), "_overlapBoxHalfs", new Vector3(1.2f, 1f, 1.2f), "_pushMask", mask);
        }

        private static void Zones(GameObject level)
        {
            // Both zones go on the built-in "Ignore Raycast" layer.
            int ignore = LayerMask.NameToLayer("Ignore Raycast");
            // The kill zone is a 4 × 2 × 4 box in hall 1 at (12, 0, -12). Its target mask holds
            // only "Enemy".
            GameObject kill = Kit.Child(level, "KillZone", Level1 + new Vector3(12f, 0f, -12f), ignore);
            Kit.Box(kill, new Vector3(4f, 2f, 4f), new Vector3(0f, 1f, 0f), true);
            kill.Add<InstantKillZone>("_targetLayers", Kit.Mask("Enemy"));

            // The staff zone is a 3-unit cube in hall 3. Its StaffPickup child sits 1 up inside
            // it, and the zone reacts to the "Player" mask.
            GameObject staff = Kit.Child(level, "StaffZone", Level3 + new Vector3(-12f, 0f, -8f), ignore);
            Kit.Box(staff, new Vector3(3f, 3f, 3f), new Vector3(0f, 1.5f, 0f), true);
            Kit.Child(staff, "StaffPickup", new Vector3(0f, 1f, 0f));
            staff.Add<PlayerTriggerZone>("_playerMask", Kit.Mask("Player"));
        }

        // ---- The boss ------------------------------------------------------------------------

        private static void BossBody(GameObject level)
        {
            GameObject points = Kit.Child(level, "BossPoints");
            // The patrol point's area of 16 gives a 16 × 1 × 16 region around (0, 0, 88). The
            // phase 2 point keeps the default of 4.
            SpawnPoint patrol = Point(points, "boss_patrol", Level3 + new Vector3(0f, 0f, 8f), 16f);
            SpawnPoint phase2 = Point(points, "boss_phase2", Level3 + new Vector3(0f, 0f, 12f));

            // The boss root starts at Level3 + (0,0,10), which is z = 90, on the "Boss" layer. The
            // root, Visual and CollisionProxy all carry the tag "BOSS".
            GameObject root = Kit.Root("Boss", Level3 + new Vector3(0f, 0f, 10f), LayerMask.NameToLayer("Boss"));
            root.tag = "BOSS";
            // The controller's radius of 0.9 and height of 3 match the proxy capsule below.
            Kit.Controller(root, 0.9f, 3f);
            root.AddComponent<Rigidbody>();
            GameObject visual = Kit.Child(root, "Visual");
            visual.tag = "BOSS";
            GameObject proxy = Kit.Child(root, "CollisionProxy");
            proxy.tag = "BOSS";
            var capsule = proxy.AddComponent<CapsuleCollider>();
            capsule.radius = 0.9f;
            capsule.height = 3f;
            // A centre of 1.5, half the height of 3, puts the capsule's bottom at the root's
            // origin.
            capsule.center = new Vector3(0f, 1.5f, 0f);
            // The movement controller takes the CharacterController through GetComponent, so
            // Kit.Controller must run before this line.
            var movement = root.Add<Movement.BaseMovementController>("visual", visual.transform, "collisionProxy", proxy,
                "cc", root.GetComponent<CharacterController>(), "groundMask", Kit.Mask("Ground", "Obstacle"));

            // Armed idle is the default: the boss only moves once Init has armed it. A flinch ends
            // a reload it cuts short, so the attack waiting on OnReloadDone goes on.
            Animator animator = Kit.Animator(visual, Animation.BossAnimatorController.IdleArmedState);
            // Each State call gives a name, a length, the trigger that starts it and an optional
            // (time, event) pair. For example, reload lasts 1.2 and fires OnReloadDone at 1.1.
            animator.AddState(Animation.BossAnimatorController.IdleState, 1f, loop: true);
            animator.State("burst", 0.8f, Animation.BossAnimatorController.BurstShotTrigger)
                .State("single", 0.9f, Animation.BossAnimatorController.SingleShotTrigger, (0.4f, "OnSingleShotFrame"))
                .State("auto", 1.6f, Animation.BossAnimatorController.AutoShotTrigger)
                .State("reload", 1.2f, Animation.BossAnimatorController.ReloadTrigger, (1.1f, "OnReloadDone"))
                .State("jump", 1.2f, Animation.BossAnimatorController.JumpTrigger, (0.3f, "OnJumpLaunch"))
                .State("hit", 0.3f, Animation.BossAnimatorController.HitTrigger, (0.3f, "OnReloadDone"))
                .State("die", 2f, Animation.BossAnimatorController.DieTrigger);
            // The attack controller and BossBrain both get this wrapper rather than the raw
            // Animator.
            var wrapper = visual.Add<Animation.BossAnimatorController>("animator", animator);
            // FirePoint sits 2.2 up and 1.6 forward on Visual, a child of the root.
            GameObject fire = Kit.Child(visual, "FirePoint", new Vector3(0f, 2.2f, 1.6f));
            // The two projectile prefabs differ: BossShot is used for straight shots and BossShell
            // for arcs. The AoE mask hits both the player and enemies, like the traps.
            var attack = visual.Add<BossAttackController>("projectilePrefab", Prefabs.Current.BossShot,
                "arcProjectilePrefab", Prefabs.Current.BossShell, "firePoint", fire.transform,
                "burstDamage", 100, "autoDamage", 60, "singleShotDamage", 150, "jumpDamage", 200,
                "jumpUpwardForce", 0.4f, "jumpKnockbackForce", 8f,
                "animController", wrapper, "movement", movement, "selfTransform", root.transform,
                "aoeMask", Kit.Mask("Player", "Enemy"));
            // The boss's Health is created with 6 of 6. BossBrain also gets the two boss spawn
            // points built at the top of this method.
            root.Add<BossBrain>("movement", movement, "animController", wrapper, "attackController", attack,
                "health", Wire.Make(typeof(global::Player.Health), "maxHealth", 6, "currentHealth", 6),
                "patrolSpawnPoint", patrol, "phase2SpawnPoint", phase2);
        }
    }
}
