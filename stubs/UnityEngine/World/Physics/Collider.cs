// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider and CapsuleCollider: world-space shapes from the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        private bool m_enabled = true;
        private bool m_isTrigger;

        public bool enabled
        {
            get => m_enabled;
            set => m_enabled = value;
        }

        public virtual bool isTrigger
        {
            get => m_isTrigger;
            set => m_isTrigger = value;
        }

        /// <summary>The Rigidbody on this object or the nearest ancestor.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        /// <summary>World-space axis-aligned bounds of the shape (zero when disabled or inactive, as in Unity).</summary>
        public Bounds bounds
        {
            get
            {
                if (!IsLive)
                {
                    return default;
                }
                Shape s = WorldShape();
                var b = new Bounds();
                b.SetMinMax(s.Min, s.Max);
                return b;
            }
        }

        /// <summary>The point of this collider nearest to position; position itself when inside.</summary>
        public Vector3 ClosestPoint(Vector3 position) => Geo.Closest(WorldShape(), position);

        internal bool IsLive => this != null && m_enabled && gameObject.activeInHierarchy;

        internal bool IsEnabled => m_enabled;

        // The world shape is cached while the poses of the transform and its parents stay the same.
        private struct PoseSnap
        {
            public Transform t;
            public Vector3 p;
            public Quaternion r;
            public Vector3 s;
        }

        [NonSerialized] private Shape m_shape;
        [NonSerialized] private bool m_shapeValid;
        [NonSerialized] private List<PoseSnap> m_poses;

        internal Shape WorldShape()
        {
            if (m_shapeValid && PosesUnchanged())
            {
                return m_shape;
            }
            m_shape = ComputeShape();
            m_poses ??= new List<PoseSnap>();
            m_poses.Clear();
            for (Transform t = transform; t != null; t = t.m_parent)
            {
                m_poses.Add(new PoseSnap { t = t, p = t.m_localPosition, r = t.m_localRotation, s = t.m_localScale });
            }
            m_shapeValid = true;
            return m_shape;
        }

        private bool PosesUnchanged()
        {
            int i = 0;
            for (Transform t = transform; t != null; t = t.m_parent, i++)
            {
                if (i >= m_poses.Count)
                {
                    return false;
                }
                PoseSnap snap = m_poses[i];
                Vector3 p = t.m_localPosition, s = t.m_localScale;
                Quaternion r = t.m_localRotation;
                if (!ReferenceEquals(snap.t, t) || snap.p.x != p.x || snap.p.y != p.y || snap.p.z != p.z ||
                    snap.r.x != r.x || snap.r.y != r.y || snap.r.z != r.z || snap.r.w != r.w ||
                    snap.s.x != s.x || snap.s.y != s.y || snap.s.z != s.z)
                {
                    return false;
                }
            }
            return i == m_poses.Count;
        }

        /// <summary>Sets a shape setting (centre, size, radius...) and drops the cached shape.</summary>
        internal void SetShape<T>(ref T field, T value)
        {
            field = value;
            m_shapeValid = false;
        }

        internal virtual Shape ComputeShape() => Shape.Capsule(transform.position, transform.position, 0f);

        internal override void OnEngineAttached()
        {
            base.OnEngineAttached();
            WorldLoop.Hook();
        }

        internal static Vector3 AbsScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_center;
        private Vector3 m_size = Vector3.one;

        public Vector3 center
        {
            get => m_center;
            set => SetShape(ref m_center, value);
        }

        public Vector3 size
        {
            get => m_size;
            set => SetShape(ref m_size, value);
        }

        internal override Shape ComputeShape()
        {
            Vector3 half = Vector3.Scale(m_size, AbsScale(transform)) * 0.5f;
            return Shape.Box(transform.TransformPoint(m_center), transform.rotation, half);
        }
    }

    public class SphereCollider : Collider
    {
        private float m_radius = 0.5f;

        public float radius
        {
            get => m_radius;
            set => SetShape(ref m_radius, value);
        }

        internal override Shape ComputeShape()
        {
            Vector3 s = AbsScale(transform);
            Vector3 c = transform.position;
            return Shape.Capsule(c, c, m_radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        private Vector3 m_center;
        private float m_radius = 0.5f;
        private float m_height = 2f;

        public Vector3 center
        {
            get => m_center;
            set => SetShape(ref m_center, value);
        }

        public float radius
        {
            get => m_radius;
            set => SetShape(ref m_radius, value);
        }

        public float height
        {
            get => m_height;
            set => SetShape(ref m_height, value);
        }

        internal override Shape ComputeShape()
        {
            // Along Y, Unity's default direction.
            Vector3 s = AbsScale(transform);
            float r = m_radius * Mathf.Max(s.x, s.z);
            float half = Mathf.Max(0f, m_height * s.y * 0.5f - r);
            Vector3 c = transform.TransformPoint(m_center);
            Vector3 w = transform.rotation * Vector3.up * half;
            return Shape.Capsule(c - w, c + w, r);
        }
    }
}
