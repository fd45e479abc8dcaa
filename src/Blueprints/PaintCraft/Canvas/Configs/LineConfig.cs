using System;
using PaintCraft.Tools;
using UnityEngine;

namespace PaintCraft.Canvas.Configs
{
    /// <summary>
    /// What the next line is drawn with: the brush, the colour and the scale of the brush's size.
    /// </summary>
    [CreateAssetMenu(fileName = "LineConfig", menuName = "PaintCraft/LineConfig")]
    public class LineConfig : ScriptableObject
    {
        public Brush Brush;
        public ColorConfig Color = new ColorConfig();
        public float Scale = 1f;
    }

    [Serializable]
    public class ColorConfig
    {
        public Color Color = UnityEngine.Color.white;
    }
}
