// Stand-in for Unity's coroutines (yield null, nested routines, Coroutine, AsyncOperation) and Invoke, run after Update.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal int m_waitFrame;
        internal bool m_done;

        internal Coroutine()
        {
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_all = new List<Coroutine>();

        internal static void Reset() => s_all.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_owner = owner };
            c.m_stack.Push(routine);
            s_all.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(Coroutine c) => c.m_done = true;

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_all)
            {
                if (ReferenceEquals(c.m_owner, owner))
                {
                    c.m_done = true;
                }
            }
        }

        private static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.m_done = true;
                    return;
                }
                if (c.m_done)
                {
                    return;
                }
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0)
                    {
                        c.m_done = true;
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.m_stack.Push(nested);
                    continue;
                }
                c.m_wait = y;
                c.m_waitFrame = Engine.s_frameCount;
                return;
            }
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.m_wait)
            {
                case Coroutine other:
                    return other.m_done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    // null (and anything else): the next frame.
                    return Engine.s_frameCount > c.m_waitFrame;
            }
        }

        internal static void Tick()
        {
            if (s_all.Count == 0)
            {
                return;
            }
            foreach (Coroutine c in s_all.ToArray())
            {
                if (c.m_done)
                {
                    continue;
                }
                if (c.m_owner == null)
                {
                    c.m_done = true;
                    continue;
                }
                if (Ready(c))
                {
                    Advance(c);
                }
            }
            s_all.RemoveAll(c => c.m_done);
        }
    }

    internal static class Invokes
    {
        private sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Time;
            public int Frame;
            public long Seq;
            public bool Cancelled;
        }

        private static readonly List<Entry> s_entries = new List<Entry>();
        private static long s_seq;

        internal static void Reset() => s_entries.Clear();

        internal static void Add(MonoBehaviour owner, string method, float time)
        {
            s_entries.Add(new Entry
            {
                Owner = owner,
                Method = method,
                Time = UnityEngine.Time.s_time + Math.Max(0f, time),
                Frame = Engine.s_frameCount,
                Seq = ++s_seq,
            });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (Entry e in s_entries)
            {
                if (ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method))
                {
                    e.Cancelled = true;
                }
            }
            s_entries.RemoveAll(e => e.Cancelled);
        }

        internal static void Tick()
        {
            if (s_entries.Count == 0)
            {
                return;
            }
            double now = UnityEngine.Time.s_time + 1e-9;
            var due = s_entries.FindAll(e => !e.Cancelled && e.Time <= now && e.Frame < Engine.s_frameCount);
            due.Sort((a, b) => a.Time != b.Time ? a.Time.CompareTo(b.Time) : a.Seq.CompareTo(b.Seq));
            foreach (Entry e in due)
            {
                if (e.Cancelled)
                {
                    continue;
                }
                if (e.Owner == null)
                {
                    e.Cancelled = true;
                    continue;
                }
                e.Cancelled = true;
                var m = Messages.FindMethod(e.Owner.GetType(), e.Method, 0);
                if (m == null)
                {
                    Debug.LogError($"Trying to Invoke method: {e.Owner.GetType().Name}.{e.Method} couldn't be called.");
                    continue;
                }
                Messages.Call(e.Owner, m);
            }
            s_entries.RemoveAll(e => e.Cancelled);
        }
    }
}
