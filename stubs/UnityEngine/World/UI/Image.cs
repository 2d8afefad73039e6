// Stand-in for UnityEngine.UI.Image: the fill amount.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        private float m_fillAmount = 1f;

        /// <summary>0..1, the filled part of the image.</summary>
        public float fillAmount
        {
            get => m_fillAmount;
            set => m_fillAmount = Mathf.Clamp01(value);
        }
    }
}
