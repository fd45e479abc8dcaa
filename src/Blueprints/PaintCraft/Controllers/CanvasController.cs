using PaintCraft.Canvas;
using UnityEngine;
using UnityEngine.UI;

namespace PaintCraft.Controllers
{
    public enum CanvasSizeType
    {
        ScreenSize,
        FixedSize,
        OutlineImageSize,
    }
}
