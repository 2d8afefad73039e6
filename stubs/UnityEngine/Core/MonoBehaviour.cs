// Stand-in for UnityEngine.MonoBehaviour: lifecycle state, coroutines, Invoke and destroyCancellationToken.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_awoken;
        [NonSerialized] internal bool m_onEnabled;
        [NonSerialized] internal bool m_started;
        [NonSerialized] internal bool m_startQueued;
        [NonSerialized] internal Messages.TypeInfo m_info;
        [NonSerialized] internal Action m_update;
        [NonSerialized] internal Action m_fixedUpdate;
        [NonSerialized] internal Action m_lateUpdate;
        [NonSerialized] private CancellationTokenSource m_destroyCts;

        internal Messages.TypeInfo Info => m_info ??= Messages.For(GetType());

        public CancellationToken destroyCancellationToken
        {
            get
            {
                if (m_destroyCts == null)
                {
                    m_destroyCts = new CancellationTokenSource();
                    if (m_destroyed)
                    {
                        m_destroyCts.Cancel();
                    }
                }
                return m_destroyCts.Token;
            }
        }

        internal void CancelDestroyToken()
        {
            if (m_destroyCts != null && !m_destroyCts.IsCancellationRequested)
            {
                m_destroyCts.Cancel();
            }
        }

        internal override void OnEngineEnabledChanged() => Engine.OnBehaviourEnabledChanged(this);

        // ---- Coroutines --------------------------------------------------------------------

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (m_destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                Coroutines.Stop(routine);
            }
        }

        public void StopAllCoroutines() => Coroutines.StopAll(this);

        // ---- Invoke ------------------------------------------------------------------------

        /// <summary>Calls the named method after time seconds of scaled time (not before the next frame).</summary>
        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time);
    }
}
