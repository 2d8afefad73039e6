// Stand-in for DOTween's tween manager: advances live tweens in Engine.Updated and Engine.FixedStepped.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Keeps the live top-level tweens in creation order. Normal tweens advance in Engine.Updated by
    /// Time.deltaTime (Time.unscaledDeltaTime when independent), Fixed ones in Engine.FixedStepped by
    /// Time.fixedDeltaTime. A tween created while a tick runs starts in the next tick. An exception
    /// in a tween or its callback is logged and kills that tween. Engine.Resetting kills all tweens.
    /// </summary>
    internal static class TweenManager
    {
        /// <summary>Time tolerance, so float frame steps reach 0.5 s in exactly 30 frames of 1/60 s.</summary>
        internal const float Epsilon = 1e-5f;

        private static List<Tween> active = new List<Tween>();

        static TweenManager()
        {
            // UniTask's tick is hooked first, as its runner comes before DOTween's update in Unity.
            Cysharp.Threading.Tasks.UniTaskLoop.EnsureHooked();
            Engine.Updated += () => Tick(false);
            Engine.FixedStepped += () => Tick(true);
            Engine.Resetting += Reset;
        }

        internal static void Add(Tween t) => active.Add(t);

        private static void Tick(bool fixedStep)
        {
            var list = active;
            int count = list.Count;
            for (int i = 0; i < count && list == active; i++)
            {
                var t = list[i];
                if (t.killed || t.parent != null || (t.updateType == UpdateType.Fixed) != fixedStep)
                {
                    continue;
                }
                float dt = fixedStep ? Time.fixedDeltaTime : t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                t.elapsed += dt;
                if (t.elapsed >= t.Duration - Epsilon)
                {
                    Finish(t);
                }
                else
                {
                    Step(t, (float)t.elapsed);
                }
            }
            if (list == active)
            {
                active.RemoveAll(t => t.killed || t.parent != null);
            }
        }

        /// <summary>Moves a tween to the end, then kills it and calls its OnComplete.</summary>
        internal static void Finish(Tween t)
        {
            if (!Step(t, t.Duration) || t.killed)
            {
                return;
            }
            t.killed = true;
            try
            {
                t.onComplete?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static bool Step(Tween t, float time)
        {
            try
            {
                if (t.Goto(time))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            t.killed = true;
            return false;
        }

        private static void Reset()
        {
            foreach (var t in active)
            {
                t.killed = true;
            }
            active = new List<Tween>();
        }
    }
}
