// Stand-in for Unity's Dropdown (UnityEngine.UI), written for this project from its callers. Nothing is shown; the
// options and the chosen index are kept, and changing the index fires onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>The chosen index, clamped to the options; a change fires onValueChanged.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (m_Options.Count == 0) return;
                int clamped = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (clamped == m_Value) return;
                m_Value = clamped;
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options) { foreach (string o in options) m_Options.Add(new OptionData(o)); }
        /// <summary>Removes every option; the index goes back to 0 without a callback.</summary>
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
    }
}
