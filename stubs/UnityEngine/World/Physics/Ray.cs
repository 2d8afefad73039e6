// Stand-in for UnityEngine.Ray: an origin and a unit direction.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_origin;
        private Vector3 m_direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_origin = origin;
            m_direction = direction.normalized;
        }

        public Vector3 origin => m_origin;

        public Vector3 direction => m_direction;

        public override string ToString() => $"Origin: {m_origin}, Dir: {m_direction}";
    }
}
