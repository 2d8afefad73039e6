// Stand-in for Cysharp UniTask: the async method builders behind `async UniTask` and `async UniTaskVoid`.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>Holds the boxed state machine once, so every await resumes the same copy.</summary>
    internal sealed class StateMachineBox
    {
        public IAsyncStateMachine Machine;
        public Action MoveNext;

        public static StateMachineBox Create<TStateMachine>(ref TStateMachine stateMachine, ref StateMachineBox field)
            where TStateMachine : IAsyncStateMachine
        {
            // The field is set before boxing so the boxed copy carries the same holder.
            var box = new StateMachineBox();
            field = box;
            box.Machine = stateMachine;
            box.MoveNext = box.Machine.MoveNext;
            return box;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private UniTaskPromise promise;
        private StateMachineBox box;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => new UniTask(promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
            // Completed without awaiting: promise stays null and Task is a completed UniTask.
            promise?.TrySetResult();
        }

        public void SetException(Exception exception)
        {
            promise ??= new UniTaskPromise();
            promise.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new UniTaskPromise();
            var b = box ?? StateMachineBox.Create(ref stateMachine, ref box);
            awaiter.OnCompleted(b.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new UniTaskPromise();
            var b = box ?? StateMachineBox.Create(ref stateMachine, ref box);
            awaiter.UnsafeOnCompleted(b.MoveNext);
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private StateMachineBox box;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        public void SetException(Exception exception)
        {
            // Cancellation is dropped and anything else goes straight to Debug.LogException.
            // UniTask instead passes it to UniTaskScheduler.PublishUnobservedTaskException, which
            // raises UnobservedTaskException when a handler is set.
            UniTaskExtensions.Report(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            var b = box ?? StateMachineBox.Create(ref stateMachine, ref box);
            awaiter.OnCompleted(b.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            var b = box ?? StateMachineBox.Create(ref stateMachine, ref box);
            awaiter.UnsafeOnCompleted(b.MoveNext);
        }
    }
}
