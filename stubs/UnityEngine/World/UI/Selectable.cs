// Stand-in for UnityEngine.UI.Selectable, Button and Toggle: interactable state, click handling and their events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        private bool m_interactable = true;

        public bool interactable
        {
            get => m_interactable;
            set => m_interactable = value;
        }

        /// <summary>Interactable itself and allowed by every CanvasGroup above it (up to one that ignores its parents).</summary>
        public virtual bool IsInteractable()
        {
            if (!m_interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                    if (group.enabled && group.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }

        public bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>Invokes onClick on a left click while active and interactable, as Unity's Button.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        /// <summary>
        /// Unity's Button also has a setter for onClick; here it can only be read, so listeners
        /// must be added to this one event.
        /// </summary>
        public ButtonClickedEvent onClick => m_onClick;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A null eventData counts as a left click here. Unity's Button and Toggle read
            // eventData.button directly, with no null check.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_onClick.Invoke();
        }
    }

    /// <summary>Flips isOn on a left click while active and interactable; onValueChanged reports changes.</summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_isOn;
            set
            {
                if (m_isOn != value)
                {
                    m_isOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }
}
