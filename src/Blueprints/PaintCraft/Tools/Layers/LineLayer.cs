using PaintCraft.Canvas.Configs;
using UnityEngine;

namespace PaintCraft.Tools.Layers
{
    /// <summary>
    /// The layer a line is painted on while it is drawn: the brush is stamped along the points the line is given, every
    /// Spacing of its size; each pixel keeps the most any stamp covered it, and the canvas shows the line's colour that
    /// much over the pixel it had before the line (so a soft brush does not build up where its stamps overlap).
    /// </summary>
    public class LineLayer
    {
        private readonly Texture2D _canvas;
        private readonly Color[] _before;
        private readonly float[] _coverage;
        private readonly Color _color;
        private readonly float _radius;
        private readonly float _solidRadius;
        private readonly float _stampStep;
        private Vector2 _lastPoint;
        private float _sinceLastStamp;
        private bool _hasPoint;

        public bool HasPainted { get; private set; }

        public LineLayer(Texture2D canvas, Color[] before, LineConfig lineConfig)
        {
            Brush brush = lineConfig.Brush;
            _canvas = canvas;
            _before = before;
            _coverage = new float[before.Length];
            _color = brush.ColorType == BrushPropertyType.Fixed ? brush.FixedColor : lineConfig.Color.Color;
            _radius = Mathf.Max(0.5f, brush.Size * lineConfig.Scale * 0.5f);
            _solidRadius = _radius * brush.Hardness;
            _stampStep = Mathf.Max(1f, 2f * _radius * brush.Spacing);
        }

        /// <summary>The line reaches a point of the canvas (in pixels): stamps from the last point up to it.</summary>
        public void AddPoint(Vector2 point)
        {
            if (!_hasPoint)
            {
                _hasPoint = true;
                Stamp(point);
            }
            else
            {
                Vector2 direction = point - _lastPoint;
                float length = direction.magnitude;
                float next = _stampStep - _sinceLastStamp;
                while (next <= length)
                {
                    Stamp(_lastPoint + direction * (next / length));
                    next += _stampStep;
                }
                _sinceLastStamp = length - (next - _stampStep);
            }
            _lastPoint = point;
            _canvas.Apply();
        }

        private void Stamp(Vector2 centre)
        {
            int width = _canvas.width;
            int minX = Mathf.Max(0, Mathf.FloorToInt(centre.x - _radius));
            int maxX = Mathf.Min(width - 1, Mathf.CeilToInt(centre.x + _radius));
            int minY = Mathf.Max(0, Mathf.FloorToInt(centre.y - _radius));
            int maxY = Mathf.Min(_canvas.height - 1, Mathf.CeilToInt(centre.y + _radius));
            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    float coverage = Coverage(Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), centre));
                    int i = y * width + x;
                    if (coverage > _coverage[i])
                    {
                        _coverage[i] = coverage;
                        _canvas.SetPixel(x, y, Color.Lerp(_before[i], _color, coverage));
                        HasPainted = true;
                    }
                }
            }
        }

        private float Coverage(float distance)
        {
            if (distance <= _solidRadius)
            {
                return 1f;
            }
            if (distance >= _radius)
            {
                return 0f;
            }
            return (_radius - distance) / (_radius - _solidRadius);
        }
    }
}
