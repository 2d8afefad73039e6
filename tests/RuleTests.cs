// The rules the jobs rest on, in plain C#: state machine, locator, level config, save data,
// formations and health.
using System;
using System.Collections.Generic;
using Combat;
using EnemyIsYou;
using EnemyIsYou.GameStates;
using EnemyIsYou.Save;
using EnemyIsYou.Scenarios;
using Host;
using UnityEngine;
using Xunit;
using static EnemyIsYou.GameStates.GameStateType;

namespace Tests
{
    /// <summary>
    /// These facts check the rules below the menu-level jobs directly on their types, with little
    /// or no scene.
    /// </summary>
    public class RuleTests : GameFixture
    {
        /// <summary>
        /// Writes "enter name" and "exit name" into a shared log so that call order across states
        /// can be compared. Entered runs after the log line, which lets a fact call back into the
        /// machine from inside Enter.
        /// </summary>
        private sealed class Recorder : IGameState
        {
            /// <summary>
            /// The log is shared by every recorder in a fact, so its order is the machine's call
            /// order.
            /// </summary>
            private readonly List<string> log;
            private readonly string name;
            public Action Entered;

            public Recorder(List<string> log, string name)
            {
                this.log = log;
                this.name = name;
            }

            public void Enter()
            {
                log.Add("enter " + name);
                Entered?.Invoke();
            }

            public void Exit() => log.Add("exit " + name);
        }

        [Fact]
        public void StateMachine_ExitsBeforeEntering_IgnoresSameAndUnregisteredStates()
        {
            var log = new List<string>();
            var machine = new GameStateMachine();
            machine.Register(MainMenu, new Recorder(log, "menu"));
            machine.Register(Gameplay, new Recorder(log, "play"));
            machine.Initialize(MainMenu);
            // A change to the current state does nothing: no exit, no re-enter.
            machine.ChangeState(MainMenu);
            // Win has no registered state, so the request is ignored and MainMenu stays current.
            machine.ChangeState(Win);
            Assert.Equal(MainMenu, machine.CurrentState);
            machine.ChangeState(Gameplay);
            // Only three entries are logged: the initial enter, then exit before enter for the
            // single real change.
            Assert.Equal(new[] { "enter menu", "exit menu", "enter play" }, log);
            Assert.Equal(Gameplay, machine.CurrentState);
        }

        [Fact]
        public void StateMachine_ChangeRequestedDuringATransitionIsDropped()
        {
            var log = new List<string>();
            var machine = new GameStateMachine();
            var play = new Recorder(log, "play");
            // During play's Enter the hook asks for Lose. The machine is still in its transition,
            // so the request is dropped.
            play.Entered = () => machine.ChangeState(Lose);
            machine.Register(Gameplay, play);
            machine.Register(Lose, new Recorder(log, "lose"));
            machine.Initialize(Gameplay);
            Assert.Equal(Gameplay, machine.CurrentState);
            // The log holds only "enter play", so the dropped request never ran lose's Enter.
            Assert.Equal(new[] { "enter play" }, log);
            // With the hook removed, the same request made outside a transition goes through.
            play.Entered = null;
            machine.ChangeState(Lose);
            Assert.Equal(Lose, machine.CurrentState);
        }

        [Fact]
        public void ServiceLocator_ReplacesByDeclaredType_MissingThrows()
        {
            ServiceLocator.Register("first");
            // Keys are the generic type argument, so a second string replaces the first.
            ServiceLocator.Register("second");
            // Registered as object, this is a separate entry, even though the value is also a
            // string.
            ServiceLocator.Register<object>("as object");
            Assert.Equal("second", ServiceLocator.Resolve<string>());
            Assert.Equal("as object", ServiceLocator.Resolve<object>());
            ServiceLocator.Clear();
            // After Clear, resolving an unregistered type throws instead of returning null.
            Assert.Throws<InvalidOperationException>(() => ServiceLocator.Resolve<string>());
        }

