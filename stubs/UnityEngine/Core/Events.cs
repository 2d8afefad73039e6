// Stand-in for UnityEngine.Events: UnityEvent and UnityAction with runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized: a cloned event starts empty, as in Unity.
        [NonSerialized] private List<Delegate> m_listeners;

        private List<Delegate> Listeners => m_listeners ??= new List<Delegate>();

        internal void Add(Delegate d)
        {
            if (d != null)
            {
                Listeners.Add(d);
            }
        }

        internal void Remove(Delegate d)
        {
            int i = Listeners.LastIndexOf(d);
            if (i >= 0)
            {
                Listeners.RemoveAt(i);
            }
        }

        /// <summary>The listeners at the time of the call, in order (so a listener may add or remove others).</summary>
        internal Delegate[] Snapshot() => m_listeners == null ? Array.Empty<Delegate>() : m_listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
