// Stand-in for UnityEngine.UI.Graphic and UnityEngine.UI.Image: colour and fill amount.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        private Color m_color = Color.white;

        public virtual Color color
        {
            get => m_color;
            set => m_color = value;
        }
    }

    public class Image : Graphic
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
