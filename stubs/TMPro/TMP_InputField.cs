// Stand-in for TextMesh Pro's controls (TMP_InputField, TMP_Dropdown): they hold their text, options
// and value and raise their events as the UI does: setting text or value raises onValueChanged
// when it changes, SetTextWithoutNotify does not. No keyboard here: a test types by setting text and
// ends an edit by invoking onEndEdit or onSubmit.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_Text == value)
                return;
            m_Text = value;
            if (sendCallback)
                onValueChanged.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        // Kept within the options; with no options the value stays as it is.
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0)
                    return;
                m_Value = UnityEngine.Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }
    }
}
