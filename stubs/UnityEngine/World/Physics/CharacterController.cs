// Stand-in for UnityEngine.CharacterController and ControllerColliderHit: an upright capsule that moves, slides and stands on colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4,
    }

    public class ControllerColliderHit
    {
        internal ControllerColliderHit(Collider collider, Vector3 point, Vector3 moveDirection)
        {
            this.collider = collider;
            this.point = point;
            this.moveDirection = moveDirection;
        }

        public Collider collider { get; }

        public GameObject gameObject => collider != null ? collider.gameObject : null;

        public Vector3 point { get; }

        public Vector3 moveDirection { get; }
    }

    /// <summary>
    /// Move walks the motion in short sub-steps and after each pushes the capsule out of the solid
    /// colliders it overlaps; the push removes the motion into the surface, so it slides along
    /// walls and stands on floors. Each collider touched gets one OnControllerColliderHit message
    /// to this object per Move. The capsule stays upright whatever the rotation, as in Unity.
    /// </summary>
    public class CharacterController : Collider
    {
        private float m_radius = 0.5f;
        private float m_height = 2f;
        private Vector3 m_center;
        private Vector3 m_velocity;
        private CollisionFlags m_flags;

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

        public Vector3 center
        {
            get => m_center;
            set => SetShape(ref m_center, value);
        }

        public override bool isTrigger
        {
            get => false;
            set { }
        }

        /// <summary>The last Move's displacement over the frame's deltaTime.</summary>
        public Vector3 velocity => m_velocity;

        internal override Shape ComputeShape()
        {
            Vector3 s = AbsScale(transform);
            float r = m_radius * Mathf.Max(s.x, s.z);
            float half = Mathf.Max(0f, m_height * s.y * 0.5f - r);
            Vector3 c = transform.TransformPoint(m_center);
            return Shape.Capsule(c - Vector3.up * half, c + Vector3.up * half, r);
        }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!IsLive)
            {
                Debug.LogWarning("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            Vector3 start = transform.position;
            Shape self = WorldShape();
            Vector3 moveDir = motion.sqrMagnitude > 1e-12f ? motion.normalized : Vector3.zero;

            // The solids near the path, skipping this controller's own hierarchy.
            Shape swept = self;
            swept.Min = Vector3.Min(self.Min, self.Min + motion);
            swept.Max = Vector3.Max(self.Max, self.Max + motion);
            var others = new List<(Collider collider, Shape shape)>();
            foreach (var c in Physics.LiveColliders())
            {
                if (c == this || c.isTrigger || c.transform.IsChildOf(transform))
                {
                    continue;
                }
                Shape s = c.WorldShape();
                if (swept.BoundsOverlap(s, 0.05f) && !Physics.StartsInsideMovingBody(new List<Collider> { this }, c))
                {
                    others.Add((c, s));
                }
            }

            var hits = new List<ControllerColliderHit>();
            m_flags = CollisionFlags.None;
            int steps = Mathf.Clamp(Mathf.CeilToInt(motion.magnitude / Mathf.Max(0.05f, self.Radius * 0.5f)), 1, 64);
            Vector3 step = motion / steps;
            Vector3 offset = Vector3.zero;
            for (int i = 0; i < steps; i++)
            {
                offset += step;
                for (int iteration = 0; iteration < 4; iteration++)
                {
                    Shape moved = self.Moved(offset);
                    float deepest = -1e-4f;
                    int which = -1;
                    Vector3 normal = Vector3.zero;
                    for (int k = 0; k < others.Count; k++)
                    {
                        if (!moved.BoundsOverlap(others[k].shape))
                        {
                            continue;
                        }
                        float sep = Geo.Separation(moved, others[k].shape, out Vector3 n);
                        if (sep < deepest)
                        {
                            deepest = sep;
                            which = k;
                            normal = n;
                        }
                    }
                    if (which < 0)
                    {
                        break;
                    }
                    offset += normal * (-deepest + 1e-3f);
                    float into = Vector3.Dot(step, normal);
                    if (into < 0f)
                    {
                        step -= normal * into;
                    }
                    m_flags |= normal.y > 0.5f ? CollisionFlags.Below : normal.y < -0.5f ? CollisionFlags.Above : CollisionFlags.Sides;
                    Collider hitCollider = others[which].collider;
                    if (!hits.Exists(h => h.collider == hitCollider))
                    {
                        Vector3 contact = Geo.Closest(others[which].shape, ContactOnCapsule(self.Moved(offset), normal));
                        hits.Add(new ControllerColliderHit(hitCollider, contact, moveDir));
                    }
                }
            }

            transform.position = start + offset;
            float dt = Time.deltaTime;
            m_velocity = dt > 0f ? offset / dt : Vector3.zero;
            foreach (var hit in hits)
            {
                if (this == null || !gameObject.activeInHierarchy)
                {
                    break;
                }
                gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
            }
            return m_flags;
        }

        /// <summary>The capsule's surface point facing a surface whose normal (pointing at the capsule) is given.</summary>
        private static Vector3 ContactOnCapsule(in Shape capsule, Vector3 normal)
        {
            Vector3 end = normal.y > 0f ? capsule.A : normal.y < 0f ? capsule.B : capsule.Center;
            return end - normal * capsule.Radius;
        }
    }
}
