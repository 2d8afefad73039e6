// Stand-in for UnityEngine.Canvas and UnityEngine.CanvasGroup: visibility and the group's alpha, interactable and raycast flags.
namespace UnityEngine
{
    /// <summary>A UI root; drawn while enabled and active.</summary>
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        private float m_alpha = 1f;
        private bool m_interactable = true;
        private bool m_blocksRaycasts = true;

        public float alpha
        {
            get => m_alpha;
            set => m_alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_interactable;
            set => m_interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_blocksRaycasts;
            set => m_blocksRaycasts = value;
        }

        public bool ignoreParentGroups { get; set; }
    }
}
