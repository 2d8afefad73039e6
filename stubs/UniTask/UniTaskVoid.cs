// Stand-in for Cysharp UniTask: UniTaskVoid (fire-and-forget async methods) and the Forget extension.
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Result of an async method nobody awaits; its exceptions go to Debug.LogException.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }

    public static class UniTaskExtensions
    {
        /// <summary>Lets the task run on; a fault other than cancellation is logged with Debug.LogException.</summary>
        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
            {
                Observe(awaiter);
            }
            else
            {
                awaiter.OnCompleted(() => Observe(awaiter));
            }
        }

        private static void Observe(UniTask.Awaiter awaiter)
        {
            try
            {
                awaiter.GetResult();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        internal static void Report(Exception e)
        {
            if (!(e is OperationCanceledException))
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
