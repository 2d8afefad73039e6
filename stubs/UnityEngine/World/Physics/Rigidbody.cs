// Stand-in for UnityEngine.Rigidbody: gravity, velocity changes, damping, resting on colliders; stepped in the fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The game pushes with VelocityChange only: the force is added to the velocity as it is.</summary>
    public enum ForceMode
    {
        VelocityChange = 2,
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = 112,
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
    }

    public enum CollisionDetectionMode
    {
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3,
    }

    /// <summary>
    /// Plain body: velocity integration with gravity and damping, pushed out of the solid colliders
    /// it overlaps (its own non-trigger colliders form its shape), losing the velocity into them
    /// and sliding with friction. Angular velocity is stored and damped but never turns the body.
    /// </summary>
    public class Rigidbody : Component
    {
        private const float Friction = 0.6f;

        private Vector3 m_velocity;
        private Vector3 m_angularVelocity;
        private float m_linearDamping;
        private float m_angularDamping = 0.05f;

        public Vector3 linearVelocity
        {
            get => m_velocity;
            set => m_velocity = value;
        }

        public Vector3 angularVelocity
        {
            get => m_angularVelocity;
            set => m_angularVelocity = value;
        }

        public float linearDamping
        {
            get => m_linearDamping;
            set => m_linearDamping = Mathf.Max(0f, value);
        }

        public float angularDamping
        {
            get => m_angularDamping;
            set => m_angularDamping = Mathf.Max(0f, value);
        }

        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }

        public RigidbodyConstraints constraints { get; set; }

        /// <summary>
        /// Interpolation is only stored and never read by the step. Unity uses it to smooth the
        /// rendered pose between fixed steps.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }

        /// <summary>
        /// The collision detection mode is only stored. Collisions here always use the sub-stepping
        /// in Step, whichever mode is set.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        /// <summary>Moves the body to position (applied at once in this stand-in).</summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        /// <summary>
        /// This body is empty because nothing ever sleeps in this stub; Unity wakes a body that
        /// physics has put to sleep.
        /// </summary>
        public void WakeUp()
        {
        }

        /// <summary>
        /// The mode is ignored and the force goes straight into the velocity, unlike Unity, which
        /// scales Force and Impulse by mass and Force and Acceleration by the time step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic)
            {
                m_velocity += force;
            }
        }

        /// <summary>
        /// The mode is ignored and there is no inertia, so the torque is added to the angular
        /// velocity as it is; Unity divides it by the body's inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (!isKinematic)
            {
                m_angularVelocity += torque;
            }
        }

        internal override void OnEngineAttached()
        {
            base.OnEngineAttached();
            WorldLoop.Hook();
        }

        /// <summary>One fixed step: integrate, then move with collisions against the given solid colliders.</summary>
        internal void Step(float dt, List<Collider> solids)
        {
            if (isKinematic || dt <= 0f)
            {
                return;
            }
            if (useGravity)
            {
                m_velocity += Physics.gravity * dt;
            }
            m_velocity *= 1f / (1f + m_linearDamping * dt);
            m_angularVelocity *= 1f / (1f + m_angularDamping * dt);
            ApplyConstraints();

            var own = new List<Collider>();
            foreach (var c in GetComponentsInChildren<Collider>())
            {
                if (c.IsLive && !c.isTrigger && !(c is CharacterController) && c.attachedRigidbody == this)
                {
                    own.Add(c);
                }
            }
            var others = new List<Collider>();
            foreach (var c in solids)
            {
                if (c != null && !c.transform.IsChildOf(transform) && c.attachedRigidbody != this && own.Count > 0
                    && !Physics.StartsInsideMovingBody(own, c))
                {
                    others.Add(c);
                }
            }

            Vector3 motion = m_velocity * dt;
            float step = 0.25f;
            foreach (var c in own)
            {
                Shape s = c.WorldShape();
                Vector3 e = s.Max - s.Min;
                step = Mathf.Min(step, Mathf.Max(0.05f, Mathf.Min(e.x, Mathf.Min(e.y, e.z)) * 0.4f));
            }
            int n = Mathf.Clamp(Mathf.CeilToInt(motion.magnitude / step), 1, 64);
            for (int i = 0; i < n; i++)
            {
                transform.position += motion / n;
                // Resolve moves and slows only this body. A dynamic body it hits gets no push and
                // no velocity change, unlike Unity, which settles a contact between two bodies by
                // their masses.
                if (own.Count > 0 && Resolve(own, others))
                {
                    motion = m_velocity * dt;
                }
            }
        }

        /// <summary>Pushes the body out of what it overlaps; true when it touched something.</summary>
        private bool Resolve(List<Collider> own, List<Collider> others)
        {
            bool touched = false;
            for (int iteration = 0; iteration < 4; iteration++)
            {
                float deepest = -1e-4f;
                Vector3 normal = Vector3.zero;
                foreach (var mine in own)
                {
                    Shape a = mine.WorldShape();
                    foreach (var other in others)
                    {
                        Shape b = other.WorldShape();
                        if (!a.BoundsOverlap(b))
                        {
                            continue;
                        }
                        float sep = Geo.Separation(a, b, out Vector3 nrm);
                        if (sep < deepest)
                        {
                            deepest = sep;
                            normal = nrm;
                        }
                    }
                }
                if (normal == Vector3.zero)
                {
                    break;
                }
                touched = true;
                Vector3 push = normal * (-deepest + 1e-4f);
                if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) push.x = 0f;
                if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) push.y = 0f;
                if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) push.z = 0f;
                transform.position += push;
                Collide(normal);
            }
            return touched;
        }

        /// <summary>Removes the velocity into the surface and slows the sliding part (Coulomb friction).</summary>
        private void Collide(Vector3 normal)
        {
            float into = Vector3.Dot(m_velocity, normal);
            if (into >= 0f)
            {
                return;
            }
            m_velocity -= normal * into;
            Vector3 tangent = m_velocity - normal * Vector3.Dot(m_velocity, normal);
            float speed = tangent.magnitude;
            float loss = Friction * -into;
            m_velocity -= speed > 1e-6f ? tangent * (Mathf.Min(speed, loss) / speed) : tangent;
            float spin = m_angularVelocity.magnitude;
            if (spin > 1e-6f)
            {
                m_angularVelocity *= Mathf.Max(0f, spin - loss * 2f) / spin;
            }
            ApplyConstraints();
        }

        private void ApplyConstraints()
        {
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) m_velocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) m_velocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) m_velocity.z = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) m_angularVelocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) m_angularVelocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) m_angularVelocity.z = 0f;
        }
    }
}
