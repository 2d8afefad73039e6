// Stand-in for UnityEngine.AI.NavMeshAgent: walks straight to its destination at its speed, on its own height.
namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0,
    }

    /// <summary>
    /// Plain agent: the whole navmesh is the horizontal plane at the agent's height, so the path is
    /// the straight line to the destination (distances are measured horizontally). Stepped in the
    /// frame's Updated phase with Time.deltaTime; ignores physics.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        private bool m_hasPath;
        private Vector3 m_destination;
        private Vector3 m_velocity;
        private Vector3 m_nextPosition;

        public float speed { get; set; } = 3.5f;

        public float stoppingDistance { get; set; }

        public bool autoBraking { get; set; } = true;

        public bool updatePosition { get; set; } = true;

        public bool updateRotation { get; set; } = true;

        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; }

        /// <summary>
        /// Always false because SetDestination sets the path at once; Unity's agent can report true
        /// while a path is being computed.
        /// </summary>
        public bool pathPending => false;

        public bool hasPath => m_hasPath;

        public bool isStopped { get; set; }

        public Vector3 velocity => m_velocity;

        /// <summary>Horizontal distance left to the destination; 0 without a path.</summary>
        public float remainingDistance
        {
            get
            {
                if (!m_hasPath)
                {
                    return 0f;
                }
                Vector3 d = m_destination - Position;
                d.y = 0f;
                return d.magnitude;
            }
        }

        private Vector3 Position => updatePosition ? transform.position : m_nextPosition;

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            m_destination = target;
            m_hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            m_hasPath = false;
            m_velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_nextPosition = newPosition;
            ResetPath();
            return true;
        }

        internal override void OnEngineAttached()
        {
            base.OnEngineAttached();
            WorldLoop.Hook();
            m_nextPosition = transform.position;
        }

        internal void Tick(float dt)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            m_velocity = Vector3.zero;
            float remaining = remainingDistance;
            if (!m_hasPath || isStopped || dt <= 0f || remaining <= stoppingDistance || remaining < 1e-5f)
            {
                return;
            }
            Vector3 from = Position;
            Vector3 dir = m_destination - from;
            dir.y = 0f;
            dir /= remaining;
            // Moves at full speed from the first step, where Unity's agent accelerates and, with
            // autoBraking, slows near the goal; autoBraking is not read here.
            float travel = Mathf.Min(speed * dt, remaining);
            Vector3 to = from + dir * travel;
            m_velocity = dir * (travel / dt);
            m_nextPosition = to;
            if (updatePosition)
            {
                transform.position = to;
            }
            if (updateRotation)
            {
                // Fixed turn rate of 120 degrees per second, Unity's default angularSpeed.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), 120f * dt);
            }
        }
    }
}
