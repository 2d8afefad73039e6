// Jobs 8-14: player, enemies, boss, waves, traps and zones, played from the host.
using System.Collections.Generic;
using System.Linq;
using Boss;
using Enemy;
using Host;
using EnemyIsYou.Enemy;
using Selvero.TurretSystem;
using Traps;
using Triggers;
using Turret;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CombatTests : GameFixture
    {
        /// <summary>Level 2 just after its first dialogue: the player moves, dashes and attacks.</summary>
        private void Level2Play()
        {
            ContinueToLevel(1);
            SkipUntil("A second hall");
        }

        /// <summary>Level 1 up to the release of its first, held wave of melee enemies.</summary>
        private void Level1Release()
        {
            StartLevel1();
            SkipDialogue();
            SkipUntil("They stopped");
        }

        [Fact]
        public void Job08_Player_ThrowsImpulseMovesAimsAndDashesWithRecharge()
        {
            Level2Play();
            Vector3 start = Player.transform.position;
            var saw = All<CircularSaw>().OrderBy(s => Vector3.Distance(s.transform.position, start)).First();
            Assert.True(saw.CanBeActivated);
            Aim(saw.transform.position);
            Run("click left", "wait 1");
            Assert.False(saw.CanBeActivated);
            Run("click left", "wait 0.25");
            Assert.Empty(All<Player.ImpulseProjectile>());

            Run("press d", "wait 1", "release d");
            Assert.True(Player.transform.position.x > start.x + 3f);
            Vector3 p = Player.transform.position;
            Aim(p + new Vector3(0f, 0f, 6f));
            Run("wait 0.5");
            Assert.True(Vector3.Dot(Player.Movement.Forward, Vector3.forward) > 0.9f);

            Run("tap space", "wait 0.4");
            Assert.Equal(0, Player.DashCharges.CurrentCharges);
            Assert.True(Player.transform.position.z > p.z + 2f);
            Run("wait 2");
            Assert.Equal(1, Player.DashCharges.CurrentCharges);
        }

        [Fact]
        public void Job09_MeleeEnemy_ChasesFacesHitsPlayer_StunnedAndDropsSoul()
        {
            Level1Release();
            var melee = All<MeleeEnemyBrain>().First();
            float far = Vector3.Distance(melee.transform.position, Player.transform.position);
            Assert.True(WaitUntil(() => Player.Health.Current < 3000, 8f));
            Assert.True(Vector3.Distance(melee.transform.position, Player.transform.position) < far - 3f);
            melee = All<MeleeEnemyBrain>().OrderBy(m => Vector3.Distance(m.transform.position, Player.transform.position)).First();
            Vector3 toPlayer = (Player.transform.position - melee.transform.position).normalized;
            Assert.True(Vector3.Dot(melee.Movement.Forward, toPlayer) > 0.7f);

            var other = All<MeleeEnemyBrain>().First(m => m != melee);
            Assert.Empty(All<Combat.SoulProjectile>());
            other.GetComponent<EnemyHealth>().Kill();
            Assert.True(other.IsDead);
            Assert.NotEmpty(All<Combat.SoulProjectile>());

            // A stunning hit (as a saw's) pushes it away; it recovers and goes on.
            melee.GetComponent<EnemyHealth>().TakeDamage(new HitData(1, -toPlayer, melee.transform.position, 0.5f, false, 5f));
            Assert.True(melee.Movement.IsStunned);
            Run("wait 1.5");
            Assert.False(melee.Movement.IsStunned);
        }

        [Fact]
        public void Job10_RangedEnemy_ChasesIntoRangeAndShootsAnArc_DiesOnK()
        {
            Start(SceneBuilder.Sandbox);
            Run("wait 0.6", "tap n", "wait 3", "tap m");
            var ranged = All<RangedEnemyBrain>().First();
            var target = GameObjectNamed("Dummy").transform.position;
            float far = Vector3.Distance(ranged.transform.position, target);
            Assert.True(WaitUntil(() => All<RangedProjectile>().Any(), 8f));
            Assert.True(Vector3.Distance(ranged.transform.position, target) < far - 2f);

            var shot = All<RangedProjectile>().First();
            float launch = shot.transform.position.y, top = launch;
            for (int i = 0; i < 20 && shot != null; i++)
            {
                top = Mathf.Max(top, shot.transform.position.y);
                Run("wait 0.02");
            }
            Assert.True(top > launch + 0.3f);

            Run("tap k", "wait 0.1");
            Assert.NotEmpty(All<RangedEnemyBrain>());
            Assert.True(All<RangedEnemyBrain>().All(r => r.IsDead));
        }

        [Fact]
        public void Job11_Boss_AttacksShowsHudBar_ThrownEnemiesHurtItIntoPhase3()
        {
            PlayLevel3ToStaff();
            SkipDialogue();
            var boss = BossBrain.Instance;
            bool Fired() => All<BossArcProjectile>().Any() || All<BossProjectile>().Any(p => Vector3.Distance(p.transform.position, boss.transform.position) < 4f);
            Assert.True(WaitUntil(Fired, 10f, 1f / 60f));
            Assert.Contains("slider BossHealthBar = 1", Screen());

            // Each caught enemy thrown at the boss hits it once; into phase 3 the throws come from
            // about 15 m, where the flying body can reach the boss in the frame its sweep does.
            for (int hits = 0; hits < 4; hits++)
            {
                int before = boss.Health.Current;
                for (int i = 0; i < 100 && !ThrowFrom(boss, hits < 2 ? 0f : 15f); i++)
                {
                    Run("wait 0.2");
                }
                Assert.Equal(before - 1, boss.Health.Current);
            }
            Assert.Equal(BossPhase.Phase3, boss.CurrentPhase);
            Run("wait 0.5");
            Assert.Contains("slider BossHealthBar = 0.33", Screen());

            // A fresh fight: near the player the boss leaps in an arc. A phase change in mid-air
            // cuts the leap and the boss leaps again at once; the cut leap's end leaves the new one
            // marked running, so the boss's death stops it where it is.
            PlayLevel3ToStaff();
            SkipDialogue();
            boss = BossBrain.Instance;
            void Hit(int damage) => boss.TakeDamage(new HitData(damage, Vector3.forward, boss.transform.position));
            WalkTo(boss.transform.position);
            Assert.True(WaitUntil(() => boss.transform.position.y > 1f, 10f, 1f / 60f), Screen());
            Hit(2);
            Run("wait 0.05");
            Hit(10);
            Vector3 died = boss.transform.position;
            Run("wait 1");
            Assert.Equal(died, boss.transform.position);

            // Another: a phase change cuts an attack and the next starts in the next frame; the cut
            // attack's end leaves the new one cancellable, so no shot follows the boss's death.
            PlayLevel3ToStaff();
            SkipDialogue();
            boss = BossBrain.Instance;
            List<Component> Shots() => All<BossProjectile>().Cast<Component>().Concat(All<BossArcProjectile>()).ToList();
            Assert.True(WaitUntil(Fired, 10f, 1f / 60f));
            Hit(2);
            Run("wait 0.02");
            Hit(10);
            var shots = Shots();
            Assert.False(WaitUntil(() => Shots().Except(shots).Any(), 4f, 1f / 60f));
        }

        /// <summary>Walks to the distance from the boss, unless 0, then catches and throws an enemy at it.</summary>
        private bool ThrowFrom(BossBrain boss, float distance)
        {
            if (distance > 0f)
            {
                Vector3 away = Player.transform.position - boss.transform.position;
                away.y = 0f;
                WalkTo(boss.transform.position + away.normalized * distance);
            }
            return ThrowEnemyAt(boss);
        }

        [Fact]
        public void Job12_Waves_HeldSquadsReleased_ProgressBar_GateHeldWhileRunning()
        {
            ContinueToLevel(1);
            SkipUntil("A second hall");
            SkipUntil("The turret wall rises", 8f);
            DialogueUntil("They wait at the far end", 15f);
            Assert.Equal(5, Living.Count());
            Assert.True(All<MeleeEnemyBrain>().All(b => !b.enabled));
            Assert.Contains("slider LevelBar = 1", Screen());
            SkipDialogue();
            Run("wait 0.2");
            Assert.True(All<MeleeEnemyBrain>().All(b => b.enabled));

            Run("tap f12");
            Living.First().Kill();
            Run("wait 0.1");
            Assert.DoesNotContain("slider LevelBar = 1", Screen());
            KillUntil("They keep coming");
            SkipDialogue();
            Run("wait 1");
            Assert.Contains("lvl2_exit_gate lowered", Screen());
            KillUntil("One more dash");
            Run("wait 1");
            Assert.Contains("lvl2_exit_gate raised", Screen());

            // A wave started again while it runs lets the gate go when the second run ends.
            var director = Combat.SpawnerDirector.Instance;
            director.StartScenario("lvl2_w2");
            director.StartScenario("lvl2_w2");
            Run("wait 1");
            Assert.Contains("lvl2_exit_gate lowered", Screen());
            Run("wait 3");
            Assert.Contains("lvl2_exit_gate raised", Screen());

            // A loop with no delays spawns one pass a frame; the timer only ends a run that never yields.
            foreach (var step in director.GetScenario("lvl3_infinite_waves").steps)
                step.delayBefore = step.delayAfter = 0f;
            int living = Living.Count();
            _ = director.RunScenarioAsync("lvl3_infinite_waves", new System.Threading.CancellationTokenSource(2000).Token);
            Assert.Equal(living + 4, Living.Count());
            Run("wait 0.05");
            Assert.Equal(living + 16, Living.Count());
            director.StopScenario();
        }

        [Fact]
        public void Job13_Traps_MainScenarioFiresInTurn_FakeKeepsTurretsOff_ImpulseTurretCounted()
        {
            Level2Play();
            var turret = All<TurretController>().Where(t => !t.BlockRaycastActivation)
                .OrderBy(t => Vector3.Distance(t.transform.position, Player.transform.position)).First();
            Aim(turret.transform.position);
            Run("click left", "wait 2");
            Assert.Equal(1, TurretSystem.Instance.ActiveCount);
            Assert.True(WaitUntil(() => TurretSystem.Instance.ActiveCount == 0, 8f));

            DialogueUntil("The turret wall rises", 8f);
            var fired = new List<string>();
            foreach (var trap in All<Activable>())
            {
                trap.Activated += () => fired.Add(trap.name);
            }
            SkipDialogue();
            Run("wait 1.2");
            Assert.Equal(new[] { "lvl2_saw_a" }, fired);
            Assert.False(Find<CircularSaw>("lvl2_saw_a").CanBeActivated);
            Run("wait 2.6");
            Assert.Equal(new[] { "lvl2_saw_a", "lvl2_spikes_a", "lvl2_spikes_b", "lvl2_patrol_saw" }, fired);
            Assert.True(Find<TrapScenario>("lvl2_tps_fake").IsPlaying);
            Assert.Equal(0, TurretSystem.Instance.ActiveCount);

            // The script stops both scenarios after five seconds: every trap winds down.
            Run("wait 1.5");
            Assert.False(Find<TrapScenario>("lvl2_tps_main").IsPlaying);
            Run("wait 2");
            Assert.True(Find<CircularSaw>("lvl2_saw_a").CanBeActivated);

        }

        [Fact]
        public void Job14_InstantKillZone_KillsEnemyThatWalksIn()
        {
            Level1Release();
            var zone = Find<InstantKillZone>();
            Bounds area = zone.GetComponent<Collider>().bounds;
            WalkTo(new Vector3(area.center.x, 0f, area.min.z - 2.5f));
            Assert.True(WaitUntil(() => All<EnemyHealth>().Any(e => e.CurrentHealth <= 0), 10f), Screen());
            var dead = All<EnemyHealth>().First(e => e.CurrentHealth <= 0);
            Vector3 at = dead.transform.position;
            Assert.InRange(at.x, area.min.x - 0.5f, area.max.x + 0.5f);
            Assert.InRange(at.z, area.min.z - 0.5f, area.max.z + 0.5f);
            Assert.Equal(LayerMask.NameToLayer("Dead"), dead.gameObject.layer);
        }
    }
}
