// Stand-in for Unity's UI graphics (UnityEngine.UI: Graphic, MaskableGraphic, Image, RawImage, Text), written for
// this project from its callers. Nothing is drawn: the components keep their state.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultMaterial;
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        internal static Material defaultGraphicMaterial
        {
            get { return _defaultMaterial ?? (_defaultMaterial = new Material(Shader.Find("UI/Default"))); }
        }

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultGraphicMaterial; } set { m_Material = value; } }

        /// <summary>UI graphics live on a RectTransform; a plain Transform is converted as Unity does on AddComponent.</summary>
        public RectTransform rectTransform
        {
            get { return transform as RectTransform ?? gameObject.AddComponent<RectTransform>(); }
        }

        /// <summary>The nearest enabled Canvas this graphic is under.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
        }

        /// <summary>Nothing is drawn here, so there is no mesh or layout to rebuild.</summary>
        public virtual void SetVerticesDirty() { }
        public virtual void SetLayoutDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        /// <summary>Sizes the RectTransform to the sprite's pixel size (at the canvas' 100 reference pixels per unit).</summary>
        public virtual void SetNativeSize()
        {
            Sprite s = m_Sprite;
            if (s == null) return;
            float pixelsPerUnit = s.pixelsPerUnit / 100f;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        /// <summary>Setting null or empty stores the empty string, as Unity does.</summary>
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }
    }
}
