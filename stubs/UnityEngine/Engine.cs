// Stand-in for Unity's player loop: the host drives the frames through this class.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Runs frames the way Unity's player loop does. One Step is one frame:
    /// FrameStarting (input devices latch their state), fixed steps (FixedUpdate of behaviours, then
    /// FixedStepped: physics, fixed tweens), Update of behaviours and coroutines, Updated (UniTask,
    /// tweens, animators, agents), LateUpdate, then deferred destroys.
    /// </summary>
    public static partial class Engine
    {
        /// <summary>Before anything else in a frame; input devices compute this frame's presses.</summary>
        public static event Action FrameStarting;

        /// <summary>After the behaviours' FixedUpdate in each fixed step.</summary>
        public static event Action FixedStepped;

        /// <summary>After the behaviours' Update and the coroutines; UniTask, DOTween, Animator, NavMeshAgent.</summary>
        public static event Action Updated;

        /// <summary>Raised by Reset so every stand-in drops its static state (tests, a fresh start).</summary>
        public static event Action Resetting;

        internal static void RaiseFrameStarting() => Raise(FrameStarting);
        internal static void RaiseFixedStepped() => Raise(FixedStepped);
        internal static void RaiseUpdated() => Raise(Updated);
        internal static void RaiseResetting() => Raise(Resetting);

        // Each subscriber is called on its own, so one stand-in's exception is logged and does not skip the others.
        private static void Raise(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try
                {
                    ((Action)d)();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
