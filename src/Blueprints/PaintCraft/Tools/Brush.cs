using UnityEngine;

namespace PaintCraft.Tools
{
    /// <summary>
    /// A brush: a round stamp Size canvas pixels across at scale 1, solid out to Hardness of its radius and fading to
    /// nothing at its edge, stamped every Spacing of its size along a line. It paints the line's colour (ColorType
    /// Adjustable) or its own FixedColor (Fixed: the eraser paints the paper's colour). A brush that MovesCamera paints
    /// nothing: a line drawn with it moves the view (the zoom tool).
    /// </summary>
    [CreateAssetMenu(fileName = "Brush", menuName = "PaintCraft/Brush")]
    public class Brush : ScriptableObject
    {
        public float Size = 16f;
        [Range(0f, 1f)]
        public float Hardness = 1f;
        [Range(0.05f, 2f)]
        public float Spacing = 0.25f;
        public BrushPropertyType ColorType = BrushPropertyType.Adjustable;
        public Color FixedColor = Color.white;
        public bool MovesCamera;
    }
}
