// Stand-in for Unity's InputField (UnityEngine.UI), written for this project from its callers. There is no on-screen
// keyboard: the text is set by code (or the host), validated and cut to characterLimit as Unity does.
using System;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType { Standard, Alphanumeric, Custom }
        public enum InputType { Standard, Password }
        public enum CharacterValidation { None, Alphanumeric }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private InputType m_InputType;
        [SerializeField] private CharacterValidation m_CharacterValidation;
        [SerializeField] private TouchScreenKeyboardType m_KeyboardType;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        /// <summary>0 means no limit. Changing it does not cut text already there (as in Unity).</summary>
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }

        /// <summary>Choosing a content type sets the validation, input type and keyboard that go with it.</summary>
        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                if (value == ContentType.Custom) return;
                m_InputType = InputType.Standard;
                m_CharacterValidation = value == ContentType.Alphanumeric ? CharacterValidation.Alphanumeric : CharacterValidation.None;
                m_KeyboardType = value == ContentType.Alphanumeric ? TouchScreenKeyboardType.ASCIICapable : TouchScreenKeyboardType.Default;
            }
        }
        public InputType inputType { get { return m_InputType; } set { if (m_InputType != value) { m_InputType = value; m_ContentType = ContentType.Custom; } } }
        public CharacterValidation characterValidation
        {
            get { return m_CharacterValidation; }
            set { if (m_CharacterValidation != value) { m_CharacterValidation = value; m_ContentType = ContentType.Custom; } }
        }
        public TouchScreenKeyboardType keyboardType { get { return m_KeyboardType; } set { if (m_KeyboardType != value) { m_KeyboardType = value; m_ContentType = ContentType.Custom; } } }

        /// <summary>Drops characters the validation refuses, cuts to characterLimit, and fires onValueChanged on a change.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string s = value ?? string.Empty;
                if (m_CharacterValidation == CharacterValidation.Alphanumeric)
                {
                    StringBuilder kept = new StringBuilder();
                    foreach (char c in s) if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')) kept.Append(c);
                    s = kept.ToString();
                }
                if (m_CharacterLimit > 0 && s.Length > m_CharacterLimit) s = s.Substring(0, m_CharacterLimit);
                if (s == m_Text) return;
                m_Text = s;
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }
}
