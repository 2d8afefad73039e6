// Stand-in for DOTween: Tween, Tweener and Sequence, advanced by the frame loop (see TweenManager).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    /// <summary>Normal: Engine.Updated with scaled (or, if independent, unscaled) time; Fixed: Engine.FixedStepped.</summary>
    public enum UpdateType
    {
        Normal,
        Fixed
    }

    /// <summary>Base of all tweens. A killed tween calls nothing more.</summary>
    public abstract class Tween
    {
        internal double elapsed;
        internal Ease ease;
        internal float overshoot = 1.70158f;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool isIndependentUpdate;
        internal TweenCallback onComplete;
        internal Sequence parent;
        internal bool started;
        internal bool killed;

        internal abstract float Duration { get; }

        /// <summary>Moves the tween to a time position (0..Duration); false if its target is gone.</summary>
        internal abstract bool Goto(float time);

        /// <summary>Stops the tween.</summary>
        public void Kill()
        {
            // Unlike DOTween's Kill(bool complete = false), this stub takes no complete argument,
            // so a killed tween here never jumps to its end values first.
            if (killed || parent != null)
            {
                return;
            }
            killed = true;
        }
    }

    /// <summary>A tween of one value from its start (read when it starts) to an end value.</summary>
    public sealed class Tweener : Tween
    {
        private readonly float duration;
        private readonly UnityEngine.Object target;
        private readonly Action startup;
        private readonly Action<float> apply;

        internal Tweener(float duration, UnityEngine.Object target, Action startup, Action<float> apply)
        {
            this.duration = duration;
            this.target = target;
            this.startup = startup;
            this.apply = apply;
            ease = Ease.OutQuad;
            TweenManager.Add(this);
        }

        internal override float Duration => duration;

        internal override bool Goto(float time)
        {
            // A destroyed Unity target stops the tween quietly, as DOTween's safe mode does.
            if ((object)target != null && target == null)
            {
                return false;
            }
            if (!started)
            {
                started = true;
                startup?.Invoke();
            }
            float p = duration <= 0f ? 1f : Math.Clamp(time / duration, 0f, 1f);
            apply(EaseCurves.Evaluate(ease, p, overshoot));
            return true;
        }
    }

    /// <summary>Tweens, intervals and callbacks placed on one timeline (linear time).</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float At;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Done;
            public int Order;
        }

        private readonly List<Item> items = new List<Item>();
        private float duration;
        private float lastInsert;
        private bool sorted = true;

        internal Sequence()
        {
            ease = Ease.Linear;
            TweenManager.Add(this);
        }

        internal override float Duration => duration;

        public Sequence Append(Tween t) => Insert(duration, t);

        /// <summary>Places the tween where the last tween, callback or interval added starts.</summary>
        public Sequence Join(Tween t) => Insert(lastInsert, t);

        public Sequence AppendInterval(float interval)
        {
            lastInsert = duration;
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            Add(new Item { At = atPosition, Callback = callback });
            lastInsert = atPosition;
            duration = Math.Max(duration, atPosition);
            return this;
        }

        private Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.killed || t.parent != null)
            {
                return this;
            }
            t.parent = this;
            Add(new Item { At = atPosition, Tween = t });
            lastInsert = atPosition;
            duration = Math.Max(duration, atPosition + t.Duration);
            return this;
        }

        private void Add(Item item)
        {
            if (items.Count > 0 && items[items.Count - 1].At > item.At)
            {
                sorted = false;
            }
            item.Order = items.Count;
            items.Add(item);
        }

        internal override bool Goto(float time)
        {
            started = true;
            if (!sorted)
            {
                // Stable: equal positions keep the order they were added in.
                items.Sort((a, b) => a.At != b.At ? a.At.CompareTo(b.At) : a.Order.CompareTo(b.Order));
                sorted = true;
            }
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item.Done || time < item.At - TweenManager.Epsilon)
                {
                    continue;
                }
                if (item.Callback != null)
                {
                    item.Done = true;
                    item.Callback();
                    if (killed)
                    {
                        return true;
                    }
                    continue;
                }
                var t = item.Tween;
                float local = Math.Min(time - item.At, t.Duration);
                if (local >= t.Duration - TweenManager.Epsilon)
                {
                    local = t.Duration;
                }
                if (!t.Goto(local))
                {
                    return false;
                }
                if (local >= t.Duration)
                {
                    item.Done = true;
                    t.onComplete?.Invoke();
                    if (killed)
                    {
                        return true;
                    }
                }
            }
            return true;
        }
    }
}
