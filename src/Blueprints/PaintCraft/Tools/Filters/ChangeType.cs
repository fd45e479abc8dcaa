/*
 * Picks the channel a filter changes: red, green, blue, alpha, hue, saturation or value.
 */
namespace PaintCraft.Tools.Filters
{

    public enum ChangeType
    {
        Red,
        Green,
        Blue,
        Alpha,
        Hue,
        Saturation,
        Value
    }
}