        [Fact]
        public void LevelConfigProvider_RaisesOnlyOnRealChanges()
        {
            var provider = LevelConfigProvider.Instance;
            var raised = new List<string>();
            provider.MaxDashesChanged += () => raised.Add("dashes");
            provider.RechargeTimeChanged += () => raised.Add("recharge");
            provider.CanUseDashChanged += () => raised.Add("dash");
            provider.CanSpendHPChanged += () => raised.Add("hp");

            provider.MaxDashes = 1;
            // Only one "dashes" is raised, so setting 1 matched the value already held and raised
            // nothing.
            provider.MaxDashes = 2;
            Assert.Equal(new[] { "dashes" }, raised);

            var config = ScriptableObject.CreateInstance<LevelConfig>();
            // Fields not listed keep the LevelConfig defaults. maxDashes 2 equals the provider's
            // current 2, so no "dashes" event follows.
            Wire.Fill(config, "maxDashes", 2, "rechargeTime", 1.5f, "canUseCatch", false);
            raised.Clear();
            provider.Initialize(config);
            // Only values that differ raise, in this order: recharge time, then can-use-dash, then
            // can-spend-HP.
            Assert.Equal(new[] { "recharge", "dash", "hp" }, raised);
            Assert.True(provider.CanUseAttack);
            Assert.False(provider.CanUseCatch);
        }

        [Fact]
        public void SaveData_StoredNullLoadsAFreshSave()
        {
            // The JSON literal null is stored, so deserializing gives no object and Load has to
            // make a new save.
            PlayerPrefs.SetString("EnemyIsYou_SaveData", "null");
            SaveDataProvider.Instance.Load();
            Assert.NotNull(SaveDataProvider.Instance.CurrentSave);
        }

        [Fact]
        public void SpawnFormation_SquareCircleAndTriangleAroundTheCenter()
        {
            var c = new Vector3(10f, 1f, 20f);
            Vector3[] square = SpawnFormation.GetPositions(FormationType.Square, 4, c, 2f);
            // Four at spacing 2 form a square of ±2 in x and z around the center, listed row by
            // row: (8,18), (12,18), (8,22), (12,22). The y of the center is kept.
            Assert.Equal(new[] { new Vector3(8f, 1f, 18f), new Vector3(12f, 1f, 18f), new Vector3(8f, 1f, 22f), new Vector3(12f, 1f, 22f) }, square);
            // A single unit stands on the center itself.
            Assert.Equal(new[] { c }, SpawnFormation.GetPositions(FormationType.Square, 1, c, 2f));

            Vector3[] circle = SpawnFormation.GetPositions(FormationType.Circle, 3, c, 2f);
            // Radius 2: the first point lies on +x, at (12, 1, 20).
            Assert.Equal(new Vector3(12f, 1f, 20f), circle[0]);
            Assert.All(circle, p => Assert.Equal(2f, Vector3.Distance(p, c), 3));

            Vector3[] triangle = SpawnFormation.GetPositions(FormationType.Triangle, 3, c, 2f);
            Assert.Equal(10f, triangle[0].x, 3);
            // The triangle has side 2: the apex at x 10, z 20 - 0.866; the two base points at x 9
            // and 11, z 20 + 0.866. The 0.866 is √3/2, half the height of 1.732.
            Assert.Equal(20f - 0.866f, triangle[0].z, 3);
            Assert.Equal(new[] { 9f, 11f }, new[] { triangle[1].x, triangle[2].x });
            Assert.Equal(20f + 0.866f, triangle[2].z, 3);
            // A count of zero gives an empty array.
            Assert.Empty(SpawnFormation.GetPositions(FormationType.Circle, 0, c, 2f));
        }

        [Fact]
        public void Health_ClampsAtZero_DiesOnce_ResetRaisesOnlyWhenChanged()
        {
            var health = new Player.Health();
            var changes = new List<float>();
            int deaths = 0;
            health.Changed += changes.Add;
            health.Dead += () => deaths++;

            // Zero damage raises no Changed event.
            health.ApplyDamage(0);
            health.ApplyDamage(1500);
            // Changed passes the fraction of maximum, so 1500 damage giving 0.5 means a maximum of
            // 3000.
            Assert.Equal(new[] { 0.5f }, changes);
            health.ApplyDamage(5000);
            // 5000 clamps health at 0 and raises Dead once. The 10 that follow change nothing and
            // raise nothing.
            health.ApplyDamage(10);
            Assert.Equal(0, health.Current);
            Assert.True(health.IsDead);
            Assert.Equal(1, deaths);
            Assert.Equal(new[] { 0.5f, 0f }, changes);

            health.Reset();
            // The first Reset raises 1. The second finds health already full and stays silent.
            health.Reset();
            Assert.Equal(new[] { 0.5f, 0f, 1f }, changes);
            Assert.False(health.IsDead);
        }
    }
}
