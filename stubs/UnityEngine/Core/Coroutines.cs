// Stand-in for Unity's coroutines (the game yields null only) and Invoke, run after Update.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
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
            var c = new Coroutine { m_owner = owner, m_routine = routine };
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

        /// <summary>Runs the routine to its next yield; whatever it yields, it goes on in the next frame.</summary>
        private static void Advance(Coroutine c)
        {
            bool moved;
            try
            {
                moved = c.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                c.m_done = true;
                return;
            }
            if (!moved)
            {
                c.m_done = true;
            }
            c.m_waitFrame = Engine.s_frameCount;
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
                if (Engine.s_frameCount > c.m_waitFrame)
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

        internal static void Cancel(MonoBehaviour owner)
        {
            foreach (Entry e in s_entries)
            {
                if (ReferenceEquals(e.Owner, owner))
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
