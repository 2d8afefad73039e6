// Stand-in for UnityEngine.UI.Slider: a value kept within min and max (whole numbers on request) that reports changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_minValue;
        private float m_maxValue = 1f;
        private bool m_wholeNumbers;
        private float m_value;
        private SliderEvent m_onValueChanged = new SliderEvent();

        public SliderEvent onValueChanged => m_onValueChanged;

        public float minValue
        {
            get => m_minValue;
            set => SetLimit(ref m_minValue, value);
        }

        public float maxValue
        {
            get => m_maxValue;
            set => SetLimit(ref m_maxValue, value);
        }

        public bool wholeNumbers
        {
            get => m_wholeNumbers;
            set
            {
                if (m_wholeNumbers != value)
                {
                    m_wholeNumbers = value;
                    Set(m_value);
                }
            }
        }

        public virtual float value
        {
            get => m_wholeNumbers ? Mathf.Round(m_value) : m_value;
            set => Set(value);
        }

        private void SetLimit(ref float limit, float value)
        {
            if (limit != value)
            {
                limit = value;
                Set(m_value);
            }
        }

        private void Set(float input)
        {
            // Limits set in either order clamp the same here. Unity's Slider clamps between
            // minValue and maxValue as given.
            float v = Mathf.Clamp(input, Mathf.Min(m_minValue, m_maxValue), Mathf.Max(m_minValue, m_maxValue));
            if (m_wholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (m_value == v)
            {
                return;
            }
            m_value = v;
            m_onValueChanged.Invoke(v);
        }
    }
}
