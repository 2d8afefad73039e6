// Stand-in for Cysharp UniTask: the promise behind a pending UniTask, and UniTaskCompletionSource.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Completes once (success, fault or cancellation). Its continuations run synchronously, in
    /// the order they were attached, in whatever code completes it, as UniTask's sources do.
    /// </summary>
    internal sealed class UniTaskPromise
    {
        private enum State { Pending, Succeeded, Faulted, Canceled }

        private State state;
        private ExceptionDispatchInfo error;
        private CancellationToken canceledBy;
        private List<Action> continuations;

        public bool IsCompleted => state != State.Pending;

        public bool TrySetResult() => Complete(State.Succeeded);

        public bool TrySetCanceled(CancellationToken cancellationToken = default)
        {
            if (state != State.Pending)
            {
                return false;
            }
            canceledBy = cancellationToken;
            return Complete(State.Canceled);
        }

        public bool TrySetException(Exception exception)
        {
            if (exception is OperationCanceledException oce)
            {
                return TrySetCanceled(oce.CancellationToken);
            }
            if (state != State.Pending)
            {
                return false;
            }
            error = ExceptionDispatchInfo.Capture(exception);
            return Complete(State.Faulted);
        }

        public void GetResult()
        {
            switch (state)
            {
                case State.Succeeded:
                    return;
                case State.Faulted:
                    error.Throw();
                    return;
                case State.Canceled:
                    throw new OperationCanceledException(canceledBy);
                default:
                    throw new InvalidOperationException("The UniTask has not completed yet.");
            }
        }

        /// <summary>
        /// Any number of continuations queue here, so one UniTask can be awaited more than once;
        /// UniTask's own async-method sources accept a single await and throw on a second.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            if (state != State.Pending)
            {
                continuation();
                return;
            }
            (continuations ??= new List<Action>()).Add(continuation);
        }

        private bool Complete(State result)
        {
            if (state != State.Pending)
            {
                return false;
            }
            state = result;
            var list = continuations;
            continuations = null;
            if (list != null)
            {
                foreach (var c in list)
                {
                    try
                    {
                        c();
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
            return true;
        }
    }

    /// <summary>A UniTask completed by hand.</summary>
    public class UniTaskCompletionSource
    {
        private readonly UniTaskPromise promise = new UniTaskPromise();

        public UniTask Task => new UniTask(promise);

        /// <summary>
        /// Only TrySetResult and a token-less TrySetCanceled exist here; UniTask's completion
        /// source also has TrySetException and a TrySetCanceled that takes a token.
        /// </summary>
        public bool TrySetResult() => promise.TrySetResult();

        public bool TrySetCanceled() => promise.TrySetCanceled();
    }
}
