// Jobs 1-4 and 19-23: boot, menu, new game, Continue, pause, lose, win, debug panel, save data.
using Audio;
using System.Linq;
using EnemyIsYou.Debugging;
using EnemyIsYou.GameStates;
using EnemyIsYou.Save;
using Host;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each fact drives the running game through the fixture's text commands (Run), then checks the
    /// text dump from Screen(), the current State and, where needed, private fields read with
    /// Wire.Get.
    /// </summary>
    public class MenuTests : GameFixture
    {
        /// <summary>
        /// Reads the AudioManager singleton's private "mixer" field and returns the named exposed
        /// parameter in decibels. The Assert fails the calling fact if the mixer has no such
        /// parameter, instead of returning a default.
        /// </summary>
        private static float MixerDb(string parameter)
        {
            var mixer = (AudioMixer)Wire.Get(AudioManager.Instance, "mixer");
            Assert.True(mixer.GetFloat(parameter, out float db));
            return db;
        }

        [Fact]
        public void Job01_Boot_LoadingFillsThenMainMenuWithMusic()
        {
            Start();
            Run("wait 1.5");
            var cells = (UnityEngine.UI.Image[])Wire.Get(UI.LoadingScreen.Instance, "cells");
            // At 1.5 s the loading bar must be part way: at least one cell lit but not all of
            // them.
            Assert.InRange(cells.Count(c => c.enabled), 1, cells.Length - 1);
            string loading = Screen();
            Assert.Contains("canvas LoadingScreen", loading);
            // Menu music must not start while the loading screen is still up.
            Assert.DoesNotContain("music: music_menu", loading);

            // This brings the total to 4.5 s, by which time loading has to be over and the main
            // menu shown with its music.
            Run("wait 3");
            string menu = Screen();
            Assert.Contains("canvas MainMenu", menu);
            Assert.DoesNotContain("canvas LoadingScreen", menu);
            Assert.Contains("music: music_menu", menu);
            Assert.Equal(GameStateType.MainMenu, State);
        }

        [Fact]
        public void Job02_MenuSettings_VolumeKeptAfterCloseAndRestart_ExitQuits()
        {
            BootToMenu();
            Run("ui Settings", "slider Music 0.1", "ui Close");
            // Slider 0.1 is expected at -20 dB, which is 20·log10(0.1), checked to two decimals.
            Assert.Equal(-20f, MixerDb(AudioManager.MusicVolumeParam), 2);

            // Hidden with the settings open and shown again, the menu has its buttons back.
            var main = UI.UIManager.Instance.GetScreen<UI.MainScreen>(UI.GameScreenType.MainMenu);
            // Settings is opened first so the Hide and Show happen while the settings panel covers
            // the menu.
            Run("ui Settings");
            main.Hide();
            main.Show();
            Run("wait 0.5");
            Assert.Contains("button Start", Screen());

            // After a restart, both the mixer value and the slider position must come back from
            // what was stored, not from defaults.
            Restart();
            Assert.Equal(-20f, MixerDb(AudioManager.MusicVolumeParam), 2);
            Run("ui Settings");
            Assert.Contains("slider Music = 0.1", Screen());
            Run("ui Close", "ui Exit");
            // The Exit button is expected to end the command host.
            Assert.True(Cmd.Ended);
        }

        [Fact]
        public void Job03_NewGame_StartPlaysCutsceneThenLevelOneDialogue()
        {
            BootToMenu();
            Run("ui Start", "wait 1");
            // One second after Start, the game is in the cutscene state with its canvas up.
            Assert.Equal(GameStateType.CutScene, State);
            Assert.Contains("canvas Cutscene", Screen());

            // The cutscene gets up to 12 s to hand over to gameplay before the level's first line
            // is awaited.
            Assert.True(WaitUntil(() => State == GameStateType.Gameplay, 12f));
            DialogueUntil("Where am I");
            Assert.Contains("camera: first_level_cutscene_cam", Screen());
        }

        [Fact]
        public void Job04_Continue_DisabledWithoutReachedLevel_StartsSavedLevel()
        {
            BootToMenu();
            // On a fresh save Continue is drawn disabled, and clicking it reports that it is not
            // interactable instead of changing state.
            Assert.Contains("button Continue (disabled)", Screen());
            Assert.Contains("not interactable", Run("ui Continue"));

            // ResetAll clears the disabled-Continue run so that ContinueToLevel starts from a save
            // that has a reached level.
            ResetAll();
            ContinueToLevel(1);
            DialogueUntil("A second hall");
            // ContinueToLevel(1) must put the player within one unit of the spawn point named for
            // level 2.
            Assert.True(Vector3.Distance(PointAt("level2_player_spawn"), Player.transform.position) < 1f);
        }

        [Fact]
        public void Job19_Pause_EscTogglesPanelAndRestoresPlayerInput()
        {
            ContinueToLevel(1);
            SkipUntil("A second hall");
            // The player action map is read directly so that the checks below see input being
            // disabled, not just the panel drawn.
            var actions = Assets._EnemyIsYou.Scripts.Inputs.InputManager.Instance.Actions;
            Assert.True(actions.Player.enabled);

            Run("tap escape");
            Assert.Contains("canvas PausePanel", Screen());
            Assert.False(actions.Player.enabled);
            float x = Player.transform.position.x;
            // Holding D for half a second while paused must leave x unchanged to two decimals.
            Run("press d", "wait 0.5", "release d");
            Assert.Equal(x, Player.transform.position.x, 2);

            Run("tap escape");
            Assert.DoesNotContain("canvas PausePanel", Screen());
            Assert.True(actions.Player.enabled);
            Run("press d", "wait 0.5", "release d");
            // The same half-second of D after unpausing must now move the player more than one
            // unit.
            Assert.True(Player.transform.position.x > x + 1f);
        }

        [Fact]
        public void Job20_Lose_ScreenAfterDeath_RetryReturnsToPlayableMenu()
        {
            ContinueToLevel(1);
            PlayLevel2ToExitGateWave();
            // One second after the kill, the lose state and its music are already active but the
            // lose screen is still held back.
            Run("ui KillPlayer", "wait 1");
            Assert.Equal(GameStateType.Lose, State);
            Assert.Contains("music: music_lose", Screen());
            Assert.DoesNotContain("canvas LoseScreen", Screen());

            // Five more seconds (six after death) bring up the lose screen.
            Run("wait 5");
            Assert.Contains("canvas LoseScreen", Screen());
            Run("ui Retry");
            // Screen() is passed as the failure message so that a timeout prints the dump it timed
            // out on.
            Assert.True(WaitUntil(() => State == GameStateType.MainMenu && Screen().Contains("music: music_menu"), 8f), Screen());

            // The level plays again from its start; the stopped wave no longer holds the exit gate.
            Run("wait 0.5", "ui Continue");
            Assert.Equal(GameStateType.Gameplay, State);
            PlayLevel2ToExitGateWave();
            // Killing up to the "One more dash" line clears the wave, and the exit gate has to be
            // raised one second later.
            KillUntil("One more dash");
            Run("wait 1");
            Assert.Contains("lvl2_exit_gate raised", Screen());
        }

        [Fact]
        public void Job21_Win_ScreenAfterBoss_BackReturnsToPlayableMenu()
        {
            PlayLevel3ToWin();
            Assert.Contains("canvas WinScreen", Screen());
            Assert.Contains("music: music_win", Screen());
            Run("ui Back");
            // Back from the win screen has the same 8 s limit to reach the menu with its music as
            // Retry does.
            Assert.True(WaitUntil(() => State == GameStateType.MainMenu && Screen().Contains("music: music_menu"), 8f), Screen());
            Run("wait 0.5", "ui Continue");
            // After a win, Continue opens on the line "So you are the one".
            DialogueUntil("So you are the one");
        }

        [Fact]
        public void Job22_DebugPanel_F12_GodMode_Targets_LevelSelect()
        {
            StartLevel1();
            SkipDialogue();
            SkipUntil("They stopped");
            Assert.DoesNotContain("canvas DebugPanel", Screen());
            // F12 opens the panel. After four seconds in god mode health still reads 3000, the
            // full value (1500 damage is half of it in RuleTests).
            Run("tap f12", "toggle GodMode on", "wait 4");
            Assert.True(DebugPanel.IsInvincible);
            Assert.Equal(3000, Player.Health.Current);

            var melee = All<Enemy.MeleeEnemyBrain>().ToList();
            Assert.NotEmpty(melee);
            Run("ui ClearTargets");
            // ClearTargets must null the private "player" field of every melee brain found.
            Assert.All(melee, m => Assert.Null(Wire.Get(m, "player")));
            Run("ui SetTargets");
            // SetTargets must point each melee brain back at the player brain's own transform, not
            // at the root player object.
            Assert.All(melee, m => Assert.Same(Player.Brain.transform, Wire.Get(m, "player")));

            Run("dropdown Level 2");
            // Picking level 2 in the dropdown writes ReachedLevel 2 into the current save at once.
            Assert.Equal(2, SaveDataProvider.Instance.CurrentSave.ReachedLevel);
            // The level pick then returns to the main menu, where Continue has to be drawn
            // enabled.
            Assert.True(WaitUntil(() => State == GameStateType.MainMenu && Screen().Contains("button Continue") && !Screen().Contains("Continue (disabled)"), 8f), Screen());
            Run("tap f12");
            // Reopening the panel after the scene change must show the dropdown still on 2.
            Assert.Contains("dropdown Level = 2", Screen());
            Run("tap f12");
            Assert.DoesNotContain("canvas DebugPanel", Screen());
        }

        [Fact]
        public void Job23_SaveData_SavedAsJsonLoadedAtStartAndReset()
        {
            SaveReachedLevel(2);
            // The save is read back raw from the "EnemyIsYou_SaveData" PlayerPrefs key and parsed
            // as JSON, to check the stored ReachedLevel field.
            string json = PlayerPrefs.GetString("EnemyIsYou_SaveData");
            Assert.Equal(2, (int)Newtonsoft.Json.Linq.JObject.Parse(json)["ReachedLevel"]);
            BootToMenu();
            // A boot after saving must load ReachedLevel 2 into the provider and enable Continue.
            Assert.Equal(2, SaveDataProvider.Instance.CurrentSave.ReachedLevel);
            Assert.DoesNotContain("Continue (disabled)", Screen());

            Run("tap f12", "ui DeleteSave");
            // DeleteSave must bring ReachedLevel back to 0 and, within 8 s, redraw Continue as
            // disabled.
            Assert.True(WaitUntil(() => Screen().Contains("Continue (disabled)"), 8f), Screen());
            Assert.Equal(0, SaveDataProvider.Instance.CurrentSave.ReachedLevel);
        }
    }
}
