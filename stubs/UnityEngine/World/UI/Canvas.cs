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

        public float alpha
        {
            get => m_alpha;
            set => m_alpha = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        public bool ignoreParentGroups { get; set; }
    }
}
