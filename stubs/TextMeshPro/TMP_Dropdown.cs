// Stand-in for TMPro.TMP_Dropdown: options, the selected index and its change event.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options => m_Options ??= new List<OptionData>();

        public DropdownEvent onValueChanged => m_OnValueChanged ??= new DropdownEvent();

        /// <summary>The selected index, clamped to the options; setting a new one notifies onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set => Set(value, notify: true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, notify: false);

        public void AddOptions(List<string> texts)
        {
            foreach (string t in texts)
            {
                options.Add(new OptionData(t));
            }
        }

        private void Set(int input, bool notify)
        {
            // During play, TMP_Dropdown ignores a set while it has no options and refreshes its
            // caption on a change. Here an empty list clamps to 0 and no label is updated.
            int clamped = Clamp(input);
            if (clamped == m_Value)
            {
                return;
            }
            m_Value = clamped;
            if (notify)
            {
                onValueChanged.Invoke(m_Value);
            }
        }

        private int Clamp(int input) => Mathf.Clamp(input, 0, Mathf.Max(0, options.Count - 1));

        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text => m_Text;
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }
    }
}
