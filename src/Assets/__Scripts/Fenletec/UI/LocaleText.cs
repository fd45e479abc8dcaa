using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Wrapper around the Text class that adds support for localization.
    /// </summary>
    [AddComponentMenu("UI/LocaleText", 9)]
    public class LocaleText : Text
    {
        [SerializeField]
        protected string m_TextKey = string.Empty;

        [TextArea(3, 10), SerializeField]
        protected string m_PreviewText = string.Empty;

        private object[] _formatValues;

        /// <summary>
        /// Convenience read-only property for the localization key. When the key is changed, the label will be updated.
        /// </summary>
        public string Key { get { return m_TextKey; } }

        /// <summary>
        /// In edit mode the preview text is shown without a localization lookup.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (Application.isPlaying)
            {
                RefreshLabel();
            }
            else
            {
                // In edit mode, just show the text that is set to the component.
                m_Text = m_PreviewText;
                
                // Force the label to be refreshed.
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public void RefreshLabel()
        {
            // Reuses the last format arguments, so a refresh does not revert a formatted label to
            // its raw template.
            if (_formatValues != null)
            {
                RefreshLabel(_formatValues);
            }
            else
            {
                m_Text = LocalizationManager.GetText(m_TextKey);

                // Force the label to be refreshed in case the localization key was not modified.
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>
        /// string.Format throws FormatException if the localized text references more arguments
        /// than are given.
        /// </summary>
        public void RefreshLabel(object[] formatValues)
        {
            _formatValues = formatValues;
            m_Text = string.Format(LocalizationManager.GetText(m_TextKey), formatValues);

            // Force the label to be refreshed in case the localization key was not modified.
            SetVerticesDirty();
            SetLayoutDirty();
        }

        public void SetKey(string localeKey)
        {
            m_TextKey = localeKey;
            // Format arguments belonged to the old key, so they are dropped before refreshing.
            _formatValues = null;
            RefreshLabel();
        }
    }
}
