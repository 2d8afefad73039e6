// Stand-in for UnityEngine.Transform and RectTransform: hierarchy and world/local pose, computed in plain C#.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        /// <summary>
        /// Only Self is declared; Unity's Space also has World = 0, so default(Space) names no
        /// member here.
        /// </summary>
        Self = 1,
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
        [NonSerialized] internal Vector3 m_localPosition;
        [NonSerialized] internal Quaternion m_localRotation = Quaternion.identity;
        [NonSerialized] internal Vector3 m_localScale = Vector3.one;

        internal Transform()
        {
        }

        // ---- Local pose --------------------------------------------------------------------

        public Vector3 localPosition
        {
            get => m_localPosition;
            set => m_localPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_localRotation;
            set => m_localRotation = value.normalized;
        }

        public Vector3 localScale
        {
            get => m_localScale;
            set => m_localScale = value;
        }

        // ---- World pose --------------------------------------------------------------------

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = (m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value).normalized;
        }

        public Vector3 lossyScale
        {
            get
            {
                // Multiplies local scales axis by axis up the parent chain and ignores rotations:
                // a child with scale one, turned 90 degrees about y under a parent scaled (2, 1,
                // 1), reports (2, 1, 1) here, while Unity derives lossyScale from the world matrix
                // and reports about (1, 1, 2).
                Vector3 s = m_localScale;
                for (Transform p = m_parent; p != null; p = p.m_parent)
                {
                    s = Vector3.Scale(s, p.m_localScale);
                }
                return s;
            }
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        // ---- Conversions -------------------------------------------------------------------

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, point);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = m_parent == null ? point : m_parent.InverseTransformPoint(point);
            return DivideScale(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = m_localRotation * Vector3.Scale(m_localScale, vector);
            return m_parent == null ? v : m_parent.TransformVector(v);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        private static Vector3 DivideScale(Vector3 v, Vector3 s) =>
            new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);

        // ---- Moves -------------------------------------------------------------------------

        public void Translate(Vector3 translation) => position += TransformDirection(translation);

        /// <summary>The game rotates in Space.Self only.</summary>
        public void Rotate(Vector3 eulers, Space relativeTo) => localRotation = m_localRotation * Quaternion.Euler(eulers);

        // ---- Hierarchy ---------------------------------------------------------------------

        public Transform parent => m_parent;

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null)
                {
                    t = t.m_parent;
                }
                return t;
            }
        }

        public int childCount => m_children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return m_children[index];
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_parent)
            {
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("SetParent: cannot make an object a child of itself or its descendants.");
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            var before = Engine.CaptureActive(m_gameObject);
            Engine.Reparent(this, parent);
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                m_localScale = DivideScale(scale, ps);
            }
            Engine.ApplyActivationChanges(before);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform c in t.m_children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>Minimal RectTransform: a Transform that UI objects carry.</summary>
    public class RectTransform : Transform
    {
        internal RectTransform()
        {
        }
    }
}
