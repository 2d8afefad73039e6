// Jobs 5-7: the three level scripts, played from the host with the debug panel's kills.
using System.Linq;
using Assets._EnemyIsYou.Scripts.Inputs;
using EnemyIsYou.Enemy;
using EnemyIsYou.GameStates;
using EnemyIsYou.Save;
using EnemyIsYou.Scenarios;
using Traps;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test gets a fresh engine, prefs file and game statics from GameFixture. It drives the
    /// host with typed commands and asserts on the printed screen text, the dialogue line and the
    /// game's singletons.
    /// </summary>
    public class LevelTests : GameFixture
    {
        /// <summary>
        /// Find searches inactive components too and returns null for an unknown name, so a
        /// misspelt scenario name fails here with a NullReferenceException rather than an
        /// assertion.
        /// </summary>
        private static bool Playing(string trapScenario) => Find<TrapScenario>(trapScenario).IsPlaying;

        [Fact]
        public void Job05_Level1Script_GatesDialoguesWavesUnlocksAndWalkToLevel2()
        {
            StartLevel1();
            Run("wait 1");
            // The screen reports each gate as "name raised" or "name lowered". The one-second wait
            // gives the gate time to reach its new state before it is read.
            Assert.Contains("lvl1_in_gate raised", Screen());
            SkipDialogue();

            // The first wave marches to its rally point and is held there through the dialogue.
            DialogueUntil("They stopped");
            Assert.Equal(4, Living.Count());
            Assert.Contains("camera: first_level_gp_cam", Screen());
            // The test tracks only the first EnemyHealth found. It must stay within 0.1 units for
            // a second while the dialogue is open, then move more than 1 unit in the second after
            // the dialogue is skipped.
            Vector3 held = All<EnemyHealth>().First().transform.position;
            Run("wait 1");
            Assert.True(Vector3.Distance(held, All<EnemyHealth>().First().transform.position) < 0.1f);
            SkipDialogue();
            Run("wait 1");
            Assert.True(Vector3.Distance(held, All<EnemyHealth>().First().transform.position) > 1f);

            // Tutorial: input stops for the turret dialogue, then attack unlocks and the turrets run.
            DialogueUntil("Turrets!", 8f);
            // This is read while the turret dialogue is still open. The Player action map must be
            // off at this point.
            Assert.False(InputManager.Instance.Actions.Player.enabled);
            SkipDialogue();
            // There is no wait after SkipDialogue, so attack must already be unlocked and the
            // scenario playing once the dialogue closes.
            Assert.True(LevelConfigProvider.Instance.CanUseAttack);
            Assert.True(Playing("lvl1_tps"));
            SkipUntil("Lure them", 8f);

            // KillUntil opens the debug panel with f12 if it is closed. It then keeps pressing
            // KillAllEnemies while any enemy lives, until the named line appears.
            KillUntil("You are fast now");
            SkipDialogue();
            Assert.True(LevelConfigProvider.Instance.CanUseDash);
            KillUntil("More of them");
            SkipDialogue();
            SkipUntil("The statue", 15f);
            Run("wait 1");
            Assert.Contains("lvl1_statue raised", Screen());
            KillUntil("The hall is quiet");
            SkipDialogue();
            Run("wait 2");
            Assert.Contains("lvl2_in_gate raised", Screen());
            Assert.Contains("lvl1_gate raised", Screen());

            // The player walks to level 2 on the nav path; the reached level is saved.
            DialogueUntil("A second hall", 20f);
            // The player must end within 1.5 units of the level 2 spawn point, and ReachedLevel
            // must be saved as 1 by then.
            Assert.True(Vector3.Distance(PointAt("level2_player_spawn"), Player.transform.position) < 1.5f);
            Assert.Equal(1, SaveDataProvider.Instance.CurrentSave.ReachedLevel);

            // A new game that dies during the first wave: the wave's last kills start nothing more.
            Run("ui DeleteSave");
            // Deleting the save returns to the main menu, and Continue is shown disabled because
            // nothing is saved.
            Assert.True(WaitUntil(() => State == GameStateType.MainMenu && Screen().Contains("Continue (disabled)"), 8f), Screen());
            Run("wait 0.5", "ui Start", "wait 0.5");
            DialogueUntil("Where am I");
            SkipDialogue();
            SkipUntil("They stopped");
            SkipUntil("Turrets!", 8f);
            SkipUntil("Lure them", 8f);
            // The player is killed before the enemies, so the wave's last deaths happen after
            // defeat. The test expects the Lose state, no living enemies and the level 1 entry
            // gate lowered again.
            Run("wait 0.5", "tap f12", "ui KillPlayer", "ui KillAllEnemies", "wait 3");
            Assert.Equal(GameStateType.Lose, State);
            Assert.Empty(Living);
            Assert.Contains("lvl1_in_gate lowered", Screen());
        }

        [Fact]
        public void Job06_Level2Script_TrapsWavesSecondDashAndWalkToLevel3()
        {
            ContinueToLevel(1);
            SkipUntil("A second hall");
            DialogueUntil("The turret wall rises", 8f);
            Run("wait 1");
            Assert.Contains("lvl2_turret_gate raised", Screen());
            SkipDialogue();
            Assert.True(Playing("lvl2_tps_main"));

            DialogueUntil("They wait at the far end", 15f);
            Assert.False(Playing("lvl2_tps_main"));
            SkipDialogue();
            KillUntil("They keep coming");
            SkipDialogue();
            Run("wait 1");
            Assert.Contains("music: music_fight", Screen());
            KillUntil("One more dash");
            // Max dash charges go from 1 to 2 only when the "One more dash" dialogue is skipped,
            // not when the line first shows.
            Assert.Equal(1, Player.DashCharges.MaxCharges);
            SkipDialogue();
            Assert.Equal(2, Player.DashCharges.MaxCharges);
            KillUntil("The last door");
            SkipDialogue();

            DialogueUntil("So you are the one", 20f);
            // The spawn point is named "lvl3_plaer_spawn" and is looked up by that exact name.
            // ReachedLevel becomes 2 once the player is there.
            Assert.True(Vector3.Distance(PointAt("lvl3_plaer_spawn"), Player.transform.position) < 1.5f);
            Assert.Equal(2, SaveDataProvider.Instance.CurrentSave.ReachedLevel);
        }

        [Fact]
        public void Job07_Level3Script_StaffUnlocksCatchAndHeals_BossDeathEndsInWin()
        {
            // The callback runs after the level 3 dialogues and before the walk to the trigger
            // zone. At that point the staff is hidden, catch is locked, and the player takes 500
            // damage.
            PlayLevel3ToStaff(() =>
            {
                Assert.False(Player.Brain.Staff.activeSelf);
                Assert.False(LevelConfigProvider.Instance.CanUseCatch);
                Player.Health.ApplyDamage(500);
            });
            Assert.True(Player.Brain.Staff.activeSelf);
            Assert.True(LevelConfigProvider.Instance.CanUseCatch);
            // After 500 damage the player would have 2500 if nothing healed. A reading of 3000
            // shows that reaching the staff restores health.
            Assert.Equal(3000, Player.Health.Current);
            SkipDialogue();

            Run("wait 4");
            Assert.Contains("BOSS_TURRETS raised", Screen());
            Assert.True(Living.Any());
            KillBossByThrows();
            // The count covers every EnemyHealth, dead ones included, taken just after the boss
            // dies. If the count after eight more seconds is no higher, no new enemies spawned
            // after the death.
            int spawned = All<EnemyHealth>().Count();
            Run("wait 1");
            // About a second after the boss's death, the boss health bar is gone from the screen
            // and the floor_traps scenario has stopped.
            Assert.DoesNotContain("slider BossHealthBar", Screen());
            Assert.False(Playing("floor_traps"));
            Run("wait 8");
            Assert.True(All<EnemyHealth>().Count() <= spawned);
            SkipUntil("It is over", 10f);
            Assert.True(WaitUntil(() => State == GameStateType.Win, 5f));
        }
    }
}
