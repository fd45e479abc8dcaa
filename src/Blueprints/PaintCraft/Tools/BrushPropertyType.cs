/*
 * Tells whether a brush property is fixed or can be adjusted.
 */
namespace PaintCraft.Tools
{
    public enum BrushPropertyType
    {
        Fixed,
        Adjustable,
    }
}
