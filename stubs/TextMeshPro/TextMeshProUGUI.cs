// Stand-in for TextMesh Pro's UI text component (TMPro.TextMeshProUGUI), written for this project from its callers.
// Nothing is drawn: the label keeps its text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        /// <summary>Setting null stores the empty string.</summary>
        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
    }
}
