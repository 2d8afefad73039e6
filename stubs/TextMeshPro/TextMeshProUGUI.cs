// Stand-in for TMPro.TextMeshProUGUI: a UI text label holding its string.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        [SerializeField] private string m_text = string.Empty;

        public string text
        {
            get => m_text ?? string.Empty;
            set => m_text = value ?? string.Empty;
        }
    }
}
