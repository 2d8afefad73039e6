// Stand-in for Cysharp UniTask's player loop: pending waits checked once per frame in Engine.Updated.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>A pending wait: Check runs once per frame and returns true when the wait is over.</summary>
    internal abstract class FrameWaiter
    {
        public UniTaskPromise Promise;
        public CancellationToken Token;
        public CancellationTokenRegistration Registration;

        public abstract bool Check();
    }

    internal sealed class DelayWaiter : FrameWaiter
    {
        private readonly double seconds;
        private readonly DelayType type;
        private double elapsed;

        public DelayWaiter(double seconds, DelayType type)
        {
            this.seconds = seconds;
            this.type = type;
        }

        public override bool Check()
        {
            elapsed += type == DelayType.DeltaTime ? Time.deltaTime : Time.unscaledDeltaTime;
            // The tolerance absorbs float rounding so 1 s at 1/60 s frames takes exactly 60 frames.
            return elapsed >= seconds - 1e-6;
        }
    }

    /// <summary>WaitUntil with a predicate; with none, done at the first check (Yield, NextFrame).</summary>
    internal sealed class PredicateWaiter : FrameWaiter
    {
        private readonly Func<bool> predicate;

        public PredicateWaiter(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool Check() => predicate == null || predicate();
    }

    /// <summary>
    /// Runs the waits in Engine.Updated, in the order they were registered. A wait registered
    /// while the tick runs (by a continuation) is first checked in the next frame's tick.
    /// Engine.Resetting drops every pending wait.
    /// </summary>
    internal static class UniTaskLoop
    {
        private static List<FrameWaiter> waiters = new List<FrameWaiter>();
        private static List<FrameWaiter> running = new List<FrameWaiter>();
        private static int generation;

        static UniTaskLoop()
        {
            Engine.Updated += Tick;
            Engine.Resetting += Reset;
        }

        /// <summary>Makes sure the loop is hooked to the engine (DOTween calls this so UniTask ticks first).</summary>
        internal static void EnsureHooked()
        {
        }

        internal static UniTask Register(FrameWaiter waiter, CancellationToken token, bool cancelImmediately)
        {
            var promise = new UniTaskPromise();
            if (token.IsCancellationRequested)
            {
                promise.TrySetCanceled(token);
                return new UniTask(promise);
            }
            waiter.Promise = promise;
            waiter.Token = token;
            if (cancelImmediately && token.CanBeCanceled)
            {
                waiter.Registration = token.Register(() => promise.TrySetCanceled(token));
            }
            waiters.Add(waiter);
            return new UniTask(promise);
        }

        private static void Tick()
        {
            var current = waiters;
            running = current;
            waiters = new List<FrameWaiter>();
            var keep = new List<FrameWaiter>(current.Count);
            int gen = generation;
            foreach (var w in current)
            {
                if (generation != gen)
                {
                    return;
                }
                if (w.Promise.IsCompleted)
                {
                    w.Registration.Dispose();
                    continue;
                }
                if (w.Token.IsCancellationRequested)
                {
                    w.Registration.Dispose();
                    w.Promise.TrySetCanceled(w.Token);
                    continue;
                }
                bool done;
                try
                {
                    done = w.Check();
                }
                catch (Exception e)
                {
                    w.Registration.Dispose();
                    w.Promise.TrySetException(e);
                    continue;
                }
                if (done)
                {
                    w.Registration.Dispose();
                    w.Promise.TrySetResult();
                }
                else
                {
                    keep.Add(w);
                }
            }
            if (generation != gen)
            {
                return;
            }
            keep.AddRange(waiters);
            waiters = keep;
            running = new List<FrameWaiter>();
        }

        private static void Reset()
        {
            // Immediate-cancel registrations are removed too, so no dropped wait resumes later.
            foreach (var w in waiters)
            {
                w.Registration.Dispose();
            }
            foreach (var w in running)
            {
                w.Registration.Dispose();
            }
            waiters = new List<FrameWaiter>();
            running = new List<FrameWaiter>();
            generation++;
        }
    }
}
