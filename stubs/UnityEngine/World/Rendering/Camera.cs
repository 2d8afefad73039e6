// Stand-in for UnityEngine.Camera: a perspective projection from its transform onto a screen of Screen.width × Screen.height pixels.
namespace UnityEngine
{
    /// <summary>
    /// Looks along its transform's forward. Screen points are pixels from the bottom-left corner;
    /// ScreenPointToRay starts on the near plane and WorldToScreenPoint returns the depth along
    /// forward in z, so the two are inverses of each other.
    /// </summary>
    public class Camera : Behaviour
    {
        private float m_fieldOfView = 60f;
        private float m_nearClipPlane = 0.3f;

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView
        {
            get => m_fieldOfView;
            set => m_fieldOfView = Mathf.Clamp(value, 1e-5f, 179f);
        }

        public int pixelWidth => Screen.width;

        public int pixelHeight => Screen.height;

        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera tagged MainCamera in the loaded scenes.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Engine.Components<Camera>())
                {
                    if (c.enabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        private float TanHalf => Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = (2f * position.x / pixelWidth - 1f) * TanHalf * aspect;
            float y = (2f * position.y / pixelHeight - 1f) * TanHalf;
            var local = new Vector3(x, y, 1f);
            Quaternion rotation = transform.rotation;
            return new Ray(transform.position + rotation * (local * m_nearClipPlane), rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = local.z;
            if (Mathf.Abs(z) < 1e-7f)
            {
                z = 1e-7f;
            }
            float x = (local.x / (z * TanHalf * aspect) + 1f) * 0.5f * pixelWidth;
            float y = (local.y / (z * TanHalf) + 1f) * 0.5f * pixelHeight;
            return new Vector3(x, y, local.z);
        }
    }
}
