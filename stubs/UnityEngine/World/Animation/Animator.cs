// Stand-in for UnityEngine.Animator: a plain state player whose states, triggers and events the host declares.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_name;

        public bool IsName(string name) => m_name != null && m_name == name;
    }

    /// <summary>
    /// The host declares the states (Unity keeps them in an AnimatorController asset):
    /// <code>
    /// animator.AddState("idle", 1f, isDefault: true, loop: true);
    /// animator.AddState("throw", 0.6f, trigger: "attack");
    /// animator.AddEvent("throw", 0.3f, "Throw");
    /// </code>
    /// Each frame (Updated phase, Time.deltaTime × speed) a pending trigger that some state answers
    /// is consumed and that state plays from its start; a non-looping state that reaches its length
    /// returns to the default state (the one marked isDefault, else the first added). An event
    /// sends its method name to the Animator's GameObject (SendMessage) when the state's time
    /// passes it. Triggers nothing answers stay set, as in Unity.
    /// IsInTransition(0) is true while an answered trigger waits for the next animator update.
    /// Floats, bools and ints are stored by name.
    /// </summary>
    public class Animator : Behaviour
    {
        [Serializable]
        internal class State
        {
            public string name;
            public float length;
            public string trigger;
            public bool loop;
            public List<StateEvent> events = new List<StateEvent>();
        }

        [Serializable]
        internal class StateEvent
        {
            public float time;
            public string method;
        }

        private List<State> m_states = new List<State>();
        private int m_default = -1;
        private float m_speed = 1f;

        [NonSerialized] private Dictionary<int, float> m_floats;
        [NonSerialized] private Dictionary<int, bool> m_bools;
        [NonSerialized] private Dictionary<int, int> m_ints;
        [NonSerialized] private List<string> m_triggers;
        [NonSerialized] private State m_current;
        [NonSerialized] private float m_time;

        /// <summary>Host: declares a state. trigger names the trigger that plays it; loop states never end.</summary>
        public void AddState(string name, float length, string trigger = null, bool isDefault = false, bool loop = false)
        {
            m_states.RemoveAll(s => s.name == name);
            m_states.Add(new State { name = name, length = Mathf.Max(length, 1e-4f), trigger = trigger, loop = loop });
            if (isDefault)
            {
                m_default = m_states.Count - 1;
            }
            else if (m_default >= m_states.Count)
            {
                m_default = -1;
            }
        }

        /// <summary>Host: at time seconds into the state, SendMessage(methodName) to this GameObject.</summary>
        public void AddEvent(string stateName, float time, string methodName)
        {
            State s = m_states.Find(x => x.name == stateName);
            if (s == null)
            {
                throw new ArgumentException($"Animator on {name} has no state {stateName}");
            }
            s.events.Add(new StateEvent { time = time, method = methodName });
        }

        public float speed
        {
            get => m_speed;
            set => m_speed = value;
        }

        private static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name)
                {
                    h = (h ^ c) * 16777619;
                }
                return (int)h;
            }
        }

        private Dictionary<int, float> Floats => m_floats ??= new Dictionary<int, float>();
        private Dictionary<int, bool> Bools => m_bools ??= new Dictionary<int, bool>();
        private Dictionary<int, int> Ints => m_ints ??= new Dictionary<int, int>();
        private List<string> Triggers => m_triggers ??= new List<string>();

        public void SetFloat(string name, float value) => Floats[StringToHash(name)] = value;

        public void SetBool(string name, bool value) => Bools[StringToHash(name)] = value;

        public void SetInteger(string name, int value) => Ints[StringToHash(name)] = value;

        public void SetTrigger(string name)
        {
            if (!Triggers.Contains(name))
            {
                Triggers.Add(name);
            }
        }

        public bool IsInTransition(int layerIndex) => AnsweredTrigger() != null;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            State s = m_current ?? DefaultState;
            if (s == null)
            {
                return default;
            }
            return new AnimatorStateInfo { m_name = s.name };
        }

        private State DefaultState => m_states.Count == 0 ? null : m_states[m_default >= 0 ? m_default : 0];

        private string AnsweredTrigger()
        {
            if (m_triggers == null)
            {
                return null;
            }
            foreach (string t in m_triggers)
            {
                if (m_states.Exists(s => s.trigger == t))
                {
                    return t;
                }
            }
            return null;
        }

        internal override void OnEngineAttached()
        {
            base.OnEngineAttached();
            WorldLoop.Hook();
        }

        internal void Tick(float deltaTime)
        {
            if (!isActiveAndEnabled || m_states.Count == 0)
            {
                return;
            }
            if (m_current == null)
            {
                Enter(DefaultState);
            }
            string trigger = AnsweredTrigger();
            if (trigger != null)
            {
                m_triggers.Remove(trigger);
                Enter(m_states.Find(s => s.trigger == trigger));
            }
            Advance(deltaTime * m_speed);
        }

        private void Enter(State s)
        {
            m_current = s;
            m_time = 0f;
            Fire(s, float.NegativeInfinity, 0f);
        }

        private void Advance(float dt)
        {
            State s = m_current;
            if (dt <= 0f || s == null)
            {
                return;
            }
            float from = m_time;
            float to = m_time + dt;
            while (to >= s.length && this != null && m_current == s)
            {
                Fire(s, from, s.length);
                if (m_current != s)
                {
                    return;
                }
                to -= s.length;
                if (!s.loop)
                {
                    Enter(DefaultState);
                    return;
                }
                from = 0f;
                Fire(s, float.NegativeInfinity, 0f);
            }
            if (m_current != s)
            {
                return;
            }
            m_time = to;
            Fire(s, from, to);
        }

        /// <summary>Sends the events of s whose time lies in (from, to].</summary>
        private void Fire(State s, float from, float to)
        {
            foreach (var e in s.events.ToArray())
            {
                if (e.time > from && e.time <= to && this != null && m_current == s)
                {
                    gameObject.SendMessage(e.method, SendMessageOptions.RequireReceiver);
                }
            }
        }
    }
}
