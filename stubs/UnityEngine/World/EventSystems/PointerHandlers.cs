// Stand-in for UnityEngine.EventSystems pointer handling: the handler interfaces, PointerEventData and EventSystem.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>What the host hands the pointer handlers: which button.</summary>
    public class PointerEventData
    {
        public enum InputButton
        {
            Left = 0,
        }

        public PointerEventData(EventSystem eventSystem)
        {
        }

        public InputButton button { get; set; }
    }

    /// <summary>current is the one set, else the first live enabled EventSystem, else null.</summary>
    public class EventSystem : MonoBehaviour
    {
        private static EventSystem s_current;

        public static EventSystem current
        {
            get
            {
                if (s_current != null && s_current.isActiveAndEnabled)
                {
                    return s_current;
                }
                foreach (var e in Engine.Components<EventSystem>())
                {
                    if (e.enabled)
                    {
                        return e;
                    }
                }
                return null;
            }
            set => s_current = value;
        }
    }
}
