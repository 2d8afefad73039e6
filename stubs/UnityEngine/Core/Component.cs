// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: the parts every component shares.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;
        [NonSerialized] internal long m_seq;

        public GameObject gameObject => m_gameObject;

        public Transform transform => m_gameObject?.m_transform;

        public override string name
        {
            get => m_gameObject != null ? m_gameObject.name : base.name;
            set
            {
                if (m_gameObject != null)
                {
                    m_gameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        /// <summary>Called by the engine after AddComponent or after a clone got its fields.</summary>
        internal virtual void OnEngineAttached()
        {
        }

        /// <summary>Called by the engine when the component (or its object) is really destroyed.</summary>
        internal virtual void OnEngineDestroyed()
        {
        }

        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);

        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);

    }

    public class Behaviour : Component
    {
        // Serialized like Unity's m_Enabled; the uninitialised default of a clone is overwritten by the copy.
        [SerializeField] internal bool m_enabledFlag = true;

        public bool enabled
        {
            get => m_enabledFlag;
            set
            {
                if (m_enabledFlag == value)
                {
                    return;
                }
                m_enabledFlag = value;
                OnEngineEnabledChanged();
            }
        }

        public bool isActiveAndEnabled => m_enabledFlag && m_gameObject != null && !m_destroyed && m_gameObject.activeInHierarchy;

        /// <summary>Called when enabled changes; MonoBehaviour sends OnEnable/OnDisable, stand-ins may react.</summary>
        internal virtual void OnEngineEnabledChanged()
        {
        }
    }
}
