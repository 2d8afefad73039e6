// Stand-in for UnityEngine.Bounds: an axis-aligned box by centre and extents.
namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 m_center;
        private Vector3 m_extents;

        public Vector3 center => m_center;

        public Vector3 size => m_extents * 2f;

        public Vector3 min => m_center - m_extents;

        public Vector3 max => m_center + m_extents;

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_extents = (max - min) * 0.5f;
            m_center = min + m_extents;
        }

        public override string ToString() => $"Center: {m_center}, Extents: {m_extents}";
    }
}
