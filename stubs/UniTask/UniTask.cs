// Stand-in for Cysharp UniTask: the awaitable UniTask and its frame-loop factories (Delay, WaitUntil, Yield, NextFrame).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Which clock a Delay counts.</summary>
    public enum DelayType
    {
        /// <summary>Scaled frame time (Time.deltaTime).</summary>
        DeltaTime,
        /// <summary>Real time; here the unscaled frame time too, so runs stay deterministic.</summary>
        Realtime
    }

    /// <summary>The player-loop phase a wait resumes in; every wait here resumes in the Update phase.</summary>
    public enum PlayerLoopTiming
    {
        Update
    }

    /// <summary>
    /// An awaitable operation. default(UniTask) is an already completed one; otherwise it wraps a
    /// promise completed by an async method, a completion source or a frame waiter.
    /// </summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly UniTaskPromise promise;

        internal UniTask(UniTaskPromise promise)
        {
            this.promise = promise;
        }

        public static readonly UniTask CompletedTask = default;

        public Awaiter GetAwaiter() => new Awaiter(promise);

        public static UniTask Delay(int millisecondsDelay)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay));
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, CancellationToken cancellationToken = default)
        {
            return Delay(delayTimeSpan, DelayType.DeltaTime, PlayerLoopTiming.Update, cancellationToken);
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default,
            bool cancelImmediately = false)
        {
            if (delayTimeSpan < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(delayTimeSpan), "Delay does not allow minus delayTimeSpan.");
            }
            return UniTaskLoop.Register(new DelayWaiter(delayTimeSpan.TotalSeconds, delayType), cancellationToken, cancelImmediately);
        }

        /// <summary>Resumes in the first Update phase where the predicate is true (checked once per frame).</summary>
        public static UniTask WaitUntil(Func<bool> predicate, CancellationToken cancellationToken = default)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }
            return UniTaskLoop.Register(new PredicateWaiter(predicate), cancellationToken, false);
        }

        /// <summary>Resumes in the next Update phase.</summary>
        public static UniTask Yield(CancellationToken cancellationToken = default)
        {
            return UniTaskLoop.Register(new PredicateWaiter(null), cancellationToken, false);
        }

        /// <summary>Resumes in the next Update phase; the frame loop's tick always lies in a later frame step.</summary>
        public static UniTask NextFrame()
        {
            return UniTaskLoop.Register(new PredicateWaiter(null), default, false);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskPromise promise;

            internal Awaiter(UniTaskPromise promise)
            {
                this.promise = promise;
            }

            public bool IsCompleted => promise == null || promise.IsCompleted;

            public void GetResult()
            {
                promise?.GetResult();
            }

            public void OnCompleted(Action continuation)
            {
                if (promise == null)
                {
                    continuation();
                }
                else
                {
                    promise.OnCompleted(continuation);
                }
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }
}
