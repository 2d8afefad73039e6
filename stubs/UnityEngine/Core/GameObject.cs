// Stand-in for UnityEngine.GameObject: name, tag, layer, activation, components and SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal Transform m_transform;
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] internal int m_sceneHandle;
        [NonSerialized] internal bool m_destroying;
        private string m_tag = "Untagged";

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            m_name = name;
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Engine.RegisterGameObject(this, Engine.SceneForNewObjects);
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (t != typeof(RectTransform) && t != typeof(Transform))
                    {
                        AddComponent(t);
                    }
                }
            }
        }

        /// <summary>Used by Engine.NewPrefab and the cloner: registered in the given scene handle.</summary>
        internal GameObject(string name, int sceneHandle, bool rect)
        {
            m_name = name;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Engine.RegisterGameObject(this, sceneHandle);
        }

        public Transform transform => m_transform;

        public string tag
        {
            get => m_tag;
            // This setter accepts any string as a tag and turns null into Untagged, whereas Unity
            // throws a UnityException when the tag is not defined in the Tag Manager.
            set => m_tag = value ?? "Untagged";
        }

        /// <summary>
        /// This stub stores any integer as the layer, whereas Unity only accepts layers 0 to 31 and
        /// logs an error for a value outside that range.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool CompareTag(string tag) => m_tag == tag;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed)
            {
                return;
            }
            var before = Engine.CaptureActive(this);
            m_activeSelf = value;
            Engine.ApplyActivationChanges(before);
        }

        // ---- Components --------------------------------------------------------------------

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return m_transform;
            }
            Engine.AddRequiredComponents(this, componentType);
            if (Engine.IsSingleOnly(componentType) && GetComponent(componentType) != null)
            {
                Debug.LogWarning($"Can't add component '{componentType.Name}' to {name} because it disallows multiple components.");
                return null;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Engine.AttachComponent(this, c, true);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T t && !c.m_destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_components)
            {
                if (c is T t && !c.m_destroyed)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in EnumerateInChildren<T>(m_transform, includeInactive))
            {
                return t;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            new List<T>(EnumerateInChildren<T>(m_transform, includeInactive)).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                GameObject go = t.m_gameObject;
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        private static IEnumerable<T> EnumerateInChildren<T>(Transform root, bool includeInactive)
        {
            GameObject go = root.m_gameObject;
            if (!includeInactive && !go.activeInHierarchy)
            {
                yield break;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is T t && !c.m_destroyed)
                {
                    yield return t;
                }
            }
            foreach (Transform child in root.m_children.ToArray())
            {
                foreach (T t in EnumerateInChildren<T>(child, includeInactive))
                {
                    yield return t;
                }
            }
        }

        // ---- Messages ----------------------------------------------------------------------

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>Calls the named method (no parameter or one) on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (m_destroyed)
            {
                return;
            }
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in m_components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_destroyed)
                    {
                        received |= Messages.SendTo(mb, methodName, value);
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }
    }
}
